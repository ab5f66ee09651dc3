// Stand-in for a ZigBee (XBee) radio module, for machines that have none. It answers on one end of
// a pty pair (or a loopback TCP port) as a module would: AT command mode after "+++", and API
// frames (0x08 in, 0x88 out) at any time, from a register table it holds. What is written is what
// is read back later.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ModuleStub
{
    public class Neighbour
    {
        public ushort MY, Parent;
        public uint SH, SL;
        public string NI;
        public byte Type;

        public Neighbour(ushort my, uint sh, uint sl, string ni, ushort parent, byte type)
        {
            MY = my; SH = sh; SL = sl; NI = ni; Parent = parent; Type = type;
        }
    }

    public class Module
    {
        public readonly Dictionary<string, ulong> Registers = new Dictionary<string, ulong>
        {
            { "ID", 0x1F2E }, { "SC", 0x7FFF }, { "OP", 0x1F2E }, { "OI", 0x3C4D }, { "CH", 0x0F },
            { "BD", 3 }, { "NB", 0 }, { "SB", 0 }, { "D2", 2 }, { "D3", 3 }, { "IC", 0x4 },
            { "V+", 0x4B0 }, { "VR", 0x21A7 }, { "%V", 0xB00 }, { "TP", 0x1A },
            { "SH", 0x0013A200 }, { "SL", 0x40A1B2C3 }, { "MY", 0 }, { "ZS", 0 }, { "II", 0xFFFF },
        };
        public string NI = "COORD";
        public readonly List<Neighbour> Neighbours = new List<Neighbour>
        {
            new Neighbour(0x1A2B, 0x0013A200, 0x40A1B2C4, "ROUTER1", 0xFFFE, 1),
            new Neighbour(0x3C4D, 0x0013A200, 0x40A1B2C5, "END1", 0x1A2B, 2),
        };
        /// <summary>Every command received, AT or API, in order.</summary>
        public readonly List<string> Received = new List<string>();

        private const ushort Profile = 0xC105, Manufacturer = 0x101E;
        private bool commandMode;
        private List<byte> frame;
        private readonly StringBuilder line = new StringBuilder();

        public static void Main(string[] args)
        {
            Module module = new Module();
            if (args.Length == 3 && args[1] == "--tcp")
                module.Listen(int.Parse(args[2]));
            module.Serve(new FileStream(args[0], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1));
        }

        /// <summary>
        /// Serves each client of a loopback TCP port in turn, on a background thread; returns the
        /// port (0 picks a free one).
        /// </summary>
        public int Listen(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                    using (TcpClient client = listener.AcceptTcpClient())
                        Serve(client.GetStream());
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>Answers what arrives on the stream until it ends.</summary>
        public void Serve(Stream stream)
        {
            byte[] buffer = new byte[256];
            int count;
            try
            {
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    for (int i = 0; i < count; i++)
                        Feed(buffer[i], stream);
            }
            catch (IOException) { }
        }

        private void Feed(byte b, Stream stream)
        {
            if (frame != null || (b == 0x7E && line.Length == 0))
            {
                if (frame == null) frame = new List<byte>();
                frame.Add(b);
                if (frame.Count >= 3 && frame.Count == ((frame[1] << 8) | frame[2]) + 4)
                {
                    byte[] f = frame.ToArray();
                    frame = null;
                    HandleFrame(f, stream);
                }
                return;
            }
            line.Append((char)b);
            string text = line.ToString();
            // Any "+++" enters command mode at once, with no guard time. A real XBee module only
            // accepts "+++" with silence before and after it.
            if (text == "+++")
            {
                // Here command mode lasts until CN, whereas a real module also leaves it on its
                // own once the command-mode timeout runs out.
                commandMode = true;
                Send(stream, Encoding.ASCII.GetBytes("OK\r"));
                line.Length = 0;
            }
            else if (b == '\r')
            {
                line.Length = 0;
                if (commandMode && text.StartsWith("AT") && text.Length >= 5)
                    Send(stream, Encoding.ASCII.GetBytes(AtCommand(text.Substring(2, 2).ToUpper(), text.Substring(4, text.Length - 5))));
            }
        }

        #region AT command mode
        private string AtCommand(string cmd, string value)
        {
            lock (Received) Received.Add(cmd + value);
            if (cmd == "CN") commandMode = false;
            // WR, FR and BP are only acknowledged, so nothing is saved or restarted. On a real
            // module, WR writes the settings to non-volatile memory and FR resets the module.
            if (cmd == "CN" || cmd == "WR" || cmd == "FR" || cmd == "BP") return "OK\r";
            if (cmd == "ND")
            {
                StringBuilder sb = new StringBuilder();
                foreach (Neighbour n in Neighbours)
                    sb.AppendFormat("{0:X4}\r{1:X8}\r{2:X8}\r{3}\r{4:X4}\r{5:D2}\r00\r{6:X4}\r{7:X4}\r\r",
                        n.MY, n.SH, n.SL, n.NI, n.Parent, n.Type, Profile, Manufacturer);
                return sb.Append('\r').ToString();
            }
            if (cmd != "NI" && !Registers.ContainsKey(cmd)) return "ERROR\r";
            if (value.Length == 0)
                return (cmd == "NI" ? NI : Registers[cmd].ToString("X")) + "\r";
            if (cmd == "NI") NI = value;
            else Registers[cmd] = Convert.ToUInt64(value, 16);
            return "OK\r";
        }
        #endregion

        #region API frames
        private void HandleFrame(byte[] f, Stream stream)
        {
            byte sum = 0;
            for (int i = 3; i < f.Length; i++) sum += f[i];
            // Only AT command frames are answered. Any other frame type, such as a transmit
            // request that a real module would act on, is dropped without a reply.
            if (sum != 0xFF || f.Length < 8 || f[3] != 0x08) return;

            byte id = f[4];
            string cmd = Encoding.ASCII.GetString(f, 5, 2);
            byte[] param = new byte[f.Length - 8];
            Array.Copy(f, 7, param, 0, param.Length);
            lock (Received) Received.Add(cmd + (cmd == "NI" ? Encoding.ASCII.GetString(param) : BitConverter.ToString(param).Replace("-", "")));

            if (cmd == "ND")
            {
                foreach (Neighbour n in Neighbours)
                {
                    List<byte> v = new List<byte>();
                    v.AddRange(BigEndian(n.MY, 2)); v.AddRange(BigEndian(n.SH, 4)); v.AddRange(BigEndian(n.SL, 4));
                    v.AddRange(Encoding.ASCII.GetBytes(n.NI)); v.Add(0);
                    v.AddRange(BigEndian(n.Parent, 2)); v.Add(n.Type); v.Add(0);
                    v.AddRange(BigEndian(Profile, 2)); v.AddRange(BigEndian(Manufacturer, 2));
                    Send(stream, Reply(id, cmd, 0, v.ToArray()));
                }
                // A reply with no value ends the list, as the lone CR does in AT mode.
                Send(stream, Reply(id, cmd, 0, new byte[0]));
                return;
            }
            byte[] value = new byte[0];
            byte status = 0;
            if (cmd == "NI" || Registers.ContainsKey(cmd))
            {
                if (param.Length > 0)
                {
                    ulong number = 0;
                    foreach (byte p in param) number = (number << 8) | p;
                    if (cmd == "NI") NI = Encoding.ASCII.GetString(param);
                    else Registers[cmd] = number;
                }
                else if (cmd == "NI") value = Encoding.ASCII.GetBytes(NI);
                else value = BigEndian(Registers[cmd], cmd == "SH" || cmd == "SL" ? 4 : cmd == "ID" || cmd == "OP" ? 8 : 2);
            }
            else if (cmd != "WR" && cmd != "FR" && cmd != "BP" && cmd != "CN")
                status = 1;
            Send(stream, Reply(id, cmd, status, value));
        }

        private static byte[] Reply(byte id, string cmd, byte status, byte[] value)
        {
            byte[] r = new byte[9 + value.Length];
            r[0] = 0x7E;
            r[2] = (byte)(5 + value.Length);
            r[3] = 0x88;
            r[4] = id;
            Encoding.ASCII.GetBytes(cmd, 0, 2, r, 5);
            r[7] = status;
            value.CopyTo(r, 8);
            byte sum = 0;
            for (int i = 3; i < r.Length - 1; i++) sum += r[i];
            r[r.Length - 1] = (byte)(0xFF - sum);
            return r;
        }

        private static byte[] BigEndian(ulong value, int size)
        {
            byte[] b = new byte[size];
            for (int i = size - 1; i >= 0; i--, value >>= 8) b[i] = (byte)value;
            return b;
        }
        #endregion

        private static void Send(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
