/*
 * Runs reads and writes of named parameters on a BackgroundWorker; subclasses supply the protocol
 * through EnterToCommandMode, SendRequest and LeaveToCommandMode. A caller assigns Connection,
 * fills _atRead or calls SetWriteCollection, then calls Start. worker_DoWork opens the connection,
 * enters command mode, sends one request per parameter, leaves command mode and closes the
 * connection. Results land in _atReadCollection and any failure message in lastError, both meant
 * to be read once RunWorkerCompleted fires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using PCConnection;
using CRC64;

namespace ZigBeeController
{
    public abstract class ZBController
    {
        protected Connection _connection;
        protected BackgroundWorker _worker;
        /// <summary>
        /// Set by Start and read by worker_DoWork to choose which branch runs.
        /// </summary>
        protected WorkerAction _workerAction;

        public int _waitMs;
        public String[] _atRead; //Parameter read list
        public Dictionary<String, String> _atReadCollection;
        public Dictionary<String, String> _atWriteCollection;
        /// <summary>
        /// Passed as waitTime to every SendRequest made by ReadParameters and WriteParameters.
        /// </summary>
        public int _atResTimeWait = 1000;
        /// <summary>
        /// Cleared at the start of each worker run. Afterwards it holds the message of the failure
        /// that ended the run, or stays empty if there was none.
        /// </summary>
        public String lastError = "";

        protected static String logicError = "Logic error";
        private static char[] baseAlpha = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', '0', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<RunWorkerCompletedEventArgs> RunWorkerCompleted;
        public abstract event EventHandler<ResponseReceivedEventArgs> ResponseReceived;

        public abstract bool EnterToCommandMode(Connection con);
        public abstract void LeaveToCommandMode(Connection con);
        public abstract string[] SendRequest(Connection connection, string cmd, string param, int waitTime, ref bool stopWaitFlag);

        public enum WorkerAction
        {
            None, Wait, ReadParameters, WriteParameters
        }

        public ZBController()
        {
            _worker = new BackgroundWorker();
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            _worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }

        /// <summary>
        /// Ignored while the worker is busy, so a second Start neither queues nor replaces the
        /// running action.
        /// </summary>
        public void Start(WorkerAction action)
        {
            if (!_worker.IsBusy)
            {
                _workerAction = action;
                _worker.RunWorkerAsync();
            }
        }

        public void Stop()
        {
            // Only requests cancellation. Both parameter loops check for it before each request; a
            // Wait sleep or a request already in progress is not interrupted.
            if (_worker.WorkerSupportsCancellation) _worker.CancelAsync();
        }

        protected void WaitWorkerAction()
        {
            System.Threading.Thread.Sleep(_waitMs);
        }

        protected void ReadParametersWorkerAction()
        {
            if (_atRead != null && _atRead.Length > 0)
            {
                // If entering command mode fails, _atReadCollection keeps its previous contents.
                if (!EnterToCommandMode(_connection))
                {
                    lastError = "Failed to enter the command mode";
                    return;
                }
                ReadParameters(_atRead);
                LeaveToCommandMode(_connection);
            }
            else
            {
                _atReadCollection = new Dictionary<string, string>();
            }
        }

        protected void WriteParametersWorkerAction()
        {
            if (_atWriteCollection != null && _atWriteCollection.Count > 0)
            {
                if (!EnterToCommandMode(_connection))
                {
                    lastError = "Failed to enter the command mode";
                    return;
                }
                WriteParameters(_atWriteCollection);
                LeaveToCommandMode(_connection);
            }
        }

        protected void ReadParameters(String[] parameters)
        {
            Boolean stopReadingFlag = false;
            _atReadCollection = new Dictionary<string, string>();
            foreach (String str in parameters)
            {
                if (_worker.CancellationPending)
                    break;

                // stopReadingFlag starts false and is shared by reference across all requests in
                // the loop. An empty reply stops the loop; otherwise only its first element is
                // stored. A name repeated in parameters makes Add throw, and worker_DoWork turns
                // that into lastError.
                String[] res = SendRequest(_connection, str, null, _atResTimeWait, ref stopReadingFlag);
                if (res.Length > 0)
                {
                    _atReadCollection.Add(str, res[0]);
                }
                else
                {
                    lastError = "Device does not respond";
                    break;
                }
            }
        }

        protected void WriteParameters(Dictionary<String, String> parameters)
        {
            Boolean stopReadingFlag = false;
            foreach (KeyValuePair<String, String> kvp in parameters)
            {
                if (_worker.CancellationPending)
                    break;

                // Replies are checked only for being non-empty; their content is not used.
                String[] res = SendRequest(_connection, kvp.Key, kvp.Value, _atResTimeWait, ref stopReadingFlag);
                if (res.Length == 0)
                {
                    lastError = "Device does not respond";
                    break;
                }
            }
        }

        /// <summary>
        /// Keeps only two-character names, and a missing value becomes "". For example, names
        /// {"AB","C","DE"} with values {"1","2"} give AB=1 and DE="", and skip C. A repeated kept
        /// name throws ArgumentException.
        /// </summary>
        public void SetWriteCollection(String[] atCmds, String[] atCmdValues)
        {
            _atWriteCollection = new Dictionary<string, string>();
            for (int index = 0; index < atCmds.Length; index++)
            {
                if (atCmds[index].Length == 2)
                {
                    String val = atCmdValues.Length > index ? atCmdValues[index] : "";
                    _atWriteCollection.Add(atCmds[index], val);
                }
            }
        }

        public static byte GetDeviceTypeByVR(UInt16 firmwareVer)
        {
            // Keeps bits 9 to 11 and shifts right by 8, leaving only even values from 0 to 0x0E.
            // For example, 0x1220 gives 0x02 and returns 1, while 4, 0xA, 0xC and 0xE all return
            // 4.
            firmwareVer = (UInt16)((firmwareVer & 0xE00) >> 8);

            if (firmwareVer == 0)
                return 0;

            else if (firmwareVer == 0x2)
                return 1;

            else if (firmwareVer == 0x8)
                return 2;

            else if (firmwareVer == 0x6)
                return 3;

            else
                return 4;
        }

        public Connection Connection
        {
            get { return _connection; }
            // Null is ignored, so once set the connection cannot be cleared. It must be set before
            // Start runs a read or write action.
            set { if (value != null) _connection = value; }
        }

        /// <summary>
        /// Returns 8 characters derived from the 64-bit value that cCRC64.CalcCRC computes over the
        /// key's ASCII bytes, starting from 0. The character order follows the host byte order
        /// returned by BitConverter.
        /// </summary>
        public static string Wrap(String strKey)
        {
            UInt64 crc = 0;
            String result = "";
            cCRC64.CalcCRC(ref crc, System.Text.Encoding.ASCII.GetBytes(strKey), (uint)strKey.Length);
            Byte[] arrByte = BitConverter.GetBytes(crc);
            for (byte i = 0; i < 8; i++)
            {
                // Each byte becomes the sum of its two hex digits, from 0 to 30, so it always
                // falls inside baseAlpha. For example, 0xA7 gives 10 + 7 = 17, which maps to 'H'.
                arrByte[i] = (byte)((arrByte[i] & 0xF) + ((arrByte[i] & 0xF0) >> 4));
            }

            foreach (byte b in arrByte)
            {
                result += baseAlpha[b];
            }

            return result;
        }

        #region event handler
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            lastError = "";
            if (_workerAction == WorkerAction.None)
                return;

            // Wait only sleeps for _waitMs and never touches the connection.
            if (_workerAction == WorkerAction.Wait)
            {
                WaitWorkerAction();
                return;
            }

            try
            {
                // The connection is opened on every read or write run and closed in finally even
                // after an exception, whose message becomes lastError.
                _connection.Open();
                if (_workerAction == WorkerAction.ReadParameters)
                {
                    ReadParametersWorkerAction();
                }
                else if (_workerAction == WorkerAction.WriteParameters)
                {
                    WriteParametersWorkerAction();
                }
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
            }
            finally
            {
                _connection.Close();
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            RaiseEvent(RunWorkerCompleted, e);
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            RaiseEvent(ProgressChanged, e);
        }

        /// <summary>
        /// Copies the delegate so the null check and the calls see the same list. A handler whose
        /// target needs marshalling runs through Invoke, which blocks until it finishes. Exceptions
        /// from one handler are swallowed, so the remaining handlers still run.
        /// </summary>
        protected void RaiseEvent<TEventArgs>(EventHandler<TEventArgs> e, TEventArgs a) where TEventArgs : EventArgs
        {
            var handler = e;
            if (handler != null)
            {
                // HACK Allow GUI to update it self after each 
                // new report.
                foreach (EventHandler<TEventArgs> eventHandler in handler.GetInvocationList())
                {
                    var synchronize = eventHandler.Target as ISynchronizeInvoke;
                    try
                    {
                        if (synchronize != null && synchronize.InvokeRequired)
                            synchronize.Invoke(eventHandler, new object[] { this, a });
                        else
                            eventHandler(this, a);
                    }
                    catch
                    { }
                }
            }
        }
        #endregion
    }
}
