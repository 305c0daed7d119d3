using System;
using System.Numerics;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Coder which implements 3GPP TS25.212 subsection 4.2.3:
    /// each code block is encoded, then the encoded blocks are concatenated.
    /// </summary>
    internal class ChannelCoding : CoderCellBlockCoder
    {
        /// <summary>
        /// Eight zero tail bits flush the 9-bit register, so each block ends in the zero state.
        /// </summary>
        private const int _nTailBits = 8;
        private int[] _generators = null; // convolutional code generators, null when not coded

        internal ChannelCoding(int codeBlockSize, int nCodeBlocks, ChannelCodingTypeEnum codingType, ChannelCodingRateEnum codingRate)
            : base(nCodeBlocks)
        {
            Name = "ChannelCoding";
            switch (codingType)
            {
                case ChannelCodingTypeEnum.CONV:
                    // constraint length 9, the newest input bit tapped by the generator's top bit
                    string[] octal = (codingRate == ChannelCodingRateEnum.RATE2) ? new string[] { "561", "753" } : new string[] { "557", "663", "711" };
                    // The octal text is parsed base 8: "561" gives 369 and "753" gives 491.
                    _generators = Array.ConvertAll(octal, g => Convert.ToInt32(g, 8));
                    // For example, 2 blocks of 100 bits at rate 1/2 give 2 * 108 * 2 = 432
                    // outputs. Input blocks must be codeBlockSize long to fill the buffer exactly.
                    GenerateOutputBuffer(nCodeBlocks * (codeBlockSize + _nTailBits) * _generators.Length);
                    break;
                case ChannelCodingTypeEnum.NONE:
                    GenerateOutputBuffer(nCodeBlocks * codeBlockSize);
                    break;
                default:
                    throw new System.ApplicationException();
            }
        }

        protected override void doCoding()
        {
            int n = 0;
            for (int b = 0; b < m_inCoderNode.Length; b++)
            {
                object[] indat = m_inCoderNode[b].GetBlockData();
                if (_generators == null)
                {
                    Array.Copy(indat, 0, m_OutputBuffer[0], n, indat.Length);
                    n += indat.Length;
                    continue;
                }

                // The register restarts at zero for every block, so blocks are coded
                // independently.
                int register = 0; // the last 9 input bits, the newest in bit 8
                for (int i = 0; i < indat.Length + _nTailBits; i++)
                {
                    int bit = (i < indat.Length) ? (int)indat[i] : 0;
                    register = (register >> 1) | (bit << 8);
                    for (int g = 0; g < _generators.Length; g++)
                    {
                        // The parity of the tapped bits is the XOR of those bits. Outputs are
                        // interleaved per input bit: generator 0, then 1, and so on.
                        m_OutputBuffer[0][n++] = BitOperations.PopCount((uint)(register & _generators[g])) & 1;
                    }
                }
            }
        }
    }
}
