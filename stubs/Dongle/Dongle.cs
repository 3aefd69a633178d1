// Stand-in for the RenbetixLink USB dongle and the module behind it (run with mono).
//
// It opens a pseudo-terminal, sets it raw, links it at $GARRERA_PORT and registers that path
// as the dongle's COM port in Mono's registry: SYSTEM\CurrentControlSet\Enum\USB\
// VID_10C4&PID_89A8\<serial>\Device Parameters value PortName, and a value whose name holds
// "Device" under HARDWARE\DEVICEMAP\SERIALCOMM. Mono caches registry values in each process that
// has read them, and reads only the list of subkeys afresh: so the path is a link, the same on
// every start, the SERIALCOMM value stays once written, and only the Enum\USB instance key comes
// and goes with the stand-in.
// It answers the module's frames from its own state, sends the boot frame whenever DTR rises
// (each level is read from $GARRERA_DTR_FILE, where stubs/serial-lines.c appends it), logs every
// frame in and out as hex on standard output, and removes its link and its Enum\USB instance key
// when its standard input closes.
//
// Usage: mono Dongle.exe [--blank] [--firmware-out FILE]
//   --blank             start with blank firmware (FW status 0)
//   --firmware-out FILE write the firmware lines received to FILE when a flash finishes
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace GarreRa.Stubs
{
    public static class Dongle
    {
        private const string UsbKey = @"SYSTEM\CurrentControlSet\Enum\USB\VID_10C4&PID_89A8";
        private const string SerialNumber = "RL0001";
        private const string CommMapKey = @"HARDWARE\DEVICEMAP\SERIALCOMM";
        private const string CommValue = @"\Device\RenbetixLink0";
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int symlink(string target, string linkPath);

        private static readonly object gate = new object();
        private static int master;

        // The module's state.
        private static readonly byte[] moduleId = { 0x4E, 0x4C, 0x30, 0x30, 0x31, 0x32, 0x33 };
        private static readonly byte[] moduleSn = { 0x00, 0x01, 0x02, 0x03 };
        private static byte fwBeta = 0, fwMinor = 5, fwMajor = 2, fwStatus = 1;
        private static byte blMinor = 3, blMajor = 1;
        // device ID (9 bytes), connection code (12), bri_conv (1)
        private static byte[] setting =
        {
            0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0, 0x0F,
            0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6, 0x07, 0x18, 0x29, 0x3A, 0x4B, 0x5C,
            0x05
        };
        private static readonly List<byte> firmware = new List<byte>();
        private static string firmwareOut;

        public static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--blank") fwStatus = 0;
                else if (args[i] == "--firmware-out" && i + 1 < args.Length) firmwareOut = args[++i];
                else { Console.Error.WriteLine("usage: Dongle.exe [--blank] [--firmware-out FILE]"); return 2; }
            }
            string port = Environment.GetEnvironmentVariable("GARRERA_PORT");
            string dtrFile = Environment.GetEnvironmentVariable("GARRERA_DTR_FILE");
            if (string.IsNullOrEmpty(port) || string.IsNullOrEmpty(dtrFile))
            {
                Console.Error.WriteLine("GARRERA_PORT and GARRERA_DTR_FILE must be set (stubs/bench.sh sets them)");
                return 2;
            }

            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                Console.Error.WriteLine("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
                return 1;
            }
            string slavePath = Marshal.PtrToStringAnsi(ptsname(master));
            // Held open, so that the pty stays up between the control's connections.
            int slave = open(slavePath, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);

            File.Delete(port);
            if (symlink(slavePath, port) != 0)
            {
                Console.Error.WriteLine("cannot link " + port + ": errno " + Marshal.GetLastWin32Error());
                return 1;
            }
            Register(port);

            new Thread(ReadFrames) { IsBackground = true }.Start();
            new Thread(() => WatchDtr(dtrFile)) { IsBackground = true }.Start();
            Console.WriteLine("ready " + port + " -> " + slavePath + ", firmware status " + fwStatus);

            Console.In.ReadToEnd();

            Unregister();
            File.Delete(port);
            Console.WriteLine("stopped");
            return 0;
        }

        private static void Register(string port)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UsbKey + @"\" + SerialNumber + @"\Device Parameters"))
            {
                key.SetValue("PortName", port);
            }
            using (RegistryKey map = Registry.LocalMachine.CreateSubKey(CommMapKey))
            {
                map.SetValue(CommValue, port);
            }
        }

        private static void Unregister()
        {
            using (RegistryKey usb = Registry.LocalMachine.OpenSubKey(UsbKey, true))
            {
                if (usb != null) usb.DeleteSubKeyTree(SerialNumber, false);
            }
        }

        private static void WatchDtr(string dtrFile)
        {
            long seen = Length(dtrFile);
            while (true)
            {
                Thread.Sleep(5);
                string levels;
                try
                {
                    using (FileStream file = new FileStream(dtrFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        if (file.Length < seen) seen = 0;
                        file.Position = seen;
                        levels = new StreamReader(file).ReadToEnd();
                        seen += levels.Length;
                    }
                }
                catch (IOException)
                {
                    continue;
                }
                foreach (char level in levels)
                {
                    if (level != '1') continue;
                    Console.WriteLine("DTR rises: module reset");
                    lock (gate) Send(BootFrame());
                }
            }
        }

        private static long Length(string path)
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        private static void ReadFrames()
        {
            byte[] buf = new byte[512];
            List<byte> pending = new List<byte>();
            while (true)
            {
                long n = (long)read(master, buf, (IntPtr)buf.Length);
                if (n <= 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                for (int i = 0; i < n; i++) pending.Add(buf[i]);

                while (true)
                {
                    int start = pending.IndexOf(0x5B);
                    if (start < 0) { pending.Clear(); break; }
                    pending.RemoveRange(0, start);
                    if (pending.Count < 4 || pending.Count < pending[3] + 6) break;
                    byte[] frame = pending.GetRange(0, pending[3] + 6).ToArray();
                    pending.RemoveRange(0, frame.Length);
                    lock (gate) Send(Answer(frame));
                }
            }
        }

        private static byte[] Answer(byte[] frame)
        {
            Log("in ", frame);
            byte group = frame[1], command = frame[2], n = frame[3];
            byte[] payload = new byte[n];
            Array.Copy(frame, 4, payload, 0, n);

            int sum = 0;
            for (int i = 1; i < frame.Length - 1; i++) sum += frame[i];
            if (frame[frame.Length - 1] != 0x2A || (sum & 0xFF) != 0)
                return Frame(group, command, 0x5C);

            switch ((group << 8) | command)
            {
                case 0x0101:
                case 0x013A:
                    return BootFrame();
                case 0x0102:
                    return Frame(0x01, 0x02, blMinor, blMajor);
                case 0x0301 when n == 1 && payload[0] == 0x55:
                    firmware.Clear();
                    return Frame(group, command, 0x55);
                case 0x0201:
                    return Frame(0x02, 0x01, setting);
                case 0x0202 when n == 22:
                    setting = payload;
                    return Frame(group, command, 0x55);
                case 0x0303 when n == 20:
                    firmware.AddRange(payload);
                    fwStatus = 0;
                    return Frame(group, command, 0x55);
                case 0x0302:
                    fwStatus = 1;
                    if (firmwareOut != null) File.WriteAllBytes(firmwareOut, firmware.ToArray());
                    return Frame(group, command, 0x55);
                default:
                    return Frame(group, command, 0x5C);
            }
        }

        private static byte[] BootFrame()
        {
            List<byte> info = new List<byte>(moduleId);
            info.AddRange(moduleSn);
            info.AddRange(new[] { fwBeta, fwMinor, fwMajor, fwStatus });
            return Frame(0x01, 0x01, info.ToArray());
        }

        private static byte[] Frame(byte group, byte command, params byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 6];
            frame[0] = 0x5D;
            frame[1] = group;
            frame[2] = command;
            frame[3] = (byte)payload.Length;
            payload.CopyTo(frame, 4);
            int sum = 0;
            for (int i = 1; i < frame.Length - 2; i++) sum += frame[i];
            frame[frame.Length - 2] = (byte)(-sum & 0xFF);
            frame[frame.Length - 1] = 0x2A;
            return frame;
        }

        private static void Send(byte[] frame)
        {
            Log("out", frame);
            write(master, frame, (IntPtr)frame.Length);
        }

        private static void Log(string direction, byte[] frame)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + direction + " " + BitConverter.ToString(frame).Replace('-', ' '));
        }
    }
}
