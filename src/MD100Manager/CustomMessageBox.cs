/*
 * Shows a modal message dialog centred on its owner form, with Japanese button captions. The
 * static Show overloads all end in the six-argument one, which builds the form, runs
 * ShowDialog(owner) and disposes it once the clicked button's DialogResult is returned. The
 * private constructor puts an optional system icon and a wrapping label in a two-column table and
 * places a row of buttons under the label. GetResults picks which results get buttons and in what
 * order, GetButtonText captions them, and GetIcon maps the icon.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MD100Manager
{
    /// <summary>
    /// 親フォームの中央に表示するメッセージボックス
    /// </summary>
    public class CustomMessageBox : Form
    {
        private CustomMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            this.Text = caption;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Padding = new Padding(12);

            TableLayoutPanel table = new TableLayoutPanel();
            table.AutoSize = true;
            table.ColumnCount = 2;
            // GetIcon gives null for None and any unmapped value; column 0 then stays empty while
            // the label still goes in column 1.
            Icon image = GetIcon(icon);
            if (image != null)
            {
                PictureBox picture = new PictureBox();
                picture.Image = image.ToBitmap();
                picture.Size = new Size(32, 32);
                table.Controls.Add(picture, 0, 0);
            }
            Label label = new Label();
            label.AutoSize = true;
            // A width limit of 480 with height 0 makes long text wrap and grow downward without a
            // height limit.
            label.MaximumSize = new Size(480, 0);
            label.Margin = new Padding(8);
            label.Text = text;
            table.Controls.Add(label, 1, 0);

            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.AutoSize = true;
            panel.WrapContents = false;
            panel.Anchor = AnchorStyles.Right;
            // Buttons keep the order from GetResults, so panel index 0 is OK in OKCancel and Yes
            // in YesNo.
            foreach (DialogResult result in GetResults(buttons))
            {
                Button button = new Button();
                button.DialogResult = result;
                button.Text = GetButtonText(result);
                panel.Controls.Add(button);
            }
            table.Controls.Add(panel, 1, 1);
            this.Controls.Add(table);

            // Button2 picks index 1 and every other value picks index 0; for example, YesNo with
            // Button2 makes No the Enter button and gives it the initial focus.
            Button accept = (Button)panel.Controls[(defaultButton == MessageBoxDefaultButton.Button2) ? 1 : 0];
            this.AcceptButton = accept;
            this.ActiveControl = accept;
            // With YesNo, Esc is bound to neither button; with OK or OKCancel, Esc presses the
            // last button, which is OK or Cancel.
            if (buttons != MessageBoxButtons.YesNo)
            {
                this.CancelButton = (Button)panel.Controls[panel.Controls.Count - 1];
            }
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption)
        {
            return Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // The using block disposes the dialog after ShowDialog returns, and the result is
            // already taken by then.
            using (CustomMessageBox box = new CustomMessageBox(text, caption, buttons, icon, defaultButton))
            {
                return box.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Every value other than OKCancel and YesNo, such as YesNoCancel, gets a single OK button.
        /// </summary>
        private static DialogResult[] GetResults(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new DialogResult[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new DialogResult[] { DialogResult.Yes, DialogResult.No };
                default:
                    return new DialogResult[] { DialogResult.OK };
            }
        }

        private static string GetButtonText(DialogResult result)
        {
            switch (result)
            {
                // The &Y and &N captions give Alt+Y and Alt+N shortcuts.
                case DialogResult.Yes: return "はい(&Y)";
                case DialogResult.No: return "いいえ(&N)";
                case DialogResult.Cancel: return "キャンセル";
                default: return "OK";
            }
        }

        /// <summary>
        /// Error, Stop, Warning and Information share values with Hand, Exclamation and Asterisk,
        /// so they map here too.
        /// </summary>
        private static Icon GetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Hand: return SystemIcons.Error;
                case MessageBoxIcon.Question: return SystemIcons.Question;
                case MessageBoxIcon.Exclamation: return SystemIcons.Warning;
                case MessageBoxIcon.Asterisk: return SystemIcons.Information;
                default: return null;
            }
        }
    }
}
