/*
 * Main window of a firmware uploader. It unpacks the avrdude tool into a cache folder and, in the
 * background, checks a remote JSON config for a newer version. On connect it detects the board on
 * the chosen serial port and shows one UpdatePanel for each firmware pack that fits the detected
 * model. A panel click runs OnUpdatePanelButtonClick, which flashes AVR packs by running avrdude
 * with the port and baud rate from the combo boxes, or GD32 packs through a GRBL32ISP whose events
 * are wired in the constructor. After a good flash it reopens the port, reads the start-up banner
 * and, for Grbl 1.1f, writes settings back. Panels exist only after button_connect_Click has set
 * device, and the chosen pack is kept in a field that the ISP device-found callback reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Tool;
using GRBL32ISP_namespace;
using avrdudess.Properties;

namespace avrdudess
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Compared against latestVersionCode from the remote config; only a strictly larger remote
        /// value, such as 9 against 8, offers an update.
        /// </summary>
        private const int versionCode = 8; // grbl uploader version

        /// <summary>
        /// Holds the avrdude process of the current AVR upload; each AVR panel click replaces it.
        /// </summary>
        private Process process;
        /// <summary>
        /// Cache folder that the constructor creates; every path below lives in it.
        /// </summary>
        private string homePath = @"C:\BRALADEX\cache";
        /// <summary>
        /// Rewritten from the chosen pack's first binary on each AVR upload, then passed to avrdude
        /// as the flash image.
        /// </summary>
        private string mainHexPath = @"C:\BRALADEX\cache\main.hex";
        /// <summary>
        /// Written only when the pack carries EEPROM data, then passed to avrdude as an Intel hex
        /// EEPROM image.
        /// </summary>
        private string eepromPath = @"C:\BRALADEX\cache\eeprom.hex";
        private string libusb0_dll = @"C:\BRALADEX\cache\libusb0.dll";
        private string avrdude_exe = @"C:\BRALADEX\cache\avrdude.exe";
        private string avrdude_conf = @"C:\BRALADEX\cache\avrdude.conf";

        /// <summary>
        /// Callback set handed to each new GRBL32ISP; it is built once in the constructor and
        /// reused for every GD32 upload.
        /// </summary>
        GRBL32ISP.Events events;
        /// <summary>
        /// Set by button_connect_Click; the AVR Grbl 1.1f restore step reads its homing flag.
        /// </summary>
        BRALADEX.Device device;
        private GRBL32ISP isp;

        /// <summary>
        /// Panels now on the form; button_connect_Click rebuilds the list, and the enable and
        /// disable helpers walk it.
        /// </summary>
        List<UpdatePanel> updatePanels = new List<UpdatePanel>();

        public FormMain()
        {
            InitializeComponent();
            // The parent folder is created before the cache folder inside it.
            if (!Directory.Exists(@"C:\BRALADEX"))
            {
                Directory.CreateDirectory(@"C:\BRALADEX");
            }

            if (!Directory.Exists(homePath))
            {
                Directory.CreateDirectory(homePath);
            }

            // Each embedded tool file is written only when missing, so an existing copy in the
            // cache is kept as it is.
            if (!File.Exists(libusb0_dll))
            {
                File.WriteAllBytes(libusb0_dll, Resources.libusb0_dll);
            }
            if (!File.Exists(avrdude_exe))
            {
                File.WriteAllBytes(avrdude_exe, Resources.avrdude_exe);
            }
            if (!File.Exists(avrdude_conf))
            {
                File.WriteAllBytes(avrdude_conf, Resources.avrdude_conf);
            }

            //Check update
            Task task = new Task(() =>
            {
                // An empty reply skips the check. The task runs off the UI thread, so a slow
                // download does not block the form from opening.
                string s = WebHelper.DownloadString("http://updates.example/config_v2.json");
                if (s != "")
                {
                    // Any failure while parsing or reading the config, including a missing
                    // grbl_uploader section, is swallowed, so the update check can never stop the
                    // app.
                    try
                    {
                        RemoteConfig remoteConfig = JsonConvert.DeserializeObject<RemoteConfig>(s);
                        Uri downloadLink;
                        // All three must hold: a larger remote version code, the enable flag, and
                        // a link that parses as an absolute URI with an http or https scheme.
                        // Anything else, such as a relative path or another scheme, shows nothing.
                        if (remoteConfig.grbl_uploader.latestVersionCode > FormMain.versionCode && remoteConfig.grbl_uploader.enable
                            && Uri.TryCreate(remoteConfig.grbl_uploader.link, UriKind.Absolute, out downloadLink)
                            && (downloadLink.Scheme == Uri.UriSchemeHttp || downloadLink.Scheme == Uri.UriSchemeHttps))
                        {
                            if (MessageBox.Show("update of this software is avaiable, do you want to download?", "update avaiable", MessageBoxButtons.OKCancel) == DialogResult.OK)
                            {
                                // Opens the checked absolute URI with the shell's default handler.
                                Process.Start(downloadLink.AbsoluteUri);
                            }

                        }
                    }
                    catch
                    {
                    }

                }
            });
            task.Start();

            events = new GRBL32ISP.Events();
            // Called by the ISP with a device type code. 0x00 loads the chosen pack's first binary
            // and 0x10 its second; any other code loads nothing. It reads grblUpdatePackChoosed,
            // so that field must be set before isp.Start.
            events.OnDeviceFound = (type) =>
            {
                switch (type)
                {
                    case 0x00:
                        isp.LoadData(grblUpdatePackChoosed.binList[0]);
                        break;
                    case 0x10:
                        isp.LoadData(grblUpdatePackChoosed.binList[1]);
                        break;
                }
            };

            // The ISP callbacks append to textBoxMain only through ThreadHelper.RunOnUiThread, so
            // they can be raised from a worker thread.
            events.OnInfoChange = (info) =>
            {
                ThreadHelper.RunOnUiThread(() =>
                {
                    this.textBoxMain.AppendText(info);
                }, this);
            };
            // The result is framed by blank lines so it stands apart from the progress marks. The
            // status argument is not used here.
            events.OnResult = (status, info) =>
            {
                ThreadHelper.RunOnUiThread(() =>
                {
                    this.textBoxMain.AppendText("\r\n" + info + "\r\n");
                }, this);
            };
            // Each progress event adds one '#', so the row of marks grows with every report.
            events.OnProgressChange = (progress) =>
            {
                ThreadHelper.RunOnUiThread(() =>
                {
                    this.textBoxMain.AppendText("#");
                }, this);
            };
        }

        #region update interface

        /// <summary>
        /// Turns all current panels back on; the delayed callback in OnUpdatePanelButtonClick calls
        /// it.
        /// </summary>
        private void EnableAllPack()
        {
            foreach (var item in updatePanels)
            {
                item.Enabled = true;
            }
        }

        /// <summary>
        /// Greys out every panel so a second pack cannot be started from a quick repeat click.
        /// </summary>
        private void DisableAllPack()
        {
            foreach (var item in updatePanels)
            {
                item.Enabled = false;
            }
        }

        /// <summary>
        /// Pack of the last clicked panel. The GD32 device-found callback reads it to pick which
        /// binary to load.
        /// </summary>
        private GrblUpdatePack grblUpdatePackChoosed;

        /// <summary>
        /// Flashes the clicked pack and then restores its settings over serial. forWhat picks the
        /// path: "AVR" runs avrdude and "GD32" runs GRBL32ISP. Both paths check the result, reopen
        /// the port at the pack's baud rate and match the start-up banner before sending settings.
        /// Being async void, it returns at its first await, and its errors are not passed back to
        /// the caller.
        /// </summary>
        private async void OnUpdatePanelButtonClick(GrblUpdatePack grblUpdatePack)
        {
            // Stored before anything starts, because the GD32 device-found callback reads it.
            grblUpdatePackChoosed = grblUpdatePack;
            DisableAllPack();
            // The panels come back on after a fixed 3000 ms, whether or not the upload has
            // finished by then.
            ThreadHelper.RunOnUiThreadDelayed(() =>
            {
                EnableAllPack();
            }, 3000, this);

            if (grblUpdatePack.forWhat == "AVR")
            {
                // Takes the first five characters of the selected baud entry; for example "58000
                // bps" gives "58000", which goes to avrdude after -b.
                string ubrString = comboBoxBaudrate.Text.Substring(0, 5);
                // Quotes are stripped because the port name is wrapped in quotes inside the
                // argument string.
                string portName = comboBox1.Text.Replace("\"", "");
                string avrdudeArguments = "";
                if (grblUpdatePack.binList != null)
                {
                    File.WriteAllBytes(mainHexPath, grblUpdatePack.binList[0]);
                    // Writes the flash image for an ATmega328P through the arduino programmer;
                    // ":a" leaves the file format to avrdude.
                    avrdudeArguments = "-c arduino -p m328p -P \"" + portName + "\" -b " + ubrString + " -U flash:w:\"" + mainHexPath + "\":a ";
                }
                if (grblUpdatePack.eeprom != null)
                {
                    File.WriteAllBytes(eepromPath, grblUpdatePack.eeprom);
                    // Replaces the flash-only arguments with flash plus EEPROM, so a pack that has
                    // both is written in one avrdude run.
                    avrdudeArguments = "-c arduino -p m328p -P \"" + portName + "\" -b " + ubrString + " -U flash:w:\"" + mainHexPath + "\":a -U eeprom:w:\"" + eepromPath + "\":i ";
                }

                process = new Process();
                process.StartInfo.FileName = avrdude_exe;
                process.StartInfo.Arguments = avrdudeArguments;
                process.StartInfo.CreateNoWindow = true;
                // Shell execute is off, because redirecting the output streams requires it.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.EnableRaisingEvents = true;

                // Cleared before the start, because the success check below searches the whole
                // text box for avrdude's verify message.
                textBoxMain.Clear();
                process.Start();

                // Polls stderr every 15 ms and reads up to 256 characters into the log each pass,
                // which is where avrdude writes its progress.
                while (!process.HasExited)
                {
                    await Task.Delay(15);
                    if (process == null) continue;
                    char[] buffer = new char[256];
                    int count = process.StandardError.Read(buffer, 0, buffer.Length);
                    if (count > 0)
                    {
                        string s = new string(buffer, 0, count);

                        this.textBoxMain.AppendText(s);
                        // A "not responding" message ends the run at once instead of waiting for
                        // avrdude to finish its own retries.
                        if (s.Contains("programmer is not responding"))
                        {
                            if (process.HasExited) continue;
                            process.Kill();
                        }
                    }
                }
                // Collects whatever stderr output arrived between the last poll and the process
                // exit.
                textBoxMain.AppendText(process.StandardError.ReadToEnd());

                // Success is judged only by avrdude's "bytes of flash verified" text somewhere in
                // the log.
                if (textBoxMain.Text.Contains("bytes of flash verified"))
                {
                    textBoxMain.AppendText("Please wait...");
                    await Task.Delay(1000);

                    #region Restore Setting

                    // DTR is on while the port opens, and it is opened at the pack's own baud
                    // rate, such as 9600 for the 0.8c pack, so the banner can be read.
                    SerialPort serialPort = new SerialPort();
                    serialPort.DtrEnable = true;
                    serialPort.BaudRate = grblUpdatePack.baud;
                    serialPort.PortName = comboBox1.Text;
                    serialPort.Open();

                    textBoxMain.AppendText("\r\n");
                    // Waits 20 × 200 ms, about 4 s, printing a dot each step, before reading the
                    // banner the board sends after it starts.
                    for (int i = 0; i < 20; i++)
                    {
                        await Task.Delay(200);
                        textBoxMain.AppendText(".");
                    }
                    textBoxMain.AppendText("\r\n");

                    string s = serialPort.ReadExisting();
                    textBoxMain.AppendText(s);

                    // Each known banner counts as success. Only the 1.1f banner also gets settings
                    // written back.
                    if (s.Contains("benbox laser 3.1(c) mul 2015.06.06"))
                    {
                        textBoxMain.AppendText("\r\nSuccess!!");
                        textBoxMain.AppendText("\r\nAll done! enjoy!");
                    }
                    else if (s.Contains("Grbl 0.8c ['$' for help]"))
                    {
                        textBoxMain.AppendText("\r\nSuccess!!");
                        textBoxMain.AppendText("\r\nAll done! enjoy!");
                    }
                    else if (s.Contains("Grbl 0.9j ['$' for help]"))
                    {
                        textBoxMain.AppendText("\r\nSuccess!!");
                        textBoxMain.AppendText("\r\nAll done! enjoy!");
                    }
                    else if (s.Contains("Grbl 1.1f ['$' for help]"))
                    {
                        // $22 gets 1 or 0 from the detected device's homing flag. Each setting is
                        // echoed to the log, sent, and followed by a 500 ms wait before the reply
                        // is read.
                        textBoxMain.AppendText("$22 = " + (device.isGRBLSupportHoming ? "1" : "0") + "\r\n");
                        serialPort.Write("$22 = " + (device.isGRBLSupportHoming ? "1" : "0") + "\r\n");
                        await Task.Delay(500);
                        textBoxMain.AppendText(serialPort.ReadExisting());

                        // $130 and $131 get the pack's size width and height.
                        textBoxMain.AppendText("$130 = " + (grblUpdatePack.size.Width) + "\r\n");
                        serialPort.Write("$130 = " + (grblUpdatePack.size.Width) + "\r\n");
                        await Task.Delay(500);
                        textBoxMain.AppendText(serialPort.ReadExisting());

                        await Task.Delay(500);
                        textBoxMain.AppendText("$131 = " + (grblUpdatePack.size.Height) + "\r\n");
                        serialPort.Write("$131 = " + (grblUpdatePack.size.Height) + "\r\n");
                        await Task.Delay(500);
                        textBoxMain.AppendText(serialPort.ReadExisting());

                        textBoxMain.AppendText("\r\nAll done! enjoy!");
                    }
                    else
                    {
                        MessageBox.Show("Set config failed, you can set at control sofeware(LaserGRBL) or try again.");
                    }
                    // The port is closed before any dialog opens.
                    serialPort.Close();

                    // 38400-baud packs end by showing an embedded image in a modal window sized to
                    // that image.
                    if (serialPort.BaudRate == 38400)
                    {
                        Bitmap bt = Properties.Resources.change_baudrate;
                        Form newF = new Form()
                        {
                            ClientSize = bt.Size,
                            BackgroundImage = bt
                        };
                        newF.ShowDialog();
                    }
                    #endregion
                }
                else
                {
                    // Reached when the verify message is missing, whatever the cause; the hint
                    // points to another baud rate entry.
                    MessageBox.Show("Uplode failed\r\nPlease change another upload baud rate and try again.");
                }
            }
            if (grblUpdatePack.forWhat == "GD32")
            {
                textBoxMain.Clear();
                // A new ISP for the chosen port on every click. It reports through the shared
                // events, and its device-found callback loads a binary from grblUpdatePackChoosed.
                isp = new GRBL32ISP(comboBox1.Text, events);
                isp.Start();
                // Waits in 100 ms steps until the ISP clears busy; only then is success read.
                while (this.isp.busy)
                {
                    await Task.Delay(100);
                }

                if (isp.success)
                {
                    textBoxMain.AppendText("Please wait...");
                    await Task.Delay(1000);

                    #region Restore Setting
                    SerialPort serialPort = new SerialPort();
                    serialPort.DtrEnable = true;
                    serialPort.BaudRate = grblUpdatePack.baud;
                    serialPort.PortName = comboBox1.Text;
                    serialPort.Open();

                    textBoxMain.AppendText("\r\n");
                    // Shorter wait than the AVR path: 20 × 150 ms, about 3 s.
                    for (int i = 0; i < 20; i++)
                    {
                        await Task.Delay(150);
                        textBoxMain.AppendText(".");
                    }
                    textBoxMain.AppendText("\r\n");

                    string s = serialPort.ReadExisting();
                    textBoxMain.AppendText(s);
                    // Only the Grbl 1.1f banner is accepted here, and $22 is not sent on this
                    // path.
                    if (s.Contains("Grbl 1.1f ['$' for help]"))
                    {
                        textBoxMain.AppendText("$130 = " + (grblUpdatePack.size.Width) + "\r\n");
                        serialPort.Write("$130 = " + (grblUpdatePack.size.Width) + "\r\n");
                        await Task.Delay(500);
                        textBoxMain.AppendText(serialPort.ReadExisting());

                        await Task.Delay(500);
                        textBoxMain.AppendText("$131 = " + (grblUpdatePack.size.Height) + "\r\n");
                        serialPort.Write("$131 = " + (grblUpdatePack.size.Height) + "\r\n");
                        await Task.Delay(500);
                        textBoxMain.AppendText(serialPort.ReadExisting());

                        textBoxMain.AppendText("\r\nAll done! enjoy!");
                    }
                    else
                    {
                        MessageBox.Show("Set config failed, you can set at control sofeware or try again.");
                    }
                    serialPort.Close();
                    #endregion
                }
                else
                {
                    MessageBox.Show("Update failed, please try again.");
                }
            }
        }
        #endregion

        /// <summary>
        /// Not wired to any process event here.
        /// </summary>
        private void avrdude_OnProcessEnd(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Fills the port list, then preselects the third baud entry, "58000 bps", so the AVR path
        /// always has a five-digit rate to read.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            SerialHelper.FillPortNameToCombox(comboBox1);
            comboBoxBaudrate.SelectedIndex = 2;
        }

        /// <summary>
        /// Rebuilds the port list, for example after a board has been plugged in.
        /// </summary>
        private void button_refresh_Click(object sender, EventArgs e)
        {
            SerialHelper.FillPortNameToCombox(comboBox1);
        }

        private async void button_connect_Click(object sender, EventArgs e)
        {
            // An empty port name stops here, before any detection.
            if (comboBox1.Text == "")
            {
                MessageBox.Show("port empty.");
                return;
            }

            label_big.Visible = true;
            label_big.Text = "Please wait...";

            // The call's result carries success, error and the detected device. The port name and
            // the true flag are passed in; the two nulls go to parameters not shown here.
            var first = BRALADEX.Device.DetecDevice(comboBox1.Text, true, null, null);

            await first;
            
            // On failure the error text replaces the wait message in the big label, and the old
            // panels are left in place.
            if (!first.Result.success)
            {
                label_big.Text = first.Result.error;
                return;
            }

            device = first.Result.device;
            label_device.Text = "Your device: " + device.name;
            

            // Old panels are taken off the form and the list is cleared, so a second connect does
            // not stack panels.
            foreach (var item in updatePanels)
            {
                this.Controls.Remove(item);
            }
            updatePanels.Clear();

            if (device.model == BRALADEX.Model.MASTER_OLD || device.model == BRALADEX.Model.MASTER_1)
            {
                // The last GrblUpdatePack argument is the baud rate used after flashing; it
                // matches the rate in each title, such as 9600 for "@9600".
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl-0.8c @9600", Resources.master_v1_grbl_08c_comment,
                        new List<byte[]>() { Resources.master_v1_grbl_08c_hex }, null, 150, 150, 9600), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl-0.9j @115200", Resources.master_v1_grbl_09j_comment,
                        new List<byte[]>() { Resources.master_v1_grbl_09j_hex }, null, 150, 150, 115200), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl-1.1f @115200", Resources.master_v1_grbl_11f_comment,
                        new List<byte[]>() { Resources.master_v1_grbl_11f_hex }, null, 150, 150, 115200), OnUpdatePanelButtonClick));
            }
            if (device.model == BRALADEX.Model.MASTER_2)
            {
                // With homing support only the homing build is offered; without it, the plain
                // build and the 38400-baud homing variant are offered.
                if (device.isGRBLSupportHoming)
                {
                    updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl 1.1f @115200", Resources.master_v2_grbl_11f_with_homing_comment,
                        new List<byte[]>() { Resources.master_v2_grbl_11f_with_homing_hex }, Resources.blank_eeprom_hex, 170, 170, 115200), OnUpdatePanelButtonClick));
                }
                else
                {
                    updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl-1.1f @115200", Resources.master_v2_grbl_11f_comment,
                        new List<byte[]>() { Resources.master_v2_grbl_11f_hex }, Resources.blank_eeprom_hex, 170, 170, 115200), OnUpdatePanelButtonClick));
                    updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl-1.1f\r\nwith homing\r\nBaud:38400bps", Resources.master_v2_grbl_11f_38400_homing_fix_comment,
                        new List<byte[]>() { Resources.master_2_38400_homing_fix }, Resources.blank_eeprom_hex, 170, 170, 38400), OnUpdatePanelButtonClick));
                }

                // Every model in this branch also gets the 38400 build and a pack that brings its
                // own EEPROM image and has 0, 0 for the pair of numbers.
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl-1.1f @38400", Resources.master_v2_grbl_11f_38400_comment,
                        new List<byte[]>() { Resources.master_2_38400 }, Resources.blank_eeprom_hex, 170, 170, 38400), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "benbox-3.1c", Resources.master_v2_benbox_31c_comment,
                        new List<byte[]>() { Resources.master_v2_benbox_31c_hex }, Resources.master_v2_benbox_31c_eeprom_hex, 0, 0, 115200), OnUpdatePanelButtonClick));
            }
            // Same pack set as the branch above, but with 255 and 420 as the pair of numbers, and
            // its own hex for the homing build.
            if (device.model == BRALADEX.Model.MASTER_2_Plus)
            {
                if (device.isGRBLSupportHoming)
                {
                    updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl 1.1f @115200", Resources.master_v2_plus_grbl_11f_with_homing_comment,
                        new List<byte[]>() { Resources.master_v2_plus_grbl_11f_with_homing_hex }, Resources.blank_eeprom_hex, 255, 420, 115200), OnUpdatePanelButtonClick));
                }
                else
                {
                    updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl-1.1f @115200", Resources.master_v2_grbl_11f_comment,
                        new List<byte[]>() { Resources.master_v2_grbl_11f_hex }, Resources.blank_eeprom_hex, 255, 420, 115200), OnUpdatePanelButtonClick));
                    updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl-1.1f\r\nwith homing\r\nBaud:38400bps", Resources.master_v2_grbl_11f_38400_homing_fix_comment,
                        new List<byte[]>() { Resources.master_2_38400_homing_fix }, Resources.blank_eeprom_hex, 255, 420, 38400), OnUpdatePanelButtonClick));
                }

                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl-1.1f @38400", Resources.master_v2_grbl_11f_38400_comment,
                        new List<byte[]>() { Resources.master_2_38400 }, Resources.blank_eeprom_hex, 255, 420, 38400), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "benbox-3.1c", Resources.master_v2_benbox_31c_comment,
                        new List<byte[]>() { Resources.master_v2_benbox_31c_hex }, Resources.master_v2_benbox_31c_eeprom_hex, 0, 0, 115200), OnUpdatePanelButtonClick));
            }
            // Same pack set again with 810 and 460, and its own hex for the homing build.
            if (device.model == BRALADEX.Model.MASTER_2_Max)
            {
                if (device.isGRBLSupportHoming)
                {
                    updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl 1.1f @115200", Resources.master_v2_max_grbl_11f_with_homing_comment,
                        new List<byte[]>() { Resources.master_v2_max_grbl_11f_with_homing_hex }, Resources.blank_eeprom_hex, 810, 460, 115200), OnUpdatePanelButtonClick));
                }
                else
                {
                    updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl-1.1f @115200", Resources.master_v2_grbl_11f_comment,
                        new List<byte[]>() { Resources.master_v2_grbl_11f_hex }, Resources.blank_eeprom_hex, 810, 460, 115200), OnUpdatePanelButtonClick));
                    updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl-1.1f\r\nwith homing\r\nBaud:38400bps", Resources.master_v2_grbl_11f_38400_homing_fix_comment,
                        new List<byte[]>() { Resources.master_2_38400_homing_fix }, Resources.blank_eeprom_hex, 810, 460, 38400), OnUpdatePanelButtonClick));
                }

                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "grbl-1.1f @38400", Resources.master_v2_grbl_11f_38400_comment,
                        new List<byte[]>() { Resources.master_2_38400 }, Resources.blank_eeprom_hex, 810, 460, 38400), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("AVR", "benbox-3.1c", Resources.master_v2_benbox_31c_comment,
                        new List<byte[]>() { Resources.master_v2_benbox_31c_hex }, Resources.master_v2_benbox_31c_eeprom_hex, 0, 0, 115200), OnUpdatePanelButtonClick));
            }
            // GD32 packs carry two binaries: index 0 and index 1, chosen by the device-found
            // callback from the type code 0x00 or 0x10. The packs differ only in baud rate.
            if (device.model == BRALADEX.Model.MASTER_2S)
            {
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("GD32", "GRBL 1.1f on 115,200bps", Resources.GD32_1_1f_115200,
                    new List<byte[]>() { Resources.bin_for_2S_series_encrypt_no_read_protect_115200, Resources.bin_master_2S_AT32_115200_r1 }, null, 170, 170, 115200), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("GD32", "GRBL 1.1f on 921,600bps", Resources.GD32_1_1f_921600,
                    new List<byte[]>() { Resources.bin_for_2S_series_encrypt_no_read_protect_921600, Resources.bin_master_2S_AT32_921600_r1 }, null, 170, 170, 921600), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("GD32", "GRBL 1.1f on 2Mbps", Resources.GD32_1_1f_2000000,
                    new List<byte[]>() { Resources.bin_for_2S_series_encrypt_no_read_protect_2000000, Resources.bin_master_2S_AT32_2000000_r1 }, null, 170, 170, 2000000), OnUpdatePanelButtonClick));
            }
            // Same three baud rates as above, with 255 and 420 as the pair of numbers.
            if (device.model == BRALADEX.Model.MASTER_2S_Plus)
            {
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("GD32", "GRBL 1.1f on 115,200bps", Resources.GD32_1_1f_115200,
                    new List<byte[]>() { Resources.bin_for_2S_series_encrypt_no_read_protect_115200, Resources.bin_master_2S_AT32_115200_r1 }, null, 255, 420, 115200), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("GD32", "GRBL 1.1f on 921,600bps", Resources.GD32_1_1f_921600,
                    new List<byte[]>() { Resources.bin_for_2S_series_encrypt_no_read_protect_921600, Resources.bin_master_2S_AT32_921600_r1 }, null, 255, 420, 921600), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("GD32", "GRBL 1.1f on 2Mbps", Resources.GD32_1_1f_2000000,
                    new List<byte[]>() { Resources.bin_for_2S_series_encrypt_no_read_protect_2000000, Resources.bin_master_2S_AT32_2000000_r1 }, null, 255, 420, 2000000), OnUpdatePanelButtonClick));
            }
            // Same three baud rates, with 810 and 460.
            if (device.model == BRALADEX.Model.MASTER_2S_Max)
            {
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("GD32", "GRBL 1.1f on 115,200bps", Resources.GD32_1_1f_115200,
                    new List<byte[]>() { Resources.bin_for_2S_series_encrypt_no_read_protect_115200, Resources.bin_master_2S_AT32_115200_r1 }, null, 810, 460, 115200), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("GD32", "GRBL 1.1f on 921,600bps", Resources.GD32_1_1f_921600,
                    new List<byte[]>() { Resources.bin_for_2S_series_encrypt_no_read_protect_921600, Resources.bin_master_2S_AT32_921600_r1 }, null, 810, 460, 921600), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("GD32", "GRBL 1.1f on 2Mbps", Resources.GD32_1_1f_2000000,
                    new List<byte[]>() { Resources.bin_for_2S_series_encrypt_no_read_protect_2000000, Resources.bin_master_2S_AT32_2000000_r1 }, null, 810, 460, 2000000), OnUpdatePanelButtonClick));
            }
            // Same three baud rates, with 430 and 430.
            if (device.model == BRALADEX.Model.MASTER_2S_Mix)
            {
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("GD32", "GRBL 1.1f on 115,200bps", Resources.GD32_1_1f_115200,
                    new List<byte[]>() { Resources.bin_for_2S_series_encrypt_no_read_protect_115200, Resources.bin_master_2S_AT32_115200_r1 }, null, 430, 430, 115200), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("GD32", "GRBL 1.1f on 921,600bps", Resources.GD32_1_1f_921600,
                    new List<byte[]>() { Resources.bin_for_2S_series_encrypt_no_read_protect_921600, Resources.bin_master_2S_AT32_921600_r1 }, null, 430, 430, 921600), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new GrblUpdatePack("GD32", "GRBL 1.1f on 2Mbps", Resources.GD32_1_1f_2000000,
                    new List<byte[]>() { Resources.bin_for_2S_series_encrypt_no_read_protect_2000000, Resources.bin_master_2S_AT32_2000000_r1 }, null, 430, 430, 2000000), OnUpdatePanelButtonClick));
            }


            // A model that matches none of the branches gets no panels, only this message.
            if (updatePanels.Count == 0)
            {
                label_big.Text = "This is GRBL uploader, There is nothing to update for your device.";
            }
            else
            {
                Point start = new Point(12, 57);
                for (int i = 0; i < updatePanels.Count; i++)
                {
                    // Panels go left to right in one row at y 57, spaced by the first panel's
                    // width plus 12; for a 200-wide panel, the third one starts at 12 + 2 × 212 =
                    // 436.
                    updatePanels[i].Location = new Point(start.X + i * (updatePanels[0].Width + 12), start.Y);
                    this.Controls.Add(updatePanels[i]);
                }
                // With three or more panels, the window is widened to the last panel's right edge
                // plus 31; with fewer, its width stays as it is.
                if (updatePanels.Count >= 3)
                {
                    this.Width = updatePanels[updatePanels.Count - 1].Right + 31;
                }
                label_big.Visible = false;
            }
        }
    }
}
