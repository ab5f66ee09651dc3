/*
 * Wraps a byte array; ZBPack hands each whole received frame to PackDetectEvent handlers in one of
 * these.
 */
namespace ZigBeeAPI
{
    public class SampleEventArgs
    {
        protected byte[] bytes;
        public SampleEventArgs(byte[] packBytes)
        {
            bytes = packBytes;
        }

        public byte[] Bytes { get { return bytes; } }
    }
}
