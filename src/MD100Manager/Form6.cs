/*
 * Fills the version labels on load from the application's product version and from Form1's
 * reported manager version.
 */
using System;
using System.Windows.Forms;

namespace MD100Manager
{
    /// <summary>
    /// バージョン情報。このソフトのバージョンと、本体が報告するサポートマネージャーの
    /// バージョン（本体を読み込む前は "-"）を表示する。
    /// </summary>
    public partial class Form6 : Form
    {
        public Form6()
        {
            InitializeComponent();
        }

        private void Form6_Load(object sender, EventArgs e)
        {
            this.lblSoftVer.Text = "ソフトウェア バージョン：" + Application.ProductVersion;

            string managerVer = Form1.GetSupportManagerVer();
            // Both null and an empty string are shown as "-".
            if (string.IsNullOrEmpty(managerVer))
            {
                managerVer = "-";
            }
            this.lblManagerVer.Text = "本体対応マネージャー バージョン：" + managerVer;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
