/*
 * Exports barcode data read from the device drive named in comboBox1, and builds the matching
 * database files on that drive. button5_Click chooses a dated, unused output name, then either
 * copies TARGET.TXT raw, hands off to ExportCsv_APKVer3quick, or calls exporttext. exporttext
 * drops records listed in DELETE.IDX/DELETE.DAT, which MS3_DB.exe decodes into a temporary
 * DELETE.csv, sorts the remaining lines into dataGridView2 and dataGridView4, and writes them as
 * Shift_JIS CSV. For the database, MD100DBMAKEBUN loads a CSV into dataGridView3, and
 * button25_Click rebuilds SYS_DB.IDX/SYS_DB.DAT from those rows through CSVCONVERTDB; in append
 * mode it first adds the decoded rows of the existing DB below them. The static picking count that
 * button25_Click sets limits which dataGridView3 rows CSVCONVERTDB uses as picking keys, so it has
 * to be set before the conversion runs.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MD100Manager.Properties;

namespace MD100Manager
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Turns the reader's TARGET.TXT into the CSV named in textBox1. It reads the deletion list
        /// first, then filters and routes each line into a grid, writes the grids out, and finally
        /// moves or clears files according to the DELETECSV, Datasiwake and TxtDeletecsvimport
        /// settings. A minimized window is treated as an automatic run, so every notice then goes
        /// to notifyIcon1 as a balloon tip instead of a dialog.
        /// </summary>
        private void exporttext()
        {
            string caption = "確認";
            // The minimized state is checked again at each notice below; this caption only feeds
            // the dialog variants.
            if (base.WindowState == FormWindowState.Minimized)
            {
                caption = "確認（自動出力）";
            }
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(this.comboBox1.Text + "\\TARGET.TXT");
            // An empty TARGET.TXT stops the export here, before the grids are cleared or any temp
            // file is touched, so the previous export's rows stay on screen.
            if (fileInfo.Length == 0L)
            {
                if (base.WindowState != FormWindowState.Minimized)
                {
                    CustomMessageBox.Show(this, "データが存在しないためCSV出力を中止しました。", caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                this.notifyIcon1.BalloonTipText = "データが存在しないためCSV自動出力を中止しました。";
                this.notifyIcon1.BalloonTipIcon = ToolTipIcon.Warning;
                this.notifyIcon1.ShowBalloonTip(2000);
                return;
            }
            else
            {
                string tempPath = System.IO.Path.GetTempPath();
                // All three grids are cleared so rows from an earlier export cannot leak into this
                // one. dataGridView1 only displays the deletion list; it is never written out.
                this.dataGridView1.Rows.Clear();
                this.dataGridView2.Rows.Clear();
                this.dataGridView4.Rows.Clear();
                string deleteIdxPath = "0";
                string deleteDatPath = "0";
                string tempIdxPath = "0";
                string tempDatPath = "0";
                // Set to 1 only by the FileNotFoundException handler below.
                int noDeleteFiles = 0;
                string deleteList = string.Empty;
                string[] fields = new string[0];
                string[] deleteNumbers = new string[0];
                // Goes from 0 to 1 on the first line of DELETE.csv, so exactly one header line is
                // skipped.
                int headerSkipped = 0;
                deleteIdxPath = this.comboBox1.Text + "DELETE.IDX";
                deleteDatPath = this.comboBox1.Text + "DELETE.DAT";
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // MS3_DB.exe is pointed at these copies in the temp folder, never at the files on
                // the device drive.
                tempIdxPath = tempPath + "DELETE.IDX";
                tempDatPath = tempPath + "DELETE.DAT";
                // The previous DELETE.csv and the temp copies are removed first, so the read below
                // and the _ERR.csv move only ever see what MS3_DB.exe wrote from this reader's files.
                System.IO.File.Delete(tempPath + "DELETE.csv");
                System.IO.File.Delete(tempIdxPath);
                System.IO.File.Delete(tempDatPath);
                try
                {
                    // noDeleteFiles becomes 1 if either DELETE file is missing. No deletion list is
                    // then read, deleteNumbers stays empty and every record is kept.
                    System.IO.File.Copy(deleteIdxPath, tempIdxPath, true);
                    // If the IDX copy already threw, this line is skipped and no DAT copy exists.
                    // The flag below then marks the list as absent either way.
                    System.IO.File.Copy(deleteDatPath, tempDatPath, true);
                    noDeleteFiles = 0;
                }
                catch (System.IO.FileNotFoundException)
                {
                    // Only a missing file is handled here. Any other copy error leaves this method
                    // through the exception.
                    noDeleteFiles = 1;
                }
                // MS3_DB.exe from the program's folder is passed the CSV path first and the
                // copied index second. The CSV is read below, so WaitForExit has to come before
                // that.
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = baseDirectory + "\\MS3_DB.exe";
                process.StartInfo.Arguments = string.Concat(new string[]
                {
                    "\"",
                    tempPath,
                    "DELETE.csv\" \"",
                    tempPath,
                    "DELETE.IDX\""
                });
                // The helper runs hidden and is started directly rather than through the shell, so
                // the window stays unchanged while WaitForExit blocks it.
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.EnableRaisingEvents = true;
                process.Start();
                process.WaitForExit();
                process.Close();
                // DELETE.csv is read only when both copies succeeded. MS3_DB.exe still runs when
                // they did not, and whatever it leaves in DELETE.csv can still be moved to
                // _ERR.csv later.
                if (noDeleteFiles != 1)
                {
                    System.IO.StreamReader deleteReader = new System.IO.StreamReader(tempPath + "DELETE.csv", System.Text.Encoding.Default);
                    while (deleteReader.Peek() >= 0)
                    {
                        string deleteLine = deleteReader.ReadLine();
                        // Quotes are stripped before the split, so "12" becomes 12. A comma inside
                        // a quoted field would still split that field in two.
                        deleteLine = deleteLine.Replace("\"", "");
                        fields = deleteLine.Split(new char[]
                        {
                            ','
                        });
                        if (headerSkipped <= 0)
                        {
                            headerSkipped = 1;
                        }
                        else
                        {
                            // The whole row goes to dataGridView1 for display; only its first
                            // column is used for matching.
                            this.dataGridView1.Rows.Add(fields);
                            // Numbers are joined with a trailing comma, so deleteNumbers ends with
                            // an empty element. A record number is never empty, so that element never
                            // matches.
                            deleteList = deleteList + fields[0] + ",";
                        }
                    }
                    // Example: rows with first columns 3 and 7 give deleteList "3,7,", which
                    // splits into "3", "7" and "". When no list was read, deleteNumbers stays the
                    // empty array from above.
                    deleteNumbers = deleteList.Split(new char[]
                    {
                        ','
                    });
                    deleteReader.Close();
                }
                int lineCount = 0;
                // Holds the field count after the trailing marker field is cut off. It is only
                // assigned, never read.
                int keptFieldCount = 0;
                try
                {
                    System.IO.StreamReader targetReader = new System.IO.StreamReader(this.comboBox1.Text + "\\TARGET.TXT", System.Text.Encoding.Default);
                    // recordNo is the 1-based record number and advances only on odd lines;
                    // lineCount counts every line.
                    int recordNo = 1;
                    int destination = 1;
                    // Both settings are read once, so a change made while the loop runs has no
                    // effect on this export.
                    int huyoucheck = Settings.Default.huyoucheck;
                    int datasiwake = Settings.Default.Datasiwake;
                    while (targetReader.Peek() >= 0)
                    {
                        lineCount++;
                        string targetLine = targetReader.ReadLine();
                        string numOutput = recordNo.ToString();
                        // csvBuf is split from the untrimmed line and is not updated by the
                        // trimming below. The routing check therefore still sees the marker even
                        // after it is removed from targetLine.
                        string[] csvBuf = targetLine.Split(new char[]
                        {
                            ','
                        });
                        if (huyoucheck > 0)
                        {
                            // The marker is looked for anywhere in the line, but the field that
                            // gets dropped is always the last one.
                            if (targetLine.Contains(",:s") || targetLine.Contains(",:n") || targetLine.Contains(",:y"))
                            {
                                // Example: "A,B,:s" splits into three fields, two are kept, and
                                // targetLine becomes "A,B".
                                keptFieldCount = csvBuf.Length - 1;
                                targetLine = string.Join(",", csvBuf, 0, keptFieldCount);
                            }
                        }
                        if (datasiwake == 1)
                        {
                            // Only an exact last field counts. ":s" sets destination 3, ":n" sets
                            // 2, and ":y" or anything else sets 1. destination is recomputed for
                            // every line, even lines, so each line is routed by its own last
                            // field.
                            if (csvBuf[csvBuf.Length - 1] == ":s")
                            {
                                // No grid takes destination 3, so these lines are left out of both
                                // output files.
                                destination = 3;
                            }
                            else if (csvBuf[csvBuf.Length - 1] == ":y")
                            {
                                destination = 1;
                            }
                            else if (csvBuf[csvBuf.Length - 1] == ":n")
                            {
                                destination = 2;
                            }
                            else
                            {
                                destination = 1;
                            }
                        }
                        // Odd lines are records, numbered from 1 by recordNo. A record is dropped
                        // when its number appears in the first column of DELETE.csv. The match is on
                        // exact text, so "7" matches record 7 but "07" would not. Even lines are
                        // never checked against that list.
                        if (lineCount % 2 == 1 && -1 == System.Array.IndexOf<string>(deleteNumbers, numOutput))
                        {
                            // With Datasiwake 0, destination keeps its starting value and every
                            // kept line goes to dataGridView2, the main output.
                            if (datasiwake == 0 || destination == 1)
                            {
                                this.dataGridView2.Rows.Add(new object[]
                                {
                                    targetLine
                                });
                            }
                            else if (destination == 2)
                            {
                                // dataGridView4 feeds the _NoData.csv file written later.
                                this.dataGridView4.Rows.Add(new object[]
                                {
                                    targetLine
                                });
                            }
                            recordNo++;
                        }
                        else if (lineCount % 2 == 1 && -1 != System.Array.IndexOf<string>(deleteNumbers, numOutput))
                        {
                            recordNo++;
                        }
                        else
                        {
                            try
                            {
                                // Even lines are kept only if they have at least two characters
                                // and the second one is not whitespace. A shorter line makes
                                // Substring throw, and the empty catch drops that line silently.
                                string secondChar = targetLine.Substring(1, 1);
                                if (!string.IsNullOrEmpty(secondChar))
                                {
                                    if (!string.IsNullOrWhiteSpace(secondChar))
                                    {
                                        // Routing uses the same destination rule as the odd lines.
                                        if (datasiwake == 0 || destination == 1)
                                        {
                                            this.dataGridView2.Rows.Add(new object[]
                                            {
                                                targetLine
                                            });
                                        }
                                        else if (destination == 2)
                                        {
                                            this.dataGridView4.Rows.Add(new object[]
                                            {
                                                targetLine
                                            });
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // The reader is closed only on this path. The catch below returns without
                    // closing it.
                    targetReader.Close();
                }
                catch
                {
                    // Any exception while reading TARGET.TXT or filling the grids ends up here,
                    // not only a missing file, and the export stops before anything is written.
                    CustomMessageBox.Show(this, "ファイルが見つかりません。", "MD100Manager");
                    return;
                }
                try
                {
                    // The output file is overwritten in Shift_JIS regardless of the encoding
                    // DELETE.csv and TARGET.TXT were read with (the system default).
                    using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(this.textBox1.Text, false, System.Text.Encoding.GetEncoding("shift_jis")))
                    {
                        int rowCount = this.dataGridView2.Rows.Count;
                        int rowNo = 1;
                        int setDataNo = Settings.Default.SetDataNo;
                        // When the grid offers a blank row for new entries, that row is counted in
                        // Rows.Count and is excluded here.
                        if (this.dataGridView2.AllowUserToAddRows)
                        {
                            rowCount--;
                        }
                        for (int i = 0; i < rowCount; i++)
                        {
                            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                            for (int j = 0; j < this.dataGridView2.Columns.Count; j++)
                            {
                                // The cell values of each grid row are joined with commas into one
                                // output line.
                                list.Add(this.dataGridView2[j, i].Value.ToString());
                            }
                            string[] cells = list.ToArray();
                            if (setDataNo == 0)
                            {
                                streamWriter.WriteLine(string.Join(",", cells));
                            }
                            else
                            {
                                // With SetDataNo on, a running number starting at 1 is put in
                                // front. Example: the second kept row "A,B" is written as "2,A,B".
                                streamWriter.WriteLine(rowNo.ToString() + "," + string.Join(",", cells));
                                rowNo++;
                            }
                        }
                        streamWriter.Close();
                    }
                }
                catch
                {
                    // Any exception in the writing block shows this message, not only a sharing
                    // conflict, and ends the export before the reader's data is cleared.
                    CustomMessageBox.Show(this, "別のプロセスで使用中のため、\n書き込みできませんでした。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                int deleteCsv = Settings.Default.DELETECSV;
                // With DELETECSV on, the decoded deletion list is kept next to the output file
                // instead of staying in the temp folder.
                if (deleteCsv > 0)
                {
                    string deleteCsvPath = tempPath + "DELETE.csv";
                    if (System.IO.File.Exists(deleteCsvPath))
                    {
                        // Example: "out_0.csv" becomes "out_0_ERR.csv". Any older file of that
                        // name is deleted first so that File.Move can succeed.
                        string destFileName = this.textBox1.Text.Replace(".csv", "_ERR.csv");
                        System.IO.File.Delete(destFileName);
                        System.IO.File.Move(deleteCsvPath, destFileName);
                    }
                }
                if (Settings.Default.Datasiwake == 1)
                {
                    // Rows routed to dataGridView4 go to a sibling file named by the same ".csv"
                    // replacement, for example "out_0_NoData.csv". It is written with the same
                    // numbering rule as the main file.
                    string noDataPath = this.textBox1.Text.Replace(".csv", "_NoData.csv");
                    System.IO.File.Delete(noDataPath);
                    try
                    {
                        using (System.IO.StreamWriter noDataWriter = new System.IO.StreamWriter(noDataPath, false, System.Text.Encoding.GetEncoding("shift_jis")))
                        {
                            int rowCount = this.dataGridView4.Rows.Count;
                            int rowNo = 1;
                            int setDataNo = Settings.Default.SetDataNo;
                            if (this.dataGridView4.AllowUserToAddRows)
                            {
                                rowCount--;
                            }
                            for (int i = 0; i < rowCount; i++)
                            {
                                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                                for (int j = 0; j < this.dataGridView4.Columns.Count; j++)
                                {
                                    list.Add(this.dataGridView4[j, i].Value.ToString());
                                }
                                string[] cells = list.ToArray();
                                if (setDataNo == 0)
                                {
                                    noDataWriter.WriteLine(string.Join(",", cells));
                                }
                                else
                                {
                                    noDataWriter.WriteLine(rowNo.ToString() + "," + string.Join(",", cells));
                                    rowNo++;
                                }
                            }
                            noDataWriter.Close();
                        }
                    }
                    catch
                    {
                        CustomMessageBox.Show(this, "別のプロセスで使用中のため、\n書き込みできませんでした。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                }
                int txtDeletecsvimport = Settings.Default.TxtDeletecsvimport;
                // Reader data is cleared only when the output file exists after the writes, so a
                // failed export never clears the source.
                if (txtDeletecsvimport == 1 && System.IO.File.Exists(this.textBox1.Text))
                {
                    // The index and data files are deleted together with TARGET.TXT, and
                    // TARGET.TXT is then recreated below.
                    System.IO.File.Delete(this.comboBox1.Text + "\\TARGET.TXT");
                    System.IO.File.Delete(this.comboBox1.Text + "\\DELETE.dat");
                    System.IO.File.Delete(this.comboBox1.Text + "\\DELETE.idx");
                    System.IO.File.Delete(this.comboBox1.Text + "\\READDATA.dat");
                    System.IO.File.Delete(this.comboBox1.Text + "\\READDATA.idx");
                    // An empty TARGET.TXT is recreated; disposing the stream at once closes its
                    // handle. The next export then stops at the length check above.
                    using (System.IO.File.Create(this.comboBox1.Text + "\\TARGET.TXT")) { }
                }
                else if (txtDeletecsvimport == 1)
                {
                    // This path returns early in both window states, so the completion notice
                    // below is not shown.
                    if (base.WindowState != FormWindowState.Minimized)
                    {
                        CustomMessageBox.Show(this, "データが出力されなかったため本体のデータを削除していません。", caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                    this.notifyIcon1.BalloonTipText = "データが出力されなかったため本体のデータを削除していません。";
                    this.notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
                    this.notifyIcon1.ShowBalloonTip(2000);
                    return;
                }
                if (base.WindowState != FormWindowState.Minimized)
                {
                    // The existence check is repeated so the notice says whether reader data was
                    // cleared.
                    if (txtDeletecsvimport == 1 && System.IO.File.Exists(this.textBox1.Text))
                    {
                        CustomMessageBox.Show(this, "出力が完了しました。\n\n※読み取り済みバーコードデータを削除しました。", caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        CustomMessageBox.Show(this, "出力が完了しました。", caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                else
                {
                    if (txtDeletecsvimport == 1 && System.IO.File.Exists(this.textBox1.Text))
                    {
                        this.notifyIcon1.BalloonTipText = "自動出力が完了しました。\n※読み取り済みバーコードデータを削除しました。";
                    }
                    else
                    {
                        this.notifyIcon1.BalloonTipText = "自動出力が完了しました。";
                    }
                    this.notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
                    this.notifyIcon1.ShowBalloonTip(2000);
                }
            }
        }

        /// <summary>
        /// Export button. It requires a connected device, an existing drive folder and a non-empty
        /// output path, and tells the user which of these is missing.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            if (GetConnectState())
            {
                if (System.IO.Directory.Exists(this.comboBox1.Text + "\\"))
                {
                    if (this.textBox1.Text != "")
                    {
                        // The entered path is restored at the end, so each click numbers its file
                        // from the same base name.
                        string originalText = this.textBox1.Text;
                        string basePath = this.textBox1.Text;
                        int length = basePath.Length;
                        // The last four characters are cut off as the extension. Example:
                        // "C:\out\data.csv" gives base "C:\out\data".
                        basePath = basePath.Substring(0, length - 4);
                        System.DateTime today = System.DateTime.Today;
                        // The date part is "yyyyMMdd" whatever the current culture's format.
                        string date = today.ToString("yyyyMMdd");
                        int number = 0;
                        while (true)
                        {
                            // Counts up from 0 until a file name is free. Example: if
                            // "C:\out\data" + date + "_0.csv" exists, the export goes to "_1.csv".
                            if (System.IO.File.Exists(basePath + date + "_" + number.ToString() + ".csv"))
                            {
                                number++;
                            }
                            else
                            {
                                this.textBox1.ResetText();
                                this.textBox1.Text = basePath + date + "_" + number.ToString() + ".csv";
                                break;
                            }
                        }
                        // Disposing at the end of this block closes the progress form whatever
                        // export branch ran.
                        using (ProgressForm progressForm = new ProgressForm())
                        {
                            // Centers the progress form over this form. Example: a width of 800
                            // and a progress width of 300 give Left = form Left + 250.
                            progressForm.Left = base.Left + (base.Width - progressForm.Width) / 2;
                            progressForm.Top = base.Top + (base.Height - progressForm.Height) / 2;
                            progressForm.Show();
                            progressForm.Refresh();
                            // The presence of DELETE.TXT or TARGET.BIN on the reader selects the
                            // other export paths. Without them, exporttext handles the
                            // DELETE.IDX/DAT format.
                            if (System.IO.File.Exists(this.comboBox1.Text + "DELETE.TXT") || System.IO.File.Exists(this.comboBox1.Text + "TARGET.BIN"))
                            {
                                // Holding Alt while clicking, with an MS3690 connected, offers a
                                // raw copy of TARGET.TXT that ignores deletions, routing and
                                // output options.
                                if (IsConnectMS3690() && Control.ModifierKeys == Keys.Alt)
                                {
                                    DialogResult dialogResult = CustomMessageBox.Show(this, "読み取りデータを次の情報を無視して出力しますか？\n\n  ・本体で指示したデータの削除予約\n  ・出力形式（※１つのファイルに出力します）\n  ・出力オプション\n", "読み取りデータ出力", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        // TopMost is raised only while the copy runs, so the
                                        // completion dialog afterwards is not hidden behind the
                                        // progress form.
                                        progressForm.TopMost = true;
                                        this.CopyFile(this.comboBox1.Text + "\\TARGET.TXT", this.textBox1.Text);
                                        progressForm.TopMost = false;
                                        CustomMessageBox.Show(this, "出力が完了しました。", "読み取りデータ出力", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    }
                                }
                                else
                                {
                                    this.ExportCsv_APKVer3quick();
                                }
                            }
                            else
                            {
                                this.exporttext();
                            }
                        }
                        // Putting the base path back also keeps the dated name out of textBox1,
                        // which exporttext and the other exports read as the target path.
                        this.textBox1.Text = originalText;
                    }
                    else
                    {
                        CustomMessageBox.Show(this, "保存先を指定してください。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                else
                {
                    CustomMessageBox.Show(this, "指定されたドライブが見つかりません。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            else
            {
                CustomMessageBox.Show(this, "本体を接続してください。", "読み取りデータ出力", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            // Drive information is refreshed on every path, including the failure messages.
            this.UpdateDriveInfo();
        }

        /// <summary>
        /// Opens the folder of the current output path in the shell; a missing folder gives a
        /// warning instead.
        /// </summary>
        private void 保存先を開くToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string directoryName = System.IO.Path.GetDirectoryName(this.textBox1.Text);
            if (System.IO.Directory.Exists(directoryName))
            {
                System.Diagnostics.Process.Start(directoryName);
                return;
            }
            CustomMessageBox.Show(this, "指定されたフォルダが見つかりません。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Shows Form2 as a modal dialog owned by this form.
        /// </summary>
        private void button6_Click_1(object sender, EventArgs e)
        {
            using (Form2 form = new Form2())
            {
                form.ShowDialog(this);
                form.Dispose();
            }
        }

        /// <summary>
        /// Shows Form3 as a modal dialog owned by this form.
        /// </summary>
        private void openform3()
        {
            using (Form3 form = new Form3())
            {
                form.ShowDialog(this);
                form.Dispose();
            }
        }

        private void mD100ドライブを開くToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Any exception from starting the drive path, not only a missing drive, is
                // reported as "connect the device".
                System.Diagnostics.Process.Start(this.comboBox1.Text);
            }
            catch
            {
                CustomMessageBox.Show(this, "本体を接続してください。", "接続ドライブを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Drop handler for the CSV source area. Only when myFile.checkFileType accepts the first
        /// path are the grid reloaded and the key column reset.
        /// </summary>
        private void pictureBox3_DragDrop(object sender, DragEventArgs e)
        {
            string filePath = this.myFile.returnfilePath(e, 0);
            if (this.myFile.checkFileType(filePath))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // With several files dropped, each one overwrites textBox3, so the last path ends
                // up as the source.
                foreach (string file in files)
                {
                    this.textBox3.Text = file;
                }
                this.MD100DBMAKEBUN(1);
                int column = 1;
                // The key column is reset to 1 and saved, so it persists across runs and
                // numericUpDown5 matches the stored value.
                Settings.Default["readcsvretu"] = column;
                Settings.Default.Save();
                this.numericUpDown5.Value = column;
                return;
            }
            CustomMessageBox.Show(this, "CSVファイルを指定してください。", "作成元ファイル指定", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void pictureBox3_DragEnter(object sender, DragEventArgs e)
        {
            // The drop is allowed or refused up front, based on myFile.isDropedFileAccessible.
            if (this.myFile.isDropedFileAccessible(e))
            {
                e.Effect = DragDropEffects.All;
                return;
            }
            e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Picks a source CSV, starting at the desktop. Cancel changes nothing. OK stores the path,
        /// resets the saved key column to 1 and reloads dataGridView3.
        /// </summary>
        private void button24_Click_1(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.FileName = "";
            openFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            openFileDialog.Filter = "CSVファイル(*.csv)|*.csv";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "開くファイルを選択してください";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                this.textBox3.Text = openFileDialog.FileName;
                int column = 1;
                Settings.Default["readcsvretu"] = column;
                Settings.Default.Save();
                this.numericUpDown5.Value = column;
                this.MD100DBMAKEBUN(1);
            }
        }

        /// <summary>
        /// CSV読み込み（モード0）、または読み込んで照合DBを作成（変換して保存）
        /// </summary>
        private void button29_Click(object sender, EventArgs e)
        {
            // 変換して保存ではキー列のボックスが隠れているので、変換設定のキー列を使う
            int column = Settings.Default.readcsvretu;
            // This call resets readcsvretu to 1, which is why the value was saved beforehand.
            this.button24_Click_1(sender, e);
            if (Settings.Default.CSVDBCONVERTMode != 0)
            {
                // In conversion mode the saved key column is written back over the reset, both in
                // the settings and in numericUpDown5.
                Settings.Default["readcsvretu"] = column;
                Settings.Default.Save();
                this.numericUpDown5.Value = column;
                if (this.button25.Enabled)
                {
                    // The conversion runs only if button25 is enabled; MD100DBMAKEBUN enables it
                    // only after a successful load while connected.
                    this.button25_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// textBox3のCSVをdataGridView3へ読み込む（i_StartLine行目から）
        /// </summary>
        private void MD100DBMAKEBUN(int i_StartLine)
        {
            // The encoding radio button decides how the source CSV is decoded; CSVCONVERTDB uses
            // the same choice later for the DB bytes.
            System.Text.Encoding encoding = this.rdbShiftJIS.Checked ? System.Text.Encoding.GetEncoding("Shift_JIS") : System.Text.Encoding.UTF8;
            this.dataGridView3.Rows.Clear();
            this.dataGridView3.Columns.Clear();
            try
            {
                using (Microsoft.VisualBasic.FileIO.TextFieldParser textFieldParser = new Microsoft.VisualBasic.FileIO.TextFieldParser(this.textBox3.Text, encoding))
                {
                    textFieldParser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                    textFieldParser.SetDelimiters(new string[] { "," });
                    textFieldParser.TrimWhiteSpace = false;
                    string[] titles = new string[0];
                    int line = 0;
                    while (!textFieldParser.EndOfData)
                    {
                        string[] fields = textFieldParser.ReadFields();
                        line++;
                        // Lines are counted as parsed records from ReadFields, so a quoted field
                        // spanning several physical lines counts once.
                        if (line < i_StartLine)
                        {
                            continue;
                        }
                        // 1行目が項目名のときは列名にする
                        if (line == i_StartLine && this.checkBox1.Checked)
                        {
                            titles = fields;
                            continue;
                        }
                        // Columns are added as wider rows appear. A shorter row leaves its
                        // trailing cells null, and CSVCONVERTDB stops each record at the first
                        // null cell.
                        while (this.dataGridView3.Columns.Count < fields.Length)
                        {
                            int col = this.dataGridView3.Columns.Count;
                            // Example: titles ["Code","Name"] and a row of 3 fields give the
                            // headers "Code", "Name" and "3". Every column's name is its 1-based
                            // index.
                            string title = (col < titles.Length) ? titles[col] : (col + 1).ToString();
                            this.dataGridView3.Columns.Add((col + 1).ToString(), title);
                            this.dataGridView3.Columns[col].SortMode = DataGridViewColumnSortMode.NotSortable;
                        }
                        this.dataGridView3.Rows.Add(fields);
                    }
                }
                // The key-column controls are enabled only after a successful load; button25
                // additionally needs a connected device.
                this.numericUpDown5.Enabled = true;
                this.label49.Enabled = true;
                if (GetConnectState())
                {
                    this.button25.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(this, "CSVファイルの読み込みに失敗しました。\n\n" + ex.Message, "作成元ファイル指定", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // The path is cleared on failure, but the rows loaded before the error stay in the
                // grid.
                this.textBox3.Text = "";
            }
        }

        /// <summary>
        /// dataGridView3の行を照合DB（SYS_DB.IDX/SYS_DB.DAT）へ書き出す。
        /// IDXは1レコード6バイト（DAT内の位置uint32、長さuint16）。
        /// checkBox3がオンのときはピッキング照合用データ（MATCH.BIN/MATCH.CSV/MTCLSN.DAT）も作成する。
        /// </summary>
        private void CSVCONVERTDB()
        {
            // Records are encoded in the selected encoding. UTF-8 is used without a byte order
            // mark.
            System.Text.Encoding encoding = this.rdbShiftJIS.Checked ? System.Text.Encoding.GetEncoding("Shift_JIS") : new System.Text.UTF8Encoding(false);
            try
            {
                // Both files are created fresh, so every run replaces the whole DB with the grid's
                // current rows.
                using (System.IO.FileStream dat = new System.IO.FileStream(this.comboBox1.Text + "SYS_DB.DAT", System.IO.FileMode.Create))
                {
                    using (System.IO.FileStream idx = new System.IO.FileStream(this.comboBox1.Text + "SYS_DB.IDX", System.IO.FileMode.Create))
                    {
                        foreach (DataGridViewRow row in this.dataGridView3.Rows)
                        {
                            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                            foreach (DataGridViewCell cell in row.Cells)
                            {
                                // A row's fields end at its first null cell, so the cells after a
                                // gap are not written.
                                if (cell.Value == null)
                                {
                                    break;
                                }
                                list.Add(this.EncloseDoubleQuotesIfNeed(cell.Value.ToString()));
                            }
                            // Each record is its fields joined by commas with CRLF at the end.
                            byte[] record = encoding.GetBytes(string.Join(",", list.ToArray()) + "\r\n");
                            // The offset is taken before the data is written. Example: a first
                            // record "A,B\r\n" writes offset 0 and length 5, and the next record
                            // starts at 5. BitConverter uses the machine's byte order.
                            idx.Write(BitConverter.GetBytes((uint)dat.Position), 0, 4);
                            idx.Write(BitConverter.GetBytes((ushort)record.Length), 0, 2);
                            dat.Write(record, 0, record.Length);
                        }
                    }
                }

                if (this.checkBox3.Checked)
                {
                    // Append is used only when checkBox2 is on and both MATCH files already exist;
                    // otherwise the match data is rebuilt from scratch.
                    bool append = this.checkBox2.Checked && this.IsExistMatchDBFiles();
                    this.HashInit(append);
                    // numericUpDown5 is 1-based and the grid column index is 0-based.
                    int column = (int)this.numericUpDown5.Value - 1;
                    System.Collections.Generic.List<string> keys = new System.Collections.Generic.List<string>();
                    // Only the first GetPickingDataAddNum rows give keys. In append mode,
                    // button25_Click sets that count to the CSV rows loaded before the old DB rows
                    // were added, so only new keys are registered.
                    for (int i = 0; i < Form1.GetPickingDataAddNum() && i < this.dataGridView3.Rows.Count; i++)
                    {
                        keys.Add(Convert.ToString(this.dataGridView3[column, i].Value));
                    }
                    // In append mode the stream starts at the current end of MATCH.CSV, so the
                    // recorded positions carry on after the existing keys.
                    using (System.IO.FileStream csv = new System.IO.FileStream(this.comboBox1.Text + "MATCH.CSV", append ? System.IO.FileMode.Append : System.IO.FileMode.Create))
                    {
                        foreach (string key in keys)
                        {
                            // Empty keys are neither written to MATCH.CSV nor registered.
                            if (key == "")
                            {
                                continue;
                            }
                            // Each key's byte offset in MATCH.CSV is recorded before the key is
                            // written and passed to HashAdd.
                            int position = (int)csv.Position;
                            byte[] bytes = encoding.GetBytes(key + "\r\n");
                            csv.Write(bytes, 0, bytes.Length);
                            // A nonzero result stops registration, and the outer catch reports it.
                            // By then SYS_DB and part of MATCH.CSV have already been written.
                            int ret = this.HashAdd(key, encoding, position);
                            if (ret != 0)
                            {
                                throw new Exception("ピッキング照合用データを登録できません（" + ret.ToString() + "）");
                            }
                        }
                    }
                    // One buffer of MATCH_REC_SIZE bytes is reused for every node. MATCH.BIN holds
                    // MAX_MATCH_NODE_NUM such blocks in array order.
                    byte[] node = new byte[MATCH_REC_SIZE];
                    using (System.IO.FileStream bin = new System.IO.FileStream(this.comboBox1.Text + "MATCH.BIN", System.IO.FileMode.Create))
                    {
                        for (int i = 0; i < MAX_MATCH_NODE_NUM; i++)
                        {
                            // The buffer is pinned so that Marshal.StructureToPtr can copy the
                            // node's layout into it; it is released before the write.
                            GCHandle gch = GCHandle.Alloc(node, GCHandleType.Pinned);
                            Marshal.StructureToPtr(Form1.sta_Match_s[i], gch.AddrOfPinnedObject(), false);
                            gch.Free();
                            bin.Write(node, 0, node.Length);
                        }
                    }
                    // MTCLSN.DAT is written as zero bytes, as many as
                    // i_NextNotUseCollisionNodeNo_s exceeds MAX_MATCH_HASH_NUM.
                    System.IO.File.WriteAllBytes(this.comboBox1.Text + "MTCLSN.DAT", new byte[Form1.i_NextNotUseCollisionNodeNo_s - MAX_MATCH_HASH_NUM]);
                }
                CustomMessageBox.Show(this, "照合DBを作成しました。", "照合DB作成", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(this, "照合DBの作成に失敗しました。\n\n" + ex.Message, "照合DB作成", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// The collation DB counts as present only when both SYS_DB.IDX and SYS_DB.DAT exist on the
        /// drive.
        /// </summary>
        private bool IsExistCollationDBFiles()
        {
            return System.IO.File.Exists(this.comboBox1.Text + "SYS_DB.IDX") && System.IO.File.Exists(this.comboBox1.Text + "SYS_DB.DAT");
        }

        /// <summary>
        /// Append mode for the match data requires both MATCH.BIN and MATCH.CSV.
        /// </summary>
        private bool IsExistMatchDBFiles()
        {
            return System.IO.File.Exists(this.comboBox1.Text + "MATCH.BIN") && System.IO.File.Exists(this.comboBox1.Text + "MATCH.CSV");
        }

        /// <summary>
        /// Static, so the count is shared across instances and read by CSVCONVERTDB through
        /// GetPickingDataAddNum.
        /// </summary>
        public static void SetPickingDataAddNum(int i_AddNum)
        {
            Form1.i_AddPickingDataNum_s = i_AddNum;
        }

        public static int GetPickingDataAddNum()
        {
            return Form1.i_AddPickingDataNum_s;
        }

        /// <summary>
        /// Makes line index 8 of MYSETUP.TXT on the drive match the DB encoding. It rewrites the
        /// file into the temp folder and copies it back only if that line changed. Any exception,
        /// including one from a line shorter than two characters, is swallowed, and the original is
        /// then left unchanged.
        /// </summary>
        private void UpdateMySetupTxtDBEncode()
        {
            try
            {
                string sourceFileName = this.comboBox1.Text + "MYSETUP.TXT";
                string tempPath = System.IO.Path.GetTempPath();
                string path = tempPath + "MYSETUP.TXT";
                bool changed = false;
                using (System.IO.StreamReader streamReader = new System.IO.StreamReader(sourceFileName))
                {
                    using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(path, false))
                    {
                        int lineIndex = 0;
                        while (streamReader.Peek() >= 0)
                        {
                            string line = streamReader.ReadLine();
                            if (lineIndex == 8)
                            {
                                string dbEncode = System.Convert.ToString(this.GetDBEncode());
                                // Only the second character of that line is compared and replaced,
                                // using the first character of GetDBEncode's value as text.
                                // Example: line "X0ABC" with value 1 becomes "X1ABC".
                                if (line[1] != dbEncode[0])
                                {
                                    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(line);
                                    stringBuilder[1] = dbEncode[0];
                                    line = stringBuilder.ToString();
                                    changed = true;
                                }
                            }
                            streamWriter.WriteLine(line);
                            lineIndex++;
                        }
                    }
                }
                if (changed)
                {
                    System.IO.File.Copy(path, sourceFileName, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the collation DB from dataGridView3, either by appending to the existing SYS_DB
        /// or by replacing it, after the user confirms. It also updates the controls that depend on
        /// the DB and recreates an empty DBCREATE.TXT.
        /// </summary>
        private void button25_Click(object sender, EventArgs e)
        {
            int firstIndex = 0;
            int lastIndex = 0;
            // The row count is stored before any old DB rows are added below, which keeps
            // picking-key registration to the newly loaded rows.
            Form1.SetPickingDataAddNum(this.dataGridView3.RowCount);
            using (ProgressForm progressForm = new ProgressForm())
            {
                if (this.checkBox2.Checked)
                {
                    if (CustomMessageBox.Show(this, "既存照合DBに追加登録をします。\nよろしいですか？", "照合DB作成", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        progressForm.Left = base.Left + (base.Width - progressForm.Width) / 2;
                        progressForm.Top = base.Top + (base.Height - progressForm.Height) / 2;
                        progressForm.Show();
                        progressForm.Refresh();
                        // Rows from this index on are the old DB rows; they are removed again
                        // after the rebuild.
                        firstIndex = this.dataGridView3.RowCount;
                        Microsoft.VisualBasic.FileIO.TextFieldParser textFieldParser = null;
                        try
                        {
                            string idxPath = "0";
                            string datPath = "0";
                            string tempIdxPath = "0";
                            string tempDatPath = "0";
                            idxPath = this.comboBox1.Text + "SYS_DB.IDX";
                            datPath = this.comboBox1.Text + "SYS_DB.DAT";
                            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                            string tempPath = System.IO.Path.GetTempPath();
                            tempIdxPath = tempPath + "SYS_DB.IDX";
                            tempDatPath = tempPath + "SYS_DB.DAT";
                            // Earlier temp output is removed so that SYS_DB.csv can only come from
                            // this run of MS3_DB.exe.
                            System.IO.File.Delete(tempPath + "SYS_DB.csv");
                            System.IO.File.Delete(tempPath + "SYS_DB.IDX");
                            System.IO.File.Delete(tempPath + "SYS_DB.DAT");
                            try
                            {
                                // A missing DB file is ignored. The read below then fails if
                                // MS3_DB.exe wrote no SYS_DB.csv, and the catch reports it.
                                System.IO.File.Copy(idxPath, tempIdxPath, true);
                                System.IO.File.Copy(datPath, tempDatPath, true);
                            }
                            catch (System.IO.FileNotFoundException)
                            {
                            }
                            System.Diagnostics.Process process = new System.Diagnostics.Process();
                            process.StartInfo.FileName = baseDirectory + "\\MS3_DB.exe";
                            process.StartInfo.Arguments = string.Concat(new string[]
                            {
                                "\"",
                                tempPath,
                                "SYS_DB.csv\" \"",
                                tempPath,
                                "SYS_DB.IDX\""
                            });
                            process.StartInfo.CreateNoWindow = true;
                            process.StartInfo.UseShellExecute = false;
                            process.EnableRaisingEvents = true;
                            process.Start();
                            process.WaitForExit();
                            process.Close();
                            // Repainting of the grid is suspended during the bulk add;
                            // EndControlUpdate below resumes it on both the success and the
                            // failure path.
                            Form1.BeginControlUpdate(this.dataGridView3);
                            if (this.rdbShiftJIS.Checked)
                            {
                                textFieldParser = new Microsoft.VisualBasic.FileIO.TextFieldParser(tempPath + "SYS_DB.csv", System.Text.Encoding.GetEncoding("Shift_JIS"));
                            }
                            else
                            {
                                textFieldParser = new Microsoft.VisualBasic.FileIO.TextFieldParser(tempPath + "SYS_DB.csv", System.Text.Encoding.UTF8);
                            }
                            textFieldParser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                            textFieldParser.SetDelimiters(new string[]
                            {
                                ","
                            });
                            textFieldParser.TrimWhiteSpace = false;
                            int lineCount = 0;
                            while (!textFieldParser.EndOfData)
                            {
                                string[] fields = textFieldParser.ReadFields();
                                // The first line of SYS_DB.csv is skipped as a header.
                                if (lineCount > 0)
                                {
                                    this.dataGridView3.Rows.Add(fields);
                                }
                                lineCount++;
                            }
                            textFieldParser.Close();
                            // The whole DB is rewritten from the new rows plus the decoded old
                            // rows. Example: 10 loaded rows and 50 old rows give a 60-record DB.
                            this.CSVCONVERTDB();
                        }
                        catch (Exception ex)
                        {
                            // The existing DB could not be read: it is left as it is, not rebuilt
                            // from the CSV rows alone.
                            textFieldParser?.Close();
                            CustomMessageBox.Show(this, "既存照合DBの読み込みに失敗しました。\n\n" + ex.Message, "照合DB作成", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        // Old rows are removed from the end back to firstIndex so that the indices
                        // stay valid. In the example above, rows 59 down to 10 go and the grid
                        // again shows only the loaded CSV.
                        lastIndex = this.dataGridView3.RowCount - 1;
                        for (int i = lastIndex; i >= firstIndex; i--)
                        {
                            this.dataGridView3.Rows.RemoveAt(i);
                        }
                        Form1.EndControlUpdate(this.dataGridView3);
                        this.dataGridView3.Refresh();
                    }
                    else
                    {
                        CustomMessageBox.Show(this, "キャンセルしました。\n\n※追加登録でなく新規作成するときは「既存照合DBに追記する」のチェックを外します。", "照合DB作成", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                else
                {
                    // Encodings are coded 0 for Shift-JIS and 1 for UTF-8, matching the radio
                    // button and the names shown in the message.
                    int readingEncode = this.GetReadingEncode();
                    int newEncode = this.rdbShiftJIS.Checked ? 0 : 1;
                    string message;
                    if (readingEncode == newEncode)
                    {
                        message = "既存照合DBを削除し新規作成します。\n\nよろしいですか？";
                    }
                    else
                    {
                        string readingName = (readingEncode == 0) ? "Shift-JIS" : "UTF-8";
                        string newName = (newEncode == 0) ? "Shift-JIS" : "UTF-8";
                        message = $"既存照合DBを削除し新規作成します。\n新規作成する照合DBの文字エンコード「{newName}」は、読み取りの文字エンコード「{readingName}」と異なるため、DB照合／参照を正常に行えません。\n\nよろしいですか？";
                    }
                    DialogResult dialogResult = CustomMessageBox.Show(this, message, "照合DB作成", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (dialogResult == DialogResult.Yes)
                    {
                        progressForm.Left = base.Left + (base.Width - progressForm.Width) / 2;
                        progressForm.Top = base.Top + (base.Height - progressForm.Height) / 2;
                        progressForm.Show();
                        progressForm.Refresh();
                        // CSVCONVERTDB shows its own success or failure message and does not
                        // throw, so the encoding steps below run in either case.
                        this.CSVCONVERTDB();
                        try
                        {
                            // The chosen encoding is stored, written to DBENC.TXT as text, and
                            // then copied into MYSETUP.TXT; any error in these steps is swallowed.
                            this.SetDBEncode(this.rdbShiftJIS.Checked ? 0 : 1);
                            string sourceFileName = this.comboBox1.Text + "\\DBENC.TXT";
                            System.IO.File.Delete(sourceFileName);
                            System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(sourceFileName, false, System.Text.Encoding.GetEncoding("Shift_JIS"));
                            streamWriter.Write(System.Convert.ToString(this.GetDBEncode()));
                            streamWriter.Close();
                            this.UpdateMySetupTxtDBEncode();
                        }
                        catch { }
                    }
                    else
                    {
                        if (readingEncode == newEncode)
                        {
                            CustomMessageBox.Show(this, "キャンセルしました。\n\n※新規作成でなく追加登録するときは「既存照合DBに追記する」にチェックを入れます。", "照合DB作成", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        else
                        {
                            CustomMessageBox.Show(this, "キャンセルしました。\n\n※新規作成でなく追加登録するときは「既存照合DBに追記する」にチェックを入れます。\n\n※DB照合／参照を正常に行うには読み取りと同じ文字エンコードで照合DBを作成してください。", "照合DB作成", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                }
                // Append mode and button34 are available only while both SYS_DB files exist; when
                // they are missing, the append check is also cleared.
                if (!this.IsExistCollationDBFiles())
                {
                    this.checkBox2.Enabled = false;
                    this.checkBox2.Checked = false;
                    this.button34.Enabled = false;
                }
                else
                {
                    this.checkBox2.Enabled = true;
                    this.button34.Enabled = true;
                }
                try
                {
                    // DBCREATE.TXT is recreated as an empty file on every path through this
                    // method, including cancellation.
                    string path = this.comboBox1.Text + "\\DBCREATE.TXT";
                    System.IO.File.Delete(path);
                    using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(path, false, System.Text.Encoding.GetEncoding("Shift_JIS")))
                    {
                        streamWriter.Close();
                    }
                }
                catch { }
            }
            this.UpdateDriveInfo();
        }

        /// <summary>
        /// Sends message 11 with a wParam of 0 to the control's window handle. It is used before
        /// bulk row adds and paired with EndControlUpdate.
        /// </summary>
        public static void BeginControlUpdate(Control control)
        {
            Form1.SendMessage(new HandleRef(control, control.Handle), 11, IntPtr.Zero, IntPtr.Zero);
        }

        public static void EndControlUpdate(Control control)
        {
            // The same message with a wParam of 1 is sent; Invalidate then repaints what changed
            // while the first call was in effect.
            Form1.SendMessage(new HandleRef(control, control.Handle), 11, new IntPtr(1), IntPtr.Zero);
            control.Invalidate();
        }
    }
}
