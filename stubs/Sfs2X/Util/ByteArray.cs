// Stand-in for the SmartFoxServer 2X client API: the byte buffer type of BYTE_ARRAY values.
namespace Sfs2X.Util
{
    public class ByteArray
    {
        public ByteArray(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }
        public int Length => Bytes.Length;
    }
}
