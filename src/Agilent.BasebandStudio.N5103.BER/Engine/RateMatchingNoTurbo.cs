using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// CoderCell which models rate-matching function
    /// for transport channels without turbo-encoding
    /// (see 3GPP TS25.212 subsection 4.2.7)
    /// </summary>
    class RateMatchingNoTurbo : CoderCellSuperCell
    {
        private int _eIni; //! initial value of error counter
        private int _ePlus; //! increment of error counter
        private int _eMinus; //! decrement of error counter

        private CoderCell _inCoder;   // 1st-level CoderCell by which this coder are constructed

        /*! Construct a RateMatchingNoTurbo instance which is 
         * a CoderCell which models rate-matching function for 
         * a channel which does not use turbo-encoding.
         * 
         *  \param Nij number of bits in a radio frame for i-th TrCh before radio-frame equalisation
         *  \param deltaN number of bits to be punctured (-) / repeated (+)
         *  \param tti Transmission Time Interval for the transport channel.
         *  \param frameNo Number of radio frame. 
         *  
         *  frame number conresponds with the order below (defined in 3GPP TS25.212).
         *  
         *  	TTI = 10 ms :
         *  		0
         *  
         *  	TTI = 20 ms
         *  		0
         *  		1
         *  
         *  	TTI = 40 ms
         *  		0		2
         *  		1		3
         *  
         *  	TTI = 80 ms
         *  		0		4
         *  		2		6
         *  		1		5
         *  		3		7
         */
        internal RateMatchingNoTurbo(int Nij, int deltaN, TTI tti, int frameNo)
            : base(1)
        {
            Name = "RateMatchingNoTurbo";
            GenerateRateMatchingCoderModel(Nij, deltaN, tti, frameNo);
        }

        /// <summary>
        /// Model the overall struction of rate matching function.
        /// </summary>
        /// <param name="Nij">Number of bits in a radio frame for i-th TrCh before radio-frame equalisation.</param>
        /// <param name="deltaN">Number of bits to be punctured (-) / repeated (+).</param>
        /// <param name="tti">Transmission Time Interval for the transport channel.</param>
        /// <param name="frameNo">Number of radio frame.</param>
        private void GenerateRateMatchingCoderModel(int Nij, int deltaN, TTI tti, int frameNo)
        {
            BitSeparationNoTurbo bitSep = new BitSeparationNoTurbo(Nij);

            // The parameters must be computed before the puncture/repeat cell is constructed from
            // _eIni, _ePlus and _eMinus.
            GenerateRateMatchingParameters(Nij, deltaN, tti, frameNo);

            RateMatchingRepeatPuncture ratematch =
                new RateMatchingRepeatPuncture(Nij, deltaN, _eIni, _ePlus, _eMinus);

            BitCollectionNoTurbo bitCollection = new BitCollectionNoTurbo(Nij, deltaN);

            CoderNode bitSepNode = new CoderNode(bitSep);
            CoderNode ratematchNode = new CoderNode(ratematch);

            // The chain is bit separation, then repeat/puncture, then bit collection; only bit
            // separation receives outside input.
            ratematch.ConnectSourceNode(bitSepNode);

            bitCollection.ConnectSourceNode(ratematchNode);

            GenerateOutputNode(1);
            m_OutputNode[0].ConnectSourceCoder(bitCollection);

            // This is kept so ConnectSourceNode can attach input to the head of the chain.
            _inCoder = bitSep;
        }

        /// <summary>
        /// Calculate all the parameters to initailize algorithm for puncturing/repeating bits.
        /// </summary>
        /// <param name="Nij">Number of bits in a radio frame for i-th TrCh before radio-frame equalisation.</param>
        /// <param name="deltaNi">Number of bits to be punctured (-) / repeated (+).</param>
        /// <param name="tti">Transmission Time Interval for the transport channel.</param>
        /// <param name="frameNo">Number of radio frame.</param>
        private void GenerateRateMatchingParameters(int Nij, int deltaNi, TTI tti, int frameNo)
        {
            int[] p1 = GetP1Array(tti);
            int nFramesPerTTI = p1.Length; // Number of radio frames per a TrCH block (TTI)

            // With eljmax = Nij, the increment is 2 * Nij.
            const int e = 2; // Proposal by 3GPP

            int eljmax = Nij; // Proposal by 3GPP

            // C# % keeps the sign of the dividend, so a negative result is shifted into 0..Nij-1;
            // for example, Nij = 100 and deltaNi = -30 give 70. Nij must not be zero; RateMatching
            // routes zero-size channels to NoCoding instead.
            int deltaN = deltaNi % Nij;
            if (deltaN < 0)
            {
                deltaN += Nij;
            }

            int k;

            // For deltaN above Nij / 2, or for zero, the divisor is negative and k comes out
            // negative. For example, Nij = 100 and deltaN = 70 give ceil(100 / -30) = -3, and
            // deltaN = 0 gives -1.
            if (deltaN != 0 && 2 * deltaN <= Nij)
            {
                k = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(Nij) / Convert.ToDouble(deltaN)));
            }
            else
            {
                k = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(Nij) / Convert.ToDouble(deltaN - Nij)));
            }

            double p;

            if (k % 2 == 0)
            {
                // For even k, the fraction offsets the pattern between frames; for example, k = 4
                // with 4 frames gives p = 5.
                p = Convert.ToDouble(k) + Convert.ToDouble(gcd(Math.Abs(k), nFramesPerTTI)) / Convert.ToDouble(nFramesPerTTI);
            }
            else
            {
                p = Convert.ToDouble(k);
            }

            int[] p2 = new int[nFramesPerTTI];
            for (int i = 0; i < nFramesPerTTI; i++)
            {
                // Math.Abs folds negative k back into range. For example, p = -3 with 4 frames
                // sets p2[0] = 0, p2[3] = 0, p2[2] = 1 and p2[1] = 2. Slots that are never hit
                // stay 0.
                p2[Math.Abs(Convert.ToInt32(Math.Floor(i * p))) % nFramesPerTTI] = Math.Abs(Convert.ToInt32(Math.Floor(i * p))) / nFramesPerTTI;
            }

            // frameNo must be below the frame count of the TTI. For example, Nij = 100, deltaNi =
            // -30 and a p2 value of 1 give eIni = 61, ePlus = 200 and eMinus = 60.
            _eIni = (e * p2[p1[frameNo]] * Math.Abs(deltaNi) + 1) % (e * Nij);
            _ePlus = e * eljmax;
            _eMinus = e * Math.Abs(deltaNi);
        }

        /// <summary>
        /// Utility method for:
        /// Rate matching pattern based on the TTI and radio frame number in the TTI.
        /// </summary>
        /// <param name="tti">Transmission Time Interval.</param>
        /// <returns>An array of ordered index based on the TTI.</returns>
        private int[] GetP1Array(TTI tti)
        {
            TTIEnum tmpTtiType = tti.Value;

            switch (tmpTtiType)
            {
                case TTIEnum.TTI_10msec:
                    return new int[1];
                case TTIEnum.TTI_20msec:
                    {
                        int[] p1 = new int[2];
                        p1[1] = 1;
                        return p1;
                    }
                case TTIEnum.TTI_40msec:
                    return new int[] { 0, 2, 1, 3 };
                case TTIEnum.TTI_80msec:
                    return new int[] { 0, 4, 2, 6, 1, 5, 3, 7 };
                // An unrecognised TTI is treated as a single frame.
                default:
                    return new int[1];
            }
        }

        /// <summary>
        /// Utility method to calculate greatest common divisor for two integers.
        /// </summary>
        /// <param name="i">An integer</param>
        /// <param name="j">Another integer</param>
        /// <returns> An integer which means greatest common divisor for the two integers.</returns>
        private int gcd(int i, int j)
        {
            // This uses Euclid's method, so gcd(i, 0) = i.
            if (j == 0) return i;
            else return gcd(j, i % j);
        }

        /// <summary>Make connection between CoderNode and InputNode.</summary>
        /// <param name="CoderNode">CoderNode which is to be connected to this coder.</param>
        internal override void ConnectSourceNode(CoderNode CoderNode)
        {
            m_inCoderNode[0] = CoderNode;
            _inCoder.ConnectSourceNode(m_inCoderNode[0]);
        }
    }
}
