/*
 * UI tests of the reader connection: starting with the reader already mounted, disconnecting with
 * button31, and mounting or unmounting while the app runs. label2 reads 接続済み... when connected and
 * 未接続... otherwise, and comboBox1 holds the drive path the app recorded.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MD100Manager.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void StartWithReaderConnectsAndShowsItsSettings()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    // With the reader mounted before App starts, startup alone connects, with no
                    // button pressed.
                    Assert.Equal("接続済み...", app.Get<Label>("label2").Text);
                    Assert.Equal(Reader.Drive, app.Get<ComboBox>("comboBox1").Text);
                    Assert.True(app.Get<Button>("button5").Enabled);
                    Assert.NotEqual("", app.Get<Label>("label10").Text);
                    // MYSETUP.txt line 1 starts with "1": Group1's radio "1" is checked
                    Assert.Equal("1", app.Get<GroupBox>("Group1").Controls.OfType<RadioButton>().Single(r => r.Checked).Text);
                    Assert.Contains(app.Get<TabPage>("tabPage6"), app.Get<TabControl>("tabControl1").TabPages.Cast<TabPage>());
                }
            });
        }

        [Fact]
        public void DisconnectWritesDateTimeEjectsAndResetsTheScreen()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    app.Press("button31_Click");
                    Assert.Contains(app.Messages, m => m.Contains("接続を解除しました"));
                    // Disconnecting must both unmount the reader and remove its mount folder.
                    Assert.False(Reader.Mounted);
                    // as an ejected drive's letter, the mount folder is gone
                    Assert.False(System.IO.Directory.Exists(Reader.Drive));
                    Assert.True(App.Pump(() => app.Get<Label>("label2").Text == "未接続..."));
                    // Remounting with "again" shows the drive still holds the DATETIME.TXT written
                    // before the eject.
                    using (new Reader("again"))
                    {
                        Assert.True(System.IO.File.Exists(Reader.Drive + "DATETIME.TXT"));
                    }
                }
            });
        }

        [Fact]
        public void DriveArrivalIsRecordedAndRemovalDisconnects()
        {
            Ui.Run(() =>
            {
                using (App app = new App())
                {
                    using (new Reader())
                    {
                        // An arrival while running only records the drive; label2 stays 未接続...
                        // until button4 connects.
                        Assert.True(App.Pump(() => app.Get<ComboBox>("comboBox1").Text == Reader.Drive));
                        Assert.Equal("未接続...", app.Get<Label>("label2").Text);
                        app.Press("button4_Click");
                        Assert.Equal("接続済み...", app.Get<Label>("label2").Text);
                    }
                    // Leaving the Reader block unmounts it, and the app must notice the removal
                    // within Pump's five seconds.
                    Assert.True(App.Pump(() => app.Get<Label>("label2").Text == "未接続..."));
                }
            });
        }
    }
}
