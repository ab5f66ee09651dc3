using System;
using System.ComponentModel;

namespace PCConnection                                                                                                                                                      
{
    /// <summary>
    /// Communication stream base class
    /// </summary>
    public abstract class Connection
    {
        #region Event helper methode

        /// <summary>
        /// Event trigger function to safely triggers an event.
        /// </summary>
        /// <typeparam name="TEventArgs">Event arguments type.</typeparam>
        /// <param name="e">Trigger event delegate handler.</param>
        /// <param name="a">Event arguments.</param>
        protected virtual void RaiseEvent<TEventArgs>(EventHandler<TEventArgs> e, TEventArgs a) where TEventArgs : EventArgs
        {
            // Copies the delegate to a local so the null check and the loop work on the same
            // invocation list.
            var handler = e;
            if (handler != null)
            {
                // HACK Allow GUI to update it self after each new report.
                foreach (EventHandler<TEventArgs> eventHandler in handler.GetInvocationList())
                {
                    // Handlers whose target is a control are marshalled to its UI thread; calling
                    // them from the worker thread directly would throw a cross-thread exception.
                    var synchronize = eventHandler.Target as ISynchronizeInvoke;
                    // Exceptions from each handler are swallowed, so one failing subscriber
                    // neither stops the rest nor reaches the connection code.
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

        #region Event triggers

        /// <summary>
        /// Represent Opened Event.
        /// </summary>
        public abstract event EventHandler<EventArgs> OpenedEvent;

        /// <summary>
        /// Represent Closed Event.
        /// </summary>
        public abstract event EventHandler<EventArgs> ClosedEvent;

        #endregion

        #region Connection parent methodes

        /// <summary>
        /// Open this stream.
        /// </summary>
        /// <returns>True if this stream is opened; otherwise false.</returns>
        public abstract bool Open();

        /// <summary>
        /// Close this stream.
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Represents connection state if it is open.
        /// </summary>
        /// <returns>True if this stream is opened; otherwise false.</returns>
        public abstract bool IsOpen();

        /// <summary>
        /// Write bytes by this stream buffers.
        /// </summary>
        /// <param name="buffer">Buffers where system resources are allocated.</param>
        /// <param name="offset">Offset.</param>
        /// <param name="count">Count.</param>
        public abstract void Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Read bytes by this stream buffers.
        /// </summary>
        /// <returns>Bytes has been read.</returns>
        public abstract byte[] Read();

        /// <summary>
        /// Reads into a caller buffer and returns the number of bytes actually stored, which may be
        /// less than count.
        /// </summary>
        public abstract int Read(byte[] bytes, int offset, int count);

        #endregion
    }


}
