/*
 * Starts App with no reader mounted and checks that the form loads without the startup-failure
 * message, reports itself disconnected, shows a clickable picture with an image and leaves export
 * disabled.
 */
using System.Windows.Forms;
using Xunit;

namespace MD100Manager.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartWithoutReaderOpensDisconnected()
        {
            Ui.Run(() =>
            {
                using (App app = new App())
                {
                    Assert.DoesNotContain(app.Messages, m => m.Contains("起動に失敗しました"));
                    Assert.True((bool)app.Call("IsFormLoad"));
                    Assert.Equal("未接続...", app.Get<Label>("label2").Text);
                    Assert.Equal(Cursors.Hand, app.Get<PictureBox>("pictureBox1").Cursor);
                    Assert.NotNull(app.Get<PictureBox>("pictureBox1").Image);
                    Assert.False(app.Get<Button>("button5").Enabled);
                }
            });
        }
    }
}
