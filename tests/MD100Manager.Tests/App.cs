/*
 * Harness for the UI tests. Ui runs each test body on one long-lived STA thread, waits for it and
 * rethrows its failure. App clears Form1's static value fields and the saved settings, then opens
 * the form; a timer answers CustomMessageBox dialogs and records their text. Tests reach Form1's
 * private members by reflection and handle modal dialogs with OnDialog hooks armed before the call
 * that opens them. Reader mounts and unmounts the device with shell scripts. Parallel runs are off
 * because all tests share the one thread, the statics and the settings file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MD100Manager.Tests
{
    /// <summary>
    /// One UI thread for the whole run: every test body runs on it, one at a time.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// Bodies wait here and the UI thread takes them one at a time in order; nothing completes
        /// the collection, so the consumer loops for the life of the process.
        /// </summary>
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        static Ui()
        {
            Thread thread = new Thread(() => { foreach (Action action in queue.GetConsumingEnumerable()) action(); });
            // Background, so the endless consumer does not keep the test process alive.
            thread.IsBackground = true;
            // Windows Forms needs an STA thread, and the apartment must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The exception is stored rather than left to escape, which would end the consumer
                // loop; done is set in finally so Run never waits forever on a failed body.
                queue.Add(() => { try { body(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            // Failures from Call and Press arrive wrapped by reflection; unwrapping reports the
            // form's own exception, and the UI thread's stack trace is copied into the message
            // because the new exception's trace would point here.
            if (error is TargetInvocationException) error = error.InnerException;
            if (error != null) throw new Exception(error.GetType().Name + ": " + error.Message + "\n" + error.StackTrace, error);
        }
    }

    /// <summary>
    /// Form1 started as Program.Main starts it, from fresh settings. Its message boxes are
    /// answered from Answers (default: the first button) and their texts kept in Messages.
    /// </summary>
    sealed class App : IDisposable
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        public readonly Form1 Form;
        public readonly List<string> Messages = new List<string>();
        public readonly Queue<DialogResult> Answers = new Queue<DialogResult>();
        /// <summary>
        /// A Forms timer ticks on the UI thread through the message loop, so it still fires while a
        /// modal message box runs its own loop.
        /// </summary>
        readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer { Interval = 50 };

        public static ApplicationSettingsBase Settings
        {
            // The app's generated settings singleton, looked up by type name through reflection.
            get { return (ApplicationSettingsBase)typeof(Form1).Assembly.GetType("MD100Manager.Properties.Settings").GetProperty("Default").GetValue(null); }
        }

        public App(Action<ApplicationSettingsBase> settings = null)
        {
            // Form1 keeps its state in static fields: each test starts from a new process's state
            foreach (FieldInfo field in typeof(Form1).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            {
                // Only non-constant, non-readonly value-type statics go back to their defaults (0,
                // false, null for nullable types); reference-type statics keep their values.
                if (!field.IsLiteral && !field.IsInitOnly && field.FieldType.IsValueType) field.SetValue(null, Activator.CreateInstance(field.FieldType));
            }
            // Mono's Reset reloads the saved values: put each setting back to its default
            foreach (SettingsProperty p in Settings.Properties) Settings[p.Name] = TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString((string)p.DefaultValue);
            // The test's own changes go on top of the defaults and are saved, so Form1 reads them
            // as it starts.
            if (settings != null) settings(Settings);
            Settings.Save();
            // Relative paths the form uses resolve against the test output folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            answerer.Tick += Answer;
            answerer.Start();
            Form = new Form1();
            Form.Show();
            // Pumps messages for 300 ms so the form's startup events run before the test inspects
            // it.
            Pump(() => false, 300);
        }

        void Answer(object sender, EventArgs e)
        {
            foreach (CustomMessageBox box in Application.OpenForms.OfType<CustomMessageBox>().ToList())
            {
                // Skips boxes not yet shown or already answered, so one box is not clicked twice.
                if (!box.Visible || box.DialogResult != DialogResult.None) continue;
                // The recorded text is every label's text in depth-first control order, joined by
                // newlines.
                Messages.Add(string.Join("\n", All(box).OfType<Label>().Select(l => l.Text)));
                List<Button> buttons = All(box).OfType<Button>().ToList();
                // Without a queued answer, the first button's result is used; a queued answer that
                // no button carries makes First throw.
                DialogResult answer = Answers.Count > 0 ? Answers.Dequeue() : buttons[0].DialogResult;
                Button button = buttons.First(b => b.DialogResult == answer);
                button.PerformClick();
            }
        }

        /// <summary>
        /// Depth-first: each control comes before its children, so nested panels are searched too.
        /// </summary>
        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c)) yield return d;
            }
        }

        /// <summary>Runs act once on the first visible form match picks (a modal dialog the next call opens).</summary>
        public static void OnDialog(Func<Form, bool> match, Action<Form> act)
        {
            // A Forms timer lets act run on the UI thread while the dialog's modal loop pumps
            // messages.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (form == null) return;
                // Disposed before act so the hook fires once even if act opens another modal loop.
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        /// <summary>Mono's managed file dialog: types the path as the file name and accepts, as a user would.</summary>
        public static void AnswerFileDialog(string path)
        {
            OnDialog(f => f.GetType().Name == "DialogForm", f =>
            {
                // The exact-type, editable ComboBox is the dialog's file-name box; subclasses are
                // excluded by the type check.
                All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                ((Button)f.AcceptButton).PerformClick();
            });
        }

        public T Get<T>(string name)
        {
            // Any covers private and static fields; a wrong name makes GetField return null, and
            // the call then fails with a NullReferenceException.
            return (T)typeof(Form1).GetField(name, Any).GetValue(Form);
        }

        public object Call(string name, params object[] args)
        {
            return typeof(Form1).GetMethod(name, Any).Invoke(Form, args);
        }

        /// <summary>Runs an event handler as its control would.</summary>
        public void Press(string handler)
        {
            // Handlers take (object, EventArgs); the form itself is passed as sender.
            Call(handler, Form, EventArgs.Empty);
        }

        /// <summary>
        /// Timers and OnDialog hooks run only inside DoEvents; Sleep keeps the loop from spinning.
        /// The final until() is returned so callers can Assert.True on it, and with until always
        /// false this just pumps for the given time.
        /// </summary>
        public static bool Pump(Func<bool> until, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return until();
        }

        public void Dispose()
        {
            answerer.Dispose();
            Form.Dispose();
        }
    }

    /// <summary>
    /// The reader stand-in (stubs/device) mounted under /media/reader for the test's life.
    /// </summary>
    sealed class Reader : IDisposable
    {
        /// <summary>
        /// Same root the removable-drive query scans, ending in "/" like the DeviceID the app
        /// receives, so it equals comboBox1's text.
        /// </summary>
        public static readonly string Drive = (Environment.GetEnvironmentVariable("REMOVABLE_MEDIA_ROOT") ?? "/media").TrimEnd('/') + "/reader/";

        public Reader(string model = "new")
        {
            // model is passed to mount.sh as its argument; ConnectTests remounts with "again" to
            // read what the app left on the drive.
            Script("mount.sh", model);
        }

        public static bool Mounted
        {
            // Spaces on both sides match the whole mount-point field, so /media/reader2 does not
            // count.
            get { return System.IO.File.ReadAllText("/proc/mounts").Contains(" " + Drive.TrimEnd('/') + " "); }
        }

        public static void Script(string name, string args = "")
        {
            // Walks up from the test output folder to the first ancestor that holds stubs/device.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!System.IO.File.Exists(System.IO.Path.Combine(dir, "stubs/device/mount.sh"))) dir = System.IO.Path.GetDirectoryName(dir.TrimEnd('/'));
            Run("bash", System.IO.Path.Combine(dir, "stubs/device", name) + " " + args);
        }

        public static string Run(string file, string args)
        {
            // Both streams are collected so a nonzero exit can throw with the script's text.
            var info = new System.Diagnostics.ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = System.Diagnostics.Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new Exception(file + " " + args + ": " + output);
                return output;
            }
        }

        public void Dispose()
        {
            // Ending a using block leaves the reader unmounted for the next test.
            Script("unmount.sh");
        }
    }
}
