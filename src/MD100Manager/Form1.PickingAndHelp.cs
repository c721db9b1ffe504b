/*
 * Lists the picking match data stored on the connected device, writes that list to a text file,
 * and handles the help, settings and drive-selection actions of the main form. button11_Click
 * reads the record table MATCH.BIN and the text store MATCH.CSV from the folder in comboBox1 and
 * fills dataGridView6. It then sorts the grid and can fold equal rows into one row with a count.
 * button12_Click writes out whatever that grid holds, using the same GetDBEncode flag for the
 * encoding. The help handlers each build a fixed text for CustomMessageBox, and deviceChange runs
 * Form8 and then puts the form into either the connected or the disconnected state.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Management;
using System.IO;
using System.Diagnostics;

namespace MD100Manager
{
    public partial class Form1 : Form
    {

        #region "イベント"

        #region "====（右クリックメニュー）===="
        #region "表示メニュー"

        #endregion
        #region "ツールメニュー"
        /// <summary>
        /// Fills dataGridView6 from the device's match database. The grid's first column holds the
        /// decoded text of each record. rdbTxtAll picks between a flat scan of every node slot and
        /// a walk of the hash chains that skips deleted records. checkBox4 adds the count column
        /// and the folding pass. button12 is only enabled again when at least one record was read.
        /// </summary>
        private void button11_Click(object sender, EventArgs e)
        {
            // Any exception in the block is shown in the message at the end. This covers MATCH.BIN
            // or MATCH.CSV missing from the folder, which makes FileMode.Open throw. Rows added
            // before the failure stay in the grid, and button12 stays disabled.
            try
            {
                // Counts the rows read before duplicates are folded. The save button is enabled
                // only when this is above zero.
                long lCount = 0;

                // The save button stays disabled unless this load finishes with at least one row.
                button12.Enabled = false;

                // The progress form is disposed when this block ends. That happens before the
                // result message below is shown.
                using (ProgressForm pForm = new ProgressForm())
                {

                    // Centres the progress form over this form.
                    pForm.Left = this.Left + (int)((double)(this.Width - pForm.Width) / 2);
                    pForm.Top = this.Top + (int)((double)(this.Height - pForm.Height) / 2);

                    // Refresh makes the progress form paint now. The loading below runs on the UI
                    // thread, so without it the form could stay blank until the work is done.
                    pForm.Show();
                    pForm.Refresh();

                    // Columns are cleared as well as rows because the column set depends on the
                    // mode and on checkBox4, and it is rebuilt below.
                    dataGridView6.Rows.Clear();
                    dataGridView6.Columns.Clear();
                    groupBox22.Text = "ピッキング照合用データの内容";

                    // Clicking any cell then selects the whole row.
                    dataGridView6.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                    // A value of 1 means the device text is UTF-8, and any other value is decoded
                    // as Shift_JIS. The group box title below is only updated for 0 and 1.
                    int is_utf8_flag = GetDBEncode();

                    // columnNo becomes the column's Name. The first column is always named "1",
                    // and the count column, when added, is named "2".
                    int columnNo = 1;
                    if (rdbTxtAll.Checked == true) { dataGridView6.Columns.Add(columnNo.ToString(), "照合データ"); }
                    else { dataGridView6.Columns.Add(columnNo.ToString(), "未照合データ"); }
                    dataGridView6.Columns[0].Width = 250;

                    // The count column exists only in this mode, and the folding pass below writes
                    // to column index 1.
                    if (checkBox4.Checked == true)
                    {
                        // The count column is always at index 1 because the text column was added
                        // first.
                        columnNo = 2;
                        dataGridView6.Columns.Add(columnNo.ToString(), "件数");
                        dataGridView6.Columns[1].Width = 55;
                        dataGridView6.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                    }


                    // Both files are opened only for reading, and each is closed when its using
                    // block ends, even when an exception leaves the block.
                    using (var fsBin = new System.IO.FileStream(comboBox1.Text + "\\MATCH.BIN", System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        // The whole node table is read into memory, and each record is then cut
                        // out of it at MATCH_REC_SIZE * index.
                        byte[] Tmp_hash_node = new byte[fsBin.Length];
                        // A single Read call is asked for the whole file length. Record slots are
                        // later addressed as offsets inside this array.
                        fsBin.Read(Tmp_hash_node, 0, Tmp_hash_node.Length);

                        // MATCH.CSV holds the text itself. Each record points into it by byte
                        // offset (i_CsvPos) and length (sh_DataSize).
                        using (var fsCsv = new System.IO.FileStream(comboBox1.Text + "\\MATCH.CSV", System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {

                            // One buffer of one record's size is reused for every slot. Each
                            // Array.Copy overwrites it before NodeBinToStruct turns it into a
                            // matchRec.
                            byte[] Tmp_node = new byte[MATCH_REC_SIZE];

                            // In "all" mode every slot of the node table is scanned in order. Any
                            // record with a non-zero size is listed, whatever its delete flag.
                            if (rdbTxtAll.Checked == true)
                            {
                                //照合DB件数分だけループ
                                for (int iHash = 0; iHash < MAX_MATCH_NODE_NUM; iHash++)
                                {

                                    // Slot n starts at byte MATCH_REC_SIZE * n. For example, slot
                                    // 3 is copied from offset 3 * MATCH_REC_SIZE.
                                    System.Array.Copy(Tmp_hash_node, MATCH_REC_SIZE * iHash, Tmp_node, 0, MATCH_REC_SIZE);
                                    matchRec stMatch = NodeBinToStruct(Tmp_node);

                                    // A record with size zero is an empty slot and is skipped.
                                    if (stMatch.sh_DataSize > 0)
                                    {
                                        // The text of a record is sh_DataSize bytes starting at
                                        // byte i_CsvPos of MATCH.CSV. The stream is moved there
                                        // before each read, so records can be read in any order.
                                        byte[] bytTmp = new byte[stMatch.sh_DataSize];
                                        fsCsv.Seek(stMatch.i_CsvPos, SeekOrigin.Begin);
                                        fsCsv.Read(bytTmp, 0, stMatch.sh_DataSize);

                                        String strTmp;
                                        // The same bytes are decoded as UTF-8 only when the flag
                                        // is 1. For every other flag value they are decoded as
                                        // Shift_JIS.
                                        if (is_utf8_flag == 1)
                                        {
                                            strTmp = System.Text.Encoding.UTF8.GetString(bytTmp);
                                        }
                                        else
                                        {
                                            strTmp = System.Text.Encoding.GetEncoding("Shift_JIS").GetString(bytTmp);
                                        }

                                        // Only the first cell is filled here. When checkBox4 is
                                        // on, the count cell stays empty until the folding pass
                                        // after the sort.
                                        dataGridView6.Rows.Add(strTmp);
                                        // lCount counts records as they are read, before any
                                        // folding. It is what decides the "no data" message at the
                                        // end.
                                        lCount += 1;
                                    }

                                }
                            }
                            else
                            {
                                //照合DB件数分だけループ
                                for (int iHash = 0; iHash < MAX_MATCH_HASH_NUM; iHash++)
                                {

                                    // In this mode only the first MAX_MATCH_HASH_NUM slots are
                                    // visited directly. Each acts as the head of a chain, and the
                                    // records further along a chain are reached only through
                                    // i_NextNode.
                                    System.Array.Copy(Tmp_hash_node, MATCH_REC_SIZE * iHash, Tmp_node, 0, MATCH_REC_SIZE);
                                    matchRec stMatch = NodeBinToStruct(Tmp_node);

                                    // An empty head slot means the whole bucket is empty. Its
                                    // chain is not followed, even if i_NextNode were set.
                                    if (stMatch.sh_DataSize > 0)
                                    {
                                        //ノード辿り開始
                                        for (; ; )
                                        {
                                            // Records flagged DELETE_ON are still walked through
                                            // to reach the rest of the chain, but they are not
                                            // listed.
                                            if (stMatch.byte_fDelete != DELETE_ON)
                                            {
                                                //データあり
                                                byte[] bytTmp = new byte[stMatch.sh_DataSize];
                                                // Only records whose delete flag is not DELETE_ON
                                                // reach this read, so deleted entries leave no row
                                                // and add nothing to lCount.
                                                fsCsv.Seek(stMatch.i_CsvPos, SeekOrigin.Begin);
                                                fsCsv.Read(bytTmp, 0, stMatch.sh_DataSize);

                                                String strTmp;
                                                if (is_utf8_flag == 1)
                                                {
                                                    strTmp = System.Text.Encoding.UTF8.GetString(bytTmp);
                                                }
                                                else
                                                {
                                                    strTmp = System.Text.Encoding.GetEncoding("Shift_JIS").GetString(bytTmp);
                                                }

                                                dataGridView6.Rows.Add(strTmp);
                                                lCount += 1;
                                            }


                                            //次ノードがない場合はループ終了
                                            if (stMatch.i_NextNode == 0)
                                            {
                                                break;
                                            }

                                            //次ノードを取得
                                            System.Array.Copy(Tmp_hash_node, MATCH_REC_SIZE * stMatch.i_NextNode, Tmp_node, 0, MATCH_REC_SIZE);
                                            stMatch = NodeBinToStruct(Tmp_node);
                                        }
                                    }

                                }

                            }

                        }
                    }

                    // Clears the selection so no row is highlighted after the load.
                    dataGridView6.CurrentCell = null;

                    //データグリッドビューをソートプログラム可に上書き
                    foreach (DataGridViewColumn column in dataGridView6.Columns)
                    {
                        // Programmatic mode stops a header click from re-sorting the grid. The
                        // only sort is the one below.
                        column.SortMode = DataGridViewColumnSortMode.Programmatic;

                        //1カラム目ならオートソート
                        if (column.DisplayIndex == 0)
                        {
                            // Sorting ascending on the first column puts equal values next to each
                            // other, and the count pass below depends on that.
                            dataGridView6.Sort(column, ListSortDirection.Ascending);
                        }
                    }

                    // Folding runs from the bottom row upward, so removing row i never shifts the
                    // rows still to be checked. For example, sorted rows A, A, B go like this. At
                    // i = 2, B differs from A, so B gets count 1. At i = 1, A equals A, so cnt
                    // becomes 2 and that row is removed. Row 0 then gets 2, which leaves A 2 and B
                    // 1.
                    if (checkBox4.Checked == true)
                    {
                        //件数処理
                        int cnt = 1;
                        //最初は逆順（下から）
                        for (int i = dataGridView6.Rows.Count - 1; i > 0; i--)
                        {
                            // Both sides are cast to string, so this compares the text by value,
                            // not by reference.
                            if ((string)dataGridView6[0, i].Value != (string)dataGridView6[0, i - 1].Value)
                            {
                                // A change of value closes the run that ends at row i. Its length
                                // is written into row i's count cell, and counting starts over at
                                // 1 for the next value up.
                                dataGridView6[1, i].Value = cnt;
                                cnt = 1;
                            }
                            else
                            {
                                // A duplicate of the row above is removed, and its count is
                                // carried upward in cnt until the first row of its run is reached.
                                cnt += 1;
                                dataGridView6.Rows.RemoveAt(i);
                            }
                        }

                        // Row 0 never reaches the loop, so the count still held for it is written
                        // here. Skipped when the grid is empty.
                        if (dataGridView6.Rows.Count > 0)
                        {
                            dataGridView6[1, 0].Value = cnt;
                        }

                    }

                    // The title set at the start, which has no encoding suffix, stays in place for
                    // flag values other than 0 and 1.
                    if (is_utf8_flag == 0) { groupBox22.Text = "ピッキング照合用データの内容（Shift-JIS）"; }
                    else if (is_utf8_flag == 1) { groupBox22.Text = "ピッキング照合用データの内容（UTF-8）"; }

                }

                // In chain mode deleted records are not counted, so a database holding only
                // deleted entries also leads to this message.
                if (lCount == 0)
                {
                    //明細はなかった旨をアナウスする。
                    CustomMessageBox.Show(this, "取り込み対象データが存在しませんでした。", "ピッキング確認", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                else
                {
                    // Export is enabled only after a load that produced rows. It stays disabled
                    // after a failed or empty load, because it was disabled at the start.
                    button12.Enabled = true;
                }

            }
            catch (Exception script)
            {

                // The exception text is appended after a blank line, so the user sees the cause.
                // No rethrow happens, so the handler ends here.
                CustomMessageBox.Show(this, "データの取り込み中にエラーが発生しました。" + "\n\n" + script.Message,
                    "ピッキング照合用データ確認", MessageBoxButtons.OK,
                       MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Writes the grid to a chosen file, one line per row with CRLF endings. Cells are
        /// separated by commas and each value goes through EncloseDoubleQuotesIfNeed. The encoding
        /// follows the same flag used for loading.
        /// </summary>
        private void button12_Click(object sender, EventArgs e)
        {

            // Defaults to a file named Picking.csv on the desktop. The dialog is set up completely
            // before it is shown below.
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            //ファイル選択ダイアログの初期表示をデスクトップにする
            saveFileDialog1.FileName = "Picking.csv";
            // The initial folder is the user's desktop, taken from the environment rather than a
            // fixed path.
            saveFileDialog1.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            //ファイルの種類を設定
            saveFileDialog1.Filter = "TXTファイル(*.txt)|*.txt;|すべてのファイル(*.*)|*.*";            
            // FilterIndex is 1-based, so the first entry, the text-file filter, is selected when
            // the dialog opens.
            saveFileDialog1.FilterIndex = 1;

            //ダイアログのタイトルを指定
            saveFileDialog1.Title = "保存先のファイルを選択してください";
            // RestoreDirectory puts the process's current directory back after the dialog closes.
            // Relative paths used elsewhere are therefore not changed by the folder the user
            // browsed to.
            saveFileDialog1.RestoreDirectory = true;


            try
            {
                // Cancelling the dialog writes nothing and shows no message.
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    using (ProgressForm pForm = new ProgressForm())
                    {

                        // Same centring as in the load handler. The left edge is this form's left
                        // plus half of the width difference.
                        pForm.Left = this.Left + (int)((double)(this.Width - pForm.Width) / 2);
                        pForm.Top = this.Top + (int)((double)(this.Height - pForm.Height) / 2);

                        pForm.Show();
                        pForm.Refresh();

                        // Must match the encoding the data was decoded with, so that the written
                        // text round-trips to the device format.
                        int is_utf8 = GetDBEncode();
                        // Any flag other than 1 selects Shift_JIS, which matches how button11
                        // decoded the text.
                        System.Text.Encoding saveEnc;

                        if (is_utf8 == 1) { saveEnc = Encoding.UTF8; }
                        else { saveEnc = Encoding.GetEncoding("shift_jis"); }

                        // Any existing file is removed first, so the output always replaces it and
                        // is never appended to.
                        if (System.IO.File.Exists(saveFileDialog1.FileName))
                        { System.IO.File.Delete(saveFileDialog1.FileName); }

                        //アップの場合BOMなしUTF-8 - 誤作動防止
                        using (StreamWriter sw = (saveEnc == Encoding.UTF8) ? new StreamWriter(saveFileDialog1.FileName) : new StreamWriter(saveFileDialog1.FileName, false, saveEnc))
                        {
                            // Every row and every column is written. With the count column
                            // present, each line holds the text and its count.
                            for (int iRow = 0; iRow < dataGridView6.Rows.Count; iRow++)
                            {
                                for (int iCell = 0; iCell < dataGridView6.Columns.Count; iCell++)
                                {
                                    // A comma is written before every cell except the first. For
                                    // example, a row with text ABC and count 2 gives the cells ABC
                                    // and 2 joined by one comma, each passed through
                                    // EncloseDoubleQuotesIfNeed.
                                    if (iCell != 0)
                                    {
                                        sw.Write(",");
                                    }

                                    // Value.ToString() throws on an empty cell. That exception is
                                    // caught below and reported as an output failure.
                                    sw.Write(EncloseDoubleQuotesIfNeed(dataGridView6[iCell, iRow].Value.ToString()));
                                }

                                // The line end is written explicitly as CRLF after each row,
                                // including the last one.
                                sw.Write("\r\n");
                            }

                        }
                    }

                    // The completion message is reached only after the writer and the progress
                    // form have been disposed, so the file is already closed when the user sees
                    // it.
                    CustomMessageBox.Show(this, "出力が完了しました。", "ピッキング確認", MessageBoxButtons.OK, MessageBoxIcon.Information);

                }


            }
            catch (Exception script)
            {

                // Failures while writing or deleting the old file land here. Part of the file may
                // already have been written.
                CustomMessageBox.Show(this, "出力に失敗しました。" + script.Message, "ピッキング確認", MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
        }

        #endregion
        #region "ヘルプメニュー"
        /// <summary>
        /// Opens Form6 modally with this form as owner, so this form cannot be used until it is
        /// closed.
        /// </summary>
        private void バージョン情報AToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            Form6 f6 = new Form6();
            f6.ShowDialog(this);
            f6.Dispose();
        }
        #endregion
        #endregion
        #region "====（照合DB確認）===="

        /// <summary>
        /// Clears the checked DB grid only after confirmation. Button2 (No) is the default, so
        /// pressing Enter does not clear it.
        /// </summary>
        private void button8_Click_1(object sender, EventArgs e)
        {
            // The result decides whether anything is cleared. Any answer other than Yes leaves the
            // grid and button35 unchanged.
            DialogResult result;
            result = CustomMessageBox.Show(this, "表示しているデータをクリアしますか？", "照合DB確認", MessageBoxButtons.YesNo,
                          MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

            if (result == DialogResult.Yes)
            {

                // Both rows and columns are cleared, and the group box title goes back to its
                // plain form.
                dataGridView5.Rows.Clear();
                dataGridView5.Columns.Clear();
                groupBox9.Text = "照合DBの内容";
                // There is nothing left to act on once the grid is empty, so button35 is disabled
                // with it.
                button35.Enabled = false;

            }
        }

        #endregion

        #region "＝＝＝（その他リンクラベル）＝＝＝"
        #region "======（ヘルプメニュー）======"

        /// <summary>
        /// Shows the contact instructions first. The support web page opens only when the user
        /// picks OK, and Cancel does nothing further.
        /// </summary>
        private void 使い方の問合せToolStripMenuItem_Click(object sender, EventArgs e)
        {

            DialogResult result;
            result = CustomMessageBox.Show(this,
                        "お問い合わせ内容欄に「xxx（※製品名）の質問」と記入してください。" + "\n\n※【OK】を押すとお問い合わせフォームのページを開きます",
                        "お問い合わせ", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);

            // "OK" が選択された場合
            if (result == DialogResult.OK)
            {
                // The address is passed to Process.Start, which leaves it to the system's
                // registered handler, normally the default browser.
                Process.Start("https://www.vendor-support.example/m_tuhan/toiawase/");           
            }
        }

        /// <summary>
        /// Opens the manual folder next to the program's files with the system's default handler
        /// for folders.
        /// </summary>
        private void ヘルプの表示XToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The path is built from the program's folder, wherever the process was started from.
            string strDirName = System.AppDomain.CurrentDomain.BaseDirectory;
            // If the folder does not exist, Process.Start throws and nothing here catches it.
            Process.Start(strDirName + "\\manual");
        }

        private void ユーザーマニュアルを開くUToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string strDirName = System.AppDomain.CurrentDomain.BaseDirectory;
            // The PDF is opened by whatever program the system has associated with that file type.
            Process.Start(strDirName + "\\マニュアル\\MD100Manager_ユーザーマニュアル.pdf");
        }
        private void 動画で設定を確認ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The note on how to start playback is shown before the playlist is opened.
            CustomMessageBox.Show(this, "該当する項目をクリックすると再生が始まります。","MD100Manager");
            Process.Start("http://www.youtube.com/playlist?list=PLyZSEID2JW0bK-kmrEciOOUTH8WGn7929");
        }
        #endregion
        #region "======（設定画面）======"
        #region "---（バックライト点灯時間）---"
        /// <summary>
        /// The settings help handlers below all follow this pattern. They build a fixed text and
        /// show it with a title, and they change no setting.
        /// </summary>
        private void linkLabel10_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "バックライトの点灯時間を設定します。" + "\n";
            str += "未操作状態が設定時間経過すると消灯します。";

            // This overload passes only the owner, the text and the title.
            CustomMessageBox.Show(this, str,"バックライト点灯時間とは");

        }
        #endregion
        #region "---（スリープ設定）---"
        private void linkLabel9_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "スリープモードに入るまでの時間を設定します。" + "\n";
            str += "スリープ解除は電源ボタンで行えます。";

            CustomMessageBox.Show(this, str, "スリープ設定とは");
        }
        #endregion
        #region "---（ビープ音設定）---"
        private void linkLabel8_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The text is built with += even when it has only one part, the same as the longer
            // handlers.
            string str = "";
            str += "読み取り時のビープ音を設定します。";

            CustomMessageBox.Show(this, str, "ビープ音設定とは");
        }
        #endregion
        #region "---（バイブ設定）---"
        private void linkLabel7_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "読み取り時にバイブを動作させるかを設定します。";

            CustomMessageBox.Show(this, str, "バイブ設定とは");
        }
        #endregion
        #region "======（冒頭の文字設定）======"
        #region "---（カンマ区切り）---"

        private void linkLabel6_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            // The text ends with two line breaks, so the message box shows blank lines after it.
            str += "バーコードデータをダブルクォーテーション（\"）で囲んで保存するかどうかを指定します。" + "\n\n";

            CustomMessageBox.Show(this, str, "バーコードを「\"」で囲むとは");

        }
        #endregion
        #endregion
        #region "======（基本設定）======"
        #region "---（確認送信）---"
        private void linkLabel1_LinkClicked_1(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "バーコード読み取り後に保存確認を行なうかどうかを指定します。";

            CustomMessageBox.Show(this, str, "確認送信とは");
        }
        #endregion
        #region "---（日付付加）---"
        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "バーコードデータに日付を付加するかどうかを指定します。";

            CustomMessageBox.Show(this, str, "日付付加とは");
        }
        #endregion
        #region "---（時刻付加）---"
        private void linkLabel3_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "バーコードデータに時刻を付加するかどうかを指定します。";

            CustomMessageBox.Show(this, str, "時刻付加とは");
        }
        #endregion
        #region "---（スキャン方法）---"
        private void linkLabel5_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "スキャン方法を指定します。" + "\n\n";

            // Full-width spaces pad the mode names to the same width, so the colons line up in the
            // message box.
            str += "　トリガー　　　：ボタンを押している間、照射します" + "\n";
            str += "　グッドリード　：ボタンを押すと一定時間照射します" + "\n";
            str += "　オートスキャン：連続照射します（※1Dのみ）" + "\n";
            str += "　ハンズフリー　：バーコードをかざすと自動照射します（※2Dのみ）";

            CustomMessageBox.Show(this, str, "スキャン方法とは");
        }
        #endregion
        #region "---（本体番号付加）---"

        private void linkLabel4_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "指定した本体番号をバーコードデータに付加するかどうか指定します。";

            CustomMessageBox.Show(this, str, "本体番号付加とは");
        }
        #endregion
        #region "---（バーコードシンボル付加）---"

        private void linkLabel18_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "バーコードデータにシンボル名を付加するかどうかを指定します。";

            CustomMessageBox.Show(this, str, "バーコードシンボル付加とは");
        }
        #endregion
        #region "---（文字エンコード）---"

        private void linkLabel19_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "読み取り／照合モードにおいて、読み取るバーコードデータの文字エンコードを指定します。";

            CustomMessageBox.Show(this, str, "読み取り時の文字エンコード");
        }
        #endregion
        #endregion
        #region "======（転送設定）======"
        #region "---（データ送信先）---"
        private void linkTo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "データの送信（格納）先を指定します。" + "\n\n";
            // Tab characters are used to line up the descriptions after each destination name.
            str += "  本体\t\t：本体に格納します" + "\n";
            str += "  Bluetooth\t：Bluetoothで送信します" + "\n";
            str += "  本体とBluetooth\t：本体に格納し同時にBluetooth送信します";

            CustomMessageBox.Show(this, str, "データ送信先とは");
        }
        #endregion
        #region "---（送信方法）---"
        private void linkHowTo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "Bluetoothでデータを送信する時の方法を指定します。" + "\n\n";
            // The three send methods are listed one per line, with the note on the dongle set
            // apart by a blank line.
            str += "  HID\t\t：HIDで送信します" + "\n";
            str += "  SPP\t\t：SPPで送信します" + "\n";
            str += "  専用ドングル\t：専用ドングルを使い送信します" + "\n\n";
            str += "※注意：専用ドングルのHID/SPP指定は本体を専用ドングルに接続した状態で本体から行います";

            CustomMessageBox.Show(this, str, "データ送信方法とは");
        }
        #endregion
        #region "---（送信失敗データ保存）---"
        private void linkFailSave_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "Bluetooth送信に失敗したデータを本体に保存するかどうかを指定します。";

            CustomMessageBox.Show(this, str, "送信失敗データ保存とは");
        }
        #endregion
        #region "---（自動再接続）---"
        private void linkAuto_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "Bluetooth接続が切断したときに自動再接続を行うかどうかを指定します。";

            CustomMessageBox.Show(this, str, "自動再接続とは");
        }
        #endregion
        #region "---（送信遅延〈文字間〉）---"
        private void linkDelayChar_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "Bluetooth送信時の文字間の送信遅延時間を指定します。" + "\n\n";
            // The 0 to 99 ms range is only stated in the text. This handler does not check any
            // value.
            str += "※「カスタム」を指定したときは0～99msの範囲で遅延時間を指定してください"+ "\n";

            CustomMessageBox.Show(this, str, "送信遅延（文字間）とは");
        }
        #endregion
        #region "---（送信遅延〈コード間〉）---"
        private void linkDelayCode_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "Bluetooth送信時のコード間の送信遅延時間を指定します。" + "\n\n";
            // The 0 to 9999 ms range is likewise only part of the help text.
            str += "※「カスタム」を指定したときは0～9999msの範囲で遅延時間を指定してください" + "\n";

            CustomMessageBox.Show(this, str, "送信遅延（コード間）とは");
        }
        #endregion
        #region "---（区切り文字）---"
        private void linkSplit_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "データ間の区切りに使用する文字を指定します。";

            CustomMessageBox.Show(this, str, "区切り文字とは");
        }
        #endregion
        #region "---（末端文字）---"
        private void linkSuffix_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "データの最終端に付加する文字を指定します。";

            CustomMessageBox.Show(this, str, "末端文字とは");
        }
        #endregion
        #region "---（送信結果付加）---"
        private void linkSendResult_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "バーコードデータに送信結果（'O'あるいは'X'）を付加するかどうかを指定します。";

            CustomMessageBox.Show(this, str, "送信結果付加とは");
        }



        #endregion

        #endregion

        #region "======（照合モード設定）======"    
        #region "---（DB関連データ付加）---"
        private void linkLabel20_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = "";
            str += "バーコードデータに照合DBに登録している関連データを付加するかどうかを指定します。" + "\n\n";
            str += "データベース参照を「有効」に設定しバーコードを読み取ったとき、DB照合あるいはピッキング照合を行ったときに付加します。" + "\n\n";
            // The text says what gets appended when a code is not registered in the database.
            str += "※DB未登録の場合は「NONE」の文字を付加します";

            CustomMessageBox.Show(this, str, "DB関連データ付加とは");
        }
        #endregion
        #endregion

        #region "======（照合詳細設定）======"
        #region "---（照合方法）---"
        private void button23_Click(object sender, EventArgs e)
        {
            string str = "";
            // Lines that start with a full-width space are indented under each method name in the
            // message box.
            str += "照合方法を指定します。" + "\n\n";
            str += "　１対１：" + "\n";
            str += "　　１つのバーコードに対し、１つのバーコードの照合を行うことができます" + "\n";
            str += "　１対Ｎ：" + "\n";
            str += "　　１つのバーコードに対し、複数のバーコードの照合を行うことができます" + "\n";
            str += "　ＤＢ：" + "\n";
            str += "　　照合ＤＢに登録しているバーコードと照合を行うことができます" + "\n";
            str += "　ピッキング：" + "\n";
            str += "　　照合ＤＢに登録しているバーコードをピッキング対象とみなし照合を行う" + "\n";
            str += "　　ことができます" + "\n";

            CustomMessageBox.Show(this, str, "照合方法とは");

        }
        #endregion
        #region "---（照合元カラム設定）---"
        private void button22_Click(object sender, EventArgs e)
        {
            string str = "";
            str += "照合元バーコードの照合範囲を指定します。" + "\n";
            str += "照合開始桁位置と照合桁数を指定します。";

            CustomMessageBox.Show(this, str, "照合元カラム設定とは");

        }
        #endregion
        #region "---（照合先カラム設定）---"
        private void button21_Click(object sender, EventArgs e)
        {
            string str = "";
            str += "照合先バーコードの照合範囲を指定します。" + "\n";
            str += "照合開始桁位置と照合桁数を指定します。";

            CustomMessageBox.Show(this, str, "照合先カラム設定とは");

        }
        #endregion
        #region "---（リピート保存・個数付加（個数入力））---"
        private void button18_Click(object sender, EventArgs e)
        {
            string str = "";
            str += "バーコードデータに指定した個数を付加したり、";
            str += "読み取ったバーコードを指定されたリピート回数分のバーコードデータとして";
            str += "保存（同一データをリピート回数分保存）したいときに指定します。";

            CustomMessageBox.Show(this, str, "リピート保存・個数付加（個数入力）とは");

        }
        #endregion
        #region "---（個数入力）---"
        private void button9_Click(object sender, EventArgs e)
        {
            string str = "";
            str += "バーコードデータに指定した個数を付加したいときに指定します。";

            CustomMessageBox.Show(this, str, "個数入力とは");

        }

        #endregion


        #region "---（データベース参照）---"
        private void button19_Click(object sender, EventArgs e)
        {
            string str = "";
            str += "「有効」にすると、読み取ったバーコードが照合DBに登録されているか調べ" + "\n";
            str += "結果を表示します。";

            CustomMessageBox.Show(this, str, "データベース参照とは");
        }
        #endregion
        #region "---（二重読み取り禁止）---"
        private void button20_Click(object sender, EventArgs e)
        {
            string str = "";
            str += "「有効」にすると、読み取り済みバーコードの二重読み取りができないようになります。";

            CustomMessageBox.Show(this, str, "二重読み取り禁止とは");
        }
        #endregion

        /// <summary>
        /// The link labels reuse the button handlers so both show the same help text.
        /// </summary>
        private void linkLabel11_Click(object sender, EventArgs e)
        {
            // The click is passed on with the same sender and arguments. The button handler
            // ignores both.
            button23_Click(sender, e);
        }

        /// <summary>
        /// Forwards to the handler for the source column setting.
        /// </summary>
        private void linkLabel12_Click(object sender, EventArgs e)
        {
            button22_Click(sender, e);
        }

        /// <summary>
        /// Forwards to the handler for quantity input.
        /// </summary>
        private void linkLabel13_Click(object sender, EventArgs e)
        {
            button9_Click(sender, e);
        }

        /// <summary>
        /// Forwards to the handler for the target column setting.
        /// </summary>
        private void linkLabel14_Click(object sender, EventArgs e)
        {
            button21_Click(sender, e);
        }

        /// <summary>
        /// Forwards to the handler for repeat saving and quantity.
        /// </summary>
        private void linkLabel15_Click(object sender, EventArgs e)
        {
            button18_Click(sender, e);
        }

        /// <summary>
        /// Forwards to the handler for database lookup.
        /// </summary>
        private void linkLabel16_Click(object sender, EventArgs e)
        {
            button19_Click(sender, e);
        }

        /// <summary>
        /// Forwards to the handler for preventing double reads.
        /// </summary>
        private void linkLabel17_Click(object sender, EventArgs e)
        {
            button20_Click(sender, e);
        }
        #endregion

        #endregion

        #endregion

        #region "====（テキストボックス文字数チェック）===="

        #region "---（全般設定）---"
        /// <summary>
        /// Applies the selection first, then saves the index at once so it survives a restart.
        /// </summary>
        private void comboBox3_SelectedIndexChanged(object sender, EventArgs e)
        {
            // changeupdown1 runs before the setting is written.
            changeupdown1();
            Properties.Settings.Default["Mysyougoumuki1"] = comboBox3.SelectedIndex;
            Properties.Settings.Default.Save();
        }

        private void comboBox4_SelectedIndexChanged(object sender, EventArgs e)
        {
            changeupdown2();
            // The Mysyougoumuki2 setting is stored the same way as Mysyougoumuki1. It is saved on
            // every change, not only when the form closes.
            Properties.Settings.Default["Mysyougoumuki2"] = comboBox4.SelectedIndex;
            Properties.Settings.Default.Save();
        }

        #endregion

        /// <summary>
        /// デバイス検索メッソド
        /// </summary>
        private void deviceChange()
        {
            // Free space in MB, from integer division of the byte count.
            long lngFree;
            // DrvInfo refers to the chosen drive, so the size test and the capacity figures below
            // are taken from it.
            System.IO.DriveInfo DrvInfo;

            // The drive is chosen in Form8. This method only reads the Drive setting after the
            // dialog returns OK.
            Form8 f8 = new Form8();

            // Nothing changes unless the dialog returns OK.
            if (f8.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                // The setting is read after the dialog closes, so the value it holds then decides
                // which drive is used.
                string strDrive = Properties.Settings.Default.Drive;
                // "0" in the Drive setting means no drive was chosen.
                if (strDrive != "0")
                {
                    // comboBox1.Text becomes the base path for the device files. The other
                    // handlers, including button11, read MATCH.BIN and MATCH.CSV from it.
                    comboBox1.Text = Properties.Settings.Default.Drive;
                    DrvInfo = new System.IO.DriveInfo(comboBox1.Text);
                    // The marker file names are appended with no separator, so the Drive value has
                    // to end in one. The drive is accepted if either marker file exists or the
                    // total size is strictly between 40,000,000 and 150,000,000 bytes (about 38 to
                    // 143 MB).
                    if (System.IO.File.Exists(comboBox1.Text + "TARGET.txt") || System.IO.File.Exists(comboBox1.Text + "MYSETUP.txt") || (DrvInfo.IsReady && DrvInfo.TotalSize > 40000000 && DrvInfo.TotalSize < 150000000))
                    {
                        // Connected state: opening the drive and disconnecting become available,
                        // and searching for the device (button4 and the search menu item) is
                        // disabled.
                        label2.Text = "接続済み...";
                        label2.ForeColor = System.Drawing.Color.Black;
                        mD100ドライブを開くToolStripMenuItem.Enabled = true;
                        mD100の検索ToolStripMenuItem.Enabled = false;
                        button4.Enabled = false;
                        button5.Enabled = true;
                        button16.Enabled = true;
                        button17.Enabled = true;
                        btnSet3Reserve.Enabled = true;

                        // button25 is only enabled when textBox3 has text and dataGridView3
                        // already holds rows.
                        if (textBox3.Text != "" && dataGridView3.Rows.Count > 0)
                        {
                            button25.Enabled = true;
                        }

                        button31.Enabled = true;
                        接続解除ToolStripMenuItem.Enabled = true;
                        button34.Enabled = true;
    
                        //空き容量（MB）
                        lngFree = DrvInfo.TotalFreeSpace / 1024 / 1024;
                        // The percentage on the next line is computed from these label strings, so
                        // label10 has to be set before it.
                        label10.Text = (DrvInfo.TotalSize / 1024 / 1024).ToString();
                        label6.Text = lngFree.ToString();
                        //割合（％）
                        label4.Text = Math.Round((Convert.ToDouble(label10.Text) - Convert.ToDouble(label6.Text)) / Convert.ToDouble(label10.Text) * 100).ToString();

                        // The bar's maximum is the total in MB and its value is the used MB. The
                        // values come from label text, so they are whole numbers.
                        progressBar1.Maximum = Convert.ToInt32(label10.Text);
                        // The bar's value is the used MB. With the example above, the maximum is
                        // 120 and the value is 120 - 50 = 70, and label4 shows round(70 / 120 *
                        // 100) = 58.
                        progressBar1.Value = Convert.ToInt32(label10.Text) - Convert.ToInt32(label6.Text);

                        // The picture switches to the connected image, and the hand cursor set in
                        // the failure branch goes back to the default.
                        pictureBox1.Image = global::MD100Manager.Properties.Resources.USB接続_96x96;
                        pictureBox1.Cursor = Cursors.Default;

                        // Both the settings-3 tab and the picking tab are shown only in the
                        // connected state, and both are hidden again in the failure branch.
                        DispSetting3Tab(true);
                        DispPickingTab(true);

                        // The Drive setting is written back so the same drive is offered next
                        // time.
                        Properties.Settings.Default["first"] = 1;
                        Properties.Settings.Default.Save();

                        Properties.Settings.Default["Drive"] = comboBox1.Text;
                        Properties.Settings.Default.Save();

                        // The capacity labels and bar are filled above but hidden here.
                        label3.Visible = false;
                        label6.Visible = false;
                        label7.Visible = false;
                        progressBar1.Visible = false;
                        label4.Visible = false;
                        label5.Visible = false;

                        // SetConnectState(true) is called after the controls above are set.
                        SetConnectState(true);

                        // The picking-related options are enabled only when IsConnectPickingApp
                        // reports true.
                        if (IsConnectPickingApp() == true)
                        {
                            // These three controls are disabled again in the failure branch. Only
                            // this check turns them back on.
                            radioButton29.Enabled = true;
                            label62.Enabled = true;
                            checkBox3.Enabled = true;
                        }

                    }
                    else
                    {
                        // The error is shown before the form is reset, so the reset happens after
                        // the user dismisses it.
                        CustomMessageBox.Show(this, "接続されたドライブではありません。", "ドライブ検索", MessageBoxButtons.OK,
                            MessageBoxIcon.Hand);
                        // Puts the form back into the full disconnected state. Each control
                        // enabled in the connected branch is reset here, so both branches need to
                        // be changed together.
                        comboBox1.Items.Clear();
                        // The disconnected picture is shown, and the hand cursor marks the picture
                        // as something the user can click.
                        pictureBox1.Image = global::MD100Manager.Properties.Resources.USB切断_G_96x96;
                        pictureBox1.Cursor = Cursors.Hand;

                        DispSetting3Tab(false);
                        DispPickingTab(false);

                        label2.Text = "未接続...";
                        label2.ForeColor = System.Drawing.Color.Black;
                        mD100ドライブを開くToolStripMenuItem.Enabled = false;
                        mD100の検索ToolStripMenuItem.Enabled = true;
                        button4.Enabled = true;
                        button5.Enabled = false;
                        button16.Enabled = false;
                        button17.Enabled = false;
                        btnSet3Reserve.Enabled = false;
                        button25.Enabled = false;
                        button31.Enabled = false;
                        接続解除ToolStripMenuItem.Enabled = false;
                        button34.Enabled = false;
                        // In the disconnected state the date-time checkbox and groupBox4 are
                        // enabled. The connected branch does not touch them.
                        chkBox日時合わせ.Enabled = true;
                        groupBox4.Enabled = true;

                        // The capacity labels are emptied and the bar is set back to 0. Its
                        // maximum is left as it was.
                        label4.Text = "";
                        label6.Text = "";
                        label10.Text = "";
                        progressBar1.Value = 0;

                        SetConnectState(false);
                        // Unlike the connected branch, this branch also resets the picking-app
                        // state, the related-data state and the NIPPO machine state, and disables
                        // their controls.
                        SetConnectPickingAppState(false);

                        checkBox3.Enabled = false;
                        radioButton29.Enabled = false;
                        label62.Enabled = false;   

                        // groupBox21 and linkLabel20 are disabled together with the related-data
                        // state.
                        SetConnectAddDbRelDataAppState(false);
                        groupBox21.Enabled = false;
                        linkLabel20.Enabled = false;

                        // SetConnectNIPPOMachine(false) is the last reset step in this branch.
                        SetConnectNIPPOMachine(false);
                    }
                }
            }

            // Form8 was shown modally, so it is disposed here. This applies whichever button
            // closed it.
            f8.Dispose();
        }

    #endregion

    #endregion

    }
}
