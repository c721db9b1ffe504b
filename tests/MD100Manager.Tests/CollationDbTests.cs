/*
 * Drives the form through its handlers to build the collation DB from CSV files, then checks what
 * lands on the reader's drive: the CSV grid, the DB files and the encoding records, the DB view
 * and its export, appending, and the picking data in MATCH.CSV and MATCH.BIN. Each test opens a
 * Reader and then one or more App instances over it. A later App sees what an earlier one wrote,
 * which is how the picking tab and button11 are checked after a build. The helpers chain: Csv
 * writes a file, Load answers the file dialog and presses button24, and Build also presses
 * button25 and returns the last message shown. Pick edits MATCH.BIN directly to mark a key as
 * picked.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace MD100Manager.Tests
{
    /// <summary>The collation DB from a CSV, its view and export, and the picking data.</summary>
    public class CollationDbTests
    {
        /// <summary>
        /// Test CSVs default to this encoding, and MATCH.CSV and the exports are read back with it.
        /// </summary>
        static readonly Encoding Sjis = Encoding.GetEncoding("Shift_JIS");
        /// <summary>
        /// A header row, then two rows out of key order; the second name holds a comma and so is
        /// quoted, which checks both the CSV parsing and the quoting on export.
        /// </summary>
        const string Fruit = "code,name\r\nB002,りんご\r\nA001,\"みかん,大\"\r\n";

        static string Temp(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            // Removes any file left by an earlier run so every test starts without it; File.Delete
            // does not throw when the file is missing.
            File.Delete(path);
            return path;
        }

        static string Csv(string name, string text, Encoding encoding = null)
        {
            string path = Temp(name);
            // Shift-JIS unless a test passes another encoding, as the UTF-8 test does with a
            // UTF8Encoding that writes no BOM.
            File.WriteAllText(path, text, encoding ?? Sjis);
            return path;
        }

        /// <summary>button24 with its dialog answered; the first line holds column titles.</summary>
        static void Load(App app, string csv)
        {
            app.Get<CheckBox>("checkBox1").Checked = true;
            // The path is queued before the press, so the file dialog opened by button24 receives
            // it.
            App.AnswerFileDialog(csv);
            app.Press("button24_Click_1");
        }

        static string Grid(App app, string name)
        {
            DataGridView grid = app.Get<DataGridView>(name);
            // Rows are joined by '|' and cells by ','; a cell holding a comma, such as "みかん,大",
            // reads the same as two cells, so "A001,みかん,大" is one row of two cells.
            return string.Join("|", grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join(",", r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)))));
        }

        static string Build(App app, string csv)
        {
            Load(app, csv);
            app.Press("button25_Click");
            // The last message is the build's result; the confirmation shown before it is what the
            // tests read at Count - 2.
            return app.Messages.Last();
        }

        /// <summary>What the reader does when an entry is picked: sets its byte_fDelete in MATCH.BIN.</summary>
        static void Pick(string key)
        {
            // Walks MATCH.BIN as an array of matchRec records: bytes 0–3 hold a position in
            // MATCH.CSV and bytes 4–5 the key's length, so each key is read back as that slice of
            // MATCH.CSV in Shift-JIS.
            int size = Marshal.SizeOf(typeof(matchRec));
            byte[] bin = File.ReadAllBytes(Reader.Drive + "MATCH.BIN");
            byte[] csv = File.ReadAllBytes(Reader.Drive + "MATCH.CSV");
            for (int i = 0; i < bin.Length / size; i++)
            {
                int pos = BitConverter.ToInt32(bin, i * size), length = BitConverter.ToInt16(bin, i * size + 4);
                // A length of zero marks an empty record and is skipped; every record whose key
                // matches is marked, not only the first.
                if (length == 0 || Sjis.GetString(csv, pos, length) != key) continue;
                using (FileStream file = new FileStream(Reader.Drive + "MATCH.BIN", FileMode.Open))
                {
                    // The flag is the record's last byte, at offset i * size + size - 1, and the
                    // stream is closed before the loop goes on.
                    file.Seek(i * size + size - 1, SeekOrigin.Begin);
                    file.WriteByte(1);
                }
            }
        }

        [Fact]
        public void CsvLoadsByDialogAndDropAndReloadsOnItsOptions()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    string csv = Csv("load.csv", Fruit);
                    // With titles on, the grid shows the two data rows in file order with the
                    // quotes stripped from the comma name, and the second column takes its title
                    // from the header.
                    Load(app, csv);
                    DataGridView grid = app.Get<DataGridView>("dataGridView3");
                    Assert.Equal("B002,りんご|A001,みかん,大", Grid(app, "dataGridView3"));
                    Assert.Equal("name", grid.Columns[1].HeaderText);
                    Assert.True(app.Get<Button>("button25").Enabled);

                    // Each option change reloads the same file; unchecking titles brings the
                    // header back as a data row.
                    app.Get<CheckBox>("checkBox1").Checked = false;
                    Assert.Equal("code,name|B002,りんご|A001,みかん,大", Grid(app, "dataGridView3"));
                    // Reading the Shift-JIS bytes as UTF-8 keeps three rows but garbles the name,
                    // and switching back restores it.
                    app.Get<RadioButton>("rdbUTF8").Checked = true;
                    Assert.Equal(3, grid.Rows.Count);
                    Assert.NotEqual("りんご", grid[1, 1].Value);
                    app.Get<RadioButton>("rdbShiftJIS").Checked = true;
                    Assert.Equal("りんご", grid[1, 1].Value);

                    // Clearing the path empties the grid and disables the build button.
                    app.Get<TextBox>("textBox3").Text = "";
                    Assert.Equal(0, grid.Rows.Count);
                    Assert.False(app.Get<Button>("button25").Enabled);

                    string text = Csv("load.txt", Fruit);
                    // A dropped file that does not end in .csv is refused with a message and loads
                    // nothing.
                    app.Call("pictureBox3_DragDrop", app.Form, new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { text }), 0, 0, 0, DragDropEffects.All, DragDropEffects.All));
                    Assert.Equal("CSVファイルを指定してください。", app.Messages.Last());
                    Assert.Equal(0, grid.Rows.Count);
                    // Dropping the CSV fills the path box and reloads it; titles are still off, so
                    // there are three rows.
                    app.Call("pictureBox3_DragDrop", app.Form, new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { csv }), 0, 0, 0, DragDropEffects.All, DragDropEffects.All));
                    Assert.Equal(csv, app.Get<TextBox>("textBox3").Text);
                    Assert.Equal(3, grid.Rows.Count);
                }
            });
        }

        [Fact]
        public void NewDbReadsBackThroughButton34AndExports()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    // Before any DB exists, append cannot be checked and the DB view only reports
                    // that no DB has been created.
                    Assert.False(app.Get<CheckBox>("checkBox2").Enabled);
                    app.Press("button34_Click");
                    Assert.Equal("照合DBが作成されていません。", app.Messages.Last());

                    // A new build first confirms that the existing DB will be deleted, then
                    // records 0 for Shift-JIS in DBENC.TXT and leaves DBCREATE.TXT empty.
                    Assert.Equal("照合DBを作成しました。", Build(app, Csv("new.csv", Fruit)));
                    Assert.StartsWith("既存照合DBを削除し新規作成します。", app.Messages[app.Messages.Count - 2]);
                    Assert.Equal("0", File.ReadAllText(Reader.Drive + "DBENC.TXT"));
                    Assert.Equal(0, new FileInfo(Reader.Drive + "DBCREATE.TXT").Length);
                    Assert.True(app.Get<CheckBox>("checkBox2").Enabled);

                    // The DB reads back with A001 before B002, unlike the CSV, and the group title
                    // names the DB's encoding.
                    app.Press("button34_Click");
                    Assert.Equal("A001,みかん,大|B002,りんご", Grid(app, "dataGridView5"));
                    Assert.Equal("照合DBの内容（Shift-JIS）", app.Get<GroupBox>("groupBox9").Text);

                    // The export puts column numbers instead of the titles on its first line,
                    // keeps the CSV's row order and quotes the comma name again.
                    string export = Temp("export.csv");
                    App.AnswerFileDialog(export);
                    app.Press("button35_Click");
                    Assert.Equal("出力が完了しました。", app.Messages.Last());
                    Assert.Equal("1,2\r\nB002,りんご\r\nA001,\"みかん,大\"\r\n", File.ReadAllText(export, Sjis));

                    // Answering No to button8's question keeps the view; the second press clears
                    // it and disables export.
                    app.Answers.Enqueue(DialogResult.No);
                    app.Press("button8_Click_1");
                    Assert.Equal(2, app.Get<DataGridView>("dataGridView5").Rows.Count);
                    app.Press("button8_Click_1");
                    Assert.Equal(0, app.Get<DataGridView>("dataGridView5").Rows.Count);
                    Assert.False(app.Get<Button>("button35").Enabled);
                }
            });
        }

        [Fact]
        public void DbInAnotherEncodingIsWarnedRecordedAndRefusesAppend()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    // A UTF-8 DB on a reader set to read Shift-JIS is built after a warning, and
                    // it is recorded as 1 in DBENC.TXT and as "01" on the ninth MYSETUP line.
                    app.Get<RadioButton>("rdbUTF8").Checked = true;
                    Assert.Equal("照合DBを作成しました。", Build(app, Csv("utf8.csv", Fruit, new UTF8Encoding(false))));
                    Assert.Contains("読み取りの文字エンコード「Shift-JIS」と異なる", app.Messages[app.Messages.Count - 2]);
                    Assert.Equal("1", File.ReadAllText(Reader.Drive + "DBENC.TXT"));
                    Assert.Equal("01", File.ReadAllLines(Reader.Drive + "MYSETUP.TXT")[8]);
                    app.Press("button34_Click");
                    Assert.Equal("A001,みかん,大|B002,りんご", Grid(app, "dataGridView5"));
                    Assert.Equal("照合DBの内容（UTF-8）", app.Get<GroupBox>("groupBox9").Text);

                    // Appending needs the DB's encoding to match the chosen one, so the check is
                    // undone and a message is shown.
                    app.Get<RadioButton>("rdbShiftJIS").Checked = true;
                    app.Get<CheckBox>("checkBox2").Checked = true;
                    Assert.Contains("追記できません", app.Messages.Last());
                    Assert.False(app.Get<CheckBox>("checkBox2").Checked);

                    // Declining the rebuild cancels it and leaves the recorded encoding at 1.
                    app.Answers.Enqueue(DialogResult.No);
                    app.Press("button25_Click");
                    Assert.StartsWith("キャンセルしました。", app.Messages.Last());
                    Assert.Equal("1", File.ReadAllText(Reader.Drive + "DBENC.TXT"));
                }
            });
        }

        [Fact]
        public void AppendKeepsTheOldRowsAndTheNew()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                {
                    using (App app = new App())
                    {
                        // With checkBox3 checked the build also writes the picking data, which a
                        // later App lists through button11.
                        app.Get<CheckBox>("checkBox3").Checked = true;
                        Build(app, Csv("old.csv", Fruit));
                        // With append checked the confirmation changes, the CSV grid holds only
                        // the new row, and the DB view has all three keys.
                        app.Get<CheckBox>("checkBox2").Checked = true;
                        Assert.Equal("照合DBを作成しました。", Build(app, Csv("add.csv", "code,name\r\nC003,ぶどう\r\n")));
                        Assert.StartsWith("既存照合DBに追加登録をします。", app.Messages[app.Messages.Count - 2]);
                        Assert.Equal("C003,ぶどう", Grid(app, "dataGridView3"));
                        app.Press("button34_Click");
                        Assert.Equal("A001,みかん,大|B002,りんご|C003,ぶどう", Grid(app, "dataGridView5"));

                        // an index cut short cannot be read: the DB stays as it is and the grid keeps the CSV's rows
                        byte[] idx = File.ReadAllBytes(Reader.Drive + "SYS_DB.IDX"), dat = File.ReadAllBytes(Reader.Drive + "SYS_DB.DAT");
                        File.WriteAllBytes(Reader.Drive + "SYS_DB.IDX", idx.Take(idx.Length - 1).ToArray());
                        Assert.StartsWith("既存照合DBの読み込みに失敗しました。", Build(app, Csv("add.csv", "code,name\r\nD004,もも\r\n")));
                        Assert.Equal("D004,もも", Grid(app, "dataGridView3"));
                        Assert.Equal(idx.Length - 1, File.ReadAllBytes(Reader.Drive + "SYS_DB.IDX").Length);
                        Assert.Equal(dat, File.ReadAllBytes(Reader.Drive + "SYS_DB.DAT"));
                    }
                    using (App app = new App())
                    {
                        // A fresh App on the same reader lists the picking keys, and the failed
                        // D004 append added none of them.
                        app.Press("button11_Click");
                        Assert.Equal("A001|B002|C003", Grid(app, "dataGridView6"));
                    }
                }
            });
        }

        [Fact]
        public void ConversionSettingsShowAndConvertAndSaveBuildsAtOnce()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    // Showing tabPage4 shows groupBox6 until the conversion settings are chosen.
                    app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPage4");
                    Assert.True(app.Get<GroupBox>("groupBox6").Visible);
                    // When button28 opens Form4, this handler picks convert-and-save with key
                    // column 2 and confirms.
                    App.OnDialog(f => f is Form4, f =>
                    {
                        App.All(f).OfType<RadioButton>().Single(r => r.Name == "rdbConvertSave").Checked = true;
                        App.All(f).OfType<NumericUpDown>().Single().Value = 2;
                        App.All(f).OfType<Button>().Single(b => b.DialogResult == DialogResult.OK).PerformClick();
                    });
                    app.Press("button28_Click");
                    // The choice renames button29, hides groupBox6 and copies 2 into
                    // numericUpDown5.
                    Assert.Equal("変換して保存", app.Get<Button>("button29").Text);
                    Assert.False(app.Get<GroupBox>("groupBox6").Visible);
                    Assert.Equal("2", app.Get<NumericUpDown>("numericUpDown5").Text);

                    app.Get<CheckBox>("checkBox1").Checked = true;
                    app.Get<CheckBox>("checkBox3").Checked = true;
                    App.AnswerFileDialog(Csv("convert.csv", Fruit));
                    // button29 loads and builds in one press; with key column 2, MATCH.CSV holds
                    // the names one per line in CSV order, the comma name unquoted.
                    app.Press("button29_Click");
                    Assert.Equal("照合DBを作成しました。", app.Messages.Last());
                    Assert.Equal("りんご\r\nみかん,大\r\n", File.ReadAllText(Reader.Drive + "MATCH.CSV", Sjis));
                    app.Press("button34_Click");
                    Assert.Equal("A001,みかん,大|B002,りんご", Grid(app, "dataGridView5"));
                }
            });
        }

        [Fact]
        public void PickingDataListsTheKeysAndDropsPickedOnes()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                {
                    using (App app = new App())
                    {
                        // tabPage7 is absent until picking data exists on the reader, and it shows
                        // in the next App after a build.
                        Assert.DoesNotContain(app.Get<TabPage>("tabPage7"), app.Get<TabControl>("tabControl1").TabPages.Cast<TabPage>());
                        app.Get<CheckBox>("checkBox3").Checked = true;
                        // "5", "A" and "K" share hash 5: a head and two collision nodes
                        Build(app, Csv("keys.csv", "key,name\r\n5,x\r\nA001,みかん\r\nA,y\r\nA001,みかん\r\nK,z\r\nりんご,r\r\n"));
                    }
                    using (App app = new App())
                    {
                        Assert.Contains(app.Get<TabPage>("tabPage7"), app.Get<TabControl>("tabControl1").TabPages.Cast<TabPage>());
                        // The keys come back sorted here rather than in CSV order, with the
                        // duplicate A001 listed twice; checkBox4 folds duplicates into a count.
                        app.Press("button11_Click");
                        Assert.Equal("5|A|A001|A001|K|りんご", Grid(app, "dataGridView6"));
                        Assert.Equal("ピッキング照合用データの内容（Shift-JIS）", app.Get<GroupBox>("groupBox22").Text);
                        app.Get<CheckBox>("checkBox4").Checked = true;
                        Assert.Equal("5,1|A,1|A001,2|K,1|りんご,1", Grid(app, "dataGridView6"));

                        // Once A is marked, the first press on not-picked is declined and stays on
                        // all with five rows; the second switches and empties the grid until
                        // button11 reloads without A.
                        Pick("A");
                        app.Answers.Enqueue(DialogResult.No);
                        app.Press("rdbTxtNoPik_Click");
                        Assert.True(app.Get<RadioButton>("rdbTxtAll").Checked);
                        Assert.Equal(5, app.Get<DataGridView>("dataGridView6").Rows.Count);
                        app.Press("rdbTxtNoPik_Click");
                        Assert.True(app.Get<RadioButton>("rdbTxtNoPik").Checked);
                        Assert.Equal(0, app.Get<DataGridView>("dataGridView6").Rows.Count);
                        app.Press("button11_Click");
                        Assert.Equal("5,1|A001,2|K,1|りんご,1", Grid(app, "dataGridView6"));

                        string saved = Temp("picking.csv");
                        App.AnswerFileDialog(saved);
                        // Saving writes the shown rows, each key with its count, in Shift-JIS.
                        app.Press("button12_Click");
                        Assert.Equal("5,1\r\nA001,2\r\nK,1\r\nりんご,1\r\n", File.ReadAllText(saved, Sjis));

                        // a key column typed past the CSV's columns fails and leaves the picking data as it was;
                        // the next load goes back to column 1
                        byte[] csv = File.ReadAllBytes(Reader.Drive + "MATCH.CSV"), bin = File.ReadAllBytes(Reader.Drive + "MATCH.BIN");
                        app.Get<CheckBox>("checkBox3").Checked = true;
                        Load(app, Csv("keys.csv", "key,name\r\nB002,x\r\n"));
                        app.Get<NumericUpDown>("numericUpDown5").Text = "3";
                        // Key column 3 is past the CSV's two columns, so the build fails.
                        app.Press("button25_Click");
                        Assert.StartsWith("照合DBの作成に失敗しました。", app.Messages.Last());
                        Assert.Equal(csv, File.ReadAllBytes(Reader.Drive + "MATCH.CSV"));
                        Assert.Equal(bin, File.ReadAllBytes(Reader.Drive + "MATCH.BIN"));

                        // A row whose key cell is empty yields no picking data, and button11
                        // reports that there was nothing to import.
                        Build(app, Csv("nokeys.csv", "key,name\r\n,x\r\n"));
                        app.Press("button11_Click");
                        Assert.Equal("取り込み対象データが存在しませんでした。", app.Messages.Last());
                    }
                }
            });
        }

        [Fact]
        public void HashTableChainsCollisionsReloadsForAppendAndReportsFull()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    // GetHashVal is pinned on two fixed keys before the table is used.
                    Assert.Equal(123u, app.Call("GetHashVal", "123", Sjis));
                    Assert.Equal(1239u, app.Call("GetHashVal", "51234", Sjis));
                    app.Get<CheckBox>("checkBox3").Checked = true;
                    // "5" and "A" collide in slot 5, so "A" takes a collision node.
                    Build(app, Csv("hash.csv", "key\r\n5\r\nA\r\n"));
                    matchRec[] table = (matchRec[])typeof(Form1).GetField("sta_Match_s", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
                    // Empties the static table in place; HashInit and HashAdd fill this same
                    // array, so the asserts below read their results from it.
                    Array.Clear(table, 0, table.Length);

                    // appending reloads the table and the used collision nodes from the reader
                    app.Call("HashInit", true);
                    // Head slot 5 links to 30000, the first collision node; K, which also lands in
                    // slot 5, goes to 30001, is linked from 30000 and holds its CSV position 6.
                    Assert.Equal(30000, table[5].i_NextNode);
                    Assert.Equal(0, app.Call("HashAdd", "K", Sjis, 6));
                    Assert.Equal(30001, table[30000].i_NextNode);
                    Assert.Equal(6, table[30001].i_CsvPos);
                    // "7" finds an empty head, so it is stored in slot 7 with no next node.
                    Assert.Equal(0, app.Call("HashAdd", "7", Sjis, 9));
                    Assert.Equal(9, table[7].i_CsvPos);
                    Assert.Equal(0, table[7].i_NextNode);

                    app.Call("HashInit", false);
                    // HashInit(false) starts empty, so slot 5 has no data size.
                    Assert.Equal(0, table[5].sh_DataSize);
                    Assert.Equal(0, app.Call("HashAdd", "5", Sjis, 0));
                    // With the next free collision node set to 60000, A, which collides with 5 in
                    // slot 5, gets -2, while adding 1 still returns 0.
                    typeof(Form1).GetField("i_NextNotUseCollisionNodeNo_s", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 60000);
                    Assert.Equal(-2, app.Call("HashAdd", "A", Sjis, 3));
                    Assert.Equal(0, app.Call("HashAdd", "1", Sjis, 6));
                }
            });
        }
    }
}
