// Stand-in for the laser engraver on its USB serial port, which can't be had here. It opens a
// pseudo-terminal, links its slave at the path given, and answers as the board would:
// - the identification request FF 09 5A A5, in the reply form that the model and control version
//   call for, and the second request FF AA 08 01 01 5A A5 55 of the 4-byte form;
// - the STK500v1 bootloader that avrdude's "arduino" programmer speaks to an ATmega328P;
// - the ISP bootloader of the GD32/AT32 boards, which the 55/AA burst wakes;
// - the firmware: after each open of the port (a board resets on DTR) with no request in a
//   second, it prints what its flash holds, and answers each "$n = v" line with "ok".
// Usage: mono engraver.exe PATH [MODEL [CONTROL [FIRMWARE [PCB [CHIP]]]]]
// MODEL and CHIP in hex (17 = Master 2, the default; chip 00 = GD32, 10 = AT32), FIRMWARE as 6.0.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

public class Engraver
{
    enum Mode { Boot, Firmware, Stk, IspDetect, IspHeader, IspImage }

    const byte INSYNC = 0x14, OK = 0x10, NOSYNC = 0x15, EOP = 0x20;
    const byte BootloaderVersion = 0x12;
    static readonly byte[] Signature = { 0x1E, 0x95, 0x0F };

    readonly byte model, control, major, minor, pcb, chip;
    readonly Pty pty;
    readonly List<byte> rx = new List<byte>();
    readonly Stopwatch clock = Stopwatch.StartNew();
    byte[] flash = Blank(32 * 1024);
    readonly byte[] eeprom = Blank(1024);
    Mode mode;
    bool open, woken;
    long openedAt, lastReceived;
    int address, imageLength;
    byte imageSum, imageFletcher;

