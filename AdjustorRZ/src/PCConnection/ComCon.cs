using System;
using System.IO.Ports;

namespace PCConnection
{
    /// <summary>
    /// シリアルポートに関する設定群
    /// </summary>
    public struct COMConConfig
    {
        /// <summary>
        /// These numbers are cast straight to the SerialPort enums Parity, StopBits and Handshake,
        /// so they must match those enum values.
        /// </summary>
        public string port;
        public int baudrate;
        public byte parity;
        public byte dataBits;
        public byte stopBits;
        public byte handshake;
    }

    /// <summary>
    /// シリアル通信接続を行うコントローラ
    /// </summary>
    public class ComCon : Connection
    {
        protected static readonly string NotOpenExMsg = "Connection is not open";

        public override event EventHandler<EventArgs> OpenedEvent;
        public override event EventHandler<EventArgs> ClosedEvent;
        protected COMConConfig config;

        protected SerialPort serial;

        public ComCon(COMConConfig portConfig)
        {
            config = portConfig;
        }

        /// <summary>
        /// The settings this connection was made with.
        /// </summary>
        public COMConConfig PortConfig
        {
            get { return config; }
        }

        /// <summary>
        /// シリアルポートを開く
        /// </summary>
        public override bool Open()
        {
            // Each Open builds a new SerialPort. If the port is missing or busy, serial.Open
            // throws and OpenedEvent is not raised.
            serial = new SerialPort(config.port,
                config.baudrate,
                (Parity)config.parity,
                config.dataBits,
                (StopBits)config.stopBits);

            serial.Handshake = (Handshake)config.handshake;
            serial.Open();
            RaiseEvent(OpenedEvent, EventArgs.Empty);
            
            return IsOpen();
        }

        /// <summary>
        /// シリアルポートを閉じる
        /// </summary>
        public override void Close()
        {
            // Open must have been called first, since serial is null until then.
            serial.Close();
            RaiseEvent(ClosedEvent, EventArgs.Empty);
        }


        /// <summary>
        /// 接続が開いているかどうか
        /// </summary>
        public override bool IsOpen()
        {
            if (serial == null)
                return false;
            return serial.IsOpen;
        }

        /// <summary>
        /// 書き込み
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!IsOpen())
            {
                throw new Exception(NotOpenExMsg);
            }
            serial.Write(buffer, offset, count);
        }

        /// <summary>
        /// 読み込み
        /// </summary>
        /// <returns></returns>
        public override byte[] Read()
        {
            if (!IsOpen())
            {
                throw new Exception(NotOpenExMsg);
            }

            // Returns null rather than an empty array when nothing is waiting. Callers poll for
            // null. Read may return fewer bytes than BytesToRead counted, so the array is cut to
            // what it stored.
            byte[] bytes = null;
            if (serial.BytesToRead != 0)
            {
                bytes = new byte[serial.BytesToRead];
                Array.Resize(ref bytes, serial.Read(bytes, 0, bytes.Length));
            }
            return bytes;
        }

        /// <summary>
        /// 読み込み
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int Read(byte[] bytes, int offset, int count)
        {
            if (!IsOpen())
            {
                throw new Exception(NotOpenExMsg);
            }
            int res = 0;
            // Returns 0 without blocking when nothing is buffered.
            if (serial.BytesToRead != 0)
            {
                res = serial.Read(bytes, offset, count);
            }
            return res;
        }
    }
}
