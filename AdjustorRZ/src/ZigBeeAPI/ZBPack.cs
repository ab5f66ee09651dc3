/*
 * Parses and builds frames laid out as 0x7E, a two-byte big-endian length, the frame data, then a
 * checksum. The checksum is 0xFF minus the low byte of the sum of the frame data. InStream2 is a
 * byte-by-byte state machine whose partial frame, running checksum and state live in fields, so a
 * frame split across calls is finished by a later call; calls must therefore not overlap. The
 * builders produce outgoing frames with the same layout and checksum rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZigBeeAPI
{
    class ZBPack
    {
        List<byte> pack = new List<byte>();
        enum ParseState { STATE_DELIM, STATE_LENGTH, STATE_FRAME, STATE_CHECKSUM };
        byte checksum = 0xFF;

        public delegate void PackDetectEventHandler(object sender, SampleEventArgs e);
        public event PackDetectEventHandler PackDetectEvent;

        public delegate void CrcErrorEventHandler(object sender);
        public event CrcErrorEventHandler CrcErrorEvent;

        List<byte[]> parsed = new List<byte[]>();
        ParseState parseState;

        /// <summary>
        /// Scans only the first count bytes. The returned list is the same instance on every call
        /// and is cleared at the start of the next call, so a caller must copy it to keep the
        /// frames.
        /// </summary>
        public List<byte[]> InStream2(byte[] bytes, int count)
        {
            parsed.Clear();
            for (int i = 0; i < count; i++)
            {
                byte b = bytes[i];

                switch (parseState)
                {
                    case ParseState.STATE_DELIM:
                        if (b == 0x7e)
                        {
                            pack.Clear();
                            checksum = 0xFF;
                            pack.Add(b);
                            parseState = ParseState.STATE_LENGTH;
                        }
                        break;

                    case ParseState.STATE_LENGTH:
                        pack.Add(b);
                        if (pack.Count >= 3)
                        {
                            // A frame is accepted only if the length MSB is 0 and the length byte
                            // is at most 0xFB. Otherwise the bytes collected so far are dropped
                            // and the search for 0x7E resumes.
                            if (pack[1] != 0 || pack[2] > 0xFB)
                            {
                                parseState = ParseState.STATE_DELIM;
                            }
                            else
                            {
                                parseState = ParseState.STATE_FRAME;
                            }
                        }
                        break;

                    case ParseState.STATE_FRAME:
                        pack.Add(b);
                        // Byte arithmetic wraps. For example, frame bytes 0x08 and 0x01 leave 0xFF
                        // - 0x09 = 0xF6, which the checksum byte must then equal.
                        checksum -= b;
                        // pack.Count - 3 counts the frame bytes received so far, excluding the
                        // delimiter and length bytes. Once it reaches the length, the next byte is
                        // read as the checksum.
                        if (pack[2] <= (pack.Count - 3))
                        {
                            parseState = ParseState.STATE_CHECKSUM;
                        }
                        break;

                    case ParseState.STATE_CHECKSUM:
                        pack.Add(b);
                        if (b == checksum)
                        {
                            parsed.Add(pack.ToArray());
                            if (this.PackDetectEvent != null)
                                this.PackDetectEvent(this, new SampleEventArgs(pack.ToArray()));
                        }
                        else
                        {//crc error
                            if (this.CrcErrorEvent != null)
                                this.CrcErrorEvent(this);
                        }
                        parseState = ParseState.STATE_DELIM;
                        break;
                }
            }
            return parsed;
        }

        #region builders

        /// <summary>
        /// Builds a frame of type 0x08: 0x7E, 0x00, length, type, frameID, two command bytes,
        /// param, checksum. command needs at least two characters, and only the first two are used.
        /// 4 + param.Length must fit in one byte; with an empty param the frame is 8 bytes long
        /// with a length of 4.
        /// </summary>
        public byte[] BuildFrame08(byte frameID, char[] command, byte[] param)
        {
            byte[] cmd = new byte[8 + param.Length];
            cmd[0] = 0x7e;
            cmd[1] = 0x00;
            cmd[2] = (byte)(4 + param.Length);
            cmd[3] = 0x08;
            cmd[4] = frameID;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(command), 0, cmd, 5, 2);
            Buffer.BlockCopy(param, 0, cmd, 7, param.Length);

            byte chksm = 0xFF;
            for (int i = 3; i < (cmd.Length - 1); i++)
            {
                chksm -= cmd[i];
            }
            cmd[cmd.Length - 1] = chksm;

            return cmd;
        }

        /// <summary>
        /// Same layout and rules as BuildFrame08, except the frame type is 0x09.
        /// </summary>
        public byte[] BuildFrame09(byte frameID, char[] command, byte[] param)
        {
            byte[] cmd = new byte[8 + param.Length];
            cmd[0] = 0x7e;
            cmd[1] = 0x00;
            cmd[2] = (byte)(4 + param.Length);
            cmd[3] = 0x09;
            cmd[4] = frameID;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(command), 0, cmd, 5, 2);
            Buffer.BlockCopy(param, 0, cmd, 7, param.Length);

            byte chksm = 0xFF;
            for (int i = 3; i < (cmd.Length - 1); i++)
            {
                chksm -= cmd[i];
            }
            cmd[cmd.Length - 1] = chksm;

            return cmd;
        }

        /// <summary>
        /// Builds a frame of type 0x17. sn takes 8 bytes from index 5, sa takes 2 bytes at 13, 0x02
        /// sits at 15, command at 16, param from 18, and the checksum is last. With a one-byte
        /// param the frame is 20 bytes long and the length field is 16, written as 0x00 0x10.
        /// </summary>
        public byte[] BuildFrame17(byte frameID, char[] command, byte[] param, UInt64 sn, UInt16 sa)
        {
            byte[] cmd = new byte[19 + param.Length];
            byte[] packLength = null;
            cmd[0] = 0x7e;

            packLength = BitConverter.GetBytes((UInt16)(cmd.Length - 4));
            // BitConverter returns host byte order; reversing it gives the big-endian order the
            // parser expects on little-endian hosts.
            Array.Reverse(packLength);
            Buffer.BlockCopy(packLength, 0, cmd, 1, 2);
            cmd[3] = 0x17;
            cmd[4] = frameID;

            packLength = BitConverter.GetBytes(sn);
            Array.Reverse(packLength);
            Buffer.BlockCopy(packLength, 0, cmd, 5, 8);

            packLength = BitConverter.GetBytes(sa);
            Array.Reverse(packLength);
            Buffer.BlockCopy(packLength, 0, cmd, 13, 2);

            cmd[15] = 0x02;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(command), 0, cmd, 16, 2);
            Buffer.BlockCopy(param, 0, cmd, 18, param.Length);

            byte chksm = 0xFF;
            for (int i = 3; i < (cmd.Length - 1); i++)
            {
                chksm -= cmd[i];
            }
            cmd[cmd.Length - 1] = chksm;

            return cmd;
        }

        #endregion
    }
}
