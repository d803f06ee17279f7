// Stand-in for the EVK evaluation board, not the real device: it opens a pseudo-terminal, prints
// its path and serves EVKProtocol frames on it. Each I2C target named at start keeps a value per
// register (0x80 and up banked by register 0x7F), an optional I3C dynamic address and its
// characteristic bytes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace EvkBoard
{
    public class Target
    {
        public byte StaticAddress;
        public byte DynamicAddress; // 0 while none is assigned
        public Dictionary<int, byte[]> Registers = new Dictionary<int, byte[]>();
        public byte[] Bcr = { 0x06 };
        public byte[] Pid = new byte[6];
        public byte[] Status = new byte[2];
        public byte[] Dcr = { 0x63 };
        public bool Alerted;

        public Target(byte _staticAddress)
        {
            StaticAddress = _staticAddress;
            Pid[5] = _staticAddress;
        }

        /// <summary>
        /// Registers 0x80 and up sit in the bank last written to register 0x7F.
        /// </summary>
        int Key(int _register)
        {
            return _register < 0x80 ? _register : (Read(0x7F, 1)[0] << 8) | _register;
        }

        /// <summary>
        /// The register's value cut or filled with zeros to the count.
        /// </summary>
        public byte[] Read(int _register, int _count)
        {
            byte[] value = new byte[_count];
            if (Registers.TryGetValue(Key(_register), out byte[] stored))
            {
                Array.Copy(stored, value, Math.Min(stored.Length, _count));
            }
            return value;
        }

        public void Write(int _register, params byte[] _value)
        {
            Registers[Key(_register)] = _value;
        }

        short Word(int _register)
        {
            byte[] value = Read(_register, 2);
            return (short)((value[0] << 8) | value[1]);
        }

        /// <summary>
        /// True once each time TEMP (register 0) rises above T_HIGH (register 3).
        /// </summary>
        public bool TakeAlert()
        {
            bool above = Word(0) > Word(3);
            bool alert = above && !Alerted;
            Alerted = above;
            return alert;
        }
    }

    public class Board
    {
        const byte START = 0x61;
        const int O_RDWR = 2, O_NOCTTY = 0x100;

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern unsafe IntPtr read(int fd, byte* buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern unsafe IntPtr write(int fd, byte* buf, IntPtr count);

        readonly int master;
        public readonly string PortName;
        public readonly List<Target> Targets;

        public Board(params byte[] _staticAddresses)
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                throw new InvalidOperationException("No pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            }
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
            Targets = _staticAddresses.Select(a => new Target(a)).ToList();
        }

        public static void Main(string[] args)
        {
            Board board = new Board(args.Select(a => Convert.ToByte(a, 16)).ToArray());
            Console.WriteLine(board.PortName);
            board.Serve();
        }

        public void Start()
        {
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Reads frames for ever: start byte, length of what follows, data, CRC low then high.
        /// </summary>
        public unsafe void Serve()
        {
            List<byte> pending = new List<byte>();
            byte[] chunk = new byte[256];
            while (true)
            {
                long n;
                fixed (byte* p = chunk)
                {
                    n = (long)read(master, p, (IntPtr)chunk.Length);
                }
                if (n <= 0)
                {
                    // No side holds the port open yet (EIO): wait for the program to connect.
                    Thread.Sleep(10);
                    continue;
                }
                pending.AddRange(chunk.Take((int)n));
                while (pending.Count > 0 && pending[0] != START)
                {
                    pending.RemoveAt(0);
                }
                while (pending.Count >= 2 && pending.Count >= pending[1] + 2)
                {
                    byte[] frame = pending.Take(pending[1] + 2).ToArray();
                    pending.RemoveRange(0, frame.Length);
                    if (frame.Length >= 5 && Crc(frame, frame.Length) == 0)
                    {
                        Send(Answer(frame.Skip(2).Take(frame.Length - 4).ToArray()));
                    }
                }
            }
        }

        /// <summary>
        /// The reply to one request, or a pushed alert in its place: [type, payload...].
        /// </summary>
        internal byte[] Answer(byte[] _request)
        {
            Target alerting = Targets.FirstOrDefault(t => t.TakeAlert());
            if (alerting != null)
            {
                return alerting.DynamicAddress != 0 ? new byte[] { 0x15, alerting.DynamicAddress } : new byte[] { 0x13, 1 };
            }
            byte cmd = _request[0];
            byte[] args = _request.Skip(1).ToArray();
            byte[] payload = Execute(cmd, args);
            return payload == null ? new byte[] { (byte)(cmd | 0x80), 0xFF } : new[] { cmd }.Concat(payload).ToArray();
        }

        Target ByStatic(byte[] _args)
        {
            return _args.Length > 0 ? Targets.FirstOrDefault(t => t.StaticAddress == _args[0]) : null;
        }

        Target ByDynamic(byte[] _args)
        {
            return _args.Length > 0 && _args[0] != 0 ? Targets.FirstOrDefault(t => t.DynamicAddress == _args[0]) : null;
        }

        /// <summary>
        /// Payload of a successful command, or null for the board-error flag.
        /// </summary>
        byte[] Execute(byte _cmd, byte[] _args)
        {
            byte[] ok = { 0x00 };
            Target target;
            switch (_cmd)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    // [address, register, count, data...]
                    target = _cmd <= 2 ? ByStatic(_args) : ByDynamic(_args);
                    if (target == null || _args.Length < 3)
                    {
                        return null;
                    }
                    if (_cmd % 2 == 1)
                    {
                        return target.Read(_args[1], _args[2]);
                    }
                    target.Write(_args[1], _args.Skip(3).Take(_args[2]).ToArray());
                    return ok;
                case 6:
                    Targets.ForEach(t => t.DynamicAddress = 0);
                    return ok;
                case 7:
                case 8:
                    // SETDASA [static, dynamic], SETNEWDA [old dynamic, new dynamic]
                    target = _cmd == 7 ? ByStatic(_args) : ByDynamic(_args);
                    if (target == null || _args.Length < 2)
                    {
                        return null;
                    }
                    target.DynamicAddress = _args[1];
                    return ok;
                case 14:
                case 15:
                case 16:
                case 17:
                    target = ByDynamic(_args);
                    if (target == null)
                    {
                        return null;
                    }
                    return _cmd == 14 ? target.Bcr : _cmd == 15 ? target.Pid : _cmd == 16 ? target.Status : target.Dcr;
                case 0:
                case 5:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 18:
                    return ok;
                default:
                    return null;
            }
        }

        unsafe void Send(byte[] _data)
        {
            byte[] frame = new byte[_data.Length + 4];
            frame[0] = START;
            frame[1] = (byte)(_data.Length + 2);
            _data.CopyTo(frame, 2);
            ushort crc = Crc(frame, _data.Length + 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            fixed (byte* p = frame)
            {
                write(master, p, (IntPtr)frame.Length);
            }
        }

        /// <summary>
        /// CRC-16 with the reflected polynomial 0xA001 from 0xFFFF; over a frame with its CRC it is 0.
        /// </summary>
        static ushort Crc(byte[] _bytes, int _count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < _count; i++)
            {
                crc ^= _bytes[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
                }
            }
            return crc;
        }
    }
}
