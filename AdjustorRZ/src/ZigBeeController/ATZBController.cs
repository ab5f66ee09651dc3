/*
 * Drives a ZigBee module with ASCII AT commands, and its replies come back as CR-terminated text.
 * EnterToCommandMode sends "+++" and succeeds only if the first reply is OK. LeaveToCommandMode
 * sends CN. Both go through SendRequest, which writes the command, polls the connection every 20
 * ms, and cuts the bytes into replies. ND replies need different framing because each discovered
 * node ends with a double CR. ResponseReceivedEventArgs carries each reply to ResponseReceived
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using PCConnection;

namespace ZigBeeController
{
    public class ATZBController : ZBController
    {
        public override event EventHandler<ResponseReceivedEventArgs> ResponseReceived;

        public override bool EnterToCommandMode(Connection connection)
        {
            // The module sees a one-second pause on the line before "+++" is sent.
            Thread.Sleep(1000);
            bool done = false;
            var res = SendRequest(connection, "+++", null, 6000, ref done); // コマンドモードの始めに
            return (res.Length > 0 && res[0] == "OK");
        }

        public override void LeaveToCommandMode(Connection connection)
        {
            bool done = false;
            SendRequest(connection, "CN", null, 400, ref done);
        }

        /// <summary>
        /// A command "NI" with param "X" is sent as "ATNIX\r". "+++" is sent bare, with no prefix
        /// and no CR.
        /// </summary>
        public override string[] SendRequest(PCConnection.Connection connection, string cmd, string param, int waitTime, ref bool stopWaitFlag)
        {
            byte[] resBytes = null;
            string buff = null;
            List<byte> resByteBuff = new List<byte>();
            List<String> cmdList = new List<String>();

            if (param == null)
            {
                param = "";
            }

            if (cmd == "+++")
            {
                buff = cmd;
            }
            else
            {
                buff = string.Format("AT{0}{1}\r", cmd, param);
            }

            byte[] buff1 = Encoding.ASCII.GetBytes(buff);
            connection.Write(buff1, 0, buff1.Length);
            bool isNodeDiscovery = (cmd == "ND");
            int waitScale = waitTime;
            while (waitScale > 0 && !stopWaitFlag)
            {
                // The sleep comes before the read, so every pass, even an empty one, costs 20 ms
                // of the budget.
                Thread.Sleep(20);
                waitScale -= 20;
                resBytes = connection.Read();
                if (resBytes == null)
                {
                    continue;
                }

                for (int i = 0; i < resBytes.Length; i++)
                {
                    resByteBuff.Add(resBytes[i]);
                    // A non-ND reply ends at its first CR. An ND node block ends at two CRs in a
                    // row, and both are cut off before the text is stored.
                    if (isNodeDiscovery && resByteBuff.Count > 1
                        && resByteBuff[resByteBuff.Count - 1] == 0x0d && resByteBuff[resByteBuff.Count - 2] == 0x0d ||
                        (!isNodeDiscovery && resByteBuff[resByteBuff.Count - 1] == 0x0d))
                    {
                        int r = resByteBuff.Count - (isNodeDiscovery ? 2 : 1);
                        var resStr = Encoding.ASCII.GetString(resByteBuff.ToArray()).Remove(r);

                        cmdList.Add(resStr);
                        RaiseEvent(ResponseReceived, new ResponseReceivedEventArgs(cmd, resStr));

                        if (isNodeDiscovery)
                        {
                            // Each node block restarts the wait and empties the buffer, ready for
                            // the next node.
                            waitScale = waitTime;
                            resByteBuff.Clear();
                        }

                    }
                    // Once a non-ND reply is complete, reading stops. ND stops when a lone CR
                    // arrives with the buffer empty, which marks the end of discovery.
                    if ((isNodeDiscovery && resByteBuff.Count == 1 && resByteBuff[0] == 0x0d) ||
                        (!isNodeDiscovery && resByteBuff[resByteBuff.Count - 1] == 0x0d))
                    {
                        waitScale = 0;
                        break;
                    }
                }
            }
            return cmdList.ToArray();
        }
    }


    /// <summary>
    /// 字列でコマンドの状態表明するもの
    /// </summary>
    public class ResponseReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// コマンド
        /// </summary>
        public readonly string cmd;

        /// <summary>
        /// コマンド対応する値
        /// </summary>
        public readonly string value;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pCmd"></param>
        /// <param name="pValue"></param>
        public ResponseReceivedEventArgs(string pCmd, string pValue)
        {
            cmd = pCmd;
            value = pValue;
        }
    }
}
