/*
 * Drives the main window and Device.DetecDevice against serial ports served by the Engraver and
 * Peer helpers to check what a connection reports. Engraver, started with argument strings, backs
 * the window-level tests. Peer, given scripted hex replies, backs the tests that call DetecDevice
 * directly or need a silent or malformed device. Window tests press connect through Ui and then
 * poll labels and pack buttons, because Connect returns before detection finishes.
 */
using System;
using System.Windows.Forms;
using BRALADEX;
using Xunit;

namespace BraladexTests
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so every window a test
    /// opened is closed before the next test starts.
    /// </summary>
    public class ConnectTests : IDisposable
    {
        public void Dispose() => Ui.CloseAll();

        [Fact]
        public void ConnectNamesTheEngraverAndListsItsPacks()
        {
            using (Engraver engraver = new Engraver("17 1 6.0 0"))
            {
                Form form = Ui.Connect(engraver.Port);
                // Detection runs after Connect has returned, so this polls the label for up to 10
                // seconds before the packs are read.
                Ui.Until(() => Ui.Text(form, "label_device") == "Your device: BRALADEX Master 2", 10, "the device's name");

                // Pack names are the button texts of the UpdatePanels in order, and one of them
                // holds CRLF breaks, so the list must match exactly.
                Assert.Equal(new[] { "grbl-1.1f @115200", "grbl-1.1f\r\nwith homing\r\nBaud:38400bps", "grbl-1.1f @38400", "benbox-3.1c" }, Ui.PackNames(form));
                // When there are packs to offer, the big label stays hidden.
                Assert.False(Ui.Find<Label>(form, "label_big").Visible);
            }
        }

        [Theory]
        [InlineData("16 1 6.0 0", "grbl-0.8c @9600|grbl-0.9j @115200|grbl-1.1f @115200")]
        [InlineData("17 1 6.0 1", "grbl-1.1f @115200|grbl-1.1f\r\nwith homing\r\nBaud:38400bps|grbl-1.1f @38400|benbox-3.1c")]
        [InlineData("17 1 6.0 2", "grbl 1.1f @115200|grbl-1.1f @38400|benbox-3.1c")]
        [InlineData("18 1 6.0 1", "grbl 1.1f @115200|grbl-1.1f @38400|benbox-3.1c")]
        [InlineData("1B 1 6.0 0", "GRBL 1.1f on 115,200bps|GRBL 1.1f on 921,600bps|GRBL 1.1f on 2Mbps")]
        [InlineData("14 1 6.0 0", "")]
        public void PacksFollowTheModelAndBoardRevision(string engraverArgs, string packs)
        {
            using (Engraver engraver = new Engraver(engraverArgs))
            {
                Form form = Ui.Connect(engraver.Port);
                // Only the prefix is awaited, since the device name differs from row to row.
                Ui.Until(() => Ui.Text(form, "label_device").StartsWith("Your device: BRALADEX"), 10, "the device's name");

                Assert.Equal(packs, string.Join("|", Ui.PackNames(form)));
                // The empty expectation belongs to the row whose device gets no packs, and there
                // the big label explains why instead.
                if (packs == "")
                    Assert.Equal("This is GRBL uploader, There is nothing to update for your device.", Ui.Text(form, "label_big"));
            }
        }

        [Fact]
        public void ConnectNeedsAPort()
        {
            Ui.Connect("");
            // MessageBox joins caption and text with a newline, and the caption is empty, so the
            // result starts with that newline.
            Assert.Equal("\nport empty.", Ui.MessageBox(5));
        }

        [Fact]
        public void ConnectShowsWhyNothingWasFound()
        {
            // A Peer without a script reads but never writes, so detection finds no data.
            using (Peer peer = new Peer())
            {
                Form form = Ui.Connect(peer.Port);
                Ui.Until(() => Ui.Text(form, "label_big") == "No response data from device.", 10, "the error");
                Assert.Equal("Your device: not connected", Ui.Text(form, "label_device"));
            }
        }

        [Theory]
        [InlineData("FF 02 17 01 01 06 03 02", "", Model.MASTER_2, 1, "6.3", 2)]
        [InlineData("FF 02 17 01 01 05 19 00", "", Model.MASTER_2, 1, "5.0", 0)]
        [InlineData("FF 02 1B 02", "FF AA 09 01 02 00 00 07 55", Model.MASTER_2S, 2, "7", 0)]
        [InlineData("AA FF 02 0B 05", "", Model.NOR_OLD, 1, "0.0", 0)]
        [InlineData("FF 02 0E 04", "", Model.MASTER_OLD, 1, "4", 0)]
        public void DetecDeviceReadsEachReplyForm(string reply, string secondReply, Model model, int control, string firmware, int pcb)
        {
            // The first reply goes once 4 bytes have arrived and the second after 8 more. An empty
            // reply writes no bytes, so a row without a second reply leaves that read unanswered.
            using (Peer peer = new Peer((4, 0, reply), (8, 0, secondReply)))
            {
                var result = Device.DetecDevice(peer.Port, true).Result;

                Assert.True(result.success, result.error);
                // Comparing one tuple checks all four parsed fields at once and shows them
                // together when the test fails.
                Assert.Equal((model, control, decimal.Parse(firmware), pcb), (result.device.model, result.device.ctrlVer, result.device.firmVer, result.device.pcbVersion));
            }
        }

        [Theory]
        [InlineData("", "", "No response data from device.")]
        [InlineData("01 02 03 04 05", "", "Wrong response data.")]
        [InlineData("FF 02 99 01", "", "Unsupported device, please update your software.")]
        [InlineData("FF 02 17 03 01 06 00 00", "", "Unsupport response data(control version not support), please update your software.")]
        [InlineData("FF 02 17 01 02 06 00 00", "", "Unsupport response data, please update your software.")]
        [InlineData("FF 02 17 01 01 06", "", "Unsupport response data, please update your software.")]
        [InlineData("FF 02 17 02", "FF AA 09 00 02 00 00 07 55", "Second respons error.")]
        public void DetecDeviceRefusesWhatItCannotRead(string reply, string secondReply, string error)
        {
            using (Peer peer = new Peer((4, 0, reply), (8, 0, secondReply)))
            {
                var result = Device.DetecDevice(peer.Port, true).Result;

                Assert.Equal((false, error), (result.success, result.error));
                Assert.Null(result.device);
            }
        }
    }
}
