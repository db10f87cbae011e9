/*
 * Flashes a firmware image to a device over a serial port on a background task. Start opens the
 * port and sends alternating 0x55/0xAA detect bursts until the device answers with an 0xAA 0x55
 * header. It then waits for acknowledgement 0x01, sends a six-byte header holding the length and
 * two checksums, and waits for 0x02. Finally it writes the image and waits for 0x03. LoadData must
 * run before Start, busy and success are changed from the worker task, and the Events callbacks
 * are invoked without null checks, so all four must be set.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GRBL32ISP_namespace
{
    class GRBL32ISP
    {
        /// <summary>
        /// Reported through OnInfoChange at the start of each Start call.
        /// </summary>
        private string version = "v1.3";
        public bool busy;
        public bool success;
        private byte[] data;
        private Events events;
        public struct Events
        {
            public Action<byte> OnDeviceFound;
            public Action<bool, string> OnResult;
            public Action<int> OnProgressChange;
            public Action<string> OnInfoChange;
        }
        private bool closePortAfterSuccess;
        private SerialPort sp;
        /// <summary>
        /// Builds its own port at 115200 baud and closes it after success as well as after failure.
        /// </summary>
        public GRBL32ISP(string COM, Events events)
        {
            sp = new SerialPort(COM, 115200);
            this.events = events;
            closePortAfterSuccess = true;
        }
        /// <summary>
        /// A caller-supplied port stays open after success, but every failure path still closes it.
        /// </summary>
        public GRBL32ISP(SerialPort port, Events events)
        {
            sp = port;
            this.events = events;
            closePortAfterSuccess = false;
        }
        public void LoadData(byte[] data)
        {
            this.data = data;
        }
        public void Start()
        {
            busy = true;
            success = false;
            Task task = new Task(() =>
            {
                sp.BaudRate = 115200;
                sp.DtrEnable = true;
                sp.ReadTimeout = 10;
                sp.WriteBufferSize = 64 * 1024;
                events.OnInfoChange("ISP version: " + version + "\r\n");
                try
                {
                    sp.Open();
                    events.OnInfoChange("Open port success!\r\n");
                }
                catch
                {
                    sp.Close();
                    busy = false;
                    events.OnResult(false, sp.PortName + "port open failed! Please plug out USB cable then plug in and try again.");
                    return;
                }
                // The detect burst is 200 bytes: 0x55, 0xAA, 0x55, and so on. It is repeated up to
                // 40 times with 50 ms pauses, so detection gives up after roughly two seconds plus
                // write time.
                byte[] sendDetectData = new byte[200];
                for (int i = 0; i < sendDetectData.Length; i++)
                {
                    sendDetectData[i] = (byte)(i % 2 == 0 ? 0x55 : 0xAA);
                }
                bool found = false;
                List<byte> buff = new List<byte>();
                sp.DiscardInBuffer();
                for (int i = 0; i < 40; i++)
                {
                    sp.Write(sendDetectData, 0, sendDetectData.Length);
                    while (sp.BytesToRead != 0)
                    {
                        buff.Add((byte)sp.ReadByte());
                    }
                    // Bytes accumulate across rounds, and only the first 0xAA is examined. A reply
                    // of AA 55 id 00 needs four bytes from that index, and the id byte goes to
                    // OnDeviceFound.
                    int idx = buff.IndexOf(0xAA);
                    if (idx != -1 && idx <= buff.Count - 4)
                    {
                        // With eight bytes available, the byte after the header packs the
                        // bootloader version: high nibble major, low nibble minor, so 0x13 prints
                        // v1.3.
                        if (idx <= buff.Count - 8)
                            events.OnInfoChange(string.Format("Bootloder version: v{0}.{1}\r\n", buff[idx + 4] >> 4, buff[idx + 4] & 0xF));
                        if (buff[idx] == 0xAA && buff[idx + 1] == 0x55 && buff[idx + 3] == 0x00)
                        {
                            events.OnDeviceFound(buff[idx + 2]);
                            found = true;
                            break;
                        }
                    }
                    Thread.Sleep(50);
                }
                if (!found)
                {
                    sp.Close();
                    busy = false;
                    events.OnResult(false, buff.Count == 0 ? "no response from device." : string.Format("wrong response from device:\r\nlength: {0}\r\ncontent:{1}\r\nhex: {2}", buff.Count, Encoding.ASCII.GetString(buff.ToArray()), Tool.ToStringHelper.ToString(buff, Tool.ToStringHelper.DispType.Hex, " ")));
                    return;
                }
                
                events.OnInfoChange("Target detected.\r\n");
                if(!HasCorrectResponse(sp, 5000, 0x01))
                {
                    sp.Close();
                    busy = false;
                    events.OnResult(false, "error happened at update. error code:0x01");
                    return;
                }
                events.OnInfoChange("Target ready.\r\n");
                if(data == null)
                {
                    sp.Close();
                    busy = false;
                    events.OnResult(false, "Unsupport device, Please upgrade your software.");
                    return;
                }
                int dataLen = data.Length;
                // Both values wrap modulo 256: sum is the running byte total and fletcher totals
                // the running sums. For data {1, 2}, sum goes 1 then 3 and fletcher goes 1 then 4.
                byte sum = 0, fletcher = 0;
                for (int i = 0; i < dataLen; i++)
                {
                    sum += data[i];
                    fletcher += sum;
                }
                Thread.Sleep(10);
                byte[] readyData = new byte[6];
                // The header is the four-byte length in BitConverter's byte order, followed by sum
                // and fletcher.
                BitConverter.GetBytes(dataLen).CopyTo(readyData, 0);
                readyData[4] = sum;
                readyData[5] = fletcher;
                sp.Write(readyData, 0, readyData.Length);
                if (!HasCorrectResponse(sp, 5000, 0x02))
                {
                    sp.Close();
                    busy = false;
                    events.OnResult(false, "error happened at update. error code:0x02");
                    return;
                }
                Thread.Sleep(10);
                // Progress is paced by time, not by bytes written. There are 20 steps of 5%, each
                // sleeping delayTime * 50 ms, for delayTime seconds in total. For a 46080-byte
                // image, delayTime is 4, giving 200 ms per step and 4 s overall.
                new Task(() =>
                {
                    float delayTime = data.Length / 1024.0f / 11.25f;
                    for (int i = 0; i < 20; i++)
                    {
                        events.OnProgressChange((i + 1) * 5);
                        Thread.Sleep((int)(delayTime * 50));
                    }
                }).Start();
                sp.Write(data, 0, data.Length);
                if (!HasCorrectResponse(sp, 5000, 0x03))
                {
                    sp.Close();
                    busy = false;
                    events.OnResult(false, "update failed. error code:0x03");
                    return;
                }
                if (closePortAfterSuccess)
                {
                    Thread.Sleep(1000);
                    sp.Close();
                }
                success = true;
                busy = false;
                events.OnResult(true, "update success!");
            });
            // A port that fails on the way, e.g. a cable pulled during the update, ends it as the
            // other failures do.
            task.ContinueWith(t =>
            {
                sp.Close();
                busy = false;
                events.OnResult(false, "update failed. " + t.Exception.InnerException.Message);
            }, TaskContinuationOptions.OnlyOnFaulted);
            task.Start();
        }
        /// <summary>
        /// Polls every 100 ms until at least four bytes have arrived. A timeout of 5000 allows 51
        /// polls, about 5.1 s. It succeeds only when the first four bytes are AA 55 00 followed by
        /// the expected code. Bytes beyond those have already been read from the port and are not
        /// kept.
        /// </summary>
        private bool HasCorrectResponse(SerialPort sp, int timeout, byte what)
        {
            List<int> lst = new List<int>();
            for (; timeout >= 0; timeout -= 100)
            {
                while (sp.BytesToRead != 0)
                {
                    lst.Add(sp.ReadByte());
                }
                if (lst.Count >= 4)
                {
                    break;
                }
                Thread.Sleep(100);
            }
            if (lst.Count < 4)
                return false;
            if (lst[0] != 0xAA || lst[1] != 0x55 || lst[2] != 0x00 || lst[3] != what)
                return false;
            return true;
        }
    }
}
