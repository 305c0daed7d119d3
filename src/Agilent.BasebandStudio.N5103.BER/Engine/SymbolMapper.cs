namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Coder which implements symbol mapping for Quarernary Phase Shift Keying modulation
    /// as described in 3GPP TS25.213
    /// </summary>
    class SymbolMapper : CoderCellBlockCoder
    {
        internal SymbolMapper(int size) : base(1)
        {
            // The input must not be longer than size.
            GenerateOutputBuffer(size);
        }

        /// <summary>
        /// Do signal mapping from bit to BPSK signal as described in 3GPP TS25.213.
        /// </summary>
        protected override void doCoding()
        {
            object[] ind = m_inCoderNode[0].GetBlockData(); // Input data stream

            for (int i = 0; i < ind.Length; i++)
            {
                int p = (int)ind[i];
                // Only 1 maps to -1; every other value, including 0, maps to +1. Entries must be
                // boxed ints.
                int symbol = ((p == 1 ? -1 : 1));
                m_OutputBuffer[0][i] = symbol;
            }
        }
    }
}
