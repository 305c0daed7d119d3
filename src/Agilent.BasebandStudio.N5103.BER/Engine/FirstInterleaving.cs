namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Coder which implements 1st interleaving procedure as described in 3GPP TS25.212 subsection 4.2.4. 
    /// </summary>
    class FirstInterleaving : CoderCellBlockCoder
    {
        protected int[] _il; // proposal by 3gpp (Table 11: Inter-column permutation patterns in TS25.212 s4.2.4.3

        /// <summary>
        /// Construct a FirstInterleaving instance.
        /// FirstInterleaving executes:
        /// 1st interleaving on the data sequence corresponding to each transport channel block.
        /// </summary>
        /// <param name="nInputBits">Number of bits to be interleaved</param>
        /// <param name="tti">Transmission Time Interval for the transport channel.</param>
        internal FirstInterleaving(int nInputBits, TTI tti)
            : base(1)
        {
            this.Name = "1stInterleaving";
            GenerateOutputBuffer(nInputBits);
            GenerateInterleaverTable(nInputBits, tti);
        }

        /// <summary>
        /// Calculate interleaver table as described in 3GPP TS25.212 subsection 4.2.4. 
        /// </summary>
        /// <param name="nInputBits">Number of bits to be interleaved</param> 
        /// <param name="tti">Transmission Time Interval for the transport channel.</param>
        private void GenerateInterleaverTable(int nInputBits, TTI tti)
        {
            int i;

            TTIEnum tmpTtiType = tti.Value;

            switch (tmpTtiType)
            {
                case TTIEnum.TTI_10msec:
                    _il = new int[1];
                    break;
                case TTIEnum.TTI_20msec:
                    _il = new int[2];
                    _il[1] = 1;
                    break;
                case TTIEnum.TTI_40msec:
                    _il = new int[] { 0, 2, 1, 3 };
                    break;
                case TTIEnum.TTI_80msec:
                    _il = new int[] { 0, 4, 2, 6, 1, 5, 3, 7 };
                    break;
                default:
                    // An unrecognised TTI is treated as one column, which leaves the order
                    // unchanged.
                    _il = new int[1];
                    break;
            }

            // Each pattern entry becomes the start offset of its column, times rows = nInputBits /
            // columns. For example, 40 ms with 100 bits gives 25 rows and {0, 50, 25, 75}.
            for (i = 0; i < _il.Length; i++)
            {
                _il[i] = _il[i] * (nInputBits / _il.Length);
            }
        }

        /// <summary>Do interleaving.</summary>
        protected override void doCoding()
        {
            int j = 0;
            int o = 0;
            object[] ind = m_inCoderNode[0].GetBlockData(); // Input data stream

            for (int n = 0; n < ind.Length; n++)
            {
                int k;

                // Input is written row by row: bit n goes to the start of column n % C plus row n
                // / C. At 40 ms with 100 bits, bit 1 goes to 50 and bit 4 goes to 1. Each position
                // is written once only when ind.Length equals nInputBits and is a multiple of C.
                k = _il[j++] + o;
                m_OutputBuffer[0][k] = ind[n];
                if (j == _il.Length)
                {
                    j = 0;
                    o++;
                }
            }
        }
    }
}
