/*
 * Stands in for a device connection in tests. Each write is decoded as ASCII and passed to a
 * script function, and every chunk the script returns is queued. Each parameterless Read returns
 * the next chunk, or null once the queue is empty. Open, Close and the events do nothing, and the
 * buffered Read overload throws, so it cannot be used with this class.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PCConnection;

namespace Tests
{
    /// <summary>A connection whose replies come from a script: each write queues the chunks it answers.</summary>
    public class ScriptedConnection : Connection
    {
        private readonly Func<string, string[]> answer;
        private readonly Queue<byte[]> replies = new Queue<byte[]>();

        public ScriptedConnection(Func<string, string[]> answer) { this.answer = answer; }

        public override event EventHandler<EventArgs> OpenedEvent { add { } remove { } }
        public override event EventHandler<EventArgs> ClosedEvent { add { } remove { } }
        public override bool Open() { return true; }
        public override void Close() { }
        public override bool IsOpen() { return true; }

        public override void Write(byte[] buffer, int offset, int count)
        {
            foreach (string chunk in answer(Encoding.ASCII.GetString(buffer, offset, count)))
                replies.Enqueue(Encoding.ASCII.GetBytes(chunk));
        }

        public override byte[] Read() { return replies.Count > 0 ? replies.Dequeue() : null; }

        public override int Read(byte[] bytes, int offset, int count) { throw new NotSupportedException(); }
    }
}
