namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// CoderCell which models Puncture/Repeat whose procedure is described in
    /// 3GPP TS25.212 subsection 4.2.7.3, 4.2.7.4 and 4.2.7.5
    /// </summary>
    class RateMatchingRepeatPuncture : CoderCellBlockCoder
    {
        private int _eIni; // Initial value of error counter
        private int _ePlus; // Increment of error watch
        private int _eMinus; // Decrement of error watch
        private int _Xi; // Number of bits in a radio frame for i-th TrCH before rate matching
        private int _deltaNi; // Number of bits to be punctured(-)/repeated(+)

        /// <summary>
        /// Construct a RateMatchingRepeatPuncture instance.
        /// RateMatchingRepeatPuncture models puncture or repeat procedure as described in
        /// 3GPP TS25.212 subsection 4.2.7.3, 4.2.7.4 and 4.2.7.5
        /// </summary>
        /// <param name="Xi">Number of bits in a radio frame for i-th TrCH before rate matching</param>
        /// <param name="deltaNi">Number of bits to be punctured(-)/repeated(+)</param>
        /// <param name="eIni">Initial value of error counter</param>
        /// <param name="ePlus">Increment of error watch</param>
        /// <param name="eMinus">Decrement of error watch</param>
        internal RateMatchingRepeatPuncture(int Xi, int deltaNi, int eIni, int ePlus, int eMinus)
            : base(1)
        {
            this.Name = "RateMatchingRepeatPuncture";
            int X;

            // Punctured bits are marked rather than removed, so puncturing keeps Xi entries, while
            // repetition grows the output by deltaNi.
            if (deltaNi < 0)
            {
                X = Xi;
            }
            else
            {
                X = Xi + deltaNi;
            }

            GenerateOutputBuffer(X);

            this._eIni = eIni;
            this._ePlus = ePlus;
            this._eMinus = eMinus;
            _Xi = Xi;
            this._deltaNi = deltaNi;
        }

        /// <summary>
        /// Do rate matching block coding according to 
        /// 3GPP TS25.212 subsection 4.2.7.3, 4.2.7.4 and 4.2.7.5
        /// </summary>
        protected override void doCoding()
        {
            int i; // loop counter

            int k = 0;

            object[] indat = m_inCoderNode[0].GetBlockData();
            int n = 0;

            if (_deltaNi < 0) // puncture
            {
                // The error counter crosses zero once every ePlus / eMinus bits on average. For
                // example, eIni = 1, ePlus = 8 and eMinus = 2 over 4 bits mark only the first bit
                // as punctured.
                int e = _eIni;

                for (i = 1; i <= _Xi; i++)
                {
                    object y = indat[n++];

                    e = e - _eMinus;

                    if (e <= 0)
                    {
                        // The output holds -1 at punctured positions and the bit value everywhere
                        // else.
                        y = -1; // punctured bit
                        e = e + _ePlus;
                    }

                    m_OutputBuffer[0][k++] = y;
                }
            }
            else // repeat
            {
                int e = _eIni;

                for (i = 1; i <= _Xi; i++)
                {
                    object y = indat[n++];

                    m_OutputBuffer[0][k++] = y;
                    e = e - _eMinus;

                    // This is a loop rather than an if, so a bit is repeated more than once when
                    // eMinus exceeds ePlus. Total repeats must not exceed deltaNi, or the buffer
                    // index goes out of range.
                    while (e <= 0)
                    {
                        m_OutputBuffer[0][k++] = y;
                        e = e + _ePlus;
                    }
                }
            }
        }
    }
}
