/*
 * Implements Connection over a TCP client to an address and port fixed at construction. Open must
 * succeed before Write or either Read, because they throw when IsOpen is false. Both reads take
 * only bytes that are already buffered and never wait for more.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace PCConnection
{
    public class TcpCon : Connection
    {
        
        #region Event triggers

        public override event EventHandler<EventArgs> OpenedEvent;
        public override event EventHandler<EventArgs> ClosedEvent;

        #endregion

        #region Connection parent method

        protected static readonly string NotOpenExMsg = "Connection is not open";
        protected TcpClient client;
        protected int port;
        protected IPAddress ipAddress;
        public TcpCon(int pPort, byte[] pIpAddr)
        {
            this.port = pPort;
            // IPAddress accepts 4 bytes (IPv4) or 16 bytes (IPv6); any other length throws here.
            this.ipAddress = new IPAddress(pIpAddr);
        }

        public override bool Open()
        {
            // Each Open creates a new client. Connect blocks and throws on failure, so OpenedEvent
            // is raised only after a connection is made.
            client = new TcpClient();
            client.Connect(this.ipAddress, this.port);

            RaiseEvent(OpenedEvent, new EventArgs());
            return IsOpen();
        }

        public override void Close()
        {
            if(client != null)
                client.Close();
            // ClosedEvent is raised even if Open was never called.
            RaiseEvent(ClosedEvent, new EventArgs());
        }

        public override bool IsOpen()
        {
            if (client == null) return false;

            // Connected reflects the socket's state as of its last operation, so a vanished peer
            // may not show until a send or receive fails.
            return client.Connected;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!IsOpen()) throw new Exception(NotOpenExMsg);

            client.Client.Send(buffer, offset, count, SocketFlags.None);
        }

        public override byte[] Read()
        {
            if (!IsOpen()) throw new Exception(NotOpenExMsg);

            byte[] data = null;
            // Returns null, not an empty array, when nothing is buffered. Otherwise the array is
            // sized to the bytes available at that moment.
            if (client.Available > 0)
            {
                data = new byte[client.Available];
                client.Client.Receive(data, 0, data.Length, SocketFlags.None);
            }

            return data;
        }

        public override int Read(byte[] bytes, int offset, int count)
        {
            if (!IsOpen()) throw new Exception(NotOpenExMsg);

            int size = 0;
            if (client.Available > 0)
            {
                // May place fewer than count bytes at offset. The return value is the number
                // placed, and 0 when nothing was buffered.
                size = client.Client.Receive(bytes, offset, count, SocketFlags.None);
            }

            return size;
        }

        #endregion
    }


}
