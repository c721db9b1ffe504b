/*
 * Fills the conversion-method radio buttons and the key-column spinner from settings on load, and
 * stores them back and saves only on OK.
 */
using System;
using System.Windows.Forms;

namespace MD100Manager
{
    /// <summary>
    /// 変換設定。CSVDBCONVERTMode（0 = CSV読み込み、1 = 変換して保存）と
    /// readcsvretu（ピッキングデータのキー列番号、1 以上）を編集する。
    /// Form1 は閉じた後に両方を読み直す。
    /// </summary>
    public partial class Form4 : Form
    {
        public Form4()
        {
            InitializeComponent();
        }

        private void Form4_Load(object sender, EventArgs e)
        {
            // Only 0 selects CSV read; any other stored value selects convert-and-save.
            if (Properties.Settings.Default.CSVDBCONVERTMode == 0)
            {
                this.rdbCsvRead.Checked = true;
            }
            else
            {
                this.rdbConvertSave.Checked = true;
            }

            // The stored value must be within the spinner's 1 to 999 range, because
            // NumericUpDown.Value throws ArgumentOutOfRangeException for values such as 0 or 1000.
            this.numKeyColumn.Value = Properties.Settings.Default.readcsvretu;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.CSVDBCONVERTMode = this.rdbCsvRead.Checked ? 0 : 1;
            // The spinner shows no decimal places, so the cast to int keeps the chosen number
            // exactly.
            Properties.Settings.Default.readcsvretu = (int)this.numKeyColumn.Value;
            Properties.Settings.Default.Save();
            // btnOK の DialogResult (OK) でダイアログが閉じる。キャンセルは保存せずに閉じる。
        }
    }
}
