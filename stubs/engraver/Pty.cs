/*
 * Opens the master with posix_openpt, grants and unlocks it, sets the slave raw once and symlinks
 * it at the given path, replacing whatever was there; Dispose removes the link and closes the
 * master.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// A pseudo-terminal pair, its slave linked at a path: the engraver's end of the serial port.
/// </summary>
public sealed class Pty : IDisposable
{
    [StructLayout(LayoutKind.Sequential)]
    struct PollFd
    {
        public int fd;
        public short events;
        public short revents;
    }

    const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1, POLLHUP = 0x10;

    [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
    [DllImport("libc")] static extern IntPtr ptsname(int fd);
    [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
    [DllImport("libc")] static extern int close(int fd);
    [DllImport("libc", SetLastError = true)] static extern int read(int fd, byte[] buffer, IntPtr count);
    [DllImport("libc", SetLastError = true)] static extern int write(int fd, byte[] buffer, IntPtr count);
    [DllImport("libc")] static extern int poll(ref PollFd fds, uint count, int timeout);
    [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
    [DllImport("libc")] static extern int tcsetattr(int fd, int when, byte[] termios);
    [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string path);
    [DllImport("libc")] static extern int unlink(string path);

    readonly int master;
    readonly string link;

    public Pty(string link)
    {
        master = posix_openpt(O_RDWR | O_NOCTTY);
        if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
        {
            throw new InvalidOperationException("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
        }
        string slave = Marshal.PtrToStringAnsi(ptsname(master));
        // Raw mode, set once on the slave; whoever opens the port sets its own mode too.
        int fd = open(slave, O_RDWR | O_NOCTTY);
        byte[] termios = new byte[256];
        tcgetattr(fd, termios);
        cfmakeraw(termios);
        tcsetattr(fd, 0, termios);
        close(fd);
        Link(slave, link);
        this.link = link;
    }

    /// <summary>
    /// Links path to target, in place of whatever stood there.
    /// </summary>
    public static void Link(string target, string path)
    {
        unlink(path);
        if (symlink(target, path) != 0)
        {
            throw new InvalidOperationException("can't link " + path + ": errno " + Marshal.GetLastWin32Error());
        }
    }

    /// <summary>
    /// Waits up to timeout ms for bytes. Returns their count, 0 when none came, or -1 while no one
    /// holds the port open.
    /// </summary>
    public int Read(byte[] buffer, int timeout)
    {
        PollFd fds = new PollFd() { fd = master, events = POLLIN };
        poll(ref fds, 1, timeout);
        if ((fds.revents & POLLIN) != 0)
        {
            int count = read(master, buffer, (IntPtr)buffer.Length);
            if (count > 0)
            {
                return count;
            }
        }
        // A real serial port has no such state; here the master reports POLLHUP while no one has
        // the slave open, and Read returns -1 after sleeping.
        if ((fds.revents & POLLHUP) != 0)
        {
            Thread.Sleep(timeout);
            return -1;
        }
        return 0;
    }

    public void Write(params byte[] data)
    {
        for (int done = 0; done < data.Length;)
        {
            byte[] rest = new byte[data.Length - done];
            Array.Copy(data, done, rest, 0, rest.Length);
            int count = write(master, rest, (IntPtr)rest.Length);
            if (count < 0)
            {
                throw new InvalidOperationException("write failed: errno " + Marshal.GetLastWin32Error());
            }
            done += count;
        }
    }

    public void Dispose()
    {
        unlink(link);
        close(master);
    }
}
