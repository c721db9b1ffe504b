/*
 * Builds a small wait window whose only content is one centered label filling a 260×60 client
 * area. It has no close button and no taskbar entry.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MD100Manager
{
    /// <summary>
    /// 処理中の表示
    /// </summary>
    public class ProgressForm : Form
    {
        public ProgressForm()
        {
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Text = "処理中です。しばらくお待ちください。";
            this.Controls.Add(label);
            this.ClientSize = new Size(260, 60);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ShowInTaskbar = false;
            // With Manual, the form opens at its Location property, so whoever shows it sets
            // Location first.
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "処理中";
        }
    }
}
