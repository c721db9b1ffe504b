/*
 * Restores the form's option radio buttons and related fields from packed settings strings,
 * imports a device setup text file into those same settings, highlights character ranges in two
 * rich text boxes from up-down values, and loads or exports a collation database through an
 * external converter. Properties.Settings.Default is the shared store: txtsetupread writes
 * Settingtxt1 to Settingtxt3, MD100No, MD100Ver, the up-down texts, the combo indexes and the
 * delays, and setupread reads them back, so the import must run first for file values to appear.
 * Editing an up-down saves its text and recomputes the highlight. MD100DBconvert leaves SYS_DB.csv
 * in the temp folder, and button35_Click copies it out.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Security.AccessControl;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Management;
using System.Net.NetworkInformation;


namespace MD100Manager
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Each settings string is read one character per option group, and the radio button whose
        /// Text equals that character is checked. For example, if Settingtxt1 starts with "2", the
        /// button captioned "2" in Group1 is checked. A group with no matching caption keeps its
        /// current state. With the default AutoCheck, checking one button clears the others in its
        /// container, so if two captions match, the later one in Controls order stays checked.
        /// </summary>
        private void setupread()
        {

          
            //１行目　左側

            //設定用テキスト
            String setting=Properties.Settings.Default.Settingtxt1;


            // These first groups read Settingtxt1 outside any try block. A string too short for
            // the highest index used below throws out of setupread before the later groups and the
            // Settingtxt2 and Settingtxt3 blocks are reached.
            foreach (Control c in Group1.Controls)
            {
                // The "as" cast yields null for labels and other non-radio children, so they are
                // skipped.
                RadioButton radioButton = c as RadioButton;

                if (radioButton != null)
                {
                    // setting[0].ToString() is a one-character string, so only a caption of
                    // exactly one character can ever match.
                    if (setting[0].ToString() == radioButton.Text)
                    {
                        radioButton.Checked = true;
                    }
                }

            }

            //3段目　左側
            foreach (Control c in Group3.Controls)
            {
                RadioButton radioButton = c as RadioButton;

                if (radioButton != null)
                {
                    if (setting[1].ToString() == radioButton.Text)
                    {
                        radioButton.Checked = true;
                    }
                }

            }
            //3段目　右左
            foreach (Control c in Group4.Controls)
            {
                RadioButton radioButton = c as RadioButton;

                if (radioButton != null)
                {
                    if (setting[2].ToString() == radioButton.Text)
                    {
                        radioButton.Checked = true;
                    }
                }

            }

            //4段目　左側
            foreach (Control c in Group8.Controls)
            {
                RadioButton radioButton = c as RadioButton;

                if (radioButton != null)
                {
                    // Positions are not taken in group order here: Group8 uses index 6, while
                    // Group5, Group6 and Group7 below use 3, 4 and 5.
                    if (setting[6].ToString() == radioButton.Text)
                    {
                        radioButton.Checked = true;
                    }
                }

            }
            //4段目　左右
            foreach (Control c in Group5.Controls)
            {
                RadioButton radioButton = c as RadioButton;

                if (radioButton != null)
                {
                    if (setting[3].ToString() == radioButton.Text)
                    {
                        radioButton.Checked = true;
                        // str_NowScanMode_s takes the caption of the checked Group5 button, so it
                        // keeps its previous value when no caption matches setting[3].
                        str_NowScanMode_s = radioButton.Text;
                    }
                }

            }
            //4段目　中央
            foreach (Control c in Group6.Controls)
            {
                RadioButton radioButton = c as RadioButton;

                if (radioButton != null)
                {
                    if (setting[4].ToString() == radioButton.Text)
                    {
                        radioButton.Checked = true;
                        // Only the caption "1" makes textBox4 editable and fills it from the
                        // MD100No setting. Any other matching caption disables it but leaves its
                        // text as it was.
                        if (setting[4].ToString() == "1")
                        {
                            textBox4.Text = Properties.Settings.Default.MD100No;
                            textBox4.Enabled = true;
                        }
                        else
                        {
                            textBox4.Enabled = false;
                        }
                    }
                }


            }
            //4段目　右側
            foreach (Control c in Group7.Controls)
            {
                RadioButton radioButton = c as RadioButton;

                if (radioButton != null)
                {
                    if (setting[5].ToString() == radioButton.Text)
                    {
                        radioButton.Checked = true;

                    }
                }

            }
            //5段目　左側
            foreach (Control c in Group9.Controls)
            {
                RadioButton radioButton = c as RadioButton;

                if (radioButton != null)
                {
                    if (setting[7].ToString() == radioButton.Text)
                    {
                        radioButton.Checked = true;

                    }
                }

            }

            //5段目　右側
            foreach (Control c in Group10.Controls)
            {
                RadioButton radioButton = c as RadioButton;

                if (radioButton != null)
                {
                    if (setting[8].ToString() == radioButton.Text)
                    {
                        radioButton.Checked = true;

                    }
                }

            }
            //6段目　左側
            foreach (Control c in groupBox4.Controls)
            {
                RadioButton radioButton = c as RadioButton;

                if (radioButton != null)
                {
                    // Index 10 sits between this group and the version-gated index 11 and is not
                    // read anywhere in setupread.
                    if (setting[9].ToString() == radioButton.Text)
                    {
                        radioButton.Checked = true;

                    }
                }

            }


            string version = Properties.Settings.Default.MD100Ver;

            // Position 11 is read only when CompareVersion of the stored MD100Ver against "3.0.11"
            // returns zero or more. txtsetupread enables groupBox16 by the same test.
            int i = CompareVersion(version, "3.0.11");

            if(i >= 0)
            {
                //6段目　右側
                foreach (Control c in groupBox16.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        if (setting[11].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;

                        }
                    }

                }
            }

            // txtsetupread passes the result of its 13-character test on the first setup line to
            // SetConnectAddDbRelDataAppState, and this check decides whether groupBox21 is
            // restored at all.
            bool tf = IsConnectAddDbRelDataApp();
            if (tf)
            {
                foreach (Control c in groupBox21.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        // ADD_DB_REL_DATA_POS indexes the same Settingtxt1 string, so the stored
                        // line must reach that position whenever this branch runs.
                        if (setting[ADD_DB_REL_DATA_POS].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;

                        }
                    }

                }
            }

            // Settingtxt2 and the up-down and combo values share one try. Any exception, such as a
            // string shorter than four characters or a stored combo index outside the list, ends
            // the block silently and leaves the remaining controls as they were.
            try
            {
                //7段目　左側
                setting = Properties.Settings.Default.Settingtxt2;

                foreach (Control c in group21.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        if (setting[0].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;

                        }
                    }
                }

                //7段目　右側（左）
                foreach (Control c in group22.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        if (setting[1].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;

                        }
                    }
                }
                //7段目　右側（右）
                foreach (Control c in group23.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        if (setting[2].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;

                        }
                    }
                }
                //8段目　左
                foreach (Control c in group24.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        if (setting[3].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;

                        }
                    }
                }

                //追加設定
                if (setting.Length > 4)
                {
                    // Index 4 is optional, so a four-character Settingtxt2 skips group16 instead
                    // of throwing.
                    foreach (Control c in group16.Controls)
                    {
                        RadioButton radioButton = c as RadioButton;

                        if (radioButton != null)
                        {
                            if (setting[4].ToString() == radioButton.Text)
                            {
                                radioButton.Checked = true;
                            }
                        }
                    }
                }

                // Setting Text on these up-downs raises their TextChanged events. When the
                // handlers in this class are attached, they save the value back and redraw the
                // highlight.
                numericUpDown1.Text = Properties.Settings.Default.UpDown1;
                numericUpDown2.Text = Properties.Settings.Default.UpDown2;
                numericUpDown3.Text = Properties.Settings.Default.UpDown3;
                numericUpDown4.Text = Properties.Settings.Default.UpDown4;

                // SelectedIndex throws ArgumentOutOfRangeException for a stored value below -1 or
                // past the last item, which the catch below absorbs after the up-downs are already
                // set.
                comboBox3.SelectedIndex = Properties.Settings.Default.Mysyougoumuki1;
                comboBox4.SelectedIndex = Properties.Settings.Default.Mysyougoumuki2;
            }
            catch
            {
                //何もしない 
            }

            // Settingtxt3 has its own try, so a failure in the Settingtxt2 block does not stop
            // these groups from loading.
            try{

                //設定用テキスト
                setting = Properties.Settings.Default.Settingtxt3;

                //25段目　左側
                foreach (Control c in grpbTo.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        // Unlike the groups above, these loops break at the first match, so a
                        // duplicate caption further along is never checked.
                        if (setting[0].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;
                            break;
                        }

                    }

                }

                //25段目　右側
                foreach (Control c in grpbHowTo.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        if (setting[1].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;
                            break;
                        }

                    }

                }

                //段目　左側
                foreach (Control c in grpbFailSave.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        if (setting[2].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;
                            break;
                        }

                    }

                }

                //段目　右側
                foreach (Control c in grpbAuto.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        if (setting[3].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;
                            break;
                        }

                    }

                }

                //18段目　左側
                foreach (Control c in grpbDelayChar.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        if (setting[4].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;
                            // Caption "3" enables tbDelayChar and loads the DelayChar setting into
                            // it. Any other caption disables the box and keeps its text. The
                            // delay-code group below applies the same rule to tbDelayCode and
                            // DelayCode.
                            if (setting[4].ToString() == "3")
                            {
                                tbDelayChar.Text = Properties.Settings.Default.DelayChar;
                                tbDelayChar.Enabled = true;
                            }
                            else{
                                tbDelayChar.Enabled = false;
                            }
                            break;
                        }
                    }
                }

                //段目　右側
                foreach (Control c in grpbDelayCode.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        if (setting[5].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;
                            if (setting[5].ToString() == "3")
                            {
                                tbDelayCode.Text = Properties.Settings.Default.DelayCode;
                                tbDelayCode.Enabled = true;
                            }
                            else{
                                tbDelayCode.Enabled = false;
                            }
                            break;
                        }
                    }
                }

                //段目　左側
                foreach (Control c in grpbSplit.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        if (setting[6].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;
                            break;
                        }

                    }

                }

                //18段目　右側
                foreach (Control c in grpbSuffix.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        if (setting[7].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;
                            break;
                        }

                    }

                }

                //向き検定NG時はコードを送信する・しない　左側
                foreach (Control c in grpbSendResult.Controls)
                {
                    RadioButton radioButton = c as RadioButton;

                    if (radioButton != null)
                    {
                        // Index 8 is the last position read from Settingtxt3. A shorter string
                        // throws here, and the catch keeps every group already applied.
                        if (setting[8].ToString() == radioButton.Text)
                        {
                            radioButton.Checked = true;
                            break;
                        }

                    }

                }
            }
            catch
            {
                //何もしない 
            }
        }
        #region 表示変更など

        /// <summary>
        /// Highlights the range in richTextBox1 given by numericUpDown1 as a 1-based start and
        /// numericUpDown2 as a length, where length 0 means to the end. The range is counted
        /// forward when comboBox3 is at index 0 and back from position 26 otherwise. Because the
        /// old highlight is cleared first, non-integer text, a start of zero or less, or no combo
        /// selection leaves nothing highlighted. The chosen range is still selected when the method
        /// returns.
        /// </summary>
        private void changeupdown1()
        {
            //全消し
            richTextBox1.SelectAll();
            richTextBox1.SelectionBackColor = richTextBox1.BackColor;
            int iValue;
            //日時の数値チェック
            // Both texts must be whole numbers: "3." passes a double check but not Convert.ToInt32.
            if ((int.TryParse(numericUpDown1.Text, out iValue)) && (int.TryParse(numericUpDown2.Text, out iValue)))
            {
                //0判定
                if (Convert.ToInt32(numericUpDown1.Text) > 0)
                {
                    // A start that fails this check, or a combo with no selection, ends the method
                    // with the text cleared of colour.
                    if (comboBox3.SelectedIndex != -1)
                    {
                        //最後まで
                        if (numericUpDown2.Text == "0")
                        {
                            // Forward to the end: a start of 5 gives Select(4, 26), so the range
                            // begins at index 4.
                            if (comboBox3.SelectedIndex == 0)
                            {
                                richTextBox1.Select(Convert.ToInt32(numericUpDown1.Text) - 1, 26);
                            }
                            else
                            {
                                // Any nonzero index is rewritten to 1 before the reverse range is
                                // computed.
                                comboBox3.SelectedIndex = 1;
                                int i = Convert.ToInt32(numericUpDown1.Text);
                                // Counting back from 26, a start of 3 gives Select(23, 26), so the
                                // range begins at index 23. A start above 26 would give a negative
                                // start index, so the whole text is highlighted instead.
                                if (i <= 26)
                                {
                                    richTextBox1.Select(26 - Convert.ToInt32(numericUpDown1.Text), 26);
                                }
                                else
                                {
                                    //全て塗る
                                    richTextBox1.SelectAll();
                                }
                               
                            }

                            // Yellow is applied to whichever range was selected in the branch
                            // above.
                            richTextBox1.SelectionBackColor = Color.Yellow;
                        }
                        //途中まで
                        else
                        {
                            if (comboBox3.SelectedIndex == 0)
                            {
                                // Forward with a length: a start of 5 and a length of 3 select
                                // indexes 4 to 6.
                                richTextBox1.Select(Convert.ToInt32(numericUpDown1.Text) - 1, Convert.ToInt32(numericUpDown2.Text));
                            }
                            else
                            {
                                comboBox3.SelectedIndex = 1;
                                int i_spos = Convert.ToInt32(numericUpDown1.Text);
                                // When the start lies past 26, only the part of the reversed range
                                // that reaches back inside 26 is kept. A start of 28 and a length
                                // of 5 give j = 3, so indexes 0 to 2 are highlighted. A length of
                                // 2 gives j = 0, so the selection is emptied and nothing turns
                                // yellow.
                                if (i_spos > 26)
                                {
                                    int j = 26 - i_spos + Convert.ToInt32(numericUpDown2.Text);
                                    if (j > 0)
                                    {
                                        richTextBox1.Select(0, j);
                                    }
                                    else
                                    {
                                        richTextBox1.SelectionLength = 0;
                                    }
                                }
                                else
                                {
                                    
                                    // A start of 3 and a length of 2 give Select(23, 2), covering
                                    // indexes 23 and 24.
                                    richTextBox1.Select(26 - Convert.ToInt32(numericUpDown1.Text), Convert.ToInt32(numericUpDown2.Text));
                                }
                              
                            }

                            richTextBox1.SelectionBackColor = Color.Yellow;
                        }
                    }//設定が有効の時
                }
            }

        }

        /// <summary>
        /// Same as changeupdown1 but for richTextBox2, driven by numericUpDown3 as the start,
        /// numericUpDown4 as the length and comboBox4 as the direction. The arithmetic and examples
        /// are identical, so a change to one method normally belongs in both.
        /// </summary>
        private void changeupdown2()
        {
            //全消し
            richTextBox2.SelectAll();
            richTextBox2.SelectionBackColor = richTextBox2.BackColor;
            int iValue;
            //日時の数値チェック
            // Both texts must be whole numbers: "3." passes a double check but not Convert.ToInt32.
            if ((int.TryParse(numericUpDown3.Text, out iValue)) && (int.TryParse(numericUpDown4.Text, out iValue)))
            {
                //0判定
                if (Convert.ToInt32(numericUpDown3.Text) > 0)
                {
                    if (comboBox4.SelectedIndex != -1)
                    {
                        //最後まで
                        if (numericUpDown4.Text == "0")
                        {
                            if (comboBox4.SelectedIndex == 0)
                            {
                                richTextBox2.Select(Convert.ToInt32(numericUpDown3.Text) - 1, 26);
                            }
                            else
                            {
                                comboBox4.SelectedIndex = 1;
                                int i = Convert.ToInt32(numericUpDown3.Text);
                                if (i <= 26)
                                {
                                    richTextBox2.Select(26 - Convert.ToInt32(numericUpDown3.Text), 26);
                                }
                                else
                                {
                                    //すべて塗る
                                    richTextBox2.SelectAll();
                                }
                                
                            }

                            richTextBox2.SelectionBackColor = Color.Yellow;
                        }
                        //途中まで
                        else
                        {
                            if (comboBox4.SelectedIndex == 0)
                            {
                                richTextBox2.Select(Convert.ToInt32(numericUpDown3.Text) - 1, Convert.ToInt32(numericUpDown4.Text));
                            }
                            else
                            {
                                comboBox4.SelectedIndex = 1;
                                int i_spos = Convert.ToInt32(numericUpDown3.Text);
                                if (i_spos > 26)
                                {
                                    int j = 26 - i_spos + Convert.ToInt32(numericUpDown4.Text);
                                    if (j > 0)
                                    {
                                        richTextBox2.Select(0, j);
                                    }
                                    else
                                    {
                                        richTextBox2.SelectionLength = 0;
                                    }
                                }
                                else
                                {

                                    richTextBox2.Select(26 - Convert.ToInt32(numericUpDown3.Text), Convert.ToInt32(numericUpDown4.Text));
                                }
                            }

                            richTextBox2.SelectionBackColor = Color.Yellow;
                        }
                    }//設定が有効の時
                }
            }

        }
        #endregion

        /// <summary>
        /// Every text change, typed or spun, is written to the UpDown1 setting and saved at once
        /// before the highlight is recomputed. The stored value therefore follows the control even
        /// when it is not a valid number.
        /// </summary>
        private void numericUpDown1_TextChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default["UpDown1"] = this.numericUpDown1.Text;
            Properties.Settings.Default.Save();

            changeupdown1();
        }

        /// <summary>
        /// A change to the length also redraws richTextBox1, because the highlighted range depends
        /// on both numericUpDown1 and numericUpDown2.
        /// </summary>
        private void numericUpDown2_TextChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default["UpDown2"] = this.numericUpDown2.Text;
            Properties.Settings.Default.Save();

            changeupdown1();
        }

        /// <summary>
        /// numericUpDown3 and numericUpDown4 drive richTextBox2 through changeupdown2 instead.
        /// </summary>
        private void numericUpDown3_TextChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default["UpDown3"] = this.numericUpDown3.Text;
            Properties.Settings.Default.Save();

            changeupdown2();
        }

        private void numericUpDown4_TextChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default["UpDown4"] = this.numericUpDown4.Text;
            Properties.Settings.Default.Save();

            changeupdown2();
        }

        #region ボタン・各種イベント
        /// <summary>
        /// UnregisterHotKey needs the same window handle and ids that were used at registration. Id
        /// 1 and the two format ids are released here as the form closes.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            UnregisterHotKey(this.Handle, 1); //終了処理 
            UnregisterHotKey(this.Handle, HK_ID_FORMAT_QUICK);
            UnregisterHotKey(this.Handle, HK_ID_FORMAT_FULL);
        }

        #endregion

        private void button33_Click(object sender, EventArgs e)
        {
            //PC印刷設定取り込みフォームを表示
            openform3();
        }

        /// <summary>
        /// Imports MYSETUP.txt line by line. The zero-based counter K picks what each line holds,
        /// and each value is stored in application settings and saved as soon as it is read. When a
        /// later line fails, the settings from earlier lines stay saved. Lines after K = 12 are
        /// read but match no case, so they are ignored.
        /// </summary>
        private void txtsetupread()
        {
            StreamReader sr = null;
            try
            {
                int i_len;

                // The drive path in comboBox1 is concatenated directly, so it must end with a
                // separator. Any exception (missing file, short line, non-numeric field) jumps to
                // the catch, which closes the file. It abandons all later lines and the control
                // updates after the loop, leaving the defaults set below.
                sr = new StreamReader(comboBox1.Text + "MYSETUP.txt", System.Text.Encoding.Default);

                int K = 0;

                // These resets run on every import before any line is read. States that only some
                // lines set, such as radio25, the MS3690 and MD80xBC states and the encodings,
                // therefore start from the same values each time.
                radio9.Enabled = true;
                label22.Enabled = true;
                radio25.Enabled = false;
                label56.Enabled = false;
                SetConnectMS3690State(false);

                //追加設定
                SetConnectMD80xBCState(false);
                //DB書き出し時のエンコードを初期化
                SetDBEncode(0);
                groupBoxCsvEnc.Enabled = true;
                //照合DBエンコード
                SetConnectDBEncodeModel(false);
                // groupBoxEnc starts disabled, and only the K = 8 line enables it.
                groupBoxEnc.Enabled = false;
                //データ読み出し時のエンコードを初期化
                rdbRdShiftJIS.Checked = true;
                
          
                // Peek returns -1 at end of file, so the loop also handles a last line that has no
                // trailing newline.
                while (sr.Peek() >= 0)
                {
                    string line = sr.ReadLine();
                    // Spaces become '0' on every line except K = 5, where they are dropped. For
                    // example, "1 2" is stored as "102" in a settings line, while a version line
                    // "3. 0.1" becomes "3.0.1".
                    if(K != 5) {
                        line = line.Replace(" ", "0");
                    }
                    else {
                        line = line.Replace(" ", "");
                    }

                    switch (K)
                    {
                        case 0:
                            // Settingtxt1 is the string setupread reads one character per option
                            // group.
                            Properties.Settings.Default["Settingtxt1"] = line;
                            Properties.Settings.Default.Save();
                            string settings1 = Properties.Settings.Default.Settingtxt1;

                            // A first line of 13 or more characters enables groupBox21 and
                            // linkLabel20 and passes true to SetConnectAddDbRelDataAppState.
                            // Shorter lines turn all three off.
                            if (line.Length < 13)
                            {
                                SetConnectAddDbRelDataAppState(false);
                                groupBox21.Enabled = false;
                                linkLabel20.Enabled = false;
                            }
                            else
                            {
                                SetConnectAddDbRelDataAppState(true);
                                groupBox21.Enabled = true;
                                linkLabel20.Enabled = true;
                            }
                                break;
                        case 1:
                            // Settingtxt2 feeds group21 to group24 and, when it has a fifth
                            // character, group16 in setupread.
                            Properties.Settings.Default["Settingtxt2"] = line;
                            Properties.Settings.Default.Save();
                            break;
                        case 2:
                            // setupread copies MD100No into textBox4 when Group6's setting
                            // character is "1".
                            Properties.Settings.Default["MD100No"] = line;
                            Properties.Settings.Default.Save();
                            break;
                        case 3:
                            //UpDownNUMの数値
                            string[] arrnumericupdown = line.Split(',');

                            Properties.Settings.Default["UpDown1"] = arrnumericupdown[0];
                            Properties.Settings.Default["UpDown2"] = arrnumericupdown[1];
                            Properties.Settings.Default["UpDown3"] = arrnumericupdown[2];
                            Properties.Settings.Default["UpDown4"] = arrnumericupdown[3];
                            Properties.Settings.Default.Save();
                            break;
                        case 4:
                            //コンボボックス
                            string[] arrMydata = line.Split(',');

                            // Convert.ToInt32 throws for a non-numeric field. A numeric but
                            // out-of-range index is saved anyway and fails only later, when
                            // setupread assigns it to the combo box.
                            Properties.Settings.Default["Mysyougoumuki1"] = Convert.ToInt32(arrMydata[0]);
                            Properties.Settings.Default["Mysyougoumuki2"] = Convert.ToInt32(arrMydata[1]);
                            Properties.Settings.Default.Save();
                            break;
                        case 5:
                            // IndexOf(...) > 0 finds a letter only after the first character, so a
                            // "P" or "n" at index 0 is not detected. Both flags are tested before
                            // letters are stripped for the version.
                            if(line.IndexOf("P") > 0) {
                                SetConnectPickingAppState(true);

                                checkBox3.Enabled = true;
                                radioButton29.Enabled = true;
                                label62.Enabled = true;
                            }

                            if(line.IndexOf("n") > 0) {
                                SetConnectNIPPOMachine(true);
                                checkBox3.Checked = true;
                            }

                            //VER取得
                            line = Regex.Replace(line, "[a-zA-Z]", "");
                            // With the letters already removed, a leading dot and everything from
                            // the first underscore are dropped too. For example, "V3.0.12Pn_A1"
                            // becomes "3.0.12_1" and then "3.0.12".
                            line = Regex.Replace(line, "^[.]", "");
                            line = Regex.Replace(line, "_.*", "");                            

                            // This MD100Ver value is what setupread and the K = 6 case compare
                            // against, so it is saved before those checks run.
                            Properties.Settings.Default["MD100Ver"] = line;
                            Properties.Settings.Default.Save();

                            // When CompareVersion against "3.0.0" is negative, chkBox日時合わせ is
                            // disabled and cleared. Nothing in this method enables it again for
                            // higher versions.
                            int i = CompareVersion(line, "3.0.0");
                            
                            if (i < 0)
                            {
                                chkBox日時合わせ.Enabled = false;
                                chkBox日時合わせ.Checked = false;
                            }

                            i = CompareVersion(line, "3.0.11");
                            
                            //16セグに対応
                            if (i >= 0)
                            {
                                // groupBox16 and linkLabel18 follow the same "3.0.11" test that
                                // setupread applies before reading position 11.
                                groupBox16.Enabled = true;
                                linkLabel18.Enabled = true;
                            }
                            else
                            {
                                groupBox16.Enabled = false;
                                linkLabel18.Enabled = false;

                              
                            }

      
                            break;
                        case 6:
                            // CompareTo returns 0 only when the line is exactly "2" after the
                            // space replacement, so "02" or "2x" do not count.
                            i_len = line.CompareTo("2");

                            if (i_len == 0)
                            {
                                radio9.Enabled = false;
                                label22.Enabled = false;

                                // The K = 5 line has already saved MD100Ver, so this uses the
                                // version from the same file whenever the file has one.
                                string version = Properties.Settings.Default.MD100Ver;

                                i = CompareVersion(version, "3.0.1");
                            
                                if (i >= 0)
                                {
                                    radio25.Enabled = true;
                                    label56.Enabled = true;
                                }
                            }
                            // Any K = 6 line, whatever its content, passes true to
                            // SetConnectMS3690State. The MaxLength choice after the loop tests
                            // IsConnectMS3690.
                            SetConnectMS3690State(true);
                            //タテヨコ両対応２
                            break;
                        case 7:
                            SetSupportManagerVer(line);
                                break;
                        //照合DBエンコード
                        case 8:
                            // Each of the first two characters must be a digit. The first picks
                            // the read encoding: 0 checks rdbRdShiftJIS and any other digit checks
                            // rdbRdUTF8. The second is passed to SetDBEncode. A non-digit throws
                            // FormatException, and a one-character line throws
                            // IndexOutOfRangeException.
                            SetConnectDBEncodeModel(true);
                            //データ読み出し時のエンコード
                            i_len = Convert.ToInt32(Convert.ToString(line[0]));

                            SetReadingEncode(i_len);

                            // groupBoxEnc is enabled only when the file reaches this K = 8 line.
                            groupBoxEnc.Enabled = true;
                            if (i_len == 0)
                            {
                                rdbRdShiftJIS.Checked = true;
                            }
                            else
                            {
                                rdbRdUTF8.Checked = true;
                            }
                           

                            //DB書き出し時のエンコード
                            //変更の可能性があるので取り出して初期化する
                            i_len = Convert.ToInt32(Convert.ToString(line[1]));

                            SetDBEncode(i_len);

                            // With checkBox2 set, the CSV encoding radios are forced to match the
                            // file's value and their group is locked. textBox3 is emptied only
                            // when the forced choice differs from the one already checked.
                            if (checkBox2.Checked)
                            {
                                //取り込んだDBをプレビューしてみる
                                if ((i_len == 0 && rdbShiftJIS.Checked == false) || (i_len == 1 && rdbUTF8.Checked == false))
                                {
                                    textBox3.Text = "";
                                }

                                groupBoxCsvEnc.Enabled = false;
                                if (i_len == 0)
                                {
                                    rdbShiftJIS.Checked = true;
                                }
                                else
                                {
                                    rdbUTF8.Checked = true;
                                }
                            }
                            break;
                        case 9:

                            //保存
                            Properties.Settings.Default["Settingtxt3"] = line;
                            // Settingtxt3 is read by setupread for the grpb groups, one character
                            // each.
                            Properties.Settings.Default.Save();
                            long ln_Numeric1 = -1;
                            // MD80xBC support needs at least 8 characters that parse as a
                            // non-negative long. For example, "00012345" qualifies, while any
                            // letter, a minus sign, or a value above long.MaxValue fails.
                            bool supportMD80xBC = long.TryParse(line, out ln_Numeric1);

                            if (line.Length >= 8){

                                //数値で0以上の場合
                                if (supportMD80xBC && ln_Numeric1 >= 0){

                                    SetConnectMD80xBCState(true);
                                }
                            }
                            break;

                        //読み込み時ディレイ（MIN～CR）
                        case 10: 
                                // Delay values are stored as text. setupread loads them into
                                // tbDelayChar or tbDelayCode only when the matching group's
                                // setting character is "3".
                                Properties.Settings.Default["DelayChar"] = line;
                                Properties.Settings.Default.Save();
                            break;   

                        //読み込み時ディレイ（CR受信での送信開始からコードの送信迄の時間）
                        case 11: 
                            Properties.Settings.Default["DelayCode"] = line;
                            Properties.Settings.Default.Save();
                            break;

                        //書き出し情報（開始位置・文字数）
                        case 12:
                            
                            // At least two comma-separated fields are required, and any further
                            // fields are ignored.
                            string[] arrKanbanWriteInfo = line.Split(',');

                            //開始位置の数値
                            Properties.Settings.Default["KanbanStartColumn"] = arrKanbanWriteInfo[0];
                            //文字数の数値
                            Properties.Settings.Default["KanbanColumns"] = arrKanbanWriteInfo[1];
                            Properties.Settings.Default.Save(); //保存
                        break;
                    }


                    
                    K++;
                }

                sr.Close();

              
                // The edit box inside each up-down, Controls[1], limits typing to 3 characters
                // when IsConnectMS3690 is true and to 2 otherwise, so 100 can be typed only in the
                // first case.
                if (IsConnectMS3690())
                {
                    i_len = 3;
                }
                else
                {
                    i_len = 2;
                }
                ((TextBox)numericUpDown1.Controls[1]).MaxLength = i_len;
                ((TextBox)numericUpDown2.Controls[1]).MaxLength = i_len;
                ((TextBox)numericUpDown3.Controls[1]).MaxLength = i_len;
                ((TextBox)numericUpDown4.Controls[1]).MaxLength = i_len;

              
                // groupBoxCsvEnc stays enabled only when IsConnectDBEncodeModel is true and the K
                // = 8 case did not already lock it.
                if (!IsConnectDBEncodeModel())
                {
                    groupBoxCsvEnc.Enabled = false;
                }

                // Without the collation DB files, checkBox2 and button34 are turned off. checkBox2
                // is also unchecked, so the K = 8 locking is skipped on the next import.
                if (!IsExistCollationDBFiles())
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
            }
            catch
            {
               //データが存在していない場合
               sr?.Close();
            }
        }
        #region 照合DB
        private void button34_Click(object sender, EventArgs e)
        {
            MD100DBconvert();
        }

        /// <summary>
        /// Rebuilds dataGridView5 from the device's SYS_DB.IDX and SYS_DB.DAT. Both files are
        /// copied to the user temp folder, MS3_DB.exe converts them to SYS_DB.csv there, and that
        /// CSV is parsed into the grid. button35 stays disabled until every step succeeds, so
        /// export only ever copies a CSV from a completed load.
        /// </summary>
        private void MD100DBconvert()
        {
            try
            {

                // The progress form is shown modelessly and refreshed once, because the work below
                // runs on the UI thread and blocks painting. The using block disposes it on every
                // return path.
                using (ProgressForm frmPro = new ProgressForm())
                {
                    // The progress form is centred on this form. For example, a 600-wide form at
                    // Left 100 and a 200-wide progress form give Left 100 + (600 - 200) / 2 = 300.
                    frmPro.Left = this.Left + (this.Width - frmPro.Width) / 2;
                    frmPro.Top = this.Top + (this.Height - frmPro.Height) / 2;
                    frmPro.Show();
                    frmPro.Refresh();


                    // Columns are cleared as well as rows, because each load rebuilds them from
                    // the first CSV record.
                    dataGridView5.Rows.Clear();
                    dataGridView5.Columns.Clear();
                    groupBox9.Text = "照合DBの内容";
                    button35.Enabled = false;

                    string idx = "0";
                    string dat = "0";

                    string tmp_idx = "0";
                    string tmp_dat = "0";

                    idx = comboBox1.Text + "SYS_DB.IDX";
                    dat = comboBox1.Text + "SYS_DB.DAT";

                    //MS3_DB.exeのあるフォルダのパス
                    string cpath = System.AppDomain.CurrentDomain.BaseDirectory;

                    //プログラムのTempフォルダ内のファイル
                    string Temp =  System.IO.Path.GetTempPath();

                
                    tmp_idx = Temp + "SYS_DB.IDX";
                    tmp_dat = Temp + "SYS_DB.DAT";

                    //色々削除
                    System.IO.File.Delete(Temp + "SYS_DB.csv");
                    // The previous SYS_DB.csv has already been removed above, so a converter run
                    // that writes nothing makes the parser fail instead of showing old rows.
                    // File.Delete does not throw for an absent file, so a first run passes these
                    // lines.
                    System.IO.File.Delete(Temp + "SYS_DB.IDX");
                    System.IO.File.Delete(Temp + "SYS_DB.DAT");

                    //ローカルフォルダのSYS_DB.IDX、SYS_DB.DATをTempフォルダへコピー
                    try
                    {
                        // Only FileNotFoundException is reported as an uncreated DB. A missing
                        // folder raises DirectoryNotFoundException, which reaches the outer catch
                        // and its general message.
                        File.Copy(idx, tmp_idx, true);
                        File.Copy(dat, tmp_dat, true);
                    }
                    catch(System.IO.FileNotFoundException)
                    {
                        CustomMessageBox.Show(this, "照合DBが作成されていません。", "照合DB確認", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    //正常にコピーできた場合SYS_DBを解析
                    Process proc = new System.Diagnostics.Process();
                    // The converter is looked up in this program's folder.
                    proc.StartInfo.FileName = cpath + "\\MS3_DB.exe";

                    // The converter receives the output CSV path first and the copied IDX path
                    // second, each quoted so that spaces in the temp path survive.
                    proc.StartInfo.Arguments = "\"" + Temp + "SYS_DB.csv" + "\" \"" + Temp + "SYS_DB.IDX" + "\"";

                    proc.StartInfo.CreateNoWindow = true; // コンソール・ウィンドウを開かない
                    proc.StartInfo.UseShellExecute = false; // シェル機能を使用しない
                    proc.EnableRaisingEvents = true;
                    // WaitForExit blocks until the converter ends. Its exit code is not read, so
                    // success is judged only by whether the CSV can then be opened and parsed.
                    proc.Start();
                    proc.WaitForExit();
                    proc.Close();



                    //MS3_DB.exeで生成したCSVを開く
                    dataGridView5.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

                    Microsoft.VisualBasic.FileIO.TextFieldParser parser;
                    //中身をみて文字コードを判断
                    if (GetDBEncode() == 0)
                    {
                        // The CSV is decoded with the encoding GetDBEncode reports: 0 means
                        // Shift_JIS and any other value means UTF-8.
                        parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(Temp + "SYS_DB.csv", System.Text.Encoding.GetEncoding("Shift_JIS"));
                    }
                    else
                    {
                        parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(Temp + "SYS_DB.csv", System.Text.Encoding.UTF8);
                    }

                    parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                    parser.SetDelimiters(",");
                    // With TrimWhiteSpace off, padded fields keep their spaces in the grid.
                    parser.TrimWhiteSpace = false;

                    int nn = 0;

                    try
                    {
                        // The first record, while nn is 0, only decides the column count and is
                        // never shown. Every later record is added as a row. nn is set to 1 after
                        // each record, so it works as a first-record flag.
                        while (!parser.EndOfData)
                        {
                            //区切り文字で指定し、各フィールドの値を取得
                            string[] row = parser.ReadFields();

                            //初回の項目行
                            if (nn > 0)
                            {
                            }
                            else
                            {
                                //列数
                                int slen = row.Length;

                                // A first record with a single field still gets two columns, named
                                // "1" and "2".
                                if (slen == 1)
                                {
                                    slen = 2;
                                }

                                //フィールド数だけ作る。
                                for (int i = 1; i <= slen; i++)
                                {
                                    dataGridView5.Columns.Add(i.ToString(), i.ToString());
                                }
                            }

                            //読み込んだ値
                            if (nn != 0)
                            {
                                // Rows.Add receives the fields as strings, so the sort below
                                // compares text.
                                dataGridView5.Rows.Add(row);
                            }


                            nn = 1;
                        }

                        //最終行をクリア
                        dataGridView5.CurrentCell = null;
                    }
                    catch (Exception ex)
                    {
                        CustomMessageBox.Show(this, "データの取り込み中にエラーが発生しました。\n\n" + ex.Message, "照合DB確認", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        // Closing the parser releases the temp CSV before returning. Rows read
                        // before the error stay in the grid, and button35 stays disabled.
                        parser.Close();
                        return;
                    }
                    parser.Close();


                    //ソートプログラマティック（自動ソートを使用不可）
                    foreach (DataGridViewColumn clm in dataGridView5.Columns)
                    {
                        // Programmatic mode stops header clicks from sorting by themselves. Only
                        // the column displayed first is sorted, ascending and as text, so "10"
                        // comes before "9".
                        clm.SortMode = DataGridViewColumnSortMode.Programmatic;
                        if (clm.DisplayIndex == 0)
                        { //先頭の列のみ手動ソート
                            dataGridView5.Sort(clm, System.ComponentModel.ListSortDirection.Ascending);//昇順でソート
                        }
                    }

                    //取り込み時エンコード表示
                    if (GetDBEncode() == 0)
                    {
                        // A GetDBEncode value other than 0 or 1 keeps the plain title set at the
                        // start.
                        groupBox9.Text = "照合DBの内容（Shift-JIS）";
                    }
                    else if (GetDBEncode() == 1)
                    {
                        groupBox9.Text = "照合DBの内容（UTF-8）";
                    }

                    // Export is enabled only here, once the grid and the temp CSV are both in
                    // place.
                    button35.Enabled = true;
                }
            }
            catch (Exception e)
            {
                // This catches failures anywhere above, such as Process.Start not finding
                // MS3_DB.exe or the parser not finding the CSV.
                CustomMessageBox.Show(this, "データの取り込み中にエラーが発生しました。\n\n" + e.Message, "照合DB確認", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion


        
        /// <summary>
        ///         照合DBのCSVを指定先へ書き出し
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void button35_Click(object sender, EventArgs e)
        {
            //エラー無し、ファイルコピー        
            int ret = 0;

            // ret records the outcome: 0 when the dialog is cancelled, 1 after an error already
            // reported, and 2 after a successful copy. Only 2 shows the completion message.
            SaveFileDialog outputFileDlg = new SaveFileDialog();

            

            //<ファイル名を含むファイルパス>
            outputFileDlg.FileName = "DATA.csv";
           
            //<フォルダのパス>
            outputFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            //<フィルタ文字列>
            outputFileDlg.Filter = "CSVファイル(*.csv)|*.csv;|すべてのファイル(*.*)|*.*";

            //<デフォルトフィルタ番号>
            outputFileDlg.FilterIndex = 1;

            //<タイトル>
            outputFileDlg.Title = "保存先のファイルを選択してください";

            //<フォルダの記憶>
            outputFileDlg.RestoreDirectory = true;

            //既に存在する場合に上書き確認
            outputFileDlg.OverwritePrompt = true;

            //ファイルパスが存在しない場合にエラー
            outputFileDlg.CheckPathExists = true;

            try
            {
                if (outputFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {

                    using (ProgressForm frmPro = new ProgressForm())
                    {
                        frmPro.Left = this.Left + (this.Width - frmPro.Width) / 2;
                        frmPro.Top = this.Top + (this.Height - frmPro.Height) / 2;
                        frmPro.Show();
                        frmPro.Refresh();

                        string Temp = System.IO.Path.GetTempPath();
                        // This is the CSV left by MD100DBconvert.
                        string db_csv_name = Temp + "SYS_DB.csv";

                        // The chosen file is deleted before copying, so if the copy then fails,
                        // for example because the temp CSV is gone, no file is left at that path.
                        System.IO.File.Delete(outputFileDlg.FileName);
                        //コピー
                        System.IO.File.Copy(db_csv_name, outputFileDlg.FileName, true);
                        //書き込み成功
                        ret = 2;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(this, "出力に失敗しました。" + ex.Message, "照合DB確認", MessageBoxButtons.OK, MessageBoxIcon.Error);
                //そのたのエラー
                ret = 1;
            }

            if (ret == 2)
            {
                CustomMessageBox.Show(this, "出力が完了しました。", "照合DB確認", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

        }


        /// <summary>
        /// byte配列を構造体に変換して戻す
        /// </summary>
        /// <param name="b_Node">変換元のbyte配列</param>
        /// <returns></returns>
        private static matchRec NodeBinToStruct(byte[] b_Node)
        {
            // Pinning keeps the garbage collector from moving the array while PtrToStructure reads
            // from its address. b_Node must hold at least Marshal.SizeOf(typeof(matchRec)) bytes,
            // because that many are read whatever the array length. The handle is freed once the
            // structure has been copied out.
            GCHandle objGCH = GCHandle.Alloc(b_Node, GCHandleType.Pinned);
            matchRec objNode = (matchRec)Marshal.PtrToStructure(objGCH.AddrOfPinnedObject(), typeof(matchRec));

            objGCH.Free();

            return objNode;
        }
    }
}
