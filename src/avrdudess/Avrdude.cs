/*
 * Starts a program with no window and with its output and error redirected, writes the command
 * line and then each line of output to Util's console, and raises OnProcessEnd after the process
 * exits; Avrdude's load must run first to set the path.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace avrdudess
{
    /// <summary>
    /// Runs a program, shows its output and tells when it ends.
    /// </summary>
    public class Executable
    {
        public enum OutputTo
        {
            Console
        }

        public event EventHandler OnProcessEnd;

        protected string binary;

        public void launch(string args, OutputTo outputTo)
        {
            Process process = new Process();
            process.StartInfo.FileName = binary;
            process.StartInfo.Arguments = args;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            // Without this, Exited never fires and OnProcessEnd is never raised.
            process.EnableRaisingEvents = true;
            process.OutputDataReceived += (sender, e) => Output(e.Data);
            process.ErrorDataReceived += (sender, e) => Output(e.Data);
            process.Exited += (sender, e) =>
            {
                // The parameterless wait also waits for the redirected streams to finish, so every
                // output line is written before OnProcessEnd, which runs on a thread-pool thread.
                process.WaitForExit();
                OnProcessEnd?.Invoke(this, EventArgs.Empty);
            };

            Util.consoleWrite(binary + " " + args + "\n");
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        private void Output(string line)
        {
            if (line != null)
            {
                Util.consoleWrite(line + "\n");
            }
        }
    }

    /// <summary>
    /// avrdude.exe, beside the program.
    /// </summary>
    public class Avrdude : Executable
    {
        public void load()
        {
            binary = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avrdude.exe");
        }
    }
}
