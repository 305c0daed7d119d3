using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Coder which implements 3GPP TS25.212 subsection 4.2.1.
    /// Perform code block segmentation.
    /// </summary>
    class CodeBlockSeg : CoderCellBlockCoder
    {
        private int _Yi; // the number of filler bits to be added at the head of first code block

        internal CodeBlockSeg(TrChSetting trchParam)
            : base(1)
        {
            this.Name = "CodeBlockSegmentation";
            _Yi = trchParam.NumberOfFillerBits;


            // Every code block gets the same size, so any size difference between the transport
            // block and the blocks is absorbed by the _Yi filler bits at the head of block 0.
            int[] CodeBlockSize = new int[trchParam.NumberOfCodeBlocks];

            for (int i = 0; i < CodeBlockSize.Length; i++)
            {
                CodeBlockSize[i] = trchParam.CodeBlockSize;
            }

            GenerateOutputBuffer(CodeBlockSize);
        }

        /// <summary>
        /// Implement 3GPP TS25.212 subsection 4.2.1.
        /// </summary>
        protected override void doCoding()
        {
            int indatCnt = 0;

            object[] indat = m_inCoderNode[0].GetBlockData(); // Input data stream

            // Filler bits are zeros and appear only in block 0. That block therefore takes Length
            // - _Yi input bits; for example, a 5114-bit block with _Yi = 2 takes 5112.
            for (int i = 0; i < _Yi; i++)
            {
                m_OutputBuffer[0][i] = 0;
            }

            // In the first data block, the bits from tarnsport block indat shall be placed
            // after the filler bits.
            Array.Copy(indat, indatCnt, m_OutputBuffer[0], _Yi,
                m_OutputBuffer[0].Length - _Yi);
            // indatCnt is the next unread input bit. In total, the sum of block sizes minus _Yi
            // bits is read, so indat must hold at least that many.
            indatCnt += m_OutputBuffer[0].Length - _Yi;

            for (int i = 1; i < this.NumOfOutPorts; i++)
            {
                // In the each of the other code blocks the bits from tarnsport block indat shall
                // be placed sequentially.
                Array.Copy(indat, indatCnt, m_OutputBuffer[i], 0,
                    m_OutputBuffer[i].Length);
                indatCnt += m_OutputBuffer[i].Length;
            }
        }
    }
}