    public Engraver(Pty pty, byte model, byte control, decimal firmware, byte pcb, byte chip)
    {
        this.pty = pty;
        this.model = model;
        this.control = control;
        this.major = (byte)Math.Truncate(firmware);
        this.minor = (byte)((firmware - major) * 10);
        this.pcb = pcb;
        this.chip = chip;
    }

    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: engraver.exe PATH [MODEL [CONTROL [FIRMWARE [PCB [CHIP]]]]]");
            return 2;
        }
        Func<int, string, string> arg = (i, fallback) => args.Length > i ? args[i] : fallback;
        using (Pty pty = new Pty(args[0]))
        {
            Engraver engraver = new Engraver(pty,
                byte.Parse(arg(1, "17"), NumberStyles.HexNumber),
                byte.Parse(arg(2, "1")),
                decimal.Parse(arg(3, "6.0"), CultureInfo.InvariantCulture),
                byte.Parse(arg(4, "0")),
                byte.Parse(arg(5, "00"), NumberStyles.HexNumber));
            Console.WriteLine("engraver on " + args[0]);
            engraver.Run();
        }
        return 0;
    }

    static byte[] Blank(int size)
    {
        return Enumerable.Repeat((byte)0xFF, size).ToArray();
    }

    public void Run()
    {
        byte[] buffer = new byte[4096];
        while (true)
        {
            int count = pty.Read(buffer, 10);
            if (count < 0)
            {
                open = false;
                continue;
            }
            if (!open)
            {
                open = true;
                mode = Mode.Boot;
                openedAt = clock.ElapsedMilliseconds;
                rx.Clear();
            }
            if (count > 0)
            {
                rx.AddRange(buffer.Take(count));
                lastReceived = clock.ElapsedMilliseconds;
            }
            while (Step())
            {
            }
        }
    }

    /// <summary>
    /// Handles what rx holds; true when it took something and may take more.
    /// </summary>
    bool Step()
    {
        long now = clock.ElapsedMilliseconds;
        switch (mode)
        {
            case Mode.Boot:
                if (rx.Count == 0)
                {
                    if (now - openedAt > 1000)
                    {
                        pty.Write(flash.Take(Array.FindLastIndex(flash, b => b != 0xFF) + 1).ToArray());
                        mode = Mode.Firmware;
                    }
                    return false;
                }
                woken = false;
                mode = rx[0] == 0x30 ? Mode.Stk : rx[0] == 0x55 || rx[0] == 0xAA ? Mode.IspDetect : Mode.Firmware;
                return true;
            case Mode.Firmware:
                return Firmware();
            case Mode.Stk:
                return Stk();
            case Mode.IspDetect:
                if (rx.Count > 0)
                {
                    // The burst wakes the bootloader once; the rest of it is passed over.
                    if (!woken)
                    {
                        pty.Write(0xAA, 0x55, chip, 0x00, BootloaderVersion, 0x00, 0x00, 0x00);
                        woken = true;
                    }
                    rx.Clear();
                    return false;
                }
                if (now - lastReceived > 200)
                {
                    pty.Write(0xAA, 0x55, 0x00, 0x01);
                    mode = Mode.IspHeader;
                }
                return false;
            case Mode.IspHeader:
                if (rx.Count < 6)
                {
                    return false;
                }
                imageLength = BitConverter.ToInt32(rx.ToArray(), 0);
                imageSum = rx[4];
                imageFletcher = rx[5];
                rx.RemoveRange(0, 6);
                pty.Write(0xAA, 0x55, 0x00, 0x02);
                mode = Mode.IspImage;
                return true;
            default:
                if (rx.Count < imageLength)
                {
                    return false;
                }
                byte[] image = rx.Take(imageLength).ToArray();
                rx.Clear();
                byte sum = 0, fletcher = 0;
                foreach (byte b in image)
                {
                    sum += b;
                    fletcher += sum;
                }
                if (sum == imageSum && fletcher == imageFletcher)
                {
                    flash = image;
                    pty.Write(0xAA, 0x55, 0x00, 0x03);
                }
                mode = Mode.Firmware;
                return false;
        }
    }

    bool Firmware()
    {
        if (rx.Count == 0)
        {
            return false;
        }
        if (rx[0] == 0xFF)
        {
            byte[] request = { 0xFF, 0x09, 0x5A, 0xA5 };
            byte[] second = { 0xFF, 0xAA, 0x08, 0x01, 0x01, 0x5A, 0xA5, 0x55 };
            if (Starts(request))
            {
                pty.Write(Identification());
                rx.RemoveRange(0, request.Length);
                return true;
            }
            if (Starts(second))
            {
                pty.Write(0xFF, 0xAA, 0x09, 0x01, control, 0x00, 0x00, major, 0x55);
                rx.RemoveRange(0, second.Length);
                return true;
            }
            if (rx.Count < request.Length || rx[1] == second[1] && rx.Count < second.Length)
            {
                return false;
            }
            rx.RemoveAt(0);
            return true;
        }
        if (Starts(0x30, EOP))
        {
            // avrdude's reset pulse can't cross a pseudo-terminal: its sync, come late, starts the
            // bootloader all the same.
            mode = Mode.Stk;
            return true;
        }
        int end = rx.IndexOf((byte)'\n');
        if (end < 0)
        {
            return false;
        }
        string line = Encoding.ASCII.GetString(rx.Take(end).ToArray());
        rx.RemoveRange(0, end + 1);
        if (Regex.IsMatch(line, @"^\$\d+\s*=\s*\S+"))
        {
            pty.Write(Encoding.ASCII.GetBytes("ok\r\n"));
        }
        return true;
    }

    byte[] Identification()
    {
        switch (model)
        {
            case 0x01: // the old models: BL, KZ, FKZ
            case 0x0B:
            case 0x0D:
                return new byte[] { 0xFF, 0x02, model, control };
            case 0x0E: // the old Master: its firmware version
                return new byte[] { 0xFF, 0x02, model, major };
        }
        if (control == 1)
        {
            return new byte[] { 0xFF, 0x02, model, control, 0x01, major, minor, pcb };
        }
        return new byte[] { 0xFF, 0x02, model, control };
    }

    bool Starts(params byte[] prefix)
    {
        return rx.Count >= prefix.Length && rx.Take(prefix.Length).SequenceEqual(prefix);
    }

    /// <summary>
    /// One STK500v1 command, once all of it is there: its parameters, then EOP.
    /// </summary>
    bool Stk()
    {
        if (rx.Count < 2)
        {
            return false;
        }
        int length;
        switch (rx[0])
        {
            case 0x41: length = 3; break;                       // get parameter
            case 0x42: length = 22; break;                      // set device
            case 0x45: length = rx[1] + 2; break;               // set device, extended
            case 0x55: length = 4; break;                       // load address
            case 0x56: length = 6; break;                       // universal
            case 0x64:                                          // program page
                if (rx.Count < 3) return false;
                length = 5 + (rx[1] << 8 | rx[2]);
                break;
            case 0x74: length = 5; break;                       // read page
            default: length = 2; break;                         // sync, enter and leave program mode, signature, erase
        }
        if (rx.Count < length)
        {
            return false;
        }
        byte[] command = rx.Take(length).ToArray();
        rx.RemoveRange(0, length);
        if (command[length - 1] != EOP)
        {
            pty.Write(NOSYNC);
            rx.Clear();
            return false;
        }
        List<byte> reply = new List<byte>() { INSYNC };
        switch (command[0])
        {
            case 0x41:
                reply.Add(command[1] == 0x80 ? (byte)2 : command[1] == 0x81 ? (byte)4 : command[1] == 0x82 ? (byte)4 : (byte)0);
                break;
            case 0x52:
                Erase();
                break;
            case 0x55:
                address = command[1] | command[2] << 8;
                break;
            case 0x56:
                if (command[1] == 0xAC && command[2] == 0x80)
                {
                    Erase();
                }
                reply.Add(command[1] == 0x30 ? Signature[command[3] % 3] : (byte)0);
                break;
            case 0x64:
                Array.Copy(command, 4, Memory(command[3]), Offset(command[3]), length - 5);
                break;
            case 0x74:
                reply.AddRange(Memory(command[3]).Skip(Offset(command[3])).Take(command[1] << 8 | command[2]));
                break;
            case 0x75:
                reply.AddRange(Signature);
                break;
        }
        reply.Add(OK);
        pty.Write(reply.ToArray());
        return true;
    }

    void Erase()
    {
        flash = Blank(flash.Length);
    }

    byte[] Memory(byte type)
    {
        return type == 'E' ? eeprom : flash;
    }

    /// <summary>
    /// Flash is loaded by word address, EEPROM by byte address.
    /// </summary>
    int Offset(byte type)
    {
        return type == 'E' ? address : address * 2;
    }
}
