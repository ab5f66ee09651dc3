/*
 * Checks the ZigBee protocol helpers against fixed byte frames and scripted replies. The tests
 * cover frame assembly, checksums, value conversion and splitting node discovery output into
 * blocks. They also cover the background parameter read, device type lookup and the CRC-64 key
 * wrapping. The AT-mode tests run without hardware by giving the controller a ScriptedConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using CRC64;
using ZigBeeAPI;
using ZigBeeController;
using Xunit;

namespace Tests
{
    public class ProtocolRuleTests
    {
        /// <summary>
        /// Shared API response frame. Its last byte starts at zero and is set to the checksum by
        /// the static constructor before any test runs.
        /// </summary>
        private static readonly byte[] shFrame = { 0x7E, 0x00, 0x09, 0x88, 0x01, 0x53, 0x48, 0x00, 0x00, 0x13, 0xA2, 0x00, 0x00 };

        static ProtocolRuleTests()
        {
            byte sum = 0;
            // Adds up every byte after the three-byte header except the checksum slot, letting
            // byte overflow wrap modulo 256. For example, a sum of 0x20 gives a checksum of 0xDF.
            for (int i = 3; i < shFrame.Length - 1; i++) sum += shFrame[i];
            shFrame[shFrame.Length - 1] = (byte)(0xFF - sum);
        }

        /// <summary>
        /// Subclass that exposes the controller's protected conversion helpers so the tests can
        /// call them directly.
        /// </summary>
        private class OpenApi : APIZBController
        {
            public byte[] ParamBytes(string cmd, string param) { return StrParamToBytes(cmd, param); }
            public string NodeDiscover(byte[] value) { return NodeDiscoverToString(value); }
        }

        [Fact]
        public void ZBPackAssemblesSplitFramesAndDropsBadOnes()
        {
            var pack = new ZBPack();
            // Only the first 5 bytes arrive, so no frame is complete yet and the pack must keep
            // them buffered.
            Assert.Empty(pack.InStream2(shFrame, 5));
            // The rest of the bytes complete the buffered prefix into exactly one frame.
            Assert.Equal(shFrame, pack.InStream2(shFrame.Skip(5).ToArray(), shFrame.Length - 5).Single());

            byte[] bad = (byte[])shFrame.Clone();
            // Flipping every bit of the checksum makes the frame invalid. Only the valid copy that
            // follows it may come out.
            bad[bad.Length - 1] ^= 0xFF;
            Assert.Equal(shFrame, pack.InStream2(bad.Concat(shFrame).ToArray(), bad.Length * 2).Single());

            // This header declares a length of 0x00FC, which the bytes that follow do not match.
            // The test expects it to be skipped without losing the real frame behind it.
            byte[] tooLong = { 0x7E, 0x00, 0xFC, 0x88 };
            Assert.Equal(shFrame, pack.InStream2(tooLong.Concat(shFrame).ToArray(), tooLong.Length + shFrame.Length).Single());
        }

        [Fact]
        public void BuildFrame08SumsToFF()
        {
            byte[] frame = new ZBPack().BuildFrame08(1, "ID".ToCharArray(), new byte[] { 0x1F, 0x2E });
            Assert.Equal(new byte[] { 0x7E, 0x00, 0x06, 0x08, 0x01, 0x49, 0x44, 0x1F, 0x2E }, frame.Take(9).ToArray());
            // Because the checksum byte is included, the sum of everything after the header, kept
            // to its low byte, must come to 0xFF.
            Assert.Equal(0xFF, frame.Skip(3).Sum(b => b) & 0xFF);
        }

        [Fact]
        public void ApiControllerConvertsValues()
        {
            var api = new OpenApi();
            string cmd;
            Assert.Equal("13A200", api.ResponseToString(shFrame, out cmd));
            Assert.Equal("SH", cmd);

            Assert.Equal(Encoding.ASCII.GetBytes("ROUTER"), api.ParamBytes("NI", "ROUTER"));
            // A hex value is parsed into a four-byte big-endian array. Input that is not hex
            // throws FormatException.
            Assert.Equal(new byte[] { 0, 0, 0x1A, 0x2B }, api.ParamBytes("ID", "1A2B"));
            Assert.Throws<FormatException>(() => api.ParamBytes("ID", "XYZ"));

            byte[] nd = { 0x1A, 0x2B, 0x00, 0x13, 0xA2, 0x00, 0x40, 0xA1, 0xB2, 0xC4, (byte)'R', (byte)'1', 0,
                0xFF, 0xFE, 0x01, 0x00, 0xC1, 0x05, 0x10, 0x1E };
            // Fields come out as lowercase hex joined by CR. The node name is read up to its zero
            // terminator.
            Assert.Equal("1a2b\r0013a200\r40a1b2c4\rR1\rfffe\r01\r00\rc105\r101e", api.NodeDiscover(nd));
        }

        [Fact]
        public void AtControllerSplitsNodeDiscoveryIntoBlocks()
        {
            // The same chunks are returned for every write. A blank line separates blocks, and the
            // trailing "junk" chunk is expected not to become a block.
            var connection = new ScriptedConnection(sent => new[] { "1A2B\r0013A200\rR1\r", "\r3C4D\r0013A200\rE1\r\r", "\r", "junk\r" });
            bool stop = false;
            var blocks = new ATZBController().SendRequest(connection, "ND", null, 200, ref stop);
            Assert.Equal(new[] { "1A2B\r0013A200\rR1", "3C4D\r0013A200\rE1" }, blocks);
        }

        [Fact]
        public void SetWriteCollectionPairsCommandsWithValues()
        {
            var controller = new APIZBController();
            controller.SetWriteCollection(new[] { "ID", "BAD", "SC", "WR" }, new[] { "1", "2", "3" });
            // Commands and values are paired by position. "BAD" takes "2" but is left out, and
            // "WR", which has no value, gets an empty string.
            Assert.Equal(new[] { "ID=1", "SC=3", "WR=" }, controller._atWriteCollection.Select(p => p.Key + "=" + p.Value).ToArray());
        }

        [Fact]
        public void ReadParametersStopsAtTheFirstSilentParameter()
        {
            var connection = new ScriptedConnection(sent =>
                sent == "+++" || sent == "ATCN\r" ? new[] { "OK\r" } : sent == "ATID\r" ? new[] { "1F2E\r" } : new string[0]);
            var controller = new ATZBController { Connection = connection, _atResTimeWait = 200 };
            controller._atRead = new[] { "ID", "SC", "OP" };
            var done = new ManualResetEvent(false);
            controller.RunWorkerCompleted += (s, e) => done.Set();
            controller.Start(ZBController.WorkerAction.ReadParameters);
            // Start runs on a background worker, so the test waits for its completion event for up
            // to ten seconds.
            Assert.True(done.WaitOne(10000));
            Assert.Equal("Device does not respond", controller.lastError);
            // SC gets no reply, so neither it nor OP is recorded.
            Assert.Equal(new[] { "ID" }, controller._atReadCollection.Keys.ToArray());
        }

        [Fact]
        public void DeviceTypeComesFromVersionBits()
        {
            Assert.Equal(new byte[] { 0, 1, 2, 3, 4 },
                new ushort[] { 0x21A7, 0x23A7, 0x29A7, 0x27A7, 0x25A7 }.Select(ZBController.GetDeviceTypeByVR).ToArray());
        }

        [Fact]
        public void Crc64AndWrapFollowTheReflectedPolynomial()
        {
            byte[] data = Encoding.ASCII.GetBytes("KEY-12345");
            ulong expected = 0;
            foreach (byte b in data)
            {
                expected ^= b;
                for (int j = 0; j < 8; j++)
                    expected = (expected & 1) != 0 ? 0xD800000000000000 ^ (expected >> 1) : expected >> 1;
            }
            ulong crc = 0;
            cCRC64.CalcCRC(ref crc, data, (uint)data.Length);
            Assert.Equal(expected, crc);

            const string alphabet = "0123456789ABCDEFGHIJKLMN0PQRSTUVWXYZ";
            // Each CRC byte, in BitConverter order, picks the alphabet character at its low nibble
            // plus its high nibble. Indexes run from 0 to 30. For example, 0xAB gives 11 + 10 =
            // 21, which is 'L'.
            string wrapped = new string(BitConverter.GetBytes(expected).Select(b => alphabet[(b & 0xF) + (b >> 4)]).ToArray());
            Assert.Equal(wrapped, ZBController.Wrap("KEY-12345"));
        }
    }
}
