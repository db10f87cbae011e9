/*
 * Checks firmware writing for chip-based boards, both through the main window's pack buttons and
 * by running GRBL32ISP directly against a Peer. The direct tests script the exchange in four
 * steps. A reply comes after the first byte, another after one byte and 200 ms of quiet, a third
 * after the 6-byte header, and the last after the whole image. Peer.Received then shows what the
 * uploader sent before each reply. Tests that give fewer or wrong replies check which error the
 * upload ends with.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using avrdudess.Properties;
using GRBL32ISP_namespace;
using Xunit;

namespace BraladexTests
{
    public class IspUploadTests : IDisposable
    {
        public void Dispose() => Ui.CloseAll();

        [Theory]
        [InlineData("00")]
        [InlineData("10")]
        public void PackIsWrittenForTheChipAndTheSettingsRestored(string chip)
        {
            // The row's chip picks the same image the uploader loads for that chip, so the log can
            // be matched against it.
            byte[] image = chip == "00" ? Resources.bin_for_2S_series_encrypt_no_read_protect_115200 : Resources.bin_master_2S_AT32_115200_r1;
            // The chip code goes to the engraver as its fifth argument.
            using (Engraver engraver = new Engraver("1B 1 6.0 0 " + chip))
            {
                Form form = Ui.Connected(engraver.Port);
                Ui.Click(form, "GRBL 1.1f on 115,200bps");

                // Writing the image and restoring the settings take longer, hence the 40-second
                // wait.
                Ui.Until(() => Ui.Text(form, "textBoxMain").EndsWith("All done! enjoy!"), 40, "the restored settings");
                string text = Ui.Text(form, "textBoxMain");
                Assert.StartsWith("ISP version: v1.3\r\nOpen port success!\r\nBootloder version: v1.2\r\nTarget detected.\r\nTarget ready.\r\n####################\r\nupdate success!\r\n", text);
                // The log must hold the image read as ASCII, followed by both settings lines each
                // answered ok, so the settings come after the image.
                Assert.Contains("\r\n" + Encoding.ASCII.GetString(image) + "$130 = 170\r\nok\r\n$131 = 170\r\nok\r\n", text);
            }
        }

        [Fact]
        public void UploadFailsWhereNoBootloaderAnswers()
        {
            // The Peer answers only the detection, so no bootloader reply ever comes.
            using (Peer peer = new Peer((4, 0, "FF 02 1B 01 01 06 00 00")))
            {
                Form form = Ui.Connected(peer.Port);
                Ui.Click(form, "GRBL 1.1f on 115,200bps");

                // The window reports the failure in an untitled box within 20 seconds.
                Assert.Equal("\nUpdate failed, please try again.", Ui.MessageBox(20));
                Assert.Contains("\r\nno response from device.\r\n", Ui.Text(form, "textBoxMain"));
            }
        }

        /// <summary>
        /// Runs the ISP as FormMain does: chip 0x00 gets the GD32 image, 0x10 the AT32 one.
        /// </summary>
        static (bool success, string result) Upload(Peer peer, Action<string> onInfo = null)
        {
            // The lambda reads isp when it is called, not when it is built, so it sees the
            // instance once it has been assigned.
            string result = null;
            GRBL32ISP isp = null;
            GRBL32ISP.Events events = new GRBL32ISP.Events()
            {
                OnDeviceFound = chip =>
                {
                    if (chip == 0x00) isp.LoadData(Resources.bin_for_2S_series_encrypt_no_read_protect_115200);
                    // A chip code other than these two loads no image.
                    if (chip == 0x10) isp.LoadData(Resources.bin_master_2S_AT32_115200_r1);
                },
                OnInfoChange = info => onInfo?.Invoke(info),
                OnProgressChange = progress => { },
                OnResult = (status, info) => result = info
            };
            isp = new GRBL32ISP(peer.Port, events);
            isp.Start();
            // Polls at most 300 times at 100 ms, about 30 seconds, then reads the outcome even if
            // the upload is still busy.
            for (int i = 0; isp.busy && i < 300; i++)
                System.Threading.Thread.Sleep(100);
            return (isp.success, result);
        }

        /// <summary>
        /// The first reply in every script that gets past the first step.
        /// </summary>
        const string Found = "AA 55 00 00 12 00 00 00";

        [Fact]
        public void SendsTheLengthTheSumsAndTheImage()
        {
            byte[] image = Resources.bin_for_2S_series_encrypt_no_read_protect_115200;
            using (Peer peer = new Peer((1, 0, Found), (1, 200, "AA 55 00 01"), (6, 0, "AA 55 00 02"), (image.Length, 0, "AA 55 00 03")))
            {
                Assert.Equal((true, "update success!"), Upload(peer));

                // Both sums wrap at 256 as bytes. For an image of bytes 1 and 2, sum goes 1 then 3
                // and fletcher goes 1 then 4.
                byte sum = 0, fletcher = 0;
                foreach (byte b in image)
                {
                    sum += b;
                    fletcher += sum;
                }
                // Received[2] is what came before the third reply: four length bytes in
                // BitConverter's order and then the two sums, six bytes matching that step's
                // count.
                Assert.Equal(BitConverter.GetBytes(image.Length).Concat(new[] { sum, fletcher }), peer.Received[2]);
                // Received[3] is the whole image, sent before the last reply.
                Assert.Equal(image, peer.Received[3]);
            }
        }

        [Theory]
        [InlineData("wrong response from device:\r\nlength: 5\r\ncontent:hello", "68 65 6C 6C 6F")]
        [InlineData("error happened at update. error code:0x01", Found, "AA 55 00 09")]
        [InlineData("error happened at update. error code:0x02", Found, "AA 55 00 01", "AA 55 00 09")]
        [InlineData("update failed. error code:0x03", Found, "AA 55 00 01", "AA 55 00 02", "AA 55 00 09")]
        [InlineData("Unsupport device, Please upgrade your software.", "AA 55 20 00 12 00 00 00", "AA 55 00 01")]
        public void FailsAtTheStepThatGoesWrong(string error, params string[] replies)
        {
            int image = Resources.bin_for_2S_series_encrypt_no_read_protect_115200.Length;
            (int, int, string)[] steps = { (1, 0, null), (1, 200, null), (6, 0, null), (image, 0, null) };
            // Each row's replies fill the steps in order. A row with fewer replies leaves the
            // later steps out of the script, so the upload goes no further than its last reply.
            using (Peer peer = new Peer(replies.Select((reply, i) => (steps[i].Item1, steps[i].Item2, reply)).ToArray()))
            {
                var (success, result) = Upload(peer);

                Assert.False(success);
                // StartsWith lets the message carry more after the expected part, such as the
                // length and content in the first row.
                Assert.StartsWith(error, result);
            }
        }

        [Fact]
        public void FailsWhereThePortIsLostDuringTheUpdate()
        {
            // The Peer is not in a using block, because the info callback disposes it partway
            // through the upload.
            Peer peer = new Peer((1, 0, Found), (1, 200, "AA 55 00 01"));
            // Closing the port once the target is ready makes the following step fail.
            var (success, result) = Upload(peer, info => { if (info == "Target ready.\r\n") peer.Dispose(); });

            Assert.False(success);
            Assert.StartsWith("update failed. ", result);
        }
    }
}
