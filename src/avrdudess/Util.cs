using System.Windows.Forms;

namespace avrdudess
{
    public static class Util
    {
        private static RichTextBox console;

        /// <summary>
        /// Sets the box that shows the output of the programs that are launched.
        /// </summary>
        public static void consoleSet(RichTextBox box)
        {
            console = box;
        }

        public static void consoleWrite(string text)
        {
            if (console != null)
            {
                Tool.ThreadHelper.RunOnUiThread(() => console.AppendText(text), console);
            }
        }
    }
}
