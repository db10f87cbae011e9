using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using avrdudess;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraladexTests
{
    /// <summary>
    /// One UI thread with a message loop, as Application.Run gives the program, in the program's
    /// folder; the tests hand it their work and wait on what it shows.
    /// </summary>
    static class Ui
    {
        static Control host;
        const string served = "/tmp/braladex-updates/config_v2.json";

        static Ui()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Mono starts C:\BRALADEX\cache\avrdude.exe, a flat file here, as C:/BRALADEX/cache/avrdude.exe.
            Directory.CreateDirectory("C:/BRALADEX/cache");
            Pty.Link(@"../../../C:\BRALADEX\cache\avrdude.exe", "C:/BRALADEX/cache/avrdude.exe");
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Control made = null;
            Thread thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                Application.ThreadException += (sender, e) => Console.Error.WriteLine("UI thread: " + e.Exception);
                made = new Control();
                made.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            host = made;
        }

        public static T Do<T>(Func<T> work) => (T)host.Invoke(work);

        public static void Do(Action work) => host.Invoke(work);

        /// <summary>
        /// Serves json as config_v2.json on the update server, or nothing where it is null.
        /// </summary>
        public static void Serve(string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(served));
            if (json == null)
                File.Delete(served);
            else
                File.WriteAllText(served, json);
        }

        /// <summary>
        /// Shows the program's window; by default nothing is served to its update check.
        /// </summary>
        public static FormMain OpenMain(bool keepServed = false)
        {
            if (!keepServed)
                Serve(null);
            FormMain form = Do(() => { FormMain made = new FormMain(); made.Show(); return made; });
            // Mono starts a file only with a run bit, which File.WriteAllBytes does not set.
            Process.Start("chmod", @"+x 'C:\BRALADEX\cache\avrdude.exe'").WaitForExit();
            return form;
        }

        /// <summary>
        /// Chooses the port in the program's window and presses "connect".
        /// </summary>
        public static Form Connect(string port)
        {
            Form form = OpenMain();
            Do(() => Find<ComboBox>(form, "comboBox1").Text = port);
            Click(form, "button_connect");
            return form;
        }

        public static Form Connected(string port)
        {
            Form form = Connect(port);
            Until(() => Panels(form).Count > 0, 10, "the packs");
            return form;
        }

        public static void CloseAll()
        {
            Do(() =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    form.Invoke((Action)form.Close);
            });
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return Do(() => parent.Controls.Find(name, true).OfType<T>().Single());
        }

        public static string Text(Control parent, string name) => Do(() => parent.Controls.Find(name, true)[0].Text);

        public static List<UpdatePanel> Panels(Form form) => Do(() => form.Controls.OfType<UpdatePanel>().ToList());

        public static List<string> PackNames(Form form) => Do(() => Panels(form).Select(p => p.Controls.OfType<Button>().Single().Text).ToList());

        /// <summary>
        /// Clicks the button of that name or text, as a user does, without waiting for its work.
        /// </summary>
        public static void Click(Control parent, string nameOrText)
        {
            Button button = Do(() => All(parent).OfType<Button>().Single(b => b.Name == nameOrText || b.Text == nameOrText));
            host.BeginInvoke((Action)button.PerformClick);
        }

        static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public static void Until(Func<bool> condition, double seconds, string what)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!Do(condition))
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    throw new XunitException("waited in vain for " + what);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The window that opens within seconds and fits, or null.
        /// </summary>
        public static Form Opened(Func<Form, bool> fits, double seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            do
            {
                Form form = Do(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && fits(f)));
                if (form != null)
                    return form;
                Thread.Sleep(100);
            } while (clock.Elapsed.TotalSeconds < seconds);
            return null;
        }

        /// <summary>
        /// The caption and text of the message box that opens within seconds, which is then
        /// closed as by its Cancel (or only) button; null when none opens.
        /// </summary>
        public static string MessageBox(double seconds)
        {
            Form box = Opened(f => f.GetType().Name == "MessageBoxForm", seconds);
            if (box == null)
                return null;
            string text = box.Text + "\n" + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Invoke((Action)box.Close);
            return text;
        }
    }

    /// <summary>
    /// The engraver stand-in of stubs/engraver, on a port of its own.
    /// </summary>
    sealed class Engraver : IDisposable
    {
        static int next;
        public readonly string Port = "/dev/ttyUSB7" + next++;
        readonly Process process;

        public Engraver(string args)
        {
            process = Process.Start(new ProcessStartInfo("mono", "engraver.exe " + Port + " " + args) { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            File.Delete(Port);
        }
    }

    /// <summary>
    /// A board that gives the replies the engraver stand-in never gives: each reply of the script
    /// goes once that many more bytes have come and the line has then been quiet for that many ms.
    /// Received holds what came before each reply.
    /// </summary>
    sealed class Peer : IDisposable
    {
        static int next;
        public readonly string Port = "/tmp/braladex-peer" + next++;
        public readonly List<byte[]> Received = new List<byte[]>();
        readonly Pty pty;
        readonly Thread thread;
        volatile bool stop;

        public Peer(params (int after, int quiet, string reply)[] script)
        {
            pty = new Pty(Port);
            thread = new Thread(() =>
            {
                List<byte> got = new List<byte>();
                byte[] buffer = new byte[4096];
                Stopwatch quiet = Stopwatch.StartNew();
                int step = 0;
                while (!stop)
                {
                    int count = pty.Read(buffer, 10);
                    if (count > 0)
                    {
                        got.AddRange(buffer.Take(count));
                        quiet.Restart();
                    }
                    if (step < script.Length && got.Count >= script[step].after && quiet.ElapsedMilliseconds >= script[step].quiet)
                    {
                        Received.Add(got.ToArray());
                        got.Clear();
                        pty.Write(Hex(script[step++].reply));
                    }
                }
            }) { IsBackground = true };
            thread.Start();
        }

        public static byte[] Hex(string hex)
        {
            hex = hex.Replace(" ", "");
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        public void Dispose()
        {
            stop = true;
            thread.Join();
            pty.Dispose();
        }
    }
}
