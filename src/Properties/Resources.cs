/*
 * Serves the program's embedded files: each byte property opens the manifest resource of that file
 * name in this assembly and copies it whole into a new array, change_baudrate wraps the stream in
 * a Bitmap, and the comment properties return fixed strings. Nothing is cached, so every read of a
 * property opens and copies the resource again. Several properties read the same file and so
 * return equal bytes.
 */
using System.Drawing;
using System.IO;

namespace avrdudess.Properties
{
    /// <summary>
    /// The program's resources: the files of Resources/, embedded under their file names, and the
    /// comments of the firmware packs. The images are placeholders (see README).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The name must match a manifest resource name exactly; when none matches,
        /// GetManifestResourceStream returns null and the caller fails on it.
        /// </summary>
        private static Stream Open(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream(name);
        }

        /// <summary>
        /// Each call returns a fresh array, so a caller may change it without touching what other
        /// callers get; both streams are disposed before returning.
        /// </summary>
        private static byte[] Get(string name)
        {
            using (Stream stream = Open(name))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// avrdude_exe copies the whole program on each access, so code that needs it more than
        /// once should keep the array.
        /// </summary>
        internal static byte[] libusb0_dll => Get("libusb0.dll");
        internal static byte[] avrdude_exe => Get("avrdude.exe");
        internal static byte[] avrdude_conf => Get("avrdude.conf");
        /// <summary>
        /// The stream is not disposed here; GDI+ needs a Bitmap's stream open for the Bitmap's
        /// whole life, and disposing it could make drawing the image fail.
        /// </summary>
        internal static Bitmap change_baudrate => new Bitmap(Open("change_baudrate.png"));

        internal static byte[] blank_eeprom_hex => Get("eeprom.hex");
        internal static byte[] master_v1_grbl_08c_hex => Get("grbl08c.hex");
        internal static byte[] master_v1_grbl_09j_hex => Get("grbl09j.hex");
        internal static byte[] master_v1_grbl_11f_hex => Get("grbl11f.hex");
        /// <summary>
        /// From here through master_2_38400_homing_fix each property reads grbl11f.hex, the same
        /// bytes as master_v1_grbl_11f_hex; only the names and the paired comments differ.
        /// </summary>
        internal static byte[] master_v2_grbl_11f_hex => Get("grbl11f.hex");
        internal static byte[] master_v2_grbl_11f_with_homing_hex => Get("grbl11f.hex");
        internal static byte[] master_v2_plus_grbl_11f_with_homing_hex => Get("grbl11f.hex");
        internal static byte[] master_v2_max_grbl_11f_with_homing_hex => Get("grbl11f.hex");
        internal static byte[] master_2_38400 => Get("grbl11f.hex");
        internal static byte[] master_2_38400_homing_fix => Get("grbl11f.hex");
        internal static byte[] master_v2_benbox_31c_hex => Get("benbox31c.hex");
        /// <summary>
        /// Reads eeprom.hex, the same file as blank_eeprom_hex.
        /// </summary>
        internal static byte[] master_v2_benbox_31c_eeprom_hex => Get("eeprom.hex");

        /// <summary>
        /// The three GD32 properties all read gd32_grbl11f.bin and the three AT32 properties all
        /// read at32_grbl11f.bin, whatever rate their names carry.
        /// </summary>
        internal static byte[] bin_for_2S_series_encrypt_no_read_protect_115200 => Get("gd32_grbl11f.bin");
        internal static byte[] bin_for_2S_series_encrypt_no_read_protect_921600 => Get("gd32_grbl11f.bin");
        internal static byte[] bin_for_2S_series_encrypt_no_read_protect_2000000 => Get("gd32_grbl11f.bin");
        internal static byte[] bin_master_2S_AT32_115200_r1 => Get("at32_grbl11f.bin");
        internal static byte[] bin_master_2S_AT32_921600_r1 => Get("at32_grbl11f.bin");
        internal static byte[] bin_master_2S_AT32_2000000_r1 => Get("at32_grbl11f.bin");

        internal static string master_v1_grbl_08c_comment => "Grbl 0.8c for the Master 1; 9600 bps after upload.";
        internal static string master_v1_grbl_09j_comment => "Grbl 0.9j for the Master 1; 115200 bps after upload.";
        internal static string master_v1_grbl_11f_comment => "Grbl 1.1f for the Master 1; 115200 bps after upload.";
        internal static string master_v2_grbl_11f_comment => "Grbl 1.1f; 115200 bps after upload.";
        internal static string master_v2_grbl_11f_with_homing_comment => "Grbl 1.1f with homing for the Master 2; 115200 bps after upload.";
        internal static string master_v2_plus_grbl_11f_with_homing_comment => "Grbl 1.1f with homing for the Master 2 Plus; 115200 bps after upload.";
        internal static string master_v2_max_grbl_11f_with_homing_comment => "Grbl 1.1f with homing for the Master 2 Max; 115200 bps after upload.";
        internal static string master_v2_grbl_11f_38400_comment => "Grbl 1.1f; 38400 bps after upload.";
        internal static string master_v2_grbl_11f_38400_homing_fix_comment => "Grbl 1.1f with the homing fix; 38400 bps after upload.";
        internal static string master_v2_benbox_31c_comment => "The factory benbox 3.1c firmware; 115200 bps after upload.";
        internal static string GD32_1_1f_115200 => "Grbl 1.1f for the 2S series; 115200 bps after upload.";
        internal static string GD32_1_1f_921600 => "Grbl 1.1f for the 2S series; 921600 bps after upload.";
        internal static string GD32_1_1f_2000000 => "Grbl 1.1f for the 2S series; 2000000 bps after upload.";
    }
}
