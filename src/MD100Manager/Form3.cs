/*
 * Loads MD100Mode and DELETECSV into the radio buttons and check box, and writes both back and
 * saves them only when OK is pressed.
 */
using System;
using System.Windows.Forms;

namespace MD100Manager
{
    /// <summary>
    /// ソフトの環境設定。MD100Mode（0 = 読み取りモード、1 = 照合モード）と
    /// DELETECSV（削除予約データを _ERR.csv に出力する: 0/1）を編集する。
    /// Form1 は MD100Mode を次回起動時に読み込む。
    /// </summary>
    public partial class Form3 : Form
    {
        public Form3()
        {
            InitializeComponent();
        }

        private void Form3_Load(object sender, EventArgs e)
        {
            // Only 1 selects collation mode; 0 or any other stored value selects read mode.
            if (Properties.Settings.Default.MD100Mode == 1)
            {
                this.rdbCollationMode.Checked = true;
            }
            else
            {
                this.rdbReadMode.Checked = true;
            }
            // Form1 は 0 より大きい値を「出力する」として扱う。
            this.chkDeleteCsv.Checked = Properties.Settings.Default.DELETECSV > 0;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Both settings are written back as 0 or 1, so a stored DELETECSV of 2 becomes 1 after
            // OK.
            Properties.Settings.Default.MD100Mode = this.rdbCollationMode.Checked ? 1 : 0;
            Properties.Settings.Default.DELETECSV = this.chkDeleteCsv.Checked ? 1 : 0;
            // Without Save the new values would last only until the program exits.
            Properties.Settings.Default.Save();
            // btnOK の DialogResult (OK) でダイアログが閉じる。キャンセルは保存せずに閉じる。
        }
    }
}
