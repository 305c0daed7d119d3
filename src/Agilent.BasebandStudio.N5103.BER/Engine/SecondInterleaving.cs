using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Coder which implements Second interleaving as described in 3GPP TS25.212 subsection 4.2.11. 
    /// </summary>
    class SecondInterleaving : CoderCellBlockCoder
    {
        protected int[] _permutationTable;

        /*! 
         * \param permuteLength length of permutation table (fixed to 30 in 3GPP TS25.212). 
         * \param dataSize Size of input data.
         */
        internal SecondInterleaving(int permuteLength, int dataSize)
            : base(1)
        {
            this.Name = "2ndInterleaving";

            _permutationTable = new int[permuteLength];
            /* Permutation pattern as defined in 25.212 subsec 4.2.11 table 16. */
            if (permuteLength == 30)
            {
                int[] j = new int[] {0, 20, 10, 5, 15, 25, 3, 13, 23, 8, 18, 28,
							    1, 11, 21, 6, 16, 26, 4, 14, 24, 19, 9, 29,
							    12, 2, 7, 22, 27, 17};
                int bias = 0;
                // rows = ceil(dataSize / 30). shortendatapercol is how many columns hold the full
                // row count, with 30 meaning all of them.
                int datapercol = dataSize / j.Length;
                int shortendatapercol = dataSize % j.Length;

                if (shortendatapercol == 0)
                {
                    shortendatapercol = j.Length;
                }
                else
                {
                    datapercol++;
                }

                for (int i = 0; i < j.Length; i++)
                {
                    _permutationTable[j[i]] = i * datapercol - bias;
                    // Columns numbered at or above shortendatapercol are one bit short, so every
                    // later start offset moves back by one. For example, with 65 bits, column 20
                    // starts at 3 and column 10 starts at 5.
                    if (j[i] >= shortendatapercol) bias++;
                }
            }
            else
            {
                throw (new ArgumentException());
            }

            GenerateOutputBuffer(dataSize);
        }

        /// <summary>
        /// Do Interleaving.
        /// </summary>
        protected override void doCoding()
        {
            int j = 0;
            int o = 0;

            object[] indat = m_inCoderNode[0].GetBlockData(); // Input data stream
            // Input bit n goes to the start of column n % 30 plus row n / 30. The loop runs over
            // the output length, so indat must hold dataSize entries.
            for (int n = 0; n < this.m_OutputBuffer[0].Length; n++)
            {
                int k;
                k = _permutationTable[j] + o;

                j++;

                if (j == _permutationTable.Length)
                {
                    j = 0;
                    o++;
                }

                m_OutputBuffer[0][k] = indat[n];
            }
        }
    }
}
