/*
 * Sets controls on the three settings tabs, presses their reserve buttons, and checks both the
 * files written to the reader's drive and the values kept in App.Settings. Each test first checks
 * that the tab loaded from the reader's MYSETUP lines. Digits reads a tab's state as the
 * concatenated texts of its checked radios, so each radio group reads as the digit it writes.
 * Other tests cover the input checks that stop a write, the shorter files and hidden tabs for an
 * older MYSETUP, the sleep rule forced by one radio, and the message shown when no reader is
 * connected. Tests that change MYSETUP write it before opening the App that should see it.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MD100Manager.Tests
{
    /// <summary>
    /// The three settings tabs write SETUP.TXT, SETUP2.TXT, SETUP3.TXT and their companions
    /// onto the reader.
    /// </summary>
    public class SettingsWriteTests
    {
        /// <summary>
        /// Matched as a substring of any shown message.
        /// </summary>
        const string Reserved = "設定内容を本体に反映する予約を行いました。";

        /// <summary>The digits of the checked radios of the named groups, in that order.</summary>
        static string Digits(App app, params string[] groups)
        {
            // A group with no checked radio adds nothing and a group with several adds them all,
            // so the asserted length also shows one choice per group.
            return string.Concat(groups.Select(g => string.Concat(app.Get<GroupBox>(g).Controls.OfType<RadioButton>().Where(r => r.Checked).Select(r => r.Text))));
        }

        static void Check(App app, params string[] radios)
        {
            foreach (string radio in radios) app.Get<RadioButton>(radio).Checked = true;
        }

        /// <summary>Raises a control's event as the control itself does.</summary>
        static void Raise(Control control, string onEvent, System.EventArgs e)
        {
            // OnKeyPress and OnLeave are protected members of Control, so they are reached by
            // reflection and the handlers run as they would on real input.
            typeof(Control).GetMethod(onEvent, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        static string ReadFile(string name)
        {
            // Null marks a file that was not written, as the refusal tests assert.
            return File.Exists(Reader.Drive + name) ? File.ReadAllText(Reader.Drive + name) : null;
        }

        /// <summary>Puts another MYSETUP.txt on the mounted reader.</summary>
        static void WriteMySetup(params string[] lines)
        {
            // Deleted first so the new content replaces the old; the lines are joined with CRLF
            // and end with one.
            File.Delete(Reader.Drive + "MYSETUP.txt");
            File.WriteAllText(Reader.Drive + "MYSETUP.txt", string.Join("\r\n", lines) + "\r\n");
        }

        [Fact]
        public void Settings1WritesSetupAndDeviceNumber()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    // the reader's MYSETUP line 1 (1010101010001): index 11 groupBox16, 12 groupBox21
                    Assert.Equal("1010101010" + "01", Digits(app, "Group1", "Group3", "Group4", "Group5", "Group6", "Group7", "Group8", "Group9", "Group10", "groupBox4", "groupBox16", "groupBox21"));
                    Assert.Equal("12", app.Get<TextBox>("textBox4").Text);

                    // Four radios change, and device number 7 is written to SETNO.TXT padded with
                    // dashes to three characters.
                    Check(app, "radioButton5", "radioButton17", "radioButton23", "radioButton12");
                    app.Get<TextBox>("textBox4").Text = "7";
                    app.Press("button16_Click");

                    // SETUP.TXT and Settingtxt1 get the same twelve digits.
                    Assert.Equal("111010121311", ReadFile("SETUP.TXT"));
                    Assert.Equal("7--", ReadFile("SETNO.TXT"));
                    Assert.Equal("111010121311", App.Settings["Settingtxt1"]);
                    Assert.Equal("7", App.Settings["MD100No"]);
                    Assert.Contains(app.Messages, m => m.Contains(Reserved));
                }
            });
        }

        [Fact]
        public void Settings2WritesSetup2AndMotocAndShowsTheCompareRange()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    // MYSETUP lines 2, 4 and 5: 10010, 1,0,1,0 and 0,1
                    Assert.Equal("10010", Digits(app, "group21", "group22", "group23", "group24", "group16"));
                    Assert.Equal("1", app.Get<NumericUpDown>("numericUpDown1").Text);
                    Assert.Equal(1, app.Get<ComboBox>("comboBox4").SelectedIndex);

                    Check(app, "radioButton28", "radioButton33", "radioButton37");
                    app.Answers.Enqueue(DialogResult.Yes); // UTF-8 differs from the reader's DB encoding
                    Check(app, "rdbRdUTF8");
                    // a decimal point typed after the digit is no number: nothing is painted
                    app.Get<NumericUpDown>("numericUpDown1").Text = "3.";
                    app.Get<NumericUpDown>("numericUpDown1").Text = "3";
                    app.Get<NumericUpDown>("numericUpDown2").Text = "2";
                    app.Get<NumericUpDown>("numericUpDown3").Text = "5";
                    app.Get<NumericUpDown>("numericUpDown4").Text = "3";
                    // Positions count from 1 and selections from 0, so position 3 from the left
                    // starts at index 2.
                    RichTextBox left = app.Get<RichTextBox>("richTextBox1"), right = app.Get<RichTextBox>("richTextBox2");
                    // from the left: position 3, 2 characters; from the right: position 5, 3 characters
                    Assert.Equal(new[] { 2, 2, 21, 3 }, new[] { left.SelectionStart, left.SelectionLength, right.SelectionStart, right.SelectionLength });
                    // comboBox3 at index 1 moves the left range to start 23 with the same length.
                    app.Get<ComboBox>("comboBox3").SelectedIndex = 1;
                    Assert.Equal(new[] { 23, 2 }, new[] { left.SelectionStart, left.SelectionLength });
                    app.Press("button17_Click");

                    Assert.Equal("2011" + "11" + "1" + "1", ReadFile("SETUP2.TXT"));
                    // MOTOC.TXT holds each number as four digits, with positions reduced by one
                    // and lengths as typed: 3 → 0002, 2 → 0002, 5 → 0004, 3 → 0003; the Settings
                    // keep the typed values.
                    Assert.Equal("0002" + "0002" + "0004" + "0003", ReadFile("MOTOC.TXT"));
                    // The Yes answer to the encoding question made UTF-8 the reading encoding,
                    // read back as 1.
                    Assert.Equal(1, app.Call("GetReadingEncode"));
                    Assert.Equal(new object[] { "20111111", "0002000200040003", "3", "2", "5", "3", 1, 1 },
                        new[] { "Settingtxt2", "MotoC", "UpDown1", "UpDown2", "UpDown3", "UpDown4", "Mysyougoumuki1", "Mysyougoumuki2" }.Select(n => App.Settings[n]).ToArray());
                    Assert.Contains(app.Messages, m => m.Contains(Reserved));
                }
            });
        }

        [Fact]
        public void Settings3WritesSetup3AndCustomDelay()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    // MYSETUP lines 10–12: 010133010, 10 and 100
                    Assert.Equal("010133010", Digits(app, "grpbTo", "grpbHowTo", "grpbFailSave", "grpbAuto", "grpbDelayChar", "grpbDelayCode", "grpbSplit", "grpbSuffix", "grpbSendResult"));
                    Assert.Equal("10", app.Get<TextBox>("tbDelayChar").Text);

                    // tbDelayChar 5 is written as the four digits 0005, and these choices write no
                    // DLCODE.TXT.
                    Check(app, "radioButton40", "radioButton43", "radioButton45", "radioButton46", "rbnDelayCode02", "radioButton51", "radioButton52", "radioButton57");
                    app.Get<TextBox>("tbDelayChar").Text = "5";
                    app.Press("btnSet3Reserve_Click");

                    Assert.Equal("221031301", ReadFile("SETUP3.TXT"));
                    Assert.Equal("0005", ReadFile("DLCHAR.TXT"));
                    Assert.Null(ReadFile("DLCODE.TXT"));
                    Assert.Equal("221031301", App.Settings["Settingtxt3"]);
                    Assert.Equal("5", App.Settings["DelayChar"]);
                    Assert.Contains(app.Messages, m => m.Contains(Reserved));
                }
            });
        }

        [Fact]
        public void HandsFreeNeedsNoSleep()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    // radio8 alone puts Group8 at 1.
                    Check(app, "radio8");
                    Assert.Equal("1", Digits(app, "Group8"));

                    // radio25 asks to change sleep first; No leaves both groups at 1 and shows the
                    // notice.
                    app.Answers.Enqueue(DialogResult.No);
                    Check(app, "radio25");
                    Assert.Equal("11", Digits(app, "Group5", "Group8"));
                    Assert.Contains("スリープ設定を「なし」に変更後", app.Messages.Last());

                    // Yes sets both groups to 3.
                    app.Answers.Enqueue(DialogResult.Yes);
                    Check(app, "radio25");
                    Assert.Equal("33", Digits(app, "Group5", "Group8"));

                    // While radio25 is on, each sleep radio is refused with exactly one message
                    // and nothing changes.
                    foreach (string sleep in new[] { "radioButton2", "radioButton14", "radioButton15" })
                    {
                        int shown = app.Messages.Count;
                        Check(app, sleep);
                        Assert.Equal("33", Digits(app, "Group5", "Group8"));
                        Assert.Equal(shown + 1, app.Messages.Count);
                        Assert.Contains("スリープ設定を「なし」以外にできません", app.Messages.Last());
                    }
                }
            });
        }

        [Fact]
        public void DeviceNumberTakesDigitsAndRefusesEmptyOrZero()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    TextBox number = app.Get<TextBox>("textBox4");
                    KeyPressEventArgs letter = new KeyPressEventArgs('a'), digit = new KeyPressEventArgs('5');
                    // The letter is swallowed with a message and the digit passes.
                    Raise(number, "OnKeyPress", letter);
                    Raise(number, "OnKeyPress", digit);
                    Assert.Equal(new[] { true, false }, new[] { letter.Handled, digit.Handled });
                    Assert.Equal("半角数字で入力してください。", app.Messages.Last());

                    // On leaving the box, 0 and non-digit text are both cleared with the same
                    // message.
                    foreach (string text in new[] { "0", "1a" })  // "1a" pasted past the key filter
                    {
                        number.Text = text;
                        Raise(number, "OnLeave", System.EventArgs.Empty);
                        Assert.Equal("", number.Text);
                        Assert.Contains("1 以上の値を指定してください", app.Messages.Last());
                    }

                    // With the number left empty, button16 refuses and writes no SETUP.TXT.
                    app.Press("button16_Click");
                    Assert.Contains("本体番号が未入力です。", app.Messages.Last());
                    Assert.Null(ReadFile("SETUP.TXT"));
                }
            });
        }

        [Fact]
        public void EmptyCompareRangeOrCustomDelayStops()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                using (App app = new App())
                {
                    ((TextBox)app.Get<NumericUpDown>("numericUpDown2").Controls[1]).Text = "";
                    // The inner edit box of numericUpDown2 was blanked above, so the compare range
                    // is incomplete and MOTOC.TXT is not written.
                    app.Press("button17_Click");
                    Assert.Equal("未入の項目があります。", app.Messages.Last());
                    Assert.Null(ReadFile("MOTOC.TXT"));

                    // tabPage6 is shown so its boxes can take focus when an empty one is reported.
                    app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPage6");
                    foreach (string box in new[] { "tbDelayChar", "tbDelayCode" })
                    {
                        app.Get<TextBox>(box).Text = "";
                        app.Press("btnSet3Reserve_Click");
                        Assert.Contains("のカスタム値が未入力です。", app.Messages.Last());
                        Assert.Same(app.Get<TextBox>(box), app.Form.ActiveControl);
                        Assert.Null(ReadFile("SETUP3.TXT"));
                        // Refilled so the next pass tests only the other box.
                        app.Get<TextBox>(box).Text = "1";
                    }
                }
            });
        }

        [Fact]
        public void OlderReaderGetsShorterFiles()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                {
                    // no MS3690 line (7), version 3.0.0, line 1 of 12 characters, no transfer settings
                    WriteMySetup("101010101000", "10010", "12", "1,0,1,0", "0,1", "AP.3.0.0_01");
                    using (App app = new App())
                    {
                        Assert.False(app.Get<TabControl>("tabControl1").TabPages.Contains(app.Get<TabPage>("tabPage6")));
                        app.Press("button16_Click");
                        Assert.Equal("1010101010", ReadFile("SETUP.TXT"));

                        app.Get<NumericUpDown>("numericUpDown1").Text = "12";
                        app.Get<NumericUpDown>("numericUpDown2").Text = "5";
                        app.Get<NumericUpDown>("numericUpDown3").Text = "3";
                        app.Get<NumericUpDown>("numericUpDown4").Text = "12";
                        app.Press("button17_Click");
                        // For this version MOTOC.TXT uses two characters per number, padded with a
                        // dash: 12 → 11, 5 → 5-, 3 → 2-, 12 → 12.
                        Assert.Equal("11" + "5-" + "2-" + "12", ReadFile("MOTOC.TXT"));
                    }
                }
            });
        }

        [Fact]
        public void TransferTabFollowsTheReader()
        {
            Ui.Run(() =>
            {
                using (new Reader())
                {
                    // With these lines the transfer tab shows and grpbSendResult is disabled.
                    string[] lines = { "1010101010001", "10010", "12", "1,0,1,0", "0,1", "AP.3.2.0_01", "2", "1.2.0", "00", "010133010", "10", "100", "1,10" };
                    WriteMySetup(lines);
                    using (App app = new App())
                    {
                        Assert.True(app.Get<TabControl>("tabControl1").TabPages.Contains(app.Get<TabPage>("tabPage6")));
                        Assert.False(app.Get<GroupBox>("grpbSendResult").Enabled);
                    }
                    lines[9] = "01013301A";
                    WriteMySetup(lines);
                    using (App app = new App())
                    {
                        Assert.False(app.Get<TabControl>("tabControl1").TabPages.Contains(app.Get<TabPage>("tabPage6")));
                    }
                }
            });
        }

        [Fact]
        public void EachWriteAsksForTheReaderWhenNoneIsConnected()
        {
            Ui.Run(() =>
            {
                // No Reader is opened, so every write stops at the connect message.
                using (App app = new App())
                {
                    foreach (string handler in new[] { "button16_Click", "button17_Click", "btnSet3Reserve_Click" })
                    {
                        app.Press(handler);
                        Assert.Equal("本体をPCに接続してください。", app.Messages.Last());
                    }
                    // Exactly three messages, so each press showed only that one.
                    Assert.Equal(3, app.Messages.Count);
                }
            });
        }
    }
}
