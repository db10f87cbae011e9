// Stand-in for avrdude.exe, the Windows build of avrdude that the program embeds and runs, which
// can't be had here: hands its arguments on to Debian's avrdude (which reads /etc/avrdude.conf),
// with its standard input, output and error inherited, and passes its exit code back.
using System.Diagnostics;
using System.Linq;

static class Program
{
    static int Main(string[] args)
    {
        ProcessStartInfo info = new ProcessStartInfo("avrdude", string.Join(" ", args.Select(Quote)))
        {
            UseShellExecute = false
        };
        using (Process process = Process.Start(info))
        {
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    static string Quote(string arg)
    {
        return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}
