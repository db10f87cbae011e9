/*
 * Checks that opening the main window writes its helper files into the cache folder and fills the
 * port and baud choices.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BraladexTests
{
    public class StartTests : IDisposable
    {
        public void Dispose() => Ui.CloseAll();

        [Fact]
        public void FormMainWritesItsToolsAndFillsThePortAndBaudLists()
        {
            // The tools are deleted first, so finding them afterwards proves the window wrote
            // them.
            string[] tools = { @"C:\BRALADEX\cache\avrdude.exe", @"C:\BRALADEX\cache\libusb0.dll", @"C:\BRALADEX\cache\avrdude.conf" };
            foreach (string tool in tools)
                File.Delete(tool);
            using (Engraver engraver = new Engraver("17"))
            {
                Form form = Ui.OpenMain();

                // The written avrdude.exe must equal the copy in the test folder byte for byte.
                Assert.Equal(File.ReadAllBytes("avrdude.exe"), File.ReadAllBytes(tools[0]));
                Assert.True(File.Exists(tools[1]) && File.Exists(tools[2]));
                Assert.Contains(engraver.Port, Ui.Do(() => Ui.Find<ComboBox>(form, "comboBox1").Items.Cast<string>().ToList()));
                // The baud box starts at this value.
                Assert.Equal("58000 bps", Ui.Text(form, "comboBoxBaudrate"));
            }
        }
    }
}
