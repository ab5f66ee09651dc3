/*
 * Drives a ZigBee module through binary API frames over a Connection and turns the replies into
 * strings. SendRequest encodes the parameter with StrParamToBytes, builds a frame with ZBPack, and
 * writes it. It then polls Connection.Read, hands the bytes to ZBPack for splitting, and decodes
 * each piece with ResponseToString, which uses NodeDiscoverToString for ND. Each matching reply is
 * collected and also raised through ResponseReceived as it arrives. EnterToCommandMode and
 * LeaveToCommandMode do no I/O here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZigBeeAPI;
using System.Threading;
using PCConnection;

namespace ZigBeeController
{
    public class APIZBController : ZBController, IDisposable
    {
        public override event EventHandler<ResponseReceivedEventArgs> ResponseReceived;

        /// <summary>
        /// コマンドモードにする
        /// </summary>
        /// <param name="con"></param>
        /// <returns>入れた場合true</returns>
        public override bool EnterToCommandMode(Connection con)
        {
            return true;
        }


        /// <summary>
        /// コマンドモードを抜ける
        /// </summary>
        public override void LeaveToCommandMode(Connection con)
        {
        }

        /// <summary>
        /// waitTime is in milliseconds. The budget shrinks by 20 only when a poll finds no data, so
        /// chunks that carry no matching reply do not use up time.
        /// </summary>
        public override string[] SendRequest(PCConnection.Connection connection, string cmd, string param, int waitTime, ref bool stopWaitFlag)
        {
            ZBPack pack = new ZBPack();
            List<String> cmdList = new List<String>();
            var paramHexArr = StrParamToBytes(cmd, param);

            // 送信用バッファ作成
            byte[] buff = pack.BuildFrame08(1, cmd.ToCharArray(), paramHexArr);
            if (buff == null)
            {
                throw new Exception(ZBController.logicError);
            }

            // 送信
            connection.Write(buff, 0, buff.Length);
            // The loop ends when the budget is used up, when stopWaitFlag is seen set, or when a
            // non-ND reply sets the budget to zero.
            int waitScale = waitTime;
            while (waitScale > 0 && !stopWaitFlag)
            {
                var resByte = connection.Read();
                if (resByte == null)
                {
                    Thread.Sleep(20);
                    waitScale -= 20;
                    continue;
                }

                // Each returned array is treated as one frame and decoded separately.
                List<byte[]> outputList = pack.InStream2(resByte, resByte.Length);
                
                foreach (byte[] p in outputList)
                {
                    string outCmd = null;
                    var pp = ResponseToString(p, out outCmd);
                    
                    // Replies to other commands, and an ND reply that holds no node, are dropped.
                    if (outCmd == cmd && (pp.Length != 0 || outCmd != "ND"))
                    { 
                        // For ND, each node resets the full wait, so collection goes on until
                        // waitTime passes with no data. Any other command stops after its first
                        // matching reply.
                        cmdList.Add(pp);

                        // NDの場合打ち切るまで待つ
                        waitScale = ((outCmd == "ND") ? waitTime : 0);

                        // イベントを発火
                        RaiseEvent(ResponseReceived, new ResponseReceivedEventArgs(outCmd, pp));
                    }

                }
            }
            // Empty if nothing matched before the wait ran out or the stop flag was set.
            return cmdList.ToArray();
        }

        /// <summary>
        /// Turns the text parameter into the bytes placed in the frame.
        /// </summary>
        protected byte[] StrParamToBytes(string cmd, string param)
        {
            byte[] res = null;

            // A null or empty parameter sends no parameter bytes.
            if (param == null || param.Length == 0)
            {
                res = new byte[0];
            }
            else if (cmd == "NI") // ASCII
            {
                // NI carries the node name as ASCII text rather than hex.
                res = Encoding.ASCII.GetBytes(param);
            }
            else
            {
                // Other parameters are parsed as hex and always sent as 4 big-endian bytes on a
                // little-endian machine. For example, "1A" becomes 00 00 00 1A.
                res = BitConverter.GetBytes(Convert.ToUInt32(param, 16));
                Array.Reverse(res);
            }
            return res;
        }


        /// <summary>
        /// 受信データをStringに変換
        /// </summary>
        /// <param name="resBytes"></param>
        /// <returns></returns>
        public string ResponseToString(byte[] resBytes, out string resCmd)
        {
            string resValStr = "";
            resCmd = "";

            // 0x88 at index 3 marks a command response frame. Any other frame yields "" for both
            // the value and resCmd. The command name is at bytes 5-6, and the value runs from byte
            // 8 up to but not including the last byte. An empty value, ND's included, yields "".
            if (resBytes[3] == 0x88)
            {
                // The value size is the frame length minus the 8 bytes before it and the trailing
                // byte. A 12-byte frame gives 3 value bytes, taken from indexes 8 to 10.
                byte[] valBytes = new byte[resBytes.Length - 9];
                Buffer.BlockCopy(resBytes, 8, valBytes, 0, valBytes.Length);
                resCmd = Encoding.ASCII.GetString(resBytes, 5, 2);

                // 受信データ分配
                if (resCmd == "NI")
                {
                    resValStr = Encoding.ASCII.GetString(valBytes);
                }
                else if (resCmd == "ND" && valBytes.Length != 0)
                {
                    resValStr = NodeDiscoverToString(valBytes);
                }
                else if (valBytes.Length != 0)
                {
                    // After the reverse and the padding to 4, ToUInt32 reads the bytes back as a
                    // big-endian number. Value bytes 01 02 become 02 01 00 00, which gives 0x102
                    // and the string "102". Only the last 4 value bytes survive.
                    Array.Reverse(valBytes);
                    Array.Resize<Byte>(ref valBytes, 4);
                    resValStr = BitConverter.ToUInt32(valBytes, 0).ToString("X");
                }
            }

            return resValStr;
        }

        /// <summary>
        /// Writes one ND node record as CR-separated fields. Fixed-size fields are shown as
        /// lowercase two-digit hex per byte, so 0A becomes "0a". The layout is 2 bytes, 4, 4, a
        /// zero-terminated ASCII identifier, then 2, 1, 1, 2 and 2 bytes.
        /// </summary>
        protected string NodeDiscoverToString(byte[] resBytes)
        {
            StringBuilder res = new StringBuilder();
            int position = 0;
            for (int i = position; position < i + 2; ++position) // 2バイト
            {
                res.Append(Convert.ToString(resBytes[position], 16).PadLeft(2, '0'));
            }
            res.Append("\r");
            for (int i = position; position < i + 4; ++position) // 4バイト 64bitのSH
            {
                res.Append(Convert.ToString(resBytes[position], 16).PadLeft(2, '0'));
            }
            res.Append("\r");
            for (int i = position; position < i + 4; ++position) // 4バイト 64bitのSL
            {
                res.Append(Convert.ToString(resBytes[position], 16).PadLeft(2, '0'));
            }
            res.Append("\r");
            // The identifier runs up to a zero byte, and the next statement steps past that zero.
            for (; resBytes[position] != 0; ++position)// 任意バイト Node Identifier
            {
                res.Append((char)resBytes[position]);
            }
            ++position;
            res.Append("\r");
            for (int i = position; position < i + 2; ++position) // 2バイト
            {
                res.Append(Convert.ToString(resBytes[position], 16).PadLeft(2, '0'));
            }
            res.Append("\r");
            for (int i = position; position < i + 1; ++position) // 1バイト
            {
                res.Append(Convert.ToString(resBytes[position], 16).PadLeft(2, '0'));
            }
            res.Append("\r");
            for (int i = position; position < i + 1; ++position) // 1バイト
            {
                res.Append(Convert.ToString(resBytes[position], 16).PadLeft(2, '0'));
            }
            res.Append("\r");
            for (int i = position; position < i + 2; ++position) // 2バイト　
            {
                res.Append(Convert.ToString(resBytes[position], 16).PadLeft(2, '0'));
            }
            res.Append("\r");
            for (int i = position; position < i + 2; ++position) // 2バイト
            {
                res.Append(Convert.ToString(resBytes[position], 16).PadLeft(2, '0'));
            }
            return res.ToString();
        }


        #region IDisposable メンバ
        /// <summary>
        /// Set after the first Dispose, so further calls do nothing.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// IDisposable用Dispose
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose処理
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // 2重に実行しない
            if (!this.disposed)
            {
                // 必要ならそれぞれのDisposeを駆動する
                if (disposing)
                {
                    this.Stop();
                    _worker.Dispose();
                }

                this.disposed = true;
            }
        }

        #endregion

    }

}
