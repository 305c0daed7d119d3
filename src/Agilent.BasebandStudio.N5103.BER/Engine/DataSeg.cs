using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Coder which implements the procedure represented by segmentation formula
    /// which appears in the top of 3GPP TS25.212 subsection 4.2.x 
    /// (x means any subsection in section 4.2).
    /// 
    /// This coder will be constructed internally by some coders,
    /// so users need not to care about this coder.
    /// </summary>
    class DataSeg : CoderCellBlockCoder
    {
        /*! Usual constructer for DataSeg.
            \param nOutputBits Array of sizes of each output blocks. */
        internal DataSeg(int[] nOutputBits)
            : base(1)
        {
            this.Name = "DataSeg";
            // There is one output buffer per entry, and the sizes may differ.
            GenerateOutputBuffer(nOutputBits);
        }

        /*! Simplified constructer for DataSeg.
            \param nOutputBits block size in bits of each block.
            \param nBlocks Number of blocks.*/
        internal DataSeg(int nOutputBits, int nBlocks)
            : base(1)
        {
            this.Name = "DataSeg";
            int[] nOutputBitsList = new int[nBlocks];
            for (int i = 0; i < nOutputBitsList.Length; i++)
            {
                nOutputBitsList[i] = nOutputBits;
            }

            GenerateOutputBuffer(nOutputBitsList);
        }


        /*! Calculate the segmentation procedure. */
        protected override void doCoding()
        {
            object[] indat = m_inCoderNode[0].GetBlockData(); // Input data stream

            int n = 0;
            // Output i takes the next m_OutputBuffer[i].Length input bits, and trailing input
            // beyond the total is ignored. For example, sizes {3, 2} split a b c d e into [a b c]
            // and [d e].
            for (int i = 0; i < m_OutputBuffer.Length; i++)
            {
                Array.Copy(indat, n, m_OutputBuffer[i], 0, m_OutputBuffer[i].Length);
                n += m_OutputBuffer[i].Length;
            }
        }
    }
}
