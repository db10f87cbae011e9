using System.IO.Ports;
using System.Windows.Forms;

namespace Tool
{
    public static class SerialHelper
    {
        /// <summary>
        /// Lists the serial ports in comboBox and selects the first.
        /// </summary>
        public static void FillPortNameToCombox(ComboBox comboBox)
        {
            comboBox.Items.Clear();
            comboBox.Items.AddRange(SerialPort.GetPortNames());
            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Reads the bytes received so far, without waiting.
        /// </summary>
        public static byte[] ReadAllBytes(SerialPort serial)
        {
            byte[] buffer = new byte[serial.BytesToRead];
            int count = 0;
            while (count < buffer.Length)
            {
                count += serial.Read(buffer, count, buffer.Length - count);
            }
            return buffer;
        }
    }
}
