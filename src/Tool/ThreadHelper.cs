using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Tool
{
    public static class ThreadHelper
    {
        /// <summary>
        /// Runs action on the thread that owns control, and waits for it.
        /// </summary>
        public static void RunOnUiThread(Action action, Control control)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }

        public static void RunOnUiThreadDelayed(Action action, int ms, Control control)
        {
            Task.Delay(ms).ContinueWith(t => RunOnUiThread(action, control));
        }
    }
}
