/*
 * Detects a device on a serial port and describes it. DetecDevice opens the port and sends a
 * probe. It finds the reply header and reads the model code from the reply's third byte. Depending
 * on the model and control version, it may send a second query before it builds a Device from
 * version bytes. The constructor sets the name from the model; the size and feature fields are
 * left for an object initializer, as CreatVirtualDevice shows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using static BRALADEX.Control;
using System.Management;

namespace BRALADEX
{
    /// <summary>
    /// Holds one device's model, versions and capability flags. The constructor sets only model,
    /// pcbVersion, ctrlVer, firmVer, firmVerName and name.
    /// </summary>
    public class Device
    {
        public Model model;
        public string name;
        public Int32 ctrlVer;
        /// <summary>
        /// Formatted to one decimal place, so 6.0M gives "6.0" and 6.3M gives "6.3".
        /// </summary>
        public String firmVerName;
        /// <summary>
        /// DetecDevice builds this from a major byte plus a tenth of a build byte, or from a single
        /// whole byte, or sets 0.0 for the oldest models.
        /// </summary>
        public decimal firmVer;
        public Int32 pcbVersion;
        public Int32 maxWidth;
        public Int32 maxHight;
        public Int32 maxStepX;
        public Int32 maxStepY;
        public float mmPerStep;
        public float mmPerPixel;
        public Int32 roomSize;
        public Boolean supportCNC;
        public Boolean supportBattery;
        public Boolean supportAccSense;
        public Boolean supportHeartBeat;
        public Boolean supportWeakLeavelAdjust;
        public Boolean supportMotorSpeedAdjust;
        public Boolean supportPreviewSpeedAdjust;
        public Boolean supportLaserTempMeasure;
        public Boolean supportLaserPwm;
        public Setting setting;
        /// <summary>
        /// True for only three models past a board revision: MASTER_2 from revision 2, and
        /// MASTER_2_Max and MASTER_2_Plus from revision 1. DetecDevice's older-model paths pass
        /// pcbVersion 0, so those devices get false.
        /// </summary>
        public Boolean isGRBLSupportHoming
        {
            get
            {
                if (this.model == Model.MASTER_2 && this.pcbVersion >= 2)
                {
                    return true;
                }
                if (this.model == Model.MASTER_2_Max && this.pcbVersion >= 1)
                {
                    return true;
                }
                if (this.model == Model.MASTER_2_Plus && this.pcbVersion >= 1)
                {
                    return true;
                }
                return false;
            }
        }
        /// <param name="firmVer">ver+0.1*buildVer</param>
        public Device(Model model, int controlVersion, decimal firmVer, int pcbVersion)
        {
            this.model = model;
            this.pcbVersion = pcbVersion;
            this.ctrlVer = controlVersion;
            this.firmVer = firmVer;
            this.firmVerName = firmVer.ToString("0.0");
            // Each declared Model has a name here, and MASTER_OLD reuses the Master 1 name. A
            // value outside these cases, such as an undefined byte cast to Model, throws.
            switch (model)
            {
                case Model.NOR_2019:
                    this.name = "BRALADEX KZ 2019";
                    break;
                case Model.BLE_2019:
                    this.name = "BRALADEX BL 2019";
                    break;
                case Model.MASTER_1:
                    this.name = "BRALADEX Master 1";
                    break;
                case Model.MASTER_2:
                    this.name = "BRALADEX Master 2";
                    break;
                case Model.MASTER_2_Plus:
                    this.name = "BRALADEX Master 2 Plus";
                    break;
                case Model.MASTER_2_Max:
                    this.name = "BRALADEX Master 2 Max";
                    break;
                case Model.MASTER_2_Mini:
                    this.name = "BRALADEX Master 2 mini";
                    break;
                case Model.MASTER_2S:
                    this.name = "BRALADEX Master 2S";
                    break;
                case Model.MASTER_2S_Plus:
                    this.name = "BRALADEX Master 2S Plus";
                    break;
                case Model.MASTER_2S_Max:
                    this.name = "BRALADEX Master 2S Max";
                    break;
                case Model.MASTER_2S_Mix:
                    this.name = "BRALADEX Master 2S Mix";
                    break;
                case Model.MASTER_OLD:
                    this.name = "BRALADEX Master 1";
                    break;
                case Model.NOR_OLD:
                    this.name = "BRALADEX KZ";
                    break;
                case Model.LIT_OLD:
                    this.name = "BRALADEX FKZ";
                    break;
                case Model.BLE_OLD:
                    this.name = "BRALADEX BL";
                    break;
                default:
                    throw new Exception("new device model, name it.");
            }
        }
        /// <summary>
        /// Reported in pairs: first OpenPortSuccess or OpenPortFailed, then, only after a
        /// successful open, VerifySuccess or VerifyFailed.
        /// </summary>
        public enum ConnectEvent
        {
            OpenPortSuccess,
            OpenPortFailed,
            VerifySuccess,
            VerifyFailed
        }
        /// <summary>
        /// Builds a fixed MASTER_2 profile with firmware 6.0 and board revision 0, so the code can
        /// run without hardware.
        /// </summary>
        public static Device CreatVirtualDevice()
        {
            // The sizes agree with each other: 2300 pixels × 0.075 mm = 172.5 mm, and 6900 steps ×
            // 0.025 mm = 172.5 mm, matching maxWorkSize.
            return new Device(Model.MASTER_2, 1, 6.0M, 0)
            {
                maxWidth = 2300,
                maxHight = 2300,
                maxStepX = 6900,
                maxStepY = 6900,
                mmPerPixel = 0.075f,
                mmPerStep = 0.025f,
                supportCNC = true,
                supportBattery = false,
                supportAccSense = true,
                supportHeartBeat = false,
                supportWeakLeavelAdjust = true,
                supportMotorSpeedAdjust = true,
                supportPreviewSpeedAdjust = true,
                supportLaserTempMeasure = true,
                supportLaserPwm = true,
                maxPixelSize = new Size(2300, 2300),
                maxWorkSize = new SizeF(172.5f, 172.5f)
            };
        }
        public Size maxPixelSize;
        public SizeF maxWorkSize;
        public byte battery;
        /// <summary>
        /// Returns a tuple of success, a user message, the raw detail and the Device. The raw
        /// detail is exception text or a hex dump on failure, and empty on success. Every failure
        /// after opening closes the port. Success closes it only when closePortWhenSuccess is set,
        /// so a caller-supplied serial can stay open for later use.
        /// </summary>
        public static async System.Threading.Tasks.Task<(bool success, string error, string response, Device device)> DetecDevice(
            string portName,
            bool closePortWhenSuccess,
            SerialPort serial = null,
            Action<ConnectEvent> action = null)
        {
            if (serial == null) serial = new SerialPort();
            serial.DtrEnable = true;
            serial.BaudRate = 57600;
            serial.PortName = portName;
            serial.Close();
            try
            {
                // If Open fails, no probe is sent and the exception text goes back as the detail.
                serial.Open();
            }
            catch (Exception ea)
            {
                action?.Invoke(ConnectEvent.OpenPortFailed);
                return (false, "Open port failed. Please close other controll software.", ea.ToString(), null);
            }
            action?.Invoke(ConnectEvent.OpenPortSuccess);
            // Waits 50 ms after the probe, then drains only the bytes already buffered. Bytes that
            // arrive later are not read.
            serial.Write(new byte[] { 0xff, 0x09, 0x5A, 0xA5 }, 0, 4);
            await System.Threading.Tasks.Task.Delay(50);
            List<byte> responseData = new List<byte>(20);
            while (serial.BytesToRead != 0)
            {
                responseData.Add((byte)serial.ReadByte());
            }
            byte[] data = null;
            // Looks for the header 0xff 0x02. The bound Count - 4 keeps i + 3 in range, so any
            // match yields at least four bytes: the model at index 2 and the control version at
            // index 3. Example: 00 ff 02 17 01 gives data ff 02 17 01.
            for (int i = 0; i <= responseData.Count - 4; i++)
            {
                if (responseData[i] == 0xff && responseData[i + 1] == 0x02)
                {
                    data = responseData.Skip(i).ToArray();
                    break;
                }
            }
            // An empty buffer and a reply with no header get different messages; both return the
            // raw bytes in hex.
            if (data == null)
            {
                serial.Close();
                action?.Invoke(ConnectEvent.VerifyFailed);
                return (false, responseData.Count == 0 ? "No response data from device." : "Wrong response data.", Tool.ToStringHelper.ToString(responseData.ToArray(), Tool.ToStringHelper.DispType.Hex, " "), null);
            }
            // Model is byte-backed, so the raw byte is checked against the declared codes
            // directly.
            if (Enum.IsDefined(typeof(Model), data[2]))
            {
                // The three oldest models are accepted from the header alone, with control version
                // 1, firmware 0.0 and board 0.
                if (data[2] == (byte)Model.BLE_OLD || data[2] == (byte)Model.NOR_OLD || data[2] == (byte)Model.LIT_OLD)
                {
                    if (closePortWhenSuccess)
                    {
                        serial.Close();
                    }
                    action?.Invoke(ConnectEvent.VerifySuccess);
                    return (true, "", "", new Device((Model)data[2], 1, 0.0m, 0));
                }
                else if (data[2] == (byte)Model.MASTER_OLD)
                {
                    // MASTER_OLD pauses the thread for one second. It then takes byte 3 as a
                    // whole-number firmware version.
                    System.Threading.Thread.Sleep(1000);
                    if (closePortWhenSuccess)
                    {
                        serial.Close();
                    }
                    action?.Invoke(ConnectEvent.VerifySuccess);
                    return (true, "", "", new Device((Model)data[2], 1, data[3], 0));
                }
                // A bare four-byte reply carries no firmware, so an eight-byte second query
                // follows. That reply must be longer than eight bytes, start with 0xff and hold
                // 0x01 at index 3. Its byte 7 becomes the firmware, and data[3] stays the control
                // version.
                if (data.Length == 4)
                {
                    serial.Write(new byte[] { 0xff, 0xaa, 0x08, 0x01, 0x01, 0x5A, 0xA5, 0x55 }, 0, 8);
                    await System.Threading.Tasks.Task.Delay(50);
                    byte[] response = Tool.SerialHelper.ReadAllBytes(serial);
                    if (response.Length > 8 && response[0] == 0xff && response[3] == 0x01)
                    {
                        if (closePortWhenSuccess)
                        {
                            serial.Close();
                        }
                        action?.Invoke(ConnectEvent.VerifySuccess);
                        return (true, "", "", new Device((Model)data[2], data[3], response[7], 0));
                    }
                    else
                    {
                        serial.Close();
                        action?.Invoke(ConnectEvent.VerifyFailed);
                        return (false, "Second respons error.", Tool.ToStringHelper.ToString(response, Tool.ToStringHelper.DispType.Hex, " "), null);
                    }
                }
                else if (data[3] == 0x01)
                {
                    // A control version of 1 is accepted only when byte 4 is also 0x01 and the
                    // reply holds byte 7, the board revision.
                    if (data.Length > 7 && data[4] == 0x01)
                    {
                        if (closePortWhenSuccess)
                        {
                            serial.Close();
                        }
                        action?.Invoke(ConnectEvent.VerifySuccess);
                        // A build byte above 20 counts as 0. For example, bytes 6 and 3 give 6.3,
                        // while 6 and 25 give 6.0.
                        data[6] = data[6] > 20 ? (byte)0 : data[6];
                        // Byte 5 is the major version, byte 6 the build and byte 7 the board
                        // revision.
                        return (true, "", "", new Device((Model)data[2], data[3], data[5] + data[6] * 0.1M, data[7]));
                    }
                    else
                    {
                        serial.Close();
                        action?.Invoke(ConnectEvent.VerifyFailed);
                        return (false, "Unsupport response data, please update your software.", "response:" + Tool.ToStringHelper.ToString(data, Tool.ToStringHelper.DispType.Hex, " "), null);
                    }
                }
                else
                {
                    // Any control version other than 1 with a reply longer than four bytes is
                    // rejected.
                    serial.Close();
                    action?.Invoke(ConnectEvent.VerifyFailed);
                    return (false, "Unsupport response data(control version not support), please update your software.", "response:" + Tool.ToStringHelper.ToString(data, Tool.ToStringHelper.DispType.Hex, " "), null);
                }
            }
            else
            {
                // A header with an undeclared model code ends here, and the port is closed.
                serial.Close();
                action?.Invoke(ConnectEvent.VerifyFailed);
                return (false, "Unsupported device, please update your software.", "response:" + Tool.ToStringHelper.ToString(data, Tool.ToStringHelper.DispType.Hex, " "), null);
            }
        }
    }
    /// <summary>
    /// Codes sent at index 2 of the probe reply. DetecDevice casts that byte straight to this type,
    /// so each value must equal the device's code.
    /// </summary>
    public enum Model : byte
    {
        NOR_2019 = 0x14,
        BLE_2019 = 0x15,
        MASTER_1 = 0x16,
        MASTER_2 = 0x17,
        MASTER_2_Plus = 0x18,
        MASTER_2_Max = 0x19,
        MASTER_2_Mini = 0x1A,
        MASTER_2S = 0x1B,
        MASTER_2S_Plus = 0x1C,
        MASTER_2S_Max = 0x1D,
        MASTER_2S_Mix = 0x1E,
        /// <summary>
        /// The old codes sit below the 0x14–0x1E range of the newer models. DetecDevice handles
        /// these four without reading a version byte pair.
        /// </summary>
        NOR_OLD = 0x0B,
        LIT_OLD = 0x0D,
        BLE_OLD = 0x01,
        MASTER_OLD = 0x0E
    }
}
