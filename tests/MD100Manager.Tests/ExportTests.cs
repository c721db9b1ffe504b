/*
 * Drives Form1 through App and Reader to check CSV export, its browse buttons, the tray wait and a
 * second reader. Each test gets an empty output folder from Start, mounts a sample reader where it
 * needs one, sets options through the form's controls and presses handlers by name. It then checks
 * the written files, the messages App recorded and the sizes of the files left on the reader. Out
 * and Today are shared by every test, because export names are built from Data.csv plus the date
 * and a sequence number. Some tests mount filesystems or read /proc/mounts, so they need a Linux
 * host that allows mounting.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace MD100Manager.Tests
{
    /// <summary>
    /// Export of the read data to CSV (button5, both routes) and the tray wait's automatic export.
    /// The reader stand-in's samples: new model TARGET.TXT records 1-6 (:y, :n, :s, :y with
    /// Japanese text, none, :n) with DELETE.TXT reserving record 2; old model the same records
    /// (less the fifth) in record/extra-line pairs, DELETE.IDX/DAT naming record 2. Options are
    /// set through CheckState: Mono's Checked setter does not raise CheckStateChanged (a click does).
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// Lines reads files back with this encoding, so the expected Japanese text only compares
        /// equal if the export was written as Shift_JIS.
        /// </summary>
        static readonly Encoding ShiftJis = Encoding.GetEncoding("shift_jis");
        /// <summary>
        /// Shared by all tests and wiped by each Start, so tests in this class must not run at the
        /// same time.
        /// </summary>
        static readonly string Out = Path.Combine(Path.GetTempPath(), "export");
        /// <summary>
        /// Matches the date part the export puts into file names, giving names such as
        /// Data&lt;yyyyMMdd&gt;_0.csv.
        /// </summary>
        static readonly string Today = DateTime.Today.ToString("yyyyMMdd");

        // Form1 started with an empty output folder and Data.csv there as the output name.
        static App Start(int mode = 0)
        {
            // Deleting and recreating the folder means files from an earlier test never shift the
            // next free sequence number.
            if (Directory.Exists(Out)) Directory.Delete(Out, true);
            Directory.CreateDirectory(Out);
            // The settings are written before the form starts, so textBox1 opens holding
            // Out/Data.csv and export can run without browsing.
            return new App(s => { s["MD100Mode"] = mode; s["SaveFile"] = Path.Combine(Out, "Data.csv"); });
        }

        static string[] Lines(string name)
        {
            // Path.Combine returns name unchanged when it is already absolute, so a full path also
            // works here.
            return File.ReadAllLines(Path.Combine(Out, name), ShiftJis);
        }

        static long Size(string deviceFile)
        {
            // Reader.Drive is joined by plain concatenation, so it must end in a separator. A
            // length of 0 is how the tests see cleared data on a file that still exists.
            return new FileInfo(Reader.Drive + deviceFile).Length;
        }

        [Fact]
        public void NewModelExportLeavesOutTheReservationSplitsNumbersStripsAndClears()
        {
            Ui.Run(() =>
            {
                // Reader is disposed after App, so the form closes while the reader is still
                // mounted.
                using (new Reader("new"))
                using (App app = Start(mode: 1))
                {
                    app.Get<RadioButton>("rdBtnファイル別").Checked = true;
                    app.Get<CheckBox>("chkBox行番号付加").CheckState = CheckState.Checked;
                    app.Get<CheckBox>("chkBox照合情報出力なし").CheckState = CheckState.Checked;
                    app.Get<CheckBox>("chkBox読み取りデータ初期化").CheckState = CheckState.Checked;
                    app.Press("button5_Click");

                    // record 2 (reserved) nowhere, :s dropped, :n to _NoData, each file numbered
                    Assert.Equal(new[] { "1,4901234567890,2024/01/05", "2,4901234567893,2024/01/05,テスト商品", "3,4901234567894,2024/01/05" },
                        Lines("Data" + Today + "_0.csv"));
                    // Only record 6, the :n one, goes to _NoData, and it is numbered from 1 again
                    // in its own file.
                    Assert.Equal(new[] { "1,4901234567895,2024/01/05" }, Lines("Data" + Today + "_0_NoData.csv"));
                    Assert.Equal("出力が完了しました。\n\n※読み取り済みバーコードデータを削除しました。", app.Messages.Last());
                    // The sum is zero only if all three files were emptied; Size would throw if
                    // any of them had been removed.
                    Assert.Equal(0, Size("TARGET.TXT") + Size("TARGET.BIN") + Size("DELETE.TXT"));
                    // The dated, sequenced name is used only for the written file; the textbox
                    // keeps the base name.
                    Assert.Equal(Path.Combine(Out, "Data.csv"), app.Get<TextBox>("textBox1").Text);
                }
            });
        }

        [Fact]
        public void DefaultOptionsKeepMarksInOneFileAndEachExportTakesTheNextFreeDatedName()
        {
            Ui.Run(() =>
            {
                using (new Reader("new"))
                using (App app = Start())
                {
                    // Nothing is cleared between the two presses, so the same data is written
                    // twice and the second export takes _1 because _0 exists.
                    app.Press("button5_Click");
                    app.Press("button5_Click");

                    // On this route the reserved record 2 is still left out, while the :y, :s and
                    // :n marks stay as trailing fields and record 5 has no mark.
                    string[] all = { "4901234567890,2024/01/05,:y", "4901234567892,2024/01/05,:s", "4901234567893,2024/01/05,テスト商品,:y",
                        "4901234567894,2024/01/05", "4901234567895,2024/01/05,:n" };
                    Assert.Equal(all, Lines("Data" + Today + "_0.csv"));
                    Assert.Equal(all, Lines("Data" + Today + "_1.csv"));
                    // Exactly two files, so the default route writes no _NoData or other side
                    // files.
                    Assert.Equal(2, Directory.GetFiles(Out).Length);
                    Assert.Equal(new[] { "出力が完了しました。", "出力が完了しました。" }, app.Messages);
                    Assert.Equal(Path.Combine(Out, "Data.csv"), app.Get<TextBox>("textBox1").Text);
                }
            });
        }

        [Fact]
        public void OldModelExportReadsTheReservationThroughMS3DBAndKeepsItAsErrCsv()
        {
            Ui.Run(() =>
            {
                using (new Reader("old"))
                using (App app = Start(mode: 1))
                {
                    // This is set after the form has started, so the test relies on the value
                    // being read when button5 runs.
                    App.Settings["DELETECSV"] = 1;  // as Form3 (ソフトの環境設定) saves it
                    app.Get<RadioButton>("rdBtnファイル別").Checked = true;
                    app.Get<CheckBox>("chkBox行番号付加").CheckState = CheckState.Checked;
                    app.Get<CheckBox>("chkBox照合情報出力なし").CheckState = CheckState.Checked;
                    app.Get<CheckBox>("chkBox読み取りデータ初期化").CheckState = CheckState.Checked;
                    // started from another folder (a shortcut's): MS3_DB.exe is still found beside the program
                    Environment.CurrentDirectory = Path.GetTempPath();

                    // a full disk: the export stops before the reader's data is cleared
                    string full = Path.Combine(Out, "full");
                    Directory.CreateDirectory(full);
                    // A 4 KiB tmpfs filled by a 4096-byte file leaves no room, so any write into
                    // this folder fails.
                    Reader.Run("mount", "-t tmpfs -o size=4k tmpfs " + full);
                    try
                    {
                        File.WriteAllBytes(Path.Combine(full, "fill"), new byte[4096]);
                        app.Get<TextBox>("textBox1").Text = Path.Combine(full, "Data.csv");
                        app.Press("button5_Click");
                        Assert.Equal("別のプロセスで使用中のため、\n書き込みできませんでした。", app.Messages.Last());
                        // TARGET.TXT still holds data, which shows that clearing happens only
                        // after a successful write.
                        Assert.NotEqual(0, Size("TARGET.TXT"));
                    }
                    finally
                    {
                        // Unmounting in finally keeps a failed assertion from leaving the tmpfs
                        // over a folder that the next Start deletes.
                        Reader.Run("umount", full);
                    }

                    // The retry still gets _0 because nothing was written on the full disk.
                    app.Get<TextBox>("textBox1").Text = Path.Combine(Out, "Data.csv");
                    app.Press("button5_Click");
                    // The old model's extra line becomes a numbered row of its own, with a space
                    // after the number.
                    Assert.Equal(new[] { "1,4901234567890,2024/01/05", "2,4901234567892,2024/01/05,テスト商品", "3, 備考:箱つぶれ" }, Lines("Data" + Today + "_0.csv"));
                    Assert.Equal(new[] { "1,4901234567895,2024/01/05" }, Lines("Data" + Today + "_0_NoData.csv"));
                    // With DELETECSV at 1, the reserved record goes to _ERR after a header row and
                    // keeps its :n mark even though marks are suppressed elsewhere.
                    Assert.Equal(new[] { "1,2,3,4", "2,4901234567891,2024/01/05,:n" }, Lines("Data" + Today + "_0_ERR.csv"));
                    Assert.Equal("出力が完了しました。\n\n※読み取り済みバーコードデータを削除しました。", app.Messages.Last());
                    // TARGET.TXT is emptied, but the old model's DELETE.IDX and DELETE.DAT are
                    // removed altogether, as the listing below shows.
                    Assert.Equal(0, Size("TARGET.TXT"));
                    // listed, not looked up: the kernel keeps an unlinked name's other spelling for a second
                    Assert.Equal(new[] { "MYSETUP.txt", "TARGET.TXT" }, Directory.GetFiles(Reader.Drive).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
                }
            });
        }

        [Fact]
        public void BrokenTargetBinAsksThenCopiesTargetTxtUnchanged()
        {
            Ui.Run(() =>
            {
                using (new Reader("new"))
                using (App app = Start(mode: 1))
                {
                    // first entry at offset 1: the records no longer lie end to end
                    byte[] bin = File.ReadAllBytes(Reader.Drive + "TARGET.BIN");
                    bin[0] = 1;
                    File.WriteAllBytes(Reader.Drive + "TARGET.BIN", bin);
                    app.Get<CheckBox>("chkBox読み取りデータ初期化").CheckState = CheckState.Checked;

                    // Queued answers are taken in order by the message boxes that ask. No here
                    // stops the export before anything is written.
                    app.Answers.Enqueue(DialogResult.No);
                    app.Press("button5_Click");
                    Assert.Empty(Directory.GetFiles(Out));

                    // Yes falls back to copying TARGET.TXT byte for byte under the usual dated
                    // name.
                    app.Answers.Enqueue(DialogResult.Yes);
                    app.Press("button5_Click");
                    Assert.Equal(File.ReadAllBytes(Reader.Drive + "TARGET.TXT"), File.ReadAllBytes(Path.Combine(Out, "Data" + Today + "_0.csv")));
                    // Each press asks once, so Messages[1] is the second press's question and
                    // Messages[2] is its completion.
                    Assert.Contains("読み取りデータの管理情報が壊れています", app.Messages[1]);
                    Assert.Contains("出力が完了しました", app.Messages[2]);
                    // After the fallback copy the reader is not cleared, even though the clear
                    // option is on.
                    Assert.NotEqual(0, Size("TARGET.TXT"));
                }
            });
        }

        [Fact]
        public void ExportRefusesWithoutReaderOrOutputPathAndStopsOnEmptyData()
        {
            Ui.Run(() =>
            {
                using (App app = Start())
                {
                    // No reader is mounted yet, so the first press fails the connection check.
                    app.Press("button5_Click");
                    using (new Reader("new"))
                    {
                        // button4 is pressed once the reader is mounted, before the empty-path and
                        // empty-data cases are tried.
                        app.Press("button4_Click");
                        TextBox output = app.Get<TextBox>("textBox1");
                        output.Text = "";
                        app.Press("button5_Click");
                        output.Text = Path.Combine(Out, "Data.csv");
                        // An empty TARGET.BIN is enough to count as no data, even with TARGET.TXT
                        // left untouched.
                        File.WriteAllBytes(Reader.Drive + "TARGET.BIN", new byte[0]);
                        app.Press("button5_Click");
                    }
                    Assert.Equal(new[] { "本体を接続してください。", "保存先を指定してください。", "データが存在しないためCSV出力を中止しました。" }, app.Messages);
                    // None of the three refusals creates a file.
                    Assert.Empty(Directory.GetFiles(Out));
                }
            });
        }

        [Fact]
        public void BrowseButtonsFillOutputAndTargetNamesFromTheirDialogs()
        {
            Ui.Run(() =>
            {
                using (new Reader("new"))
                using (App app = Start())
                {
                    string chosen = Path.Combine(Out, "Chosen.csv");
                    // Set before each press so that the dialog it opens returns this name.
                    App.AnswerFileDialog(chosen);
                    app.Press("button2_Click");
                    Assert.Equal(chosen, app.Get<TextBox>("textBox1").Text);

                    App.AnswerFileDialog("MYSETUP.txt");
                    app.Press("button3_Click");
                    // textBox2 takes the name as the dialog returned it, without joining it to a
                    // folder.
                    Assert.Equal("MYSETUP.txt", app.Get<TextBox>("textBox2").Text);
                }
            });
        }

        [Fact]
        public void TrayWaitExportsAReaderMountedWhileMinimizedAndRestores()
        {
            Ui.Run(() =>
            {
                using (App app = Start())
                {
                    app.Press("button1_Click");
                    Assert.True(App.Pump(() => app.Form.WindowState == FormWindowState.Minimized));
                    // The tray menu's settings item brings the window back to normal.
                    app.Press("設定ToolStripMenuItem_Click");
                    Assert.True(App.Pump(() => app.Form.WindowState == FormWindowState.Normal));
                    // button7 asks the same tray question as button1, which is why two of them are
                    // counted below.
                    app.Press("button7_Click");
                    Assert.True(App.Pump(() => app.Form.WindowState == FormWindowState.Minimized));
                    // The reader is mounted only now, so it must be noticed while the form is
                    // minimized and not only at startup.
                    using (new Reader("new"))
                    {
                        string written = Path.Combine(Out, "Data" + Today + "_0.csv");
                        // Pump polls until the file appears and returns false if it never does.
                        Assert.True(App.Pump(() => File.Exists(written)));
                        Assert.Equal(5, Lines(written).Length);
                        Assert.Equal(Path.Combine(Out, "Data.csv"), app.Get<TextBox>("textBox1").Text);
                        // The automatic export reports through the balloon text and adds no
                        // message box, so the count stays at two.
                        Assert.Equal("自動出力が完了しました。", app.Get<NotifyIcon>("notifyIcon1").BalloonTipText);
                        Assert.Equal(2, app.Messages.Count(m => m.StartsWith("タスクトレイに格納し自動出力待機しますか？")));
                        Assert.Equal(2, app.Messages.Count);
                    }
                }
            });
        }

        [Fact]
        public void QuitFromTheTrayMenuAsksFirst()
        {
            Ui.Run(() =>
            {
                using (App app = Start())
                {
                    // No cancels the first quit and the form stays open; the second press has no
                    // queued answer and quits.
                    app.Answers.Enqueue(DialogResult.No);
                    app.Press("常駐終了ToolStripMenuItem_Click");
                    Assert.False(app.Form.IsDisposed);
                    app.Press("常駐終了ToolStripMenuItem_Click");
                    // A predicate that never holds makes Pump run the message loop for the given
                    // time, letting the close finish.
                    App.Pump(() => false, 300);
                    Assert.True(app.Form.IsDisposed);
                    Assert.Equal(new[] { "終了しますか？", "終了しますか？" }, app.Messages);
                }
            });
        }

        [Fact]
        public void ASecondReaderWhileOneIsConnectedIsRefusedAndEjected()
        {
            Ui.Run(() =>
            {
                using (new Reader("new"))
                using (App app = Start())
                {
                    // The second reader's mount point is derived from the first one's by swapping
                    // one path segment.
                    string second = Reader.Drive.Replace("/reader/", "/reader2/");
                    try
                    {
                        Reader.Script("mount.sh", "new reader2");
                        Assert.True(App.Pump(() => app.Messages.Any(m => m.Contains("既に別の本体が接続済みです"))));
                        // Spaces on both sides match the whole mount-point field in /proc/mounts,
                        // so a longer path with the same prefix does not count.
                        Assert.DoesNotContain(" " + second.TrimEnd('/') + " ", File.ReadAllText("/proc/mounts"));
                        // The combo box still shows the first reader.
                        Assert.Equal(Reader.Drive, app.Get<ComboBox>("comboBox1").Text);
                    }
                    finally
                    {
                        // Runs even when an assertion fails, so reader2 is not left mounted for
                        // later tests.
                        Reader.Script("unmount.sh", "reader2");
                    }
                }
            });
        }
    }
}
