/*
 * UI tests for backup through the global hotkey, the software settings dialogs and their
 * persistence across a restart, every help link and button, the version and enquiry menu items,
 * and closing. Each test runs on the Ui thread with a fresh App. Message boxes take queued
 * answers, and Form2, Form3 and Form6 are handled by OnDialog hooks armed before the call that
 * opens them, since Press returns only after a modal dialog closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace MD100Manager.Tests
{
    public class BackupDialogsHelpExitTests
    {
        /// <summary>
        /// Instance members, public or not; Field uses it to read controls a dialog keeps in
        /// private fields.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Any).GetValue(owner);
        }

        /// <summary>The hotkey as Windows delivers it: WM_HOTKEY with the backup id to the window.</summary>
        static void SendBackupHotkey(App app)
        {
            // 0x0312 is WM_HOTKEY; the hotkey id travels in WParam, here the backup id 514.
            object[] args = { Message.Create(app.Form.Handle, 0x0312, (IntPtr)514, IntPtr.Zero) };
            // WndProc is protected, so the message is handed to it by reflection instead of being
            // posted.
            typeof(Form1).GetMethod("WndProc", Any).Invoke(app.Form, args);
        }

        [Fact]
        public void BackupHotkeyZipsTheReaderToTheDesktop()
        {
            // Walks up to the folder holding stubs/bin.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs/bin"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            string path = Environment.GetEnvironmentVariable("PATH");
            // stubs/bin goes first on PATH, so the programs the backup runs are found there first.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs/bin") + ":" + path);
            try
            {
                Ui.Run(() =>
                {
                    using (App app = new App())
                    {
                        // no reader: the script fails and so does the backup
                        SendBackupHotkey(app);
                        // Before any reader is mounted, the backup must report failure.
                        Assert.Equal("バックアップファイルの作成に失敗しました。", app.Messages.Last());

                        using (new Reader())
                        {
                            // the arrival records the drive the backup is made from
                            Assert.True(App.Pump(() => app.Get<ComboBox>("comboBox1").Text == Reader.Drive));
                            // The backup's first box gets No; the newest message must then be the
                            // success text.
                            app.Answers.Enqueue(DialogResult.No);
                            SendBackupHotkey(app);
                            Assert.Contains("バックアップファイルをデスクトップに作成しました。", app.Messages.Last());
                            // The file name is read from the message, e.g. BACK_123456_654321.ZIP.
                            string name = Regex.Match(app.Messages.Last(), @"BACK_\d{6}_\d{6}\.ZIP").Value;
                            string zip = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name);
                            // a zip names its entries in plain bytes
                            string bytes = System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(zip));
                            // PK starts every zip file, and entry names are stored as plain bytes,
                            // so MYSETUP.TXT must appear and mount.log must not.
                            Assert.StartsWith("PK", bytes);
                            Assert.Contains("MYSETUP.TXT", bytes.ToUpperInvariant());
                            Assert.DoesNotContain("mount.log", bytes);
                            File.Delete(zip);

                            // once ejected, the drive is gone and so is the backup
                            app.Press("button31_Click");
                            // After button31 ejects the reader, the same hotkey must fail again.
                            SendBackupHotkey(app);
                            Assert.Equal("バックアップファイルの作成に失敗しました。", app.Messages.Last());
                        }
                    }
                });
            }
            finally
            {
                // Restored even when the test fails, since later tests run in the same process.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void SoftwareSettingsAreSavedAndReadAtTheNextStart()
        {
            Ui.Run(() =>
            {
                using (App app = new App())
                {
                    bool form2Shown = false;
                    // Form2 is only checked for appearing; btnClose dismisses it.
                    App.OnDialog(f => f is Form2, f => { form2Shown = true; Field<Button>(f, "btnClose").PerformClick(); });
                    app.Press("button6_Click_1");
                    Assert.True(form2Shown);

                    bool shown = false;
                    App.OnDialog(f => f is Form3, f =>
                    {
                        shown = Field<RadioButton>(f, "rdbReadMode").Checked;
                        // Collation mode plus CSV deletion, accepted with OK, must save MD100Mode
                        // and DELETECSV as 1.
                        Field<RadioButton>(f, "rdbCollationMode").Checked = true;
                        Field<CheckBox>(f, "chkDeleteCsv").Checked = true;
                        Field<Button>(f, "btnOK").PerformClick();
                    });
                    app.Press("button33_Click");
                    Assert.True(shown);
                    // Reload rereads the saved file, so these checks show OK saved the values
                    // rather than only changing them in memory.
                    App.Settings.Reload();
                    Assert.Equal(1, App.Settings["MD100Mode"]);
                    Assert.Equal(1, App.Settings["DELETECSV"]);
                    // The first form is disposed before a second Form1 starts in the same process,
                    // as a restart would.
                    app.Form.Dispose();

                    // the next start reads the saved mode
                    using (Form1 next = new Form1())
                    {
                        next.Show();
                        // The pump gives the new form's startup time to read the saved settings.
                        App.Pump(() => false, 300);
                        // Saved mode 1 selects index 1 of comboBox2 and enables rdBtnファイル別.
                        Assert.Equal(1, Field<ComboBox>(next, "comboBox2").SelectedIndex);
                        Assert.True(Field<RadioButton>(next, "rdBtnファイル別").Enabled);

                        // the menu opens the same dialog with the saved choices; Cancel keeps them
                        App.OnDialog(f => f is Form3, f =>
                        {
                            shown = Field<RadioButton>(f, "rdbCollationMode").Checked && Field<CheckBox>(f, "chkDeleteCsv").Checked;
                            Field<CheckBox>(f, "chkDeleteCsv").Checked = false;
                            Field<Button>(f, "btnCancel").PerformClick();
                        });
                        // Invoked on next, since app.Form is already disposed.
                        typeof(Form1).GetMethod("ソフトの環境設定ToolStripMenuItem_Click", Any).Invoke(next, new object[] { next, EventArgs.Empty });
                        Assert.True(shown);
                        App.Settings.Reload();
                        // Still 1: Cancel must not save the cleared box.
                        Assert.Equal(1, App.Settings["DELETECSV"]);
                    }
                }
            });
        }

        [Fact]
        public void EachHelpLinkAndButtonShowsItsOwnText()
        {
            // control -> a phrase only its help text holds; linkLabel11-17 repeat their buttons' texts
            string[,] helps =
            {
                { "linkLabel1", "保存確認" }, { "linkLabel2", "日付を付加" }, { "linkLabel3", "時刻を付加" },
                { "linkLabel4", "本体番号" }, { "linkLabel5", "スキャン方法" }, { "linkLabel6", "ダブルクォーテーション" },
                { "linkLabel7", "バイブ" }, { "linkLabel8", "ビープ音" }, { "linkLabel9", "スリープモード" },
                { "linkLabel10", "バックライト" }, { "linkLabel11", "照合方法を指定" }, { "button23", "照合方法を指定" },
                { "linkLabel12", "照合元バーコード" }, { "button22", "照合元バーコード" },
                { "linkLabel13", "個数を付加したいとき" }, { "button9", "個数を付加したいとき" },
                { "linkLabel14", "照合先バーコード" }, { "button21", "照合先バーコード" },
                { "linkLabel15", "リピート回数" }, { "button18", "リピート回数" },
                { "linkLabel16", "照合DBに登録されているか" }, { "button19", "照合DBに登録されているか" },
                { "linkLabel17", "二重読み取り" }, { "button20", "二重読み取り" },
                { "linkLabel18", "シンボル名" }, { "linkLabel19", "文字エンコード" }, { "linkLabel20", "関連データ" },
                { "linkTo", "送信（格納）先" }, { "linkHowTo", "送信する時の方法" }, { "linkFailSave", "送信に失敗" },
                { "linkAuto", "自動再接続" }, { "linkDelayChar", "文字間" }, { "linkDelayCode", "コード間" },
                { "linkSplit", "区切り" }, { "linkSuffix", "最終端" }, { "linkSendResult", "送信結果" },
            };
            // The reader is mounted before App starts, so the form opens with it present.
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    for (int i = 0; i < helps.GetLength(0); i++)
                    {
                        // raise the control's own events, so the designer's wiring is what is tested
                        Control control = app.Get<Control>(helps[i, 0]);
                        // Each control must add exactly one message.
                        int count = app.Messages.Count;
                        if (control is LinkLabel link)
                        {
                            // A LinkLabel gets both LinkClicked and Click, so the one-message
                            // check also catches help shown twice.
                            typeof(LinkLabel).GetMethod("OnLinkClicked", Any).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                        }
                        // OnClick raises Click through the handlers the designer attached, rather
                        // than calling a handler by name.
                        typeof(Control).GetMethod("OnClick", Any).Invoke(control, new object[] { EventArgs.Empty });
                        Assert.Equal(count + 1, app.Messages.Count);
                        Assert.Contains(helps[i, 1], app.Messages.Last());
                    }

                    // version: this program's and the manager version the reader reports (MYSETUP line 8)
                    string version = null;
                    bool fits = false;
                    App.OnDialog(f => f is Form6, f =>
                    {
                        Label soft = Field<Label>(f, "lblSoftVer");
                        version = soft.Text + Field<Label>(f, "lblManagerVer").Text;
                        // The software version label must end inside the dialog's client width.
                        fits = soft.Right <= f.ClientSize.Width;
                        f.Close();
                    });
                    app.Press("バージョン情報AToolStripMenuItem_Click");
                    // Version.ToString(3) gives major.minor.build, such as 2.1.0, which must
                    // appear in the dialog.
                    Assert.Contains(typeof(Form1).Assembly.GetName().Version.ToString(3), version);
                    Assert.True(fits, version);
                    Assert.EndsWith("1.2.0", version);

                    // the enquiry page opens only on OK
                    app.Answers.Enqueue(DialogResult.Cancel);
                    // Cancel means the page is not opened; only the box's text is checked.
                    app.Press("使い方の問合せToolStripMenuItem_Click");
                    Assert.Contains("お問い合わせ", app.Messages.Last());

                    // a missing output folder is reported instead of opened
                    app.Get<TextBox>("textBox1").Text = "/nonexistent/Data.csv";
                    // The folder of /nonexistent/Data.csv does not exist, so the not-found message
                    // is expected.
                    app.Press("保存先を開くToolStripMenuItem_Click");
                    Assert.Equal("指定されたフォルダが見つかりません。", app.Messages.Last());
                }
            });
        }

        [Fact]
        public void ClosingAsksAndOnlyYesCloses()
        {
            Ui.Run(() =>
            {
                using (App app = new App())
                {
                    // No must leave the form open and visible.
                    app.Answers.Enqueue(DialogResult.No);
                    app.Press("電源btn_Click");
                    Assert.Equal("終了しますか？", app.Messages.Last());
                    Assert.False(app.Form.IsDisposed);
                    Assert.True(app.Form.Visible);

                    // Application.Exit has decided already: no question
                    int count = app.Messages.Count;
                    // With ApplicationExitCall the form must neither ask nor cancel: Cancel stays
                    // false and no message is added.
                    FormClosingEventArgs exit = new FormClosingEventArgs(CloseReason.ApplicationExitCall, false);
                    app.Call("Form1_FormClosing", app.Form, exit);
                    Assert.False(exit.Cancel);
                    Assert.Equal(count, app.Messages.Count);

                    // a plain click on the hidden button does not show the date-time box
                    app.Press("btn隠し日時合わせ表示_Click");
                    Assert.False(app.Get<CheckBox>("chkBox日時合わせ").Visible);

                    app.Answers.Enqueue(DialogResult.Yes);
                    app.Press("終了XToolStripMenuItem_Click");
                    // Yes adds one message and the form ends up disposed.
                    Assert.Equal(count + 1, app.Messages.Count);
                    Assert.True(app.Form.IsDisposed);
                }
            });
        }
    }
}
