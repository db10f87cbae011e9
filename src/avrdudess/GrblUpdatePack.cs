using System.Collections.Generic;
using System.Drawing;

namespace avrdudess
{
    /// <summary>
    /// A firmware pack: the chip family it is for ("AVR" or "GD32"), its images, the EEPROM image,
    /// the work area set after upload and the baud rate of the firmware.
    /// </summary>
    public class GrblUpdatePack
    {
        public string forWhat;
        public string name;
        public string comment;
        public List<byte[]> binList;
        public byte[] eeprom;
        public Size size;
        public int baud;

        public GrblUpdatePack(string forWhat, string name, string comment, List<byte[]> binList, byte[] eeprom, int width, int height, int baud)
        {
            this.forWhat = forWhat;
            this.name = name;
            this.comment = comment;
            this.binList = binList;
            this.eeprom = eeprom;
            this.size = new Size(width, height);
            this.baud = baud;
        }
    }
}
