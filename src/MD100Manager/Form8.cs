/*
 * Lists every drive on the PC when the form loads. OK requires a selection and then stores the
 * chosen drive name in Settings.Drive with a trailing separator.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace MD100Manager
{
    /// <summary>
    /// 手動でのドライブ検索。PC のドライブ一覧から本体のドライブを選ぶ。
    /// OK で選んだドライブを区切り文字付きで Settings.Drive に保存し、DialogResult.OK を返す。
    /// </summary>
    public partial class Form8 : Form
    {
        public Form8()
        {
            InitializeComponent();
        }

        private void Form8_Load(object sender, EventArgs e)
        {
            // DriveInfo names such as "C:\" normally already end in a separator, so AddSeparator
            // usually returns them unchanged.
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                this.listBox1.Items.Add(drive.Name);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (this.listBox1.SelectedIndex < 0)
            {
                // 何も選ばれていなければ保存せず、ダイアログを開いたままにする。
                this.DialogResult = DialogResult.None;
                CustomMessageBox.Show(this, "ドライブを選択してください。", "ドライブ検索", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            Properties.Settings.Default.Drive = AddSeparator((string)this.listBox1.SelectedItem);
            Properties.Settings.Default.Save();
            // OK is set here explicitly because the branch above may have set None during an
            // earlier click.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// ドライブ名の末尾に区切り文字がなければ付ける（Form1 はファイル名をそのまま連結する）。
        /// </summary>
        private static string AddSeparator(string drive)
        {
            // Either separator character counts; for example, "E:" becomes "E:\", while "E:\" and
            // "E:/" stay unchanged.
            if (drive.EndsWith(Path.DirectorySeparatorChar.ToString()) || drive.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                return drive;
            }
            return drive + Path.DirectorySeparatorChar;
        }
    }
}
