/*
 * Gives block coders pull-driven output. A subclass sizes its ports with GenerateOutputBuffer in
 * its constructor and fills m_OutputBuffer in doCoding. Readers call GetBlockData for whole blocks
 * or GetData one element at a time. One doCoding run serves one read per port, and the m_blockRead
 * flags record which ports have already taken the current blocks.
 */
namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Cell which computes all its output blocks at once in doCoding().
    /// A block is consumed when it is read; reading a port whose block was already read
    /// codes the next blocks, pulling the inputs.
    /// </summary>
    internal abstract class CoderCellBlockCoder : CoderCell
    {
        /// <summary>
        /// These arrays are returned as they are and doCoding writes into them in place. A caller
        /// holding a block sees it overwritten at the next coding.
        /// </summary>
        protected object[][] m_OutputBuffer;
        private bool[] m_blockRead;
        private int[] m_dataReadPtr;

        internal CoderCellBlockCoder(int nInPorts)
            : base(nInPorts)
        {
        }

        protected void GenerateOutputBuffer(int size)
        {
            GenerateOutputBuffer(new int[] { size });
        }

        protected void GenerateOutputBuffer(int[] sizes)
        {
            m_OutputBuffer = new object[sizes.Length][];
            for (int i = 0; i < sizes.Length; i++)
            {
                m_OutputBuffer[i] = new object[sizes[i]];
            }
            m_blockRead = new bool[sizes.Length];
            // Starting every flag at true makes the first read of any port run doCoding, instead
            // of returning unfilled arrays.
            System.Array.Fill(m_blockRead, true);
            m_dataReadPtr = new int[sizes.Length];
        }

        protected abstract void doCoding();

        internal override int NumOfOutPorts
        {
            get
            {
                return m_OutputBuffer.Length;
            }
        }

        internal override int SizeOfBlockData(int outPortNo)
        {
            return m_OutputBuffer[outPortNo].Length;
        }

        internal override object[] GetBlockData(int outPortNo)
        {
            if (m_blockRead[outPortNo])
            {
                doCoding();
                // Every port is marked unread, then the reading port alone is marked read. With
                // two ports, reading port 0 twice codes twice, and port 1's first block is
                // overwritten without being read.
                System.Array.Fill(m_blockRead, false);
            }
            m_blockRead[outPortNo] = true;
            return m_OutputBuffer[outPortNo];
        }

        internal override object GetData(int outPortNo)
        {
            // A cursor at 0 means a new block is due. With a block of 3, calls 1, 4 and 7 each
            // fetch one through GetBlockData, whose return value is not needed here.
            if (m_dataReadPtr[outPortNo] == 0)
            {
                GetBlockData(outPortNo);
            }
            object data = m_OutputBuffer[outPortNo][m_dataReadPtr[outPortNo]++];
            // Wraps the cursor to 0 after the last element, so the next call starts the next
            // block.
            m_dataReadPtr[outPortNo] %= m_OutputBuffer[outPortNo].Length;
            return data;
        }
    }
}
