/*
 * Shows a fixed information dialog whose single button closes it; Enter and Esc both press that
 * button.
 */
using System;
using System.Windows.Forms;

namespace MD100Manager
{
    /// <summary>
    /// Form1.button6 で開く簡単な情報ダイアログ。閉じるボタンだけを持つ。
    /// </summary>
    public partial class Form2 : Form
    {
        public Form2()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
