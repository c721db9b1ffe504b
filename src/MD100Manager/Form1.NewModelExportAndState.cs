/*
 * Exports barcode reads from the device drive chosen in comboBox1 to the CSV file named in
 * textBox1, and keeps the form's connection, tab and option state in step with the user's choices.
 * The export reads TARGET.TXT either line by line or, when TARGET.BIN exists, through that file's
 * offset and length index. It drops blank records and the record numbers listed in DELETE.TXT,
 * then sorts the rest into one or two output files according to options saved in Settings. The
 * check-box and radio handlers further down write those same Settings keys (Datasiwake, SetDataNo,
 * huyoucheck, TxtDeletecsvimport), so changing them alters the next export. Flag fields are
 * written through small Set methods and read through matching getters, and DispSetting3Tab and
 * DispPickingTab use their own flags so a tab is never inserted twice.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Data;
using Microsoft.VisualBasic;
using MD100Manager.Properties;
using System.Security.Permissions;

namespace MD100Manager
{
    public partial class Form1 : Form
    {
        //***** CSV自動出力処理
        private int ExportCsv_APKVer3quick()
        {
            //出力場所の一時保存
            string drivePath = comboBox1.Text;
            //Tempフォルダパス
            string csvOutTemp = Path.GetTempPath();

            //↓追加2015/08/20
            string T_strTitle = "確認";
            // A minimized window means the export is running automatically. That state also
            // decides, at each exit below, whether the result is shown in a message box or in a
            // tray balloon.
            if (this.WindowState == FormWindowState.Minimized) { T_strTitle = "確認（自動出力）"; }
            //↑

            //csv出力用カウンター
            string[] csvout1;
            // counter1 indexes ReadCsv, and counter2 counts non-blank records as they are met, so
            // it is compared against DELETE.TXT numbers. counter3 and counter4 number the lines of
            // the main output and the _NoData output separately.
            int counter1 = 0;
            int counter2 = 0;
            int counter3 = 0;
            int counter4 = 0;
            int deletecount = 0;
            // Each array starts with one slot and grows by one after every fill, so the last slot
            // is always the next one to fill. The arrays therefore hold Length-1 finished lines,
            // which is why the writers stop at Length-1.
            stringEnc[] huyousave = new stringEnc[1];
            stringEnc[] notdata = new stringEnc[1];

            // bNewFormat is set when TARGET.BIN is absent. In that case TARGET.TXT is read as
            // plain Shift-JIS lines with no index.
            bool bNewFormat = false;
            bool b_NoHuyou = false;
            // ui_Category is 0 for unmarked records, 1 for ",:y", 2 for ",:n" and 3 for ",:s".
            // b_NoHuyou is true only for category 2.
            uint ui_Category = 0;

            //オープションの取得
            int huyoucheck = Settings.Default.huyoucheck;         //照合情報
            int Datasiwake = Settings.Default.Datasiwake;         //データ仕分け
            int SetDataNo = Settings.Default.SetDataNo;           //データ行番号付加

            //指定のcsviフォルダにTEXTファイルがあるかどうか
            if (!File.Exists(comboBox1.Text + "TARGET.TXT"))
            {
                // Return values are: 1 when TARGET.TXT is missing, 0 on success or when there is
                // nothing to export, 9999 after a raw copy of a damaged index, 9998 when the user
                // declines that copy, -1 when export fails, and -2 when clearing the source files
                // fails.
                return 1;
            }

            //削除予約データを読み込む
            if (File.Exists(drivePath + "DELETE.TXT"))
            {
                // The file is copied to the temp folder first and then read from the copy.
                // Overwrite is true so that a copy left by an earlier run is replaced.
                File.Copy(drivePath + "DELETE.TXT", csvOutTemp + "DELETE.txt", true);
                string[] deletefile = File.ReadAllLines(csvOutTemp + "DELETE.txt");

                // An empty DELETE.TXT leaves deletecount at 0, so no record is skipped. csvout1
                // still gets a value so that it is always assigned before the loop.
                if (!deletefile.Any())
                {
                    csvout1 = "".Split(',');
                    deletecount = 0;
                }
                else
                {
                    // Lines `Bar Code,Description`, `"5",","1"` and `"9",","1"` are joined with @.
                    // Removing `,","1"`, the quotes and the header leaves `5@9`. That becomes
                    // `5,9`, which splits into ["5","9"].
                    string stDt = string.Join("@", deletefile);
                    stDt = stDt.Replace(",\",\"1\"", "");
                    stDt = stDt.Replace("\"", "");
                    stDt = stDt.Replace("Bar Code,Description@", "");       //@は区切り
                    stDt = stDt.Replace("@", ",");                          //@は区切り
                    deletefile[0] = stDt;
                    csvout1 = deletefile[0].Split(',');
                    // The field count is the number of commas plus one, so "3,7,9" has two commas
                    // and gives 3, and a single "2" gives 1.
                    deletecount = CountChar(deletefile[0], ',');
                    deletecount++;
                }
            }
            else
            {
                csvout1 = "".Split(',');
                deletecount = 0;
            }

            // Reading and writing share one try block. Any exception shows the message and returns
            // -1 before the clearing step below, so the source files are left as they were.
            try
            {
                //csvファイル生成
                //テキスト読み込み
                if (!File.Exists(comboBox1.Text + "TARGET.BIN"))
                {
                    bNewFormat = true;
                }

                Encoding encode = Encoding.GetEncoding("shift_jis");
                string[] ReadCsv;
                uint[] eEncode;
                byte[] writetext;
                if (bNewFormat)
                {
                    // Shift-JIS is assumed for every line here, so eEncode stays 0 (non-UTF-8) for
                    // all of them.
                    ReadCsv = File.ReadAllLines(comboBox1.Text + @"\" + "TARGET.TXT", encode);
                    eEncode = new uint[ReadCsv.Length];
                    for (int i = 0; i < ReadCsv.Length; ++i)
                    {
                        eEncode[i] = 0;
                    }
                }
                else
                {
                    FileInfo info = new FileInfo(comboBox1.Text + @"\" + "TARGET.BIN");
                    int i_RecSize = 6;
                    // Each index record is 6 bytes: a 4-byte offset and a 2-byte length. Integer
                    // division drops a trailing partial record, so a 20-byte file gives 3 records.
                    int i_AddrNum = (int)(info.Length / i_RecSize);
                    ReadCsv = new string[i_AddrNum];
                    eEncode = new uint[ReadCsv.Length];

                    using (FileStream sKey = new FileStream(comboBox1.Text + @"\" + "TARGET.BIN", FileMode.Open, FileAccess.Read))
                    {
                        byte[] bKeyInf = new byte[sKey.Length];
                        sKey.Read(bKeyInf, 0, bKeyInf.Length);

                        using (FileStream s = new FileStream(comboBox1.Text + @"\" + "TARGET.TXT", FileMode.Open, FileAccess.Read))
                        {
                            // The whole index is validated before any record is read. A failed
                            // check offers to copy the text file unchanged instead of parsing it.
                            if (!IsCorrectTargetBin(bKeyInf, i_AddrNum, (uint)s.Length))
                            {
                                DialogResult dar = CustomMessageBox.Show(this, "読み取りデータの管理情報が壊れています\n次の情報を無視して出力します\n\n  ・本体で指示したデータの削除予約\n  ・出力形式（※１つのファイルに出力します）\n  ・出力オプション\n\nよろしいですか？", T_strTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                                if (dar == DialogResult.Yes)
                                {
                                    //管理情報が壊れているときは「TARGET.TXT」をそのまま出力先にコピーする
                                    CopyFile(comboBox1.Text + @"\" + "TARGET.TXT", textBox1.Text);
                                    CustomMessageBox.Show(this, "出力が完了しました\n\n【接続解除】ボタンで接続解除後、本体メニューの「ファイル操作」→「初期化」で読み取りデータをクリアし、壊れた管理情報を修復してください", T_strTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);

                                    //↓追加2015/08/20
                                    if (this.WindowState == FormWindowState.Minimized) { open_EXE(); }
                                    //↑
                                    return 9999;
                                }
                                // Choosing No writes nothing and leaves the source files alone.
                                // Both using blocks close their streams on either return.
                                return 9998;
                            }


                            for (int i = 0; i < i_AddrNum; ++i)
                            {
                                // The offset is read in BitConverter byte order (little-endian on
                                // Windows) with the top two bits masked off. For example,
                                // 0x4000000A gives an offset of 10.
                                uint ui_Offset = BitConverter.ToUInt32(bKeyInf, i * i_RecSize) & 0x3FFFFFFF;

                                // An offset past the end of the text file yields a blank record.
                                // The loop below skips blank records without counting them against
                                // DELETE.TXT numbers.
                                if (s.Length <= ui_Offset)
                                {
                                    ReadCsv[i] = "";
                                    continue;
                                }

                                s.Seek(ui_Offset, SeekOrigin.Begin);
                                ushort us_Len = BitConverter.ToUInt16(bKeyInf, i * i_RecSize + 4);
                                // A length over MAX_LEN_KEY, or one that would read past the end
                                // of the file, also yields a blank record rather than a short
                                // read.
                                if ((us_Len > MAX_LEN_KEY) || (s.Length < ui_Offset + us_Len))
                                {
                                    ReadCsv[i] = "";
                                    continue;
                                }
                                byte[] byteKey = new byte[us_Len];
                                s.Read(byteKey, 0, us_Len);
                                // The encoding is detected per record and kept in eEncode, so the
                                // writer re-encodes each line with the same encoding it was read
                                // in.
                                eEncode[i] = GetStringEncode(byteKey);

                                if (eEncode[i] == UI_CHARENC_UTF8)
                                {
                                    ReadCsv[i] = Encoding.UTF8.GetString(byteKey);
                                }
                                else
                                {
                                    ReadCsv[i] = encode.GetString(byteKey);
                                }
                                // Trailing CR and LF are trimmed because every output line gets
                                // its own "\r\n" appended later.
                                ReadCsv[i] = ReadCsv[i].TrimEnd('\r', '\n');
                            }
                        }
                    }
                }
                // The empty check that follows is required. The while loop indexes ReadCsv[0]
                // before it ever tests for the end, so an empty array would throw.
                int iTargetLength = ReadCsv.Length;
                //読み取り済みデータがなかったら終了
                if (!ReadCsv.Any())
                {
                    //手動実行ボタンの場合はメッセージを表示して終わる
                    if (!(this.WindowState == FormWindowState.Minimized))
                    {
                        CustomMessageBox.Show(this, "データが存在しないためCSV出力を中止しました。", T_strTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        //自動実行の場合はバルーンチップを表示して終わる
                        notifyIcon1.BalloonTipText = "データが存在しないためCSV自動出力を中止しました。";
                        notifyIcon1.BalloonTipIcon = ToolTipIcon.Warning;
                        notifyIcon1.ShowBalloonTip(2000);
                    }

                    // This returns 0, the same value as a completed export, but no output file has
                    // been created.
                    return 0;
                }

                //行番号付加
                //一行ずつデータを読んで出力用に振り分ける
                while (true)
                {
                    //フィルター挿入
                    bool filter = false;
                    // Blank records are skipped before the delete check and do not advance
                    // counter2. DELETE.TXT numbers therefore count only non-blank records.
                    if (string.IsNullOrWhiteSpace(ReadCsv[counter1]))
                    {
                        filter = true;
                    }
                    else
                    {
                        for (int i = 0; i < deletecount; i++)
                        {
                            csvout1[i] = csvout1[i].Replace(",\",\"1\"", "");
                            csvout1[i] = csvout1[i].Replace("\"", "");
                            // Take records A, "", B, C with DELETE.TXT containing "2". A is
                            // compared with "1" and kept (counter2 becomes 1). The blank record is
                            // skipped. B matches "2" and is dropped (counter2 becomes 2). C is
                            // compared with "3" and kept.
                            if (csvout1[i] == (counter2 + 1).ToString())
                            {
                                filter = true;
                                // A deleted record still advances counter2. Without this, every
                                // later record would be compared against a number that is one too
                                // low.
                                counter2++;
                                break;
                            }
                        }
                    }

                    if (filter == false)
                    {
                        //モードによる照合、数量補正情報巻き戻しの判定
                        if (ReadCsv[counter1].Contains(",:y")) { b_NoHuyou = false; ui_Category = 1; }
                        else if (ReadCsv[counter1].Contains(",:n")) { b_NoHuyou = true; ui_Category = 2; }
                        else if (ReadCsv[counter1].Contains(",:s")) { b_NoHuyou = false; ui_Category = 3; }
                        else { b_NoHuyou = false; ui_Category = 0; }
                        if (huyoucheck == 1)
                        {
                            // Markers are stripped only after the category has been decided.
                            // Routing still follows them even when they are removed from the
                            // output text.
                            ReadCsv[counter1] = ReadCsv[counter1].Replace(",:s", "");
                            ReadCsv[counter1] = ReadCsv[counter1].Replace(",:y", "");
                            ReadCsv[counter1] = ReadCsv[counter1].Replace(",:n", "");
                        }

                        if (SetDataNo == 1)
                        {
                            //行番号有効
                            if (b_NoHuyou == true && Datasiwake == 1)
                            {
                                //照合情報なしデータだけを出力するチェック入れてるときは、照合情報なしデータを保存ファイル
                                notdata[notdata.Length - 1].str = (counter4 + 1).ToString() + "," + ReadCsv[counter1] + "\r\n";
                                notdata[notdata.Length - 1].enc = eEncode[counter1];
                                Array.Resize(ref notdata, notdata.Length + 1);
                                counter4++;
                            }
                            else if (ui_Category == 3 && Datasiwake == 1)
                            {
                                /* 補正データ */
                            }
                            else
                            {
                                //照合情報なしデータがあるの書き込み
                                huyousave[huyousave.Length - 1].str = (counter3 + 1).ToString() + "," + ReadCsv[counter1] + "\r\n";
                                huyousave[huyousave.Length - 1].enc = eEncode[counter1];
                                Array.Resize(ref huyousave, huyousave.Length + 1);
                                counter3++;
                            }

                        }
                        else
                        {
                            //行番号無効
                            if (b_NoHuyou == true && Datasiwake == 1)
                            {
                                //照合情報なしデータだけを出力するチェック入れてるときは、照合情報なしデータを保存ファイル
                                notdata[notdata.Length - 1].str = ReadCsv[counter1] + "\r\n";
                                notdata[notdata.Length - 1].enc = eEncode[counter1];
                                Array.Resize(ref notdata, notdata.Length + 1);
                                counter4++;
                            }
                            else if (ui_Category == 3 && Datasiwake == 1)
                            {
                                /* 補正データ */
                            }
                            else
                            {
                                //照合情報なしデータがあるの書き込み
                                huyousave[huyousave.Length - 1].str = ReadCsv[counter1] + "\r\n";
                                huyousave[huyousave.Length - 1].enc = eEncode[counter1];
                                Array.Resize(ref huyousave, huyousave.Length + 1);
                                counter3++;
                            }
                        }
                        // counter2 advances once for every non-blank record that is kept, keeping
                        // DELETE.TXT numbering aligned with the device's record order.
                        counter2++;
                    }
                    counter1++;
                    // The loop ends just after the last index. The earlier empty check guarantees
                    // at least one pass is valid.
                    if (iTargetLength == counter1) break;

                }

                //CSVファイルに出力データ書き出し

                BinaryWriter saveCsv = new BinaryWriter(File.Create(textBox1.Text));
                // Each line is encoded with its own flag, so one file can mix UTF-8 and Shift-JIS
                // lines. No byte-order mark is added, because only the raw bytes are written.
                for (int i = 0; i < huyousave.Length - 1; ++i)
                {
                    if (huyousave[i].enc == UI_CHARENC_UTF8)
                    {
                        writetext = Encoding.UTF8.GetBytes(huyousave[i].str);
                    }
                    else
                    {
                        writetext = Encoding.GetEncoding("shift_jis").GetBytes(huyousave[i].str);
                    }
                    saveCsv.Write(writetext);
                }
                saveCsv.Close();

                //照合情報なしデータを別ファイルに書き出し
                if (Datasiwake == 1)
                {
                    // The _NoData file name is built by replacing ".csv" in the output path, so
                    // out.csv becomes out_NoData.csv. It is written only when Datasiwake is 1.
                    BinaryWriter saveCsv_no = new BinaryWriter(File.Create(textBox1.Text.Replace(".csv", "_NoData.csv")));
                    for (int i = 0; i < notdata.Length - 1; ++i)
                    {
                        if (notdata[i].enc == UI_CHARENC_UTF8)
                        {
                            writetext = Encoding.UTF8.GetBytes(notdata[i].str);
                        }
                        else
                        {
                            writetext = Encoding.GetEncoding("shift_jis").GetBytes(notdata[i].str);
                        }
                        saveCsv_no.Write(writetext);
                    }
                    saveCsv_no.Close();
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(this, "出力に失敗しました。\n\n" + ex.Message, T_strTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }

            //読み込んだバーコードファイルを削除
            int iTxtDeletecsvimport = Settings.Default.TxtDeletecsvimport;

            // Clearing runs only after both output files have been written without an exception.
            try
            {
                if (iTxtDeletecsvimport == 1)
                {
                    //各TEXTを削除
                    using (File.Create(comboBox1.Text + @"\" + "TARGET.TXT"))
                    {
                        using (File.Create(comboBox1.Text + @"\" + "DELETE.TXT"))
                        {
                            if (!bNewFormat)
                            {
                                using (File.Create(comboBox1.Text + @"\" + "TARGET.BIN"))
                                { }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(this, "読み取り済みバーコードデータの削除に失敗しました。\n\n" + ex.Message, T_strTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // By the time -2 is returned, the CSV output has already been written.
                return -2;
            }

            if (!(this.WindowState == FormWindowState.Minimized))
            {
                if (iTxtDeletecsvimport == 1)
                {
                    CustomMessageBox.Show(this, "出力が完了しました。\n\n※読み取り済みバーコードデータを削除しました。", T_strTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);

                }
                else
                {
                    CustomMessageBox.Show(this, "出力が完了しました。", T_strTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                //自動実行の場合はバルーンチップを表示して終わる
                if (iTxtDeletecsvimport == 1)
                {
                    notifyIcon1.BalloonTipText = "自動出力が完了しました。\n※読み取り済みバーコードデータを削除しました。";
                }
                else
                {
                    notifyIcon1.BalloonTipText = "自動出力が完了しました。";
                }
                notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
                notifyIcon1.ShowBalloonTip(2000);
            }
            return 0;
        }
        //**********




        public bool IsCorrectTargetBin(byte[] b_BIN, int i_Num, uint ui_TxtLen)
        {
            // Records must be contiguous from offset 0, each no longer than MAX_LEN_KEY and all
            // within ui_TxtLen. Records (0,10) and (10,5) against a 20-byte text pass, but (0,10)
            // followed by (12,5) fails on the second record.
            bool b_Ret = false;

            int i_RecSize = 6;
            uint ui_Offset = 0;
            for (int i = 0; i < i_Num; ++i)
            {
                // The same 30-bit mask is used here as in the reader, so both compare identical
                // offsets.
                uint ui_TblOffset = BitConverter.ToUInt32(b_BIN, i * i_RecSize) & 0x3FFFFFFF;
                if (ui_TblOffset != ui_Offset)
                {
                    return b_Ret;
                }

                ushort us_Len = BitConverter.ToUInt16(b_BIN, i * i_RecSize + 4);
                if (us_Len > MAX_LEN_KEY)
                {
                    return b_Ret;
                }

                ui_Offset += us_Len;
                // ui_Offset is the running end of the records checked so far. It fails as soon as
                // it passes the text length. Each length is capped beforehand, so the sum stays
                // small.
                if (ui_TxtLen < ui_Offset)
                {
                    return b_Ret;
                }
            }

            // An index with zero records passes, and the caller then reads no lines.
            b_Ret = true;
            return b_Ret;
        }


        //ソフト名：確認
        //日  付  ：2016/11/07
        //仕  様  ：指定したファイルを別ファイルとしてコピー
        public void CopyFile(string s_From, string s_To)
        {
            File.Copy(s_From, s_To, true);
            // ネットワークフォルダ（ReadOnly属性）対応
            File.SetLastWriteTime(s_To, DateTime.Now);
        }

        //CSV自動出力のチェックため文言を数える(改行コードも含まれるので注意！)
        public static int CountChar(string s, char c)
        {
            // Every occurrence is counted by comparing lengths before and after removal. "3,7,9"
            // is 5 characters long and 3 without commas, which gives 2.
            return s.Length - s.Replace(c.ToString(), "").Length;
        }

        //ソフト名：確認
        //日  付  ：2016/11/28
        //仕  様  ：照合DB作成オプション
        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            // When disconnected, or when an encode-aware device is connected and appending is off,
            // the CSV encoding choice stays editable. A connected device that is not encode-aware
            // always locks it.
            if (GetConnectState())
            {
                if (IsConnectDBEncodeModel())
                {
                    if (checkBox2.Checked)
                    {
                        //追記するとき
                        int i_Enc = GetDBEncode();
                        // GetDBEncode returns 0 for a Shift-JIS database and 1 for a UTF-8 one.
                        // Appending is refused when the selected CSV encoding differs from the
                        // database's.
                        if ((rdbShiftJIS.Checked && i_Enc != 0) || (rdbUTF8.Checked && i_Enc != 1))
                        {
                            string dbEncodeName = (i_Enc == 0) ? "Shift-JIS" : "UTF-8";
                            string csvEncodeName = rdbShiftJIS.Checked ? "Shift-JIS" : "UTF-8";
                            string strMsg = string.Format("既存照合DBの文字エンコードは「{0}」です\n" +
                                "作成元ファイル（CSV）の文字エンコード「{1}」と異なるため追記できません", dbEncodeName, csvEncodeName);
                            DialogResult iRet1 = CustomMessageBox.Show(this, strMsg,
                                "オプション", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // Unchecking raises CheckedChanged again. That nested call takes the
                            // unchecked branch, re-enables the group and saves false, and this
                            // return then skips the outer save.
                            checkBox2.Checked = false;
                            return;
                        }

                        // After a successful match the encoding group is locked, so the CSV
                        // encoding cannot drift away from the database being appended to.
                        groupBoxCsvEnc.Enabled = false;
                    }
                    else
                    {
                        groupBoxCsvEnc.Enabled = true;
                    }
                }
                else
                {
                    groupBoxCsvEnc.Enabled = false;
                }
            }
            else
            {
                groupBoxCsvEnc.Enabled = true;
            }

            // Every path that reaches here saves the current check state. The only exception is
            // the refused-append return above, which the nested call has already covered.
            Settings.Default["DBMakeAdd"] = checkBox2.Checked;
            Settings.Default.Save();
        }

        //ソフト名：確認
        //日  付  ：2018/05/09
        //仕  様  ：概要欄に表示分割文言数
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            Settings.Default["DBMake1Line"] = checkBox1.Checked;
            Settings.Default.Save();
            if (textBox3.Text != "")
            {
                // The rebuild runs only when a database file path is present in textBox3.
                MD100DBMAKEBUN(1);
            }
        }

        //ソフト名：確認
        //日  付  ：2019/12/11
        //仕  様  ：オプション表記を増設
        private void checkBox4_CheckedChanged(object sender, EventArgs e)
        {
            //ピッキング照合用データが存在する場合のみ活動させる
            if (dataGridView6.Rows.Count > 0)
            {
                // The button11 handler is re-run so the picking grid is redrawn with the new
                // option, but only when the grid has rows.
                button11_Click(sender, e);
            }
        }

        //ソフト名：確認
        //日  付  ：2017/12/07
        //仕  様  ：右上の「X」ボタン変更
        //ソフト名：確認
        //日  付  ：2016/11/08
        //仕  様  ：右上の「X」ボタン変更
        private void 終了XToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        //ソフト名：確認
        //日  付  ：2016/11/04
        //仕  様  ：照合DBファイルのパスが無しの時の処理
        private void textBox3_TextChanged(object sender, EventArgs e)
        {
            // Clearing the path disables the related controls, empties dataGridView3 and resets
            // the saved column number to 1.
            if (textBox3.Text.Length == 0)
            {
                //照合ファイルが無い場合はボタン非活性化
                //ついでに列番号と概要欄をリセット
                button25.Enabled = false;
                numericUpDown5.Enabled = false;
                label49.Enabled = false;

                dataGridView3.Rows.Clear();
                dataGridView3.Columns.Clear();

                //デフォルト(1行目)
                int d_i = 1;
                Settings.Default["readcsvretu"] = d_i;
                Settings.Default.Save();
                // The setting is saved before the control is updated, so both hold 1.
                numericUpDown5.Value = d_i;
            }
        }



        private void SetConnectState(bool b_State)
        {
            // A disconnect re-enables the mode controls, caps each of the four NumericUpDown edit
            // boxes (Controls[1]) at three typed characters, and clears the MD80xBC state.
            // Connecting only records the flag.
            b_NowConnectState_s = b_State;
            if (!b_State)
            {
                radio9.Enabled = true;
                label22.Enabled = true;
                radio25.Enabled = true;
                label56.Enabled = true;
                ((System.Windows.Forms.TextBox)this.numericUpDown1.Controls[1]).MaxLength = 3;
                ((System.Windows.Forms.TextBox)this.numericUpDown2.Controls[1]).MaxLength = 3;
                ((System.Windows.Forms.TextBox)this.numericUpDown3.Controls[1]).MaxLength = 3;
                ((System.Windows.Forms.TextBox)this.numericUpDown4.Controls[1]).MaxLength = 3;
                // This also rebuilds comboBox2, so its first entry goes back to the non-MD80xBC
                // name.
                SetConnectMD80xBCState(false);
            }
        }
        public static bool GetConnectState()
        {
            return b_NowConnectState_s;
        }

        //ソフト名：確認
        //日  付  ：2016/08/24
        //仕  様  ：MS3690接続フラグ
        private void SetConnectMS3690State(bool b_State)
        {
            b_MS3690_s = b_State;
        }
        public static bool IsConnectMS3690()
        {
            return b_MS3690_s;
        }

        private void SetConnectMD80xBCState(bool b_State)
        {
            // comboBox2 is rebuilt with exactly two entries. Settings.Default.MD100Mode must be
            // -1, 0 or 1, because any other index throws when it is assigned to SelectedIndex.
            b_MD80xBC_s = b_State;
            string firstModeName;
            if (!b_MD80xBC_s)
            {
                firstModeName = "読み取りモード";
            }
            else
            {
                firstModeName = "コレクトモード";
            }

            comboBox2.Items.Clear();
            comboBox2.Items.Add(firstModeName);
            comboBox2.Items.Add("照合モード");
            comboBox2.SelectedIndex = Settings.Default.MD100Mode;

            // The group box caption follows the first mode name, so it changes together with the
            // combo box.
            groupBox8.Text = firstModeName;
        }
        private bool IsConnectMD80xBC()
        {
            return b_MD80xBC_s;
        }

        private void SetDispSetting3TabState(bool b_State)
        {
            // This flag mirrors whether tabPage6 is currently in tabControl1. It is the only guard
            // against inserting the page twice.
            b_DispSetting3TabState_s = b_State;
        }
        private bool IsDispSetting3Tab()
        {
            return b_DispSetting3TabState_s;
        }

        private void DispSetting3Tab(bool b_Disp)
        {
            // The tab is hidden when display is not requested or when no MD80xBC is connected.
            // Either way the flag is cleared, so a later show inserts the page again.
            if (!b_Disp || !IsConnectMD80xBC())
            {
                this.tabControl1.TabPages.Remove(this.tabPage6);
                SetDispSetting3TabState(false);
            }
            else
            {
                if (IsDispSetting3Tab())
                {
                    return;
                }

                // The page is inserted at index 3 of the tab control.
                this.tabControl1.TabPages.Insert(3, this.tabPage6);

                string str_MD80xBC = Settings.Default.MD100Ver;
                // The send-result controls are enabled when CompareVersion of the saved MD100Ver
                // against "3.3.0" returns zero or more, and disabled otherwise.
                int iRet = CompareVersion(str_MD80xBC, "3.3.0");
                if (iRet >= 0)
                {
                    grpbSendResult.Enabled = true;
                    linkSendResult.Enabled = true;
                }
                else
                {
                    grpbSendResult.Enabled = false;
                    linkSendResult.Enabled = false;
                }

                SetDispSetting3TabState(true);
            }
        }

        private void SetDispPickingTabState(bool b_State)
        {
            b_DispPickingTabState_s = b_State;
        }
        private bool IsDispPickingTab()
        {
            return b_DispPickingTabState_s;
        }

        private void DispPickingTab(bool b_Disp)
        {
            // Hiding also clears the picking grid, resets its caption and disables button12, so
            // stale data is not shown when the tab returns.
            if (!b_Disp || !IsExistMatchDBFiles())
            {
                this.tabControl1.TabPages.Remove(this.tabPage7);
                this.dataGridView6.Rows.Clear();
                this.dataGridView6.Columns.Clear();
                this.groupBox22.Text = "ピッキング照合用データの内容";
                this.button12.Enabled = false;
                SetDispPickingTabState(false);
            }
            else
            {
                if (IsDispPickingTab())
                {
                    return;
                }

                // The picking page is inserted at index 6, and its flag then blocks a second
                // insert.
                this.tabControl1.TabPages.Insert(6, this.tabPage7);
                SetDispPickingTabState(true);
            }
        }

        private void SetConnectPickingAppState(bool b_State)
        {
            b_PickingAppConnect_s = b_State;
        }
        private bool IsConnectPickingApp()
        {
            return b_PickingAppConnect_s;
        }

        private void SetConnectAddDbRelDataAppState(bool b_State)
        {
            b_AddDbRelDataAppConnect_s = b_State;
        }
        private bool IsConnectAddDbRelDataApp()
        {
            return b_AddDbRelDataAppConnect_s;
        }

        private void SetConnectNIPPOMachine(bool b_State)
        {
            b_NIPPOMachineConnect_s = b_State;
        }
        private bool IsConnectNIPPOMachine()
        {
            return b_NIPPOMachineConnect_s;
        }

        //↓追加2015/09/09
        private void rdBtn通常_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rdBtn通常.Checked == true)
            {
                // Datasiwake 0 writes every record to one file, while 1 sends ",:n" records to the
                // _NoData file and drops ",:s" records.
                Settings.Default["Datasiwake"] = 0;
            }
            else
            {
                Settings.Default["Datasiwake"] = 1;
            }

            Settings.Default.Save();
        }

        private void rdBtnファイル別_CheckedChanged(object sender, EventArgs e)
        {
            // This handler and rdBtn通常's both fire when the selection moves between the two
            // buttons. Both write the same value, so the result does not depend on which fires
            // first.
            if (this.rdBtnファイル別.Checked == true)
            {
                Settings.Default["Datasiwake"] = 1;
            }
            else
            {
                Settings.Default["Datasiwake"] = 0;
            }

            Settings.Default.Save();
        }
        //↑

        //本体の行番号付加チェック項目
        private void chkBox行番号付加_CheckStateChanged(object sender, EventArgs e)
        {
            if (this.chkBox行番号付加.Checked == true)
            {
                // SetDataNo 1 makes the export prefix each output line with its own 1-based
                // number.
                Settings.Default["SetDataNo"] = 1;
            }
            else
            {
                Settings.Default["SetDataNo"] = 0;
            }

            Settings.Default.Save();
        }

        //本体の照合情報出力なし
        private void chkBox照合情報出力なし_CheckStateChanged(object sender, EventArgs e)
        {
            if (this.chkBox照合情報出力なし.Checked == true)
            {
                // huyoucheck 1 makes the export remove the ",:s", ",:y" and ",:n" markers from the
                // output text.
                Settings.Default["huyoucheck"] = 1;
            }
            else
            {
                Settings.Default["huyoucheck"] = 0;
            }

            Settings.Default.Save();
        }

        //本体の読出し済みデータ初期化
        private void chkBox読み取りデータ初期化_CheckStateChanged(object sender, EventArgs e)
        {
            if (this.chkBox読み取りデータ初期化.Checked == true)
            {
                // TxtDeletecsvimport 1 makes the export truncate TARGET.TXT, DELETE.TXT and
                // TARGET.BIN after a successful write.
                Settings.Default["TxtDeletecsvimport"] = 1;
            }
            else
            {
                Settings.Default["TxtDeletecsvimport"] = 0;
            }

            Settings.Default.Save();
        }

        //ソフト名：確認
        //日  付  ：2017/05/22
        //内  容  ：PC日時を本体に設定
        private void chkBox日時合わせ_CheckStateChanged(object sender, EventArgs e)
        {
            // This setting is stored as a bool, unlike the integer 0/1 options above.
            Settings.Default["SetDateTimeFromPC"] = chkBox日時合わせ.Checked;
            Settings.Default.Save();
        }

        //ソフト名：確認
        //日  付  ：2019/12/11
        //内  容  ：ピッキング照合用データの新規作成　設定保存
        private void checkBox3_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkBox3.Checked)
            {
                // MakePickingData is stored as 1 or 0.
                Settings.Default["MakePickingData"] = 1;
            }
            else
            {
                Settings.Default["MakePickingData"] = 0;
            }

            Settings.Default.Save();
        }

        //ソフト名：確認
        //日  付  ：2016/07/06
        //仕  様  ：隠し設定
        private void ソフトの環境設定ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.openform3();
        }

        //ソフト名：確認
        //日  付  ：2016/11/29
        //仕  様  ：右クリックメニューの自動出力待機チェック時に左クリック
        private void 自動出力待機ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            button1_Click(sender, e);
        }

        //ソフト名：確認
        //日  付  ：2017/06/12
        //仕  様  ：本体番号　なしラジオボタンを押した時
        private void radio10_Click(object sender, EventArgs e)
        {
            // Number box editing is off when "none" is chosen, but its text is not cleared here.
            this.textBox4.Enabled = false;

        }

        //ソフト名：確認
        //日  付  ：2017/06/12
        //仕  様  ：本体番号　ありラジオボタンを押した時、テキストボックスを編集可・フォーカス当て
        private void radio11_Click(object sender, EventArgs e)
        {
            this.textBox4.Enabled = true;
            this.textBox4.Focus();
        }

        private void rbnDelayChar01_Click(object sender, EventArgs e)
        {
            // Only the fourth delay choice enables the delay text box. The first three disable it
            // without clearing it.
            this.tbDelayChar.Enabled = false;
        }

        private void rbnDelayChar02_Click(object sender, EventArgs e)
        {
            this.tbDelayChar.Enabled = false;
        }

        private void rbnDelayChar03_Click(object sender, EventArgs e)
        {
            this.tbDelayChar.Enabled = false;
        }

        private void rbnDelayChar04_Click(object sender, EventArgs e)
        {
            // Focus moves to the box so that a value can be typed straight away.
            this.tbDelayChar.Enabled = true;
            this.tbDelayChar.Focus();
        }

        private void rbnDelayCode01_Click(object sender, EventArgs e)
        {
            // The code-delay choices follow the same rule: only the fourth enables tbDelayCode.
            this.tbDelayCode.Enabled = false;
        }

        private void rbnDelayCode02_Click(object sender, EventArgs e)
        {
            this.tbDelayCode.Enabled = false;

        }

        private void rbnDelayCode03_Click(object sender, EventArgs e)
        {
            this.tbDelayCode.Enabled = false;
        }

        private void rbnDelayCode04_Click(object sender, EventArgs e)
        {
            this.tbDelayCode.Enabled = true;
            this.tbDelayCode.Focus();

        }

        //ソフト名：確認
        //日  付  ：2017/05/26
        //仕  様  ：本体の日時更新用ファイル内に記入する日時生成
        private void MakeDateTimeInfFile()
        {
            // DATETIME.TXT is always created or truncated in the drive folder. Any exception is
            // shown under the disconnect caption instead of propagating.
            try
            {
                //ファイル名
                string path = comboBox1.Text + @"\" + "DATETIME.TXT";

                //日時
                DateTime now = DateTime.Now;
                //秒を加算しておく（一応）
                now = now.AddSeconds(6);

                //日時ファイル作成
                using (StreamWriter sw = new StreamWriter(path, false, Encoding.GetEncoding("shift_jis")))
                {
                    // The timestamp is written 6 seconds ahead of the PC clock, and only when the
                    // check box is on and the window is not minimized. In every other case the
                    // file is left empty. For example, 14:50:30 on the PC ends in 145036.
                    if (chkBox日時合わせ.Checked && !(this.WindowState == FormWindowState.Minimized))
                    {
                        //ファイル書き込み
                        //例）20170526145030
                        sw.Write(now.ToString("yyyyMMddHHmmss"));
                    }
                    // The writer is closed before the sleep, so the file is complete on disk
                    // during the two-second wait. Thread.Sleep blocks the calling thread for that
                    // time.
                    sw.Close();
                    //切断直前だけど一応待っとく
                    Thread.Sleep(2000); // 2秒待つ
                }
            }
            catch (System.Exception exp)
            {
                CustomMessageBox.Show(this, exp.Message, "接続解除",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        //ソフト名：確認
        //日  付  ：2017/06/12
        //仕  様  ：本体番号テキストボックスはマイナスはNGって表示
        private void textBox4_Leave(object sender, EventArgs e)
        {
            // An empty box is accepted and means no number has been entered.
            if (this.textBox4.Text == null || this.textBox4.Text == "")
            {
            }
            else
            {
                // Text that is not an integer (pasted past the KeyPress filter), zero or a negative
                // value is cleared, and focus returns to the box.
                if (!Int32.TryParse(this.textBox4.Text, out int i_No) || i_No <= 0)
                {
                    CustomMessageBox.Show(this, "本体番号には 1 以上の値を指定してください。", "本体番号",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.textBox4.ResetText();
                    this.textBox4.Focus();
                }

            }

        }

        //ソフト名：確認
        //日  付  ：2017/09/11
        //仕  様  ：右上の「X」ボタン変更
        private void 電源btn_Click(object sender, EventArgs e)
        {
            Close();
        }

        //ソフト名：確認
        //日  付  ：2018/10/01
        //仕  様  ：隠し日時合わせ
        private void btn隠し日時合わせ表示_Click(object sender, EventArgs e)
        {
            // The date-sync check box is shown or hidden only when Alt is held during the click.
            if ((ModifierKeys & Keys.Alt) == Keys.Alt)
            {
                chkBox日時合わせ.Visible = !chkBox日時合わせ.Visible;
            }
        }

        //ディスクの情報更新用
        private void timer_USB_Tick(object sender, EventArgs e)
        {
            // Each timer tick re-runs the device scan.
            USBsyutoku();
        }

        //ドライブ情報更新用
        private void timer_DiskInfo_Tick(object sender, EventArgs e)
        {
            // Each tick refreshes the drive information.
            UpdateDriveInfo();
        }

        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
        }

        private void button10_Click(object sender, EventArgs e)
        {
        }

        private uint GetStringEncode(byte[] byte_String)
        {
            // Bytes that are not valid UTF-8 decode to replacement characters and do not survive a
            // round trip, so they are classed as 0 (read as Shift-JIS). Pure ASCII such as "AB"
            // does round-trip, so it is flagged UTF-8, which gives the same bytes on output.
            string str_Utf8Str = Encoding.UTF8.GetString(byte_String);
            byte[] byte_Utf8 = Encoding.UTF8.GetBytes(str_Utf8Str);
            bool b_Equal = byte_String.SequenceEqual(byte_Utf8);

            if (b_Equal)
            {
                return UI_CHARENC_UTF8;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Only row-header cells are handled (column -1, row 0 or greater). The header row and the
        /// top-left corner keep default painting.
        /// </summary>
        private void CellPaintingLineNo(DataGridViewCellPaintingEventArgs e)
        {
            // RowHeadersに行番号を描画します。
            if ((e.ColumnIndex < 0) && (e.RowIndex >= 0))
            {
                //背景を描画する
                e.Paint(e.ClipBounds, DataGridViewPaintParts.All);

                //行番号を描画する範囲を決定する
                //e.AdvancedBorderStyleや、e.CellStyle.Paddingは無視しています
                Rectangle indexRect = e.CellBounds;
                // The text area is shrunk by 2 pixels on each side, so a 40×20 header gives a
                // 36×16 rectangle. The 1-based number is drawn right-aligned and vertically
                // centred in it.
                indexRect.Inflate(-2, -2);
                //行番号を描画する
                TextRenderer.DrawText(e.Graphics,
                    (e.RowIndex + 1).ToString(),
                    e.CellStyle.Font,
                    indexRect,
                    e.CellStyle.ForeColor,
                    TextFormatFlags.Right | TextFormatFlags.VerticalCenter);

                //描画が完了したことを知らせる
                e.Handled = true;
            }
        }
        private void dataGridView3_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // The three grids share one painter, so all of them show the same row numbering.
            CellPaintingLineNo(e);
        }

        private void dataGridView5_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            CellPaintingLineNo(e);
        }

        private void dataGridView6_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            CellPaintingLineNo(e);
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            //手動で接続にすることもできる
            if (!GetConnectState())
            {
                // Clicking the picture starts a device scan by hand, but only while not connected.
                USBsyutoku();
            }
        }

        #region スキャン方法・スリープ設定

        private void radio8_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb.Checked)
            {
                // str_NowScanMode_s keeps the text of the last checked scan radio. The hands-free
                // handler uses it to restore the previous choice.
                str_NowScanMode_s = rb.Text;
            }
        }
        private void radio7_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb.Checked)
            {
                str_NowScanMode_s = rb.Text;
            }
        }
        private void radio9_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb.Checked)
            {
                str_NowScanMode_s = rb.Text;
            }
        }

        /// <summary>
        /// ハンズフリー選択時、スリープ設定が「なし」であることを確認する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radio25_CheckedChanged(object sender, EventArgs e)
        {
            // Hands-free needs the sleep radio whose Text is "3", which the code's own comments
            // treat as "none". If that radio is not checked, the user may switch the sleep setting
            // or cancel the hands-free choice.
            RadioButton rb = sender as RadioButton;
            if (rb.Checked)
            {
                //ハンズフリー以外判定
                foreach (object item in Group8.Controls)
                {
                    RadioButton temp = item as RadioButton;
                    if (temp == null)
                    {
                        //ラジオボタンじゃない
                        continue;
                    }

                    //選択中一致判定
                    if (temp.Checked)
                    {
                        if (temp.Text.ToString() != "3")
                        {
                            //スリープ機能なしのラジオボタンが選択されていない
                            DialogResult dar = CustomMessageBox.Show(this, "ハンズフリーはスリープ設定が「なし」のときに指定できます\n\nスリープ設定を「なし」に変更後、ハンズフリーに設定してもよろしいですか？", "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                            if (dar == DialogResult.Yes)
                            {
                                // On Yes, the Group8 radio with Text "3" is checked and all others
                                // are unchecked. The scan mode is then recorded as hands-free.
                                foreach (object item2 in Group8.Controls)
                                {
                                    RadioButton temp2 = item2 as RadioButton;
                                    if ((temp2 != null) && (temp2.Text.ToString() != "3"))
                                    {
                                        temp2.Checked = false;
                                    }
                                    else if (temp2 != null)
                                    {
                                        temp2.Checked = true;
                                        str_NowScanMode_s = rb.Text;
                                    }
                                }
                            }
                            else
                            {
                                // On No, the Group5 radio whose text equals the previous scan mode
                                // is checked again, which unchecks hands-free. The previous mode
                                // is restored because str_NowScanMode_s has not been updated yet.
                                foreach (object item2 in Group5.Controls)
                                {
                                    //有効だった以前の選択
                                    RadioButton temp2 = item2 as RadioButton;
                                    if ((temp2 != null) && (temp2.Text == str_NowScanMode_s))
                                    {
                                        temp2.Checked = true;
                                    }
                                    else if (temp2 != null)
                                    {
                                        temp2.Checked = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            //スリープ機能なし
                            str_NowScanMode_s = rb.Text;
                        }
                        // Only the first checked sleep radio is examined. If none is checked, the
                        // scan mode is not updated at all.
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when the checked Group5 radio has Text "3". If no radio is checked, it
        /// returns false.
        /// </summary>
        private bool IsHandsFree()
        {
            bool b_Ret = false;

            //手動操作モード
            foreach (object item in Group5.Controls)
            {
                RadioButton temp = item as RadioButton;
                if (temp == null)
                {
                    //ラジオボタンじゃない
                    continue;
                }

                if (temp.Checked)
                {
                    //選択中のを判定
                    if (temp.Text == "3")
                    {
                        b_Ret = true;
                    }
                    break;
                }
            }
            return b_Ret;
        }
        /// <summary>
        /// スリープ設定を「なし」にする
        /// </summary>
        private void SetNoSleepMode()
        {
            // Checks the radio with Text "3" and unchecks every other radio in Group8. Controls
            // that are not radio buttons are left alone.
            foreach (object item in Group8.Controls)
            {
                RadioButton temp = item as RadioButton;
                if (temp == null)
                {
                    //ラジオボタンじゃない
                    continue;
                }

                if (temp.Text == "3")
                {
                    temp.Checked = true;

                }
                else
                {
                    temp.Checked = false;
                }
            }
        }

        /// <summary>
        /// ハンズフリー指定中はスリープ設定を「なし」に戻す
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioButton14_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb.Checked)
            {
                if (IsHandsFree())
                {
                    // The sleep setting is forced back before the error is shown, so the invalid
                    // combination never stays selected.
                    SetNoSleepMode();
                    CustomMessageBox.Show(this, "スキャン方法に「ハンズフリー」が指定されているため、\nスリープ設定を「なし」以外にできません。", "スリープ設定", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        #endregion
    }
}
