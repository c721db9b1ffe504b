/*
 * Handles several settings-screen events on the main form and holds a few small pieces of form
 * state. The two sleep radio handlers switch back to no-sleep when hands-free scanning is
 * selected. The encoding radio handlers either rebuild DB output or warn about a mismatch with the
 * DB encoding, and the import-target radio handlers ask for confirmation before clearing the
 * imported grid. UpdateDriveInfo uses WMI to find a removable drive and shows its size and free
 * space in MB. The encoding warnings depend on SetFormLoadState having been called and on the DB
 * encoding stored through SetDBEncode.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Management;
using System.Media;

namespace MD100Manager
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Acts only when this button becomes checked, so the unchecked event from the same change
        /// does nothing. If hands-free is the scan method, it reverts to no-sleep and explains why.
        /// </summary>
        private void radioButton15_CheckedChanged(object sender, System.EventArgs e)
        {
            RadioButton radio = sender as RadioButton;

            if (radio.Checked)
            {
                if (IsHandsFree())
                {
                    SetNoSleepMode();

                    CustomMessageBox.Show(
                     this, "スキャン方法に「ハンズフリー」が指定されているため、\nスリープ設定を「なし」以外にできません。"
                     , "スリープ設定", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        /// <summary>
        /// Same hands-free guard as radioButton15_CheckedChanged, applied to the other sleep radio
        /// button.
        /// </summary>
        private void radioButton2_CheckedChanged(object sender, System.EventArgs e)
        {
            RadioButton radio = sender as RadioButton;

            if (radio.Checked)
            {
                if (IsHandsFree())
                {
                    SetNoSleepMode();

                    CustomMessageBox.Show(
                     this, "スキャン方法に「ハンズフリー」が指定されているため、\nスリープ設定を「なし」以外にできません。"
                     , "スリープ設定", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        ///<summary>
        ///USBドライブの残量を表示する
        ///</summary>
        private void UpdateDriveInfo()
        {
            long UsbSpace;
            string DriveName = "0";
            // In Win32_LogicalDisk, DriveType 2 means removable disk, so fixed, network and
            // optical drives are never examined.
            string sSql = "select * from Win32_LogicalDisk where DriveType=2";
            SelectQuery sq = new SelectQuery(sSql);
            ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(sq);

            // Any exception in the search or the updates is swallowed. The labels and progress bar
            // then keep their old values, or stay partly updated if the exception came midway.
            try
            {
                // Drives are checked in WMI order, and the first one that qualifies ends the loop.
                foreach (ManagementObject drive in objSearcher.Get())
                {
                    DriveName = drive["DeviceID"].ToString();
                    DriveInfo di = new DriveInfo(DriveName);

                    if (di.IsReady)
                    {
                        // DriveInfo.ToString gives the root, such as "E:\", so these paths point
                        // at files in the drive root. A drive qualifies if either marker file
                        // exists there, or if its total size is strictly between 40,000,000 and
                        // 150,000,000 bytes.
                        if (File.Exists(di.ToString() + "MYSETUP.txt") ||
                            File.Exists(di.ToString() + "TARGET.txt") ||
                            (di.TotalSize > 40000000 && di.TotalSize < 150000000))
                        {
                            // Integer division converts bytes to whole MiB and truncates, so
                            // 128,000,000 bytes gives 122.
                            UsbSpace = di.TotalFreeSpace / 1024 / 1024;

                            label10.Text = (di.TotalSize / 1024 / 1024).ToString();
                            label6.Text = UsbSpace.ToString();
                            // The bar's value is used space, recomputed from the label text. For
                            // example, with 122 total and 100 free, Maximum is 122 and Value is
                            // 22.
                            progressBar1.Maximum = Convert.ToInt32(label10.Text);
                            progressBar1.Value = Convert.ToInt32(label10.Text) - Convert.ToInt32(label6.Text);

                            // Calls USBsyutoku only while GetConnectState reports false.
                            if (!GetConnectState()) USBsyutoku();
                            break;
                        }//USBドライブの場合
                    }//ドライブが使用できる時
                }//USBドライブ検出ループ
            }
            catch
            {
            }
        }
        ///<summary>
        ///バージョンチェック処理
        ///バージョンが同じなら「0」が返却される
        ///</summary>
        ///<param name="Ver1">比べたいバージョン</param>
        ///<param name="Ver2">比べるバージョン</param>
        ///<return>int型</return>
        public static int CompareVersion(string Ver1, string Ver2)
        {
            // System.Version needs two to four numeric components and throws on null or malformed
            // text. Callers must therefore pass well-formed version strings.
            System.Version objA = new System.Version(Ver1);
            System.Version objB = new System.Version(Ver2);
            // Returns a negative, zero or positive value. Components compare numerically, so "1.2"
            // is lower than "1.10". A missing component counts as -1, so "1.2" is also lower than
            // "1.2.0".
            return objA.CompareTo(objB);
        }
        #region DB文字エンコード
        ///<summary>
        ///DB文字エンコードをセットする
        ///</summary>
        ///<param name="i_Encode">エンコードインデックス値</param>
        private void SetDBEncode(int i_Encode)
        {
            // Elsewhere in this file, index 0 is treated as Shift-JIS and 1 as UTF-8.
            i_DB_Enc_s = i_Encode;
        }
        ///<summary>
        ///DB文字エンコードをゲットする
        ///</summary>
        ///<return>エンコードインデックス値</return>
        private int GetDBEncode()
        {
            return i_DB_Enc_s;
        }
        #endregion
        #region 読取値文字エンコード
        ///<summary>
        ///読取値文字エンコードをセットする
        ///</summary>
        ///<param name="i_Encode">エンコードインデックス値</param>
        private void SetReadingEncode(int i_Encode)
        {
            i_Reading_Enc_s = i_Encode;
        }
        ///<summary>
        ///読取値文字エンコードをゲットする
        ///</summary>
        ///<return>エンコードインデックス値</return>
        private int GetReadingEncode()
        {
            return i_Reading_Enc_s;
        }
        #endregion 読取値文字エンコード
        /// <summary>
        /// Switching between the two DB encoding radios fires CheckedChanged on both. The Checked
        /// test makes the rebuild run once, and only when textBox3 is not empty.
        /// </summary>
        private void rdbShiftJIS_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbShiftJIS.Checked)
            {
                if (textBox3.Text != "")
                {
                    MD100DBMAKEBUN(1);
                }
            }
        }

        private void rdbUTF8_CheckedChanged(object sender, EventArgs e)
        {
            if(rdbUTF8.Checked)
            {
                if (textBox3.Text != "")
                {
                    MD100DBMAKEBUN(1);
                }
            }
        }
        ///<summary>
        ///USB-DB接続の可否をセットする
        ///</summary>
        ///<param name="b_State">bool値</param>
        private void SetConnectDBEncodeModel(bool b_State)
        {
            // Stores the flag that IsConnectDBEncodeModel returns. Nothing else in this file
            // changes it.
            b_DBEncode_s = b_State;
        }
        ///<summary>
        ///USB-DB接続の可否をゲット
        ///</summary>
        ///<return>bool値</return>
        private bool IsConnectDBEncodeModel()
        {
            return b_DBEncode_s;
        }
        #region サポートマネージャバージョン
        ///<summary>
        ///サポートマネージャーのバージョン確認に使用する
        ///バージョン情報をセットする
        ///</summary>
        ///<param name="s_Ver">string型</param>
        private void  SetSupportManagerVer(string s_Ver)
        {
            s_SupportManagerVer_s= s_Ver;
        }
        ///<summary>
        ///サポートマネージャーのバージョン確認に使用する
        ///バージョン情報をゲットする
        ///</summary>
        ///<return>string型</return>
        public static string GetSupportManagerVer()
        {
            // This getter is static, so s_SupportManagerVer_s must be a static field. The value
            // set by any form instance is therefore shared.
            return s_SupportManagerVer_s;
        }
        #endregion サポートマネージャバージョン
        private void rdbRdShiftJIS_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbRdShiftJIS.Checked)
            {
                // The warning appears only while a DB is connected and its encoding index differs
                // from Shift-JIS (0).
                if (GetConnectState())
                {
                    //照合DBと同じ文字エンコードの時は実行させない
                    if (GetDBEncode() == 0)
                    {
                        return;
                    }
                }
                else
                {
                    //DB照合参照に対してではないため実行させない
                    return;
                }

                // Before SetFormLoadState runs, a setting changed during initialization is
                // accepted without a prompt.
                if (IsFormLoad())
                {
                    DialogResult ret = CustomMessageBox.Show(this
                    , "「Shift-JIS」は照合DBの文字エンコード「UTF-8」と異なるため、DB照合／参照を正常に行えません。\n\nよろしいですか？"
                    , "文字エンコード", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (ret == DialogResult.No)
                    {
                        // Checking UTF-8 here fires rdbRdUTF8_CheckedChanged. When the DB encoding
                        // is 1, that handler returns early, so no second prompt appears.
                        rdbRdUTF8.Checked = true;//ユーザーが中止の場合、ラジオボタンを選択前に戻す
                    }
                }
                else
                {
                    //初期完了前はメッセージボックス表示などをしない
                }

            }
        }
        private void rdbRdUTF8_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbRdUTF8.Checked)
            {
                // Mirror of the Shift-JIS handler. The warning appears only while connected and
                // when the DB encoding index is not 1.
                if (GetConnectState())
                {
                    //照合DBと同じ文字エンコードの時は実行させない
                    if (GetDBEncode() == 1)
                    {
                        return;
                    }
                }
                else
                {
                    //DB照合参照に対してではないため実行させない
                    return;
                }

                if (IsFormLoad())
                {
                    DialogResult ret = CustomMessageBox.Show(this
                    , "「UTF-8」は照合DBの文字エンコード「Shift-JIS」と異なるため、DB照合／参照を正常に行えません。\n\nよろしいですか？"
                    , "文字エンコード", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (ret == DialogResult.No)
                    {
                        // Checking Shift-JIS here fires its handler. When the DB encoding is 0,
                        // that handler returns early, so no second prompt appears.
                        rdbRdShiftJIS.Checked = true;//ユーザーが中止の場合、ラジオボタンを選択前に戻す
                    }
                }
                else
                {
                    //初期完了前はメッセージボックス表示などをしない
                }

            }
        }

        /// <summary>
        /// Clicking the option that is already selected does nothing. Otherwise the handler itself
        /// sets the pair after any confirmation.
        /// </summary>
        private void rdbTxtNoPik_Click(object sender, EventArgs e)
        {
            if (rdbTxtNoPik.Checked)
            {
                //クリック処理はしない
                return;
            }

            // Confirmation is asked only when the grid holds rows. Answering No leaves both radios
            // as they were.
            if (dataGridView6.Rows.Count != 0)
            {
                DialogResult ret = CustomMessageBox.Show(this
                , "取り込み対象データを変更すると既に取り込んでいるデータの内容をクリアします。\n\nよろしいですか？"
                , "取り込み対象データ", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (ret == DialogResult.No)
                {
                    return;
                }
            }

            //変更可能な場合はクリック操作を継続する
            rdbTxtNoPik.Checked = true;
            // Both radios are set explicitly so that exactly one of the pair stays selected.
            rdbTxtAll.Checked = false;
        }

        private void rdbTxtAll_Click(object sender, EventArgs e)
        {
            if (rdbTxtAll.Checked)
            {
                //クリック処理はしない
                return;
            }

            if (dataGridView6.Rows.Count != 0)
            {
                DialogResult ret = CustomMessageBox.Show(this
                , "取り込み対象データを変更すると既に取り込んでいるデータの内容をクリアします。\n\nよろしいですか？"
                , "取り込み対象データ", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (ret == DialogResult.No)
                {
                    return;
                }
            }

            //変更可能な場合はクリック操作を継続する
            rdbTxtNoPik.Checked = false;
            rdbTxtAll.Checked = true;
        }

        /// <summary>
        /// Runs for both checking and unchecking, so one switch clears the grid twice, which gives
        /// the same result. It removes the columns as well as the rows, resets the group title and
        /// disables button12.
        /// </summary>
        private void rdbTxtNoPik_CheckedChanged(object sender, EventArgs e)
        {

            dataGridView6.Rows.Clear();
            dataGridView6.Columns.Clear();
            groupBox22.Text = "ピッキング照合用データの内容";
            button12.Enabled = false;

        }

        private void rdbTxtAll_CheckedChanged(object sender, EventArgs e)
        {
            // Reuses the same reset, so either radio changing clears the imported data.
            rdbTxtNoPik_CheckedChanged(sender, e);
        }

        ///<summary>
        ///初期化完了をセットする
        ///</summary>
        private void SetFormLoadState()
        {
            // A one-way flag: no code here sets it back to false.
            b_FormLoadState_s = true;
        }
        ///<summary>
        ///初期化完了かを確認する
        ///</summary>
        ///<return>bool値</return>
        private bool IsFormLoad()
        {
            return b_FormLoadState_s;
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// The components container is disposed only on an explicit Dispose, not from a finalizer
        /// path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
