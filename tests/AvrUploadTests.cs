/*
 * Drives the real forms against the engraver stub or a scripted Peer: each test opens a form,
 * clicks a pack or button, waits with Ui.Until for the console text, then checks its ending, a
 * message box or an opened picture. The Engraver argument strings follow the stub's usage order of
 * model, control, firmware and pcb, where model 17 is a Master 2.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using avrdudess;
using Xunit;

namespace BraladexTests
{
    public class AvrUploadTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so the forms a test
        /// opened are closed even when an assertion fails.
        /// </summary>
        public void Dispose() => Ui.CloseAll();

        [Fact]
        public void PackIsWrittenByAvrdudeAndTheSettingsRestored()
        {
            using (Engraver engraver = new Engraver("17 1 6.0 0"))
            {
                Form form = Ui.Connected(engraver.Port);
                Ui.Click(form, "grbl-1.1f @115200");
                // Half a second into the upload every pack panel must be disabled, and at the end
                // every one must be enabled again.
                Thread.Sleep(500);
                Assert.All(Ui.Panels(form), panel => Assert.False(Ui.Do(() => panel.Enabled)));

                Ui.Until(() => Ui.Text(form, "textBoxMain").EndsWith("All done! enjoy!"), 40, "the restored settings");
                string text = Ui.Text(form, "textBoxMain");
                Assert.Contains("bytes of flash verified", text);
                Assert.Contains("bytes of eeprom verified", text);
                // The banner comes from the uploaded flash, which the stub prints after the port
                // is reopened, and each ok is the stub's answer to one "$n = v" line.
                Assert.Contains("\r\nGrbl 1.1f ['$' for help]\r\n$22 = 0\r\nok\r\n$130 = 170\r\nok\r\n$131 = 170\r\nok\r\n", text);
                Assert.All(Ui.Panels(form), panel => Assert.True(Ui.Do(() => panel.Enabled)));
            }
        }

        /// <summary>
        /// Each case gives the stub arguments, the text of the pack button, the expected end of the
        /// console and whether a picture form, one with a background image, should open.
        /// </summary>
        [Theory]
        [InlineData("16 1 6.0 0", "grbl-0.8c @9600", "Grbl 0.8c ['$' for help]\r\n\r\nSuccess!!\r\nAll done! enjoy!", false)]
        [InlineData("17 1 6.0 0", "benbox-3.1c", "benbox laser 3.1(c) mul 2015.06.06\r\n\r\nSuccess!!\r\nAll done! enjoy!", false)]
        [InlineData("17 1 6.0 0", "grbl-1.1f @38400", "$131 = 170\r\nok\r\n\r\nAll done! enjoy!", true)]
        public void EachFirmwareEndsAsItShould(string engraverArgs, string pack, string ending, bool baudRatePicture)
        {
            using (Engraver engraver = new Engraver(engraverArgs))
            {
                Form form = Ui.Connected(engraver.Port);
                Ui.Click(form, pack);

                Ui.Until(() => Ui.Text(form, "textBoxMain").Contains("All done! enjoy!"), 40, "the end");
                Assert.EndsWith(ending, Ui.Text(form, "textBoxMain"));
                // The wait is 5 when the picture is expected and only 1 when it is not, so the
                // cases without it end quickly.
                Form picture = Ui.Opened(f => f.BackgroundImage != null, baudRatePicture ? 5 : 1);
                Assert.Equal(baudRatePicture, picture != null);
            }
        }

        [Fact]
        public void UploadFailsWhereNoBootloaderAnswers()
        {
            // The peer's reply equals what the stub sends for model 17, control 1, firmware 6.0
            // and pcb 0, so the form identifies the board, but nothing answers avrdude's
            // bootloader.
            using (Peer peer = new Peer((4, 0, "FF 02 17 01 01 06 00 00")))
            {
                Form form = Ui.Connected(peer.Port);
                Ui.Click(form, "grbl-1.1f @115200");

                // The message is compared character for character, leading newline included, and
                // the wait of 60 gives avrdude time to give up.
                Assert.Equal("\nUplode failed\r\nPlease change another upload baud rate and try again.", Ui.MessageBox(60));
                Assert.Contains("programmer is not responding", Ui.Text(form, "textBoxMain"));
            }
        }

        static Form OpenForm2()
        {
            return Ui.Do(() =>
            {
                Form2 form = new Form2(new string[0]);
                // Its CH340 list asks WMI, which Mono lacks: Mono reports that and shows the window.
                form.Show();
                return form;
            });
        }

        [Fact]
        public void Form2UploadsItsHexThroughAvrdude()
        {
            using (Engraver engraver = new Engraver("16"))
            {
                Form form = OpenForm2();
                Ui.Do(() => Ui.Find<ComboBox>(form, "comboBox1").Text = engraver.Port);
                Ui.Click(form, "button_08c");

                Ui.Until(() => Ui.Text(form, "rtxtConsole").Contains("avrdude done.  Thank you."), 30, "avrdude's end");
                Assert.Contains("bytes of flash verified", Ui.Text(form, "rtxtConsole"));
                // Reopening the port puts the stub back in boot mode; with no request for a second
                // it prints its flash, so the banner proves that avrdude's hex reached flash.
                using (SerialPort port = new SerialPort(engraver.Port))
                {
                    port.Open();
                    Thread.Sleep(1500);
                    Assert.Equal("\r\nGrbl 0.8c ['$' for help]\r\n", port.ReadExisting());
                }
            }
        }

        [Fact]
        public void Form2ChecksThePortAndTheHexFile()
        {
            using (Engraver engraver = new Engraver("16"))
            {
                Form form = OpenForm2();
                // A path with no device behind it makes the form's attempt to open the port fail.
                Ui.Do(() => Ui.Find<ComboBox>(form, "comboBox1").Text = "/dev/ttyUSB-none");
                Ui.Click(form, "button_09j");
                Assert.StartsWith("try open port failed\nplease make sure right port is selected", Ui.MessageBox(5));

                Ui.Do(() => Ui.Find<ComboBox>(form, "comboBox1").Text = engraver.Port);
                // Moving the current directory to the temp folder is what makes the form report
                // its hex file missing; the directory is process-wide, so finally puts it back
                // even when the assertion fails.
                Environment.CurrentDirectory = Path.GetTempPath();
                try
                {
                    Ui.Click(form, "button_11f");
                    Assert.Equal("\nfile not exists.", Ui.MessageBox(5));
                }
                finally
                {
                    Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                }
            }
        }
    }
}
