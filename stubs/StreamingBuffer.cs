// Stand-in for Agilent.BasebandStudio.N5101A.StreamingBuffer: one block of the demodulated stream,
// Length bytes from Offset in Data (8 bytes a symbol: I then Q, each a little-endian Int32).
namespace Agilent.BasebandStudio.N5101A
{
    public class StreamingBuffer
    {
        public StreamingBuffer(byte[] data, int offset, int length)
        {
            Data = data;
            Offset = offset;
            Length = length;
        }

        public byte[] Data { get; private set; }
        public int Offset { get; private set; }
        public int Length { get; private set; }
    }
}
