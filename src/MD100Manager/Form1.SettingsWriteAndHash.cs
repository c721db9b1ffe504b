/*
 * Connects the form to the removable drive chosen in comboBox1, writes the device setting files
 * onto that drive, and provides CSV quoting helpers and a chained hash table of match records.
 * USBchange checks the drive and moves every related control into either the connected or the
 * disconnected state. The three setting buttons each build a positional string from the checked
 * radio buttons of a fixed sequence of group boxes, write it as a Shift_JIS text file at the drive
 * root and copy it into the application settings. A message then tells the user the settings take
 * effect after disconnecting. GetHashVal, HashInit and HashAdd share sta_Match_s and
 * i_NextNotUseCollisionNodeNo_s, so HashInit must run before any HashAdd call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Management;
using Microsoft.VisualBasic.FileIO;
using System.Net.Sockets;
using System.Data.OleDb;
using System.Data;

namespace MD100Manager
{
	public partial class Form1 : System.Windows.Forms.Form
	{

        /// <summary>
        /// Decides whether the drive named in comboBox1 is connected, then switches the menu items,
        /// buttons, labels, tabs and picture to match. The connected path also saves the drive,
        /// reads the setup files and checks the encoding and picking-app support through helpers
        /// defined elsewhere in Form1.
        /// </summary>
        private void USBchange()
        {

            string driveName = "0";
            long freeMB;
            int connected = 0;

            // The initial "0" is always replaced here, so DriveInfo receives whatever text the
            // combo box holds.
            driveName = comboBox1.Text;

            //ラジオボタン選択を解除
            foreach (Control c in this.Group5.Controls)
            {
                RadioButton rdo = c as RadioButton;
                if (rdo != null)
                {
                    // Resets the scan mode to the Group5 radio labelled "0" on every call,
                    // connected or not, and keeps str_NowScanMode_s in step. The break stops at
                    // the first match.
                    if (rdo.Text == "0")
                    {
                        rdo.Checked = true;
                        str_NowScanMode_s = rdo.Text;
                        break;
                    }
                }
            }

            try
            {
                // DriveInfo throws for a name it cannot parse as a drive, and that exception goes
                // straight to the catch block's disconnected reset.
                System.IO.DriveInfo di = new System.IO.DriveInfo(driveName);
                if (di.IsReady)
                {
                    // The drive counts as connected if either marker file exists at the drive
                    // root, or if its total size lies strictly between 40,000,000 and 150,000,000
                    // bytes. The file test and the size test are alternatives, so either one alone
                    // is enough.
                    if ((System.IO.File.Exists(comboBox1.Text + "MYSETUP.txt") == true | System.IO.File.Exists(comboBox1.Text + "TARGET.txt") == true) | (di.TotalSize > 40000000 & di.TotalSize < 150000000))
                    {
                        label2.Text = "接続済み...";
                        label2.ForeColor = Color.Black;
                        //接続
                        //コントロール状態
                        mD100ドライブを開くToolStripMenuItem.Enabled = true;
                        mD100の検索ToolStripMenuItem.Enabled = false;
                        button4.Enabled = false;
                        button5.Enabled = true;
                        button16.Enabled = true;
                        button17.Enabled = true;
                        btnSet3Reserve.Enabled = true;
                        // button25 needs both a non-empty textBox3 and at least one row in
                        // dataGridView3. Otherwise it keeps its previous enabled state.
                        if (this.textBox3.Text != "" && this.dataGridView3.Rows.Count > 0)
                        {
                            button25.Enabled = true;
                        }

                        button31.Enabled = true;
                        接続解除ToolStripMenuItem.Enabled = true;
                        button34.Enabled = true;

                        //容量情報取得
                        freeMB = di.TotalFreeSpace / 1024 / 1024;
                        label10.Text = (di.TotalSize / 1024 / 1024).ToString();
                        label6.Text = freeMB.ToString();
                        // Percentage used, computed from the label texts just set. For example,
                        // total 100 and free 25 give (100 - 25) / 100 * 100 = 75.
                        label4.Text = System.Math.Round(((System.Convert.ToDouble(label10.Text)) - (System.Convert.ToDouble(label6.Text))) / System.Convert.ToDouble(label10.Text) * 100).ToString();
                        progressBar1.Maximum = System.Convert.ToInt32(label10.Text);
                        // The bar shows used space. Its maximum is the total MB and its value is
                        // total minus free, so with 100 and 25 it sits at 75.
                        progressBar1.Value = System.Convert.ToInt32(label10.Text) - System.Convert.ToInt32(label6.Text);
                        connected = 1;

                        //接続解除画像
                        pictureBox1.Image = Properties.Resources.USB接続_96x96;
                        pictureBox1.Cursor = Cursors.Default;

                        // The drive root is remembered in the user settings only after it has
                        // passed the connection test.
                        Properties.Settings.Default["Drive"] = comboBox1.Text;
                        Properties.Settings.Default.Save();

                        //txt取得
                        txtsetupread();
                        setupread();


                        // 各タブの使用可/不可を設定
                        DispSetting3Tab(true);
                        DispPickingTab(true);

                        //　本体ファイルをセット
                        SetConnectState(true);

                        //　本体のエンコードを確認
                        if (this.rdbUTF8.Checked && !this.IsConnectDBEncodeModel())
                        {
                            this.textBox3.Text = "";
                            this.rdbShiftJIS.Checked = true;
                            button25.Enabled = false;
                        }

                        // ピッキングアプリの使用可/不可を設定
                        if (this.IsConnectPickingApp())
                        {
                            this.radioButton29.Enabled = true;
                            this.label62.Enabled = true;
                            this.checkBox3.Enabled = true;
                        }
                    }
                }
                // connected is set only on the connected path. A drive that is not ready, or that
                // fails the checks above, shows the error and resets the controls.
                if (connected == 0)
                {
                    CustomMessageBox.Show(this, "接続されたドライブではありません。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    pictureBox1.Image = Properties.Resources.USB切断_G_96x96;
                    pictureBox1.Cursor = Cursors.Hand;

                    // 各タブの使用不可を設定
                    DispSetting3Tab(false);
                    DispPickingTab(false);

                    label2.Text = "未接続...";
                    label2.ForeColor = Color.Black;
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
                    chkBox日時合わせ.Enabled = true;
                    groupBox4.Enabled = true;
                    label4.Text = "";
                    label6.Text = "";
                    label10.Text = "";
                    progressBar1.Value = 0;

                    // 本体ファイルをクリア
                    SetConnectState(false);

                    // その他エンコード
                    groupBoxCsvEnc.Enabled = true;
                    groupBoxEnc.Enabled = true;

                    // ピッキングアプリの使用不可を設定
                    SetConnectPickingAppState(false);
                    checkBox3.Enabled = false;
                    radioButton29.Enabled = false;
                    label62.Enabled = false;

                    //補助科目付き商品データの使用不可を設定
                    SetConnectAddDbRelDataAppState(false);
                    groupBox21.Enabled = false;
                    linkLabel20.Enabled = false;
                    checkBox2.Enabled = true;

                    // 入宝機使用不可に設定
                    SetConnectNIPPOMachine(false);
                }
            }
            catch
            {
                // Any exception lands here and resets the form to disconnected without a message.
                // This includes an invalid drive name passed to DriveInfo and a failure in the
                // setup reads after connected was set. The reset mirrors the connected == 0 block
                // above, so both must be kept in step.
                pictureBox1.Image = Properties.Resources.USB切断_G_96x96;
                pictureBox1.Cursor = Cursors.Hand;

                // 各タブの使用不可を設定
                DispSetting3Tab(false);
                DispPickingTab(false);

                label2.Text = "未接続...";
                label2.ForeColor = Color.Black;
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
                chkBox日時合わせ.Enabled = true;
                groupBox4.Enabled = true;
                label4.Text = "";
                label6.Text = "";
                label10.Text = "";
                progressBar1.Value = 0;

                // 本体ファイルをクリア
                SetConnectState(false);

                // その他エンコード
                groupBoxCsvEnc.Enabled = true;
                groupBoxEnc.Enabled = true;

                // ピッキングアプリの使用不可を設定
                SetConnectPickingAppState(false);
                checkBox3.Enabled = false;
                radioButton29.Enabled = false;
                label62.Enabled = false;

                //補助科目付き商品データの使用不可を設定
                SetConnectAddDbRelDataAppState(false);
                groupBox21.Enabled = false;
                linkLabel20.Enabled = false;
                checkBox2.Enabled = true;

                // 入宝機使用不可に設定
                SetConnectNIPPOMachine(false);
            }
        }

        /// <summary>
        /// Builds the SETUP.TXT string and, when the code display option is "1", SETNO.TXT. Both
        /// are written to the drive, and the values are also saved as Settingtxt1 and MD100No.
        /// Nothing is built or written unless GetConnectState returns true.
        /// </summary>
        private void button16_Click(object sender, EventArgs e)
        {
            if (GetConnectState())
            {
                ///////////////////
                //本体設定を書き込む//
                string strGETDATA = "0";
                int i = 0;
                // A device number is required only when radio11 is checked. An empty box shows an
                // error, focuses textBox4 and stops before any file is touched.
                if (radio11.Checked == true)
                {
                    if (this.textBox4.Text == null || this.textBox4.Text == "")
                    {
                        CustomMessageBox.Show(this, "本体番号が未入力です。\n\n※1 以上の値を入力してください。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        this.textBox4.Focus();
                        return;
                    }
                }
                // Group1 assigns rather than appends, so the placeholder "0" is replaced by its
                // checked radio's text.
                foreach (Control c in this.Group1.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA = rdo.Text;
                        }
                    }
                }
                
                // Every later group appends its checked radio's text in this fixed order. The
                // device reads the string by position, so reordering these loops changes the
                // file's meaning, and a group with nothing checked shifts every later value left.
                foreach (Control c in this.Group3.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }
                foreach (Control c in this.Group4.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }
                foreach (Control c in this.Group5.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }
                foreach (Control c in this.Group6.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                            //コード表示方法
                            if (rdo.Text == "1")
                            {
                                i = 1;
                            }
                            else
                            {
                                i = 0;
                            }
                        }
                    }
                }
                foreach (Control c in this.Group7.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }
                foreach (Control c in this.Group8.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }
                foreach (Control c in this.Group9.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }
                foreach (Control c in this.Group10.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }
                foreach (Control c in this.groupBox4.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }

                //　本体バージョンを確認
                string ver = Properties.Settings.Default.MD100Ver;
                // The groupBox16 choice is appended only when CompareVersion returns zero or more
                // for the stored device version against "3.0.11". Otherwise the string is one
                // field shorter.
                int retms = CompareVersion(ver, "3.0.11");
                if (retms >= 0)
                {
                    foreach (Control c in this.groupBox16.Controls)
                    {
                        RadioButton rdo = c as RadioButton;
                        if (rdo != null)
                        {
                            if (rdo.Checked)
                            {
                                strGETDATA += rdo.Text;
                            }
                        }
                    }
                }

                // The groupBox21 choice is appended last, and only when IsConnectAddDbRelDataApp
                // returns true.
                bool bSubject = this.IsConnectAddDbRelDataApp();

                if (bSubject)
                {
                    foreach (Control c in this.groupBox21.Controls)
                    {
                        RadioButton rdo = c as RadioButton;
                        if (rdo != null)
                        {
                            if (rdo.Checked)
                            {
                                strGETDATA += rdo.Text;
                            }
                        }
                    }
                }

                try
                {
                    // The connection is checked again because it may have changed while the string
                    // was being built.
                    if (GetConnectState())
                    {
                        string Txtfile = "0";
                        Txtfile = comboBox1.Text + "\\SETUP.TXT";
                        // The old file is deleted first. StreamWriter with append false also
                        // overwrites, and File.Delete does not throw when the file is absent.
                        System.IO.File.Delete(Txtfile);
                        System.IO.StreamWriter sw = new System.IO.StreamWriter(Txtfile, false, Encoding.GetEncoding("shift_jis"));
                        // ファイルに指定した文字列を書き出す
                        sw.Write(strGETDATA);
                        // The setting is saved before the writer is closed. A failure in Close
                        // therefore still leaves Settingtxt1 updated.
                        Properties.Settings.Default["Settingtxt1"] = strGETDATA;
                        Properties.Settings.Default.Save();
                        //ファイルを閉じる
                        sw.Close();

                        if (i == 1)
                        {
                            string wretuu = textBox4.Text;
                            // Pads the device number with '-' until it is exactly three characters
                            // long. For example, "7" becomes "7--" and "42" becomes "42-".
                            while (wretuu.Length != 3)
                            {
                                wretuu = wretuu + "-";
                            }
                            Txtfile = comboBox1.Text + "\\SETNO.TXT";
                            System.IO.File.Delete(Txtfile);
                            sw = new System.IO.StreamWriter(Txtfile, false, Encoding.GetEncoding("shift_jis"));
                            // ファイルに指定した文字列を書き出す
                            sw.Write(wretuu);
                            sw.Close();

                            Properties.Settings.Default["MD100No"] = textBox4.Text;
                            Properties.Settings.Default.Save();
                        }

                        CustomMessageBox.Show(this, "設定内容を本体に反映する予約を行いました。\n\n【接続解除】ボタンを押し接続解除後にUSBケーブル取り外すと\n予約した内容を本体に反映します。", "本体設定", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        CustomMessageBox.Show(this, "本体を接続してください。", "本体設定", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch
                {
                    // Any exception from the write block ends here. The message only distinguishes
                    // whether the device still reports as connected, so files written before the
                    // failure stay on the drive.
                    if (!GetConnectState())
                    {
                        CustomMessageBox.Show(this, "本体をPCに接続してください。", "本体設定", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        CustomMessageBox.Show(this, "PCへの接続を確認して下さい。", "本体設定", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            else
            {
                CustomMessageBox.Show(this, "本体をPCに接続してください。", "本体設定", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void textBox4_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Lets through backspace (character 8) and digits. Any other key is swallowed by setting
        /// Handled, and an error box is shown. tbDelayChar and tbDelayCode reuse this filter.
        /// </summary>
        private void textBox4_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != 8 && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
                CustomMessageBox.Show(this, "半角数字で入力してください。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds the SETUP2.TXT string and the MOTOC.TXT string from the second settings page,
        /// writes both to the drive and saves them as Settingtxt2 and MotoC. Unlike the other two
        /// setting buttons, it builds the data before checking the connection.
        /// </summary>
        private void button17_Click(object sender, EventArgs e)
        {
            string gsData = "0";
            int idEncode;

            //カーソル選択
            foreach (Control c in this.group21.Controls)
            {
                RadioButton rdo = c as RadioButton;
                if (rdo != null)
                {
                    if (rdo.Checked)
                    {
                        gsData = rdo.Text;
                    }
                }
            }
            //非商品バーコード処理
            foreach (Control c in this.group22.Controls)
            {
                RadioButton rdo = c as RadioButton;
                if (rdo != null)
                {
                    if (rdo.Checked)
                    {
                        gsData += rdo.Text;
                    }
                }
            }
            //コードタイプ
            foreach (Control c in this.group23.Controls)
            {
                RadioButton rdo = c as RadioButton;
                if (rdo != null)
                {
                    if (rdo.Checked)
                    {
                        gsData += rdo.Text;
                    }
                }
            }
            //その他パッケージコード
            foreach (Control c in this.group24.Controls)
            {
                RadioButton rdo = c as RadioButton;
                if (rdo != null)
                {
                    if (rdo.Checked)
                    {
                        gsData += rdo.Text;
                    }
                }
            }
            //小数点以下桁数
            gsData += comboBox3.SelectedIndex.ToString();
            //通貨記号
            gsData += comboBox4.SelectedIndex.ToString();
            //コードタイプ
            foreach (Control c in this.group16.Controls)
            {
                RadioButton rdo = c as RadioButton;
                if (rdo != null)
                {
                    if (rdo.Checked)
                    {
                        gsData += rdo.Text;
                    }
                }
            }
            //自社番号の文字コード
            if (rdbRdShiftJIS.Checked)
            {
                idEncode = 0;
            }
            else
            {
                idEncode = 1;
            }
            gsData += Convert.ToString(idEncode);
            // SetReadingEncode is applied even when no device is connected, because it runs before
            // the connection check.
            SetReadingEncode(idEncode);

            try
            {
                if (GetConnectState())
                {
                    string tmpFile = "0";
                    tmpFile = comboBox1.Text + "\\SETUP2.TXT";
                    System.IO.File.Delete(tmpFile);
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(tmpFile, false, Encoding.GetEncoding("shift_jis"));
                    sw.Write(gsData);  // ファイルに指定した文字列を書き出す
                    sw.Close();         //ファイルを閉じる
                    Properties.Settings.Default["Settingtxt2"] = gsData;
                    Properties.Settings.Default.Save();

                    // MOTOC.TXT holds four numbers taken from numericUpDown1 to numericUpDown4.
                    // The first and third are stored minus one, and the second and fourth as
                    // entered.
                    tmpFile = comboBox1.Text + "\\MOTOC.TXT";
                    System.IO.File.Delete(tmpFile);
                    string toDecIn = null;
                    string gsData2 = null;

                    // Without IsConnectMS3690, each value is written as at least two characters,
                    // with a single digit padded by '-'. For example, inputs 1, 12, 3 and 20 give
                    // "0-", "12", "2-" and "20", so the file holds "0-122-20".
                    if (!IsConnectMS3690())
                    {
                        toDecIn = (Convert.ToInt32(numericUpDown1.Text) - 1).ToString();
                        if (toDecIn.Length < 2)
                        {
                            toDecIn = toDecIn + "-";
                        }                        
                    }
                    else
                    {
                        // With IsConnectMS3690, each value is zero-padded to four digits. For
                        // example, an input of 5 becomes 4 and is written as "0004".
                        toDecIn = string.Format("{0:0000}", Convert.ToInt32(numericUpDown1.Text) - 1);
                    }

                    gsData2 = toDecIn;


                    if (!IsConnectMS3690())
                    {
                        toDecIn = Convert.ToInt32(numericUpDown2.Text).ToString();
                        if (toDecIn.Length < 2)
                        {
                            toDecIn = toDecIn + "-";
                        }
                        gsData2 = gsData2 + toDecIn;
                    }
                    else
                    {
                        toDecIn = string.Format("{0:0000}", Convert.ToInt32(numericUpDown2.Text));
                        gsData2 = gsData2 + toDecIn;
                    }

                    if (!IsConnectMS3690())
                    {
                        toDecIn = (Convert.ToInt32(numericUpDown3.Text) - 1).ToString();
                        if (toDecIn.Length < 2)
                        {
                            toDecIn = toDecIn + "-";
                        }
                        gsData2 = gsData2 + toDecIn;
                    }
                    else
                    {
                        toDecIn = string.Format("{0:0000}", Convert.ToInt32(numericUpDown3.Text) - 1);
                        gsData2 = gsData2 + toDecIn;
                    }

                    if (!IsConnectMS3690())
                    {
                        toDecIn = Convert.ToInt32(numericUpDown4.Text).ToString();
                        if (toDecIn.Length < 2)
                        {
                            toDecIn = toDecIn + "-";
                        }
                        gsData2 = gsData2 + toDecIn;
                    }
                    else
                    {
                        toDecIn = string.Format("{0:0000}", Convert.ToInt32(numericUpDown4.Text));
                        gsData2 = gsData2 + toDecIn;
                    }

                    sw = new System.IO.StreamWriter(tmpFile, false, Encoding.GetEncoding("shift_jis"));
                    sw.Write(gsData2);  // ファイルに指定した文字列を書き出す
                    sw.Close();         //ファイルを閉じる
                    Properties.Settings.Default["MotoC"] = gsData2;
                    Properties.Settings.Default.Save();

                    CustomMessageBox.Show(this, "設定内容を本体に反映する予約を行いました。\n\n【接続解除】ボタンを押し接続解除後にUSBケーブル取り外すと\n予約した内容を本体に反映します。", "本体設定2", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    CustomMessageBox.Show(this, "本体をPCに接続してください。", "本体設定2", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (System.FormatException)
            {
                // Convert.ToInt32 throws FormatException on an empty or non-numeric NumericUpDown
                // text, which is reported as a missing entry. SETUP2.TXT may already have been
                // rewritten by then.
                CustomMessageBox.Show(this, "未入の項目があります。", "本体設定2", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                // Every other exception gets a message chosen only by the current connection
                // state.
                if (!GetConnectState())
                {
                    CustomMessageBox.Show(this, "本体をPCに接続してください。", "本体設定2", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    CustomMessageBox.Show(this, "本体がPCに接続されているか確認して下さい。", "本体設定2", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Builds the SETUP3.TXT string from the third settings page and, for each delay whose
        /// option "3" is checked, writes its custom value to DLCHAR.TXT or DLCODE.TXT. Each file
        /// written is also mirrored into the settings.
        /// </summary>
        private void btnSet3Reserve_Click(object sender, EventArgs e)
        {
            if (GetConnectState())
            {
                string strGETDATA = "";
                bool bChar = false;
                bool bCode = false;

                // The custom delay boxes must not be empty when their custom radio button is
                // checked. The limits quoted in the messages are not enforced here.
                if (rbnDelayChar04.Checked)
                {
                    if (this.tbDelayChar.Text == null || this.tbDelayChar.Text == "")
                    {
                        CustomMessageBox.Show(this, "送信遅延（文字間）のカスタム値が未入力です。\n\n※0～99の値を入力してください。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        this.tbDelayChar.Focus();
                        return;
                    }
                }
                if (rbnDelayCode04.Checked)
                {
                    if (this.tbDelayCode.Text == null || this.tbDelayCode.Text == "")
                    {
                        CustomMessageBox.Show(this, "送信遅延（コード間）のカスタム値が未入力です。\n\n※0～9999の値を入力してください。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        this.tbDelayCode.Focus();
                        return;
                    }
                }

                // grpbTo starts the string by assignment. The following groups append in the fixed
                // positional order.
                foreach (Control c in this.grpbTo.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA = rdo.Text;
                        }
                    }
                }

                foreach (Control c in this.grpbHowTo.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }

                foreach (Control c in this.grpbFailSave.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }

                foreach (Control c in this.grpbAuto.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }

                foreach (Control c in this.grpbDelayChar.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                            // bChar and bCode are set from the checked radio text being "3". This,
                            // not the rbnDelay*04 validation above, decides whether the delay
                            // files get written.
                            if (rdo.Text == "3")
                            {
                                bChar = true;
                            }
                        }
                    }
                }

                foreach (Control c in this.grpbDelayCode.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                            if (rdo.Text == "3")
                            {
                                bCode = true;
                            }
                        }
                    }
                }

                foreach (Control c in this.grpbSplit.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }

                foreach (Control c in this.grpbSuffix.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }

                foreach (Control c in this.grpbSendResult.Controls)
                {
                    RadioButton rdo = c as RadioButton;
                    if (rdo != null)
                    {
                        if (rdo.Checked)
                        {
                            strGETDATA += rdo.Text;
                        }
                    }
                }

                try
                {
                    if (GetConnectState())
                    {
                        //本体設定3
                        string Txtfile = comboBox1.Text + "\\SETUP3.TXT";
                        // The file is deleted and then recreated. Settingtxt3 is saved before the
                        // writer closes, as in button16.
                        System.IO.File.Delete(Txtfile);
                        string wretuu;
                        System.IO.StreamWriter sw = new System.IO.StreamWriter(Txtfile, false, Encoding.GetEncoding("shift_jis"));
                        sw.Write(strGETDATA);  // ファイルに指定した文字列を書き出す
                        Properties.Settings.Default["Settingtxt3"] = strGETDATA;
                        Properties.Settings.Default.Save();
                        sw.Close();         //ファイルを閉じる

                        // 送信遅延（文字間）
                        if (bChar)
                        {
                            // The custom delay is zero-padded to at least four digits. For
                            // example, "5" becomes "0005", and "12345" stays "12345".
                            wretuu = string.Format("{0:0000}", Convert.ToInt32(tbDelayChar.Text));
                            Txtfile = comboBox1.Text + "\\DLCHAR.TXT";
                            System.IO.File.Delete(Txtfile);
                            sw = new System.IO.StreamWriter(Txtfile, false, Encoding.GetEncoding("shift_jis"));
                            sw.Write(wretuu);  // ファイルに指定した文字列を書き出す
                            sw.Close();         //ファイルを閉じる
                            Properties.Settings.Default["DelayChar"] = tbDelayChar.Text;
                            Properties.Settings.Default.Save();
                        }

                        // 送信遅延（コード間）
                        if (bCode)
                        {
                            // Same format as DLCHAR. A non-numeric entry throws here and reaches
                            // the general catch, after SETUP3.TXT has already been written.
                            wretuu = string.Format("{0:0000}", Convert.ToInt32(tbDelayCode.Text));
                            Txtfile = comboBox1.Text + "\\DLCODE.TXT";
                            System.IO.File.Delete(Txtfile);
                            sw = new System.IO.StreamWriter(Txtfile, false, Encoding.GetEncoding("shift_jis"));
                            sw.Write(wretuu);  // ファイルに指定した文字列を書き出す
                            sw.Close();         //ファイルを閉じる
                            Properties.Settings.Default["DelayCode"] = tbDelayCode.Text;
                            Properties.Settings.Default.Save();
                        }

                        CustomMessageBox.Show(this, "設定内容を本体に反映する予約を行いました。\n\n【接続解除】ボタンを押し接続解除後にUSBケーブル取り外すと\n予約した内容を本体に反映します。", "本体設定3", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        CustomMessageBox.Show(this, "本体を接続してください。", "本体設定3", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch
                {
                    // Any exception in the write block ends here. The message depends only on
                    // GetConnectState.
                    if (!GetConnectState())
                    {
                        CustomMessageBox.Show(this, "本体をPCに接続してください。", "本体設定3", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        CustomMessageBox.Show(this, "PCへの接続を確認して下さい。", "本体設定3", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            else
            {
                CustomMessageBox.Show(this, "本体をPCに接続してください。", "本体設定3", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Both delay boxes share the digits-and-backspace filter of textBox4.
        /// </summary>
        private void tbDelayChar_KeyPress(object sender, KeyPressEventArgs e)
        {
            textBox4_KeyPress(sender, e);
        }

        private void tbDelayCode_KeyPress(object sender, KeyPressEventArgs e)
        {
            textBox4_KeyPress(sender, e);
        }

		/// <summary>
		/// Returns the field unchanged unless it needs quoting. An empty field becomes a quoted
		/// single space, three characters, rather than an empty value.
		/// </summary>
		private String EncloseDoubleQuotesIfNeed(String field)
		{
			if (NeedEncloseDoubleQuotes(field))
			{
				return EncloseDoubleQuotes(field);
			}else{
                if (field == "")
                {
                    field = "\" \"";
                }
                return field;
			}
		}
 
		/// <summary>
		/// Doubles each embedded quote and wraps the whole field in quotes. For example, a"b
		/// becomes "a""b".
		/// </summary>
		private String EncloseDoubleQuotes(String field)
		{
			if (field.IndexOf('\"') > -1 )
			{
				field = field.Replace("\"","\"\"");
			}
			return "\"" + field + "\"";
		}
 
		/// <summary>
		/// Quoting is needed when the field contains a quote, comma, CR or LF, or when it starts or
		/// ends with a space or tab. For example, " x" and "1,2" are quoted and "ab" is not.
		/// </summary>
		private Boolean NeedEncloseDoubleQuotes(String field)
		{
			return ( field.IndexOf('"') > -1
					|| field.IndexOf(',') > -1
					|| field.IndexOf('\r') > -1
					|| field.IndexOf('\n') > -1
					|| field.StartsWith(" ")
					|| field.StartsWith("\t")
					|| field.EndsWith(" ")
					|| field.EndsWith("\t")
			);
		}

        /// <summary>
        /// Simply forwards to button1_Click with the same sender and arguments.
        /// </summary>
        private void button7_Click(object sender, EventArgs e)
        {
            button1_Click(sender, e);
        }

        /// <summary>
        /// The menu item reuses button4's search handler.
        /// </summary>
        private void mD100の検索ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            button4_Click(sender, e);
        }

        /// <summary>
        /// Shows Form4 modally, then reads the CSV settings back into the controls. The read comes
        /// after the dialog closes so that values saved while it was open are picked up.
        /// </summary>
        private void button28_Click(object sender, EventArgs e)
        {
            Form4 formDetail = new Form4();
            formDetail.ShowDialog(this);
            formDetail.Dispose();
            int i = MD100Manager.Properties.Settings.Default.CSVDBCONVERTMode;

            // Mode 0 shows groupBox6 and labels button29 as a CSV reader. Any other value hides
            // groupBox6 and relabels button29 as convert-and-save.
            if (i == 0)
            {
                button29.Visible = true;
                groupBox6.Visible = true;
                button29.Text = "CSV読み込み";
            }
            else
            {
                button29.Visible = true;
                groupBox6.Visible = false;
                button29.Text = "変換して保存";
            }
            i = MD100Manager.Properties.Settings.Default.readcsvretu;
            // NumericUpDown.Value throws ArgumentOutOfRangeException if the stored value lies
            // outside the control's Minimum and Maximum.
            numericUpDown5.Value = i;

        }

        /// <summary>
        /// Hashes the encoded bytes of str_Data into a bucket index below MAX_MATCH_HASH_NUM. ASCII
        /// digit bytes contribute their digit value, and any other byte contributes its value
        /// modulo 10.
        /// </summary>
        uint GetHashVal(string str_Data, Encoding enc)
        {
            int i;
            uint ui_RetVal = 0;
            uint ui_Val;
            // The byte count, not the character count, drives the loop. A multi-byte character
            // therefore contributes one term per byte.
            uint ui_TargetDataByteSize = (uint)enc.GetByteCount(str_Data);
            byte[] b_TargetData = enc.GetBytes(str_Data);

            for (i = 0; i < ui_TargetDataByteSize; i++)
            {
                // For example, byte '7' (55) gives 7, while 'A' (65) gives 65 % 10 = 5.
                if (b_TargetData[i] >= '0' && b_TargetData[i] <= '9')
                {
                    ui_Val = (uint)(b_TargetData[i] - 48);
                }
                else
                {
                    ui_Val = (uint)(b_TargetData[i] % 10);
                }
                // The weight is 10 raised to the distance from the last byte modulo 4, so weights
                // cycle 1, 10, 100, 1000 from the end. For example, "12345" gives 1 + 2000 + 300 +
                // 40 + 5 = 2346.
                ui_RetVal = ui_RetVal + ((uint)(ui_Val * Math.Pow(10, (ui_TargetDataByteSize - i - 1) % 4)));
            }

            // Folds the sum into the bucket range, so the result is always below
            // MAX_MATCH_HASH_NUM.
            ui_RetVal %= MAX_MATCH_HASH_NUM;

            return ui_RetVal;
        }

        /// <summary>
        /// Resets the hash table. Indexes below MAX_MATCH_HASH_NUM are buckets, and higher indexes
        /// are collision nodes handed out in order. With b_Append, the table is restored from the
        /// MATCH.BIN and MTCLSN.DAT files on the drive.
        /// </summary>
        private void HashInit(bool b_Append)
        {
            Array.Clear(sta_Match_s, 0, sta_Match_s.Length);
            // The first free collision node is the slot just after the last bucket.
            i_NextNotUseCollisionNodeNo_s = MAX_MATCH_HASH_NUM;

            // 追加読込みの場合はファイルから復元する
            if (b_Append)
            {
                string str_CollisionFileName = comboBox1.Text + "MTCLSN.DAT";
                FileInfo fileInfo = new FileInfo(str_CollisionFileName);
                // The free pointer advances by MTCLSN.DAT's length in bytes, taken directly as a
                // node count, so that already stored collision nodes are not reused.
                i_NextNotUseCollisionNodeNo_s += (int)fileInfo.Length;

                // MDに保存されているMATCHファイルを読み込む
                using (FileStream fs = new FileStream(comboBox1.Text + "\\MATCH.BIN", FileMode.Open, FileAccess.Read))
                {
                    // The whole file is read into memory and then cut into MATCH_REC_SIZE-byte
                    // records. The file must hold at least MAX_MATCH_NODE_NUM records, or
                    // Array.Copy throws.
                    byte[] b_matchFile = new byte[fs.Length];
                    byte[] b_Node = new byte[MATCH_REC_SIZE];
                    fs.Read(b_matchFile, 0, b_matchFile.Length);

                    matchRec sta_recData;
                    // Record i of the file becomes table slot i, so buckets and collision nodes
                    // keep their saved positions and i_NextNode links.
                    for (int i = 0; i < MAX_MATCH_NODE_NUM; i++)
                    {
                        Array.Copy(b_matchFile, MATCH_REC_SIZE * i, b_Node, 0, MATCH_REC_SIZE);
                        sta_recData = NodeBinToStruct(b_Node);
                        sta_Match_s[i] = sta_recData;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts str_Data's record, with its CSV position, into its bucket's chain. It returns 0
        /// on success, TBSIMP_E_HASH_TABLE_FULL when no collision node is left, and
        /// CRYPT_E_HASH_VALUE for an out-of-range bucket.
        /// </summary>
        private int HashAdd(string str_Data, Encoding enc, int i_CsvPos)
        {
            uint ui_HashNo = GetHashVal(str_Data, enc);
            if (ui_HashNo >= MAX_MATCH_HASH_NUM)
            {
                return CRYPT_E_HASH_VALUE;
            }

            matchRec[] sta_recData = new matchRec[1];
            // sh_DataSize holds the encoded byte count. A bucket whose size is 0 is treated as
            // unused, so stored data must be at least one byte long.
            short sh_DataSize = (short)enc.GetByteCount(str_Data);
            byte[] b_Data = enc.GetBytes(str_Data);
            sta_recData[0].i_CsvPos = i_CsvPos;
            sta_recData[0].sh_DataSize = sh_DataSize;
            // str_Data must not be empty, because the first and last encoded bytes are read here.
            sta_recData[0].byte_Top = b_Data[0];
            sta_recData[0].byte_End = b_Data[b_Data.Length - 1];
            sta_recData[0].i_NextNode = 0;

            int i;
            // Follows i_NextNode from the bucket to the chain's last node. 0 marks the end, which
            // works because index 0 is always a bucket and never a collision node.
            for (i = (int)ui_HashNo; sta_Match_s[i].i_NextNode != 0; i = sta_Match_s[i].i_NextNode)
            {
                // 次のノードを追いかける。
            }

            // Only an unused bucket with no chain takes the record in place. A used bucket, or a
            // chain that ends in a collision node, falls through to the append.
            if ((i == ui_HashNo) && (sta_Match_s[i].sh_DataSize == 0))
            {
                // 未使用のノードを発見した場合は、保存して終了
                sta_Match_s[i] = sta_recData[0];
                return 0;
            }
            else
            {
                // 次に使用できるノード位置が上限になった場合はエラー
                if (i_NextNotUseCollisionNodeNo_s == sta_Match_s.Length)
                {
                    return TBSIMP_E_HASH_TABLE_FULL;
                }

                // 次に使用できるノードに保存して終了
                sta_Match_s[i_NextNotUseCollisionNodeNo_s] = sta_recData[0];
                sta_Match_s[i].i_NextNode = i_NextNotUseCollisionNodeNo_s;
                i_NextNotUseCollisionNodeNo_s += 1;
            }

            return 0;
        }
	}
}
