using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// CoderCell which models rate-matching function
    /// for transport channels with turbo-encoding
    /// (see 3GPP TS25.212 subsection 4.2.7)
    /// </summary>
    class RateMatchingTurbo : CoderCellSuperCell
    {
        private int m_deltaNi;

        private int m_Xi;
        private int m_eIni;
        private int m_ePlus;
        private int m_eMinus;

        private CoderCell _inCoder;  // 1st-level CoderCell by which this coder are constructed

        /*! Construct a RateMatchingTurbo instance which is 
         *  a CoderCell which models rate-matching function for 
         *  a channel which uses turbo-encoding.
         *  
         *  \param Nij number of bits in a radio frame for i-th TrCh before radio-frame equalisation
         *  \param deltaN number of bits to be punctured (-) / repeated (+)
         *  \param tti Transmission Time Interval for the transport channel.
         *  \param frameNo Number of radio frame. 
         *  
         *  frame number conresponds with the order below (defined in 3GPP TS25.212).
         *  
         *  	TTI = 10 ms 
         *  	    0
         *  	    
         *  	TTI = 20 ms
         *  	    0
         *  	    1
         *  	    
         *  	TTI = 40 ms
         *  	    0		2	1	3
         *  	    
         *  	TTI = 80 ms
         *  	    0		4	2	6	1	5	3	7
         *  	    
         *  	    
         *  */
        internal RateMatchingTurbo(int Nij, int deltaN, TTI tti, int frameNo)
            : base(1)
        {
            Name = "RateMatchingTurbo";
            GenerateRateMatchingCoderModel(Nij, deltaN, tti, frameNo);
        }

        /// <summary>
        /// Calculate all the parameters to initailize algorithm for puncturing/repeating bits.
        /// </summary>
        /// <param name="Nij">Number of bits in a radio frame for i-th TrCh before radio-frame equalisation.</param>
        /// <param name="deltaNij">Number of bits to be punctured (-) / repeated (+).</param>
        /// <param name="tti">Transmission Time Interval for the transport channel.</param>
        /// <param name="frameNo">Number of radio frame.</param>
        /// <param name="b">DataStream ID.</param>
        private void GenerateRateMatchingParameters(int Nij, int deltaNij, TTI tti, int frameNo, int b)
        {
            // Parity 1 (b = 2) and parity 2 (b = 3) take the floor and ceiling halves of deltaNij,
            // so together they sum to it. For example, -7 splits into -4 and -3.
            int e = 0; // {1, 2}

            if (b == 2)
            {
                e = 2;
                m_deltaNi = Convert.ToInt32(Math.Floor(Convert.ToDouble(deltaNij) / 2));
            }
            else if (b == 3)
            {
                e = 1;
                m_deltaNi = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(deltaNij) / 2));
            }
            else
            {
                m_deltaNi = 0;
            }

            // For a zero share, the m_ fields keep their previous values. The caller then bypasses
            // the puncture cell built from them.
            if (m_deltaNi == 0) return;

            // Each parity stream carries a third of the frame.
            int Xi = Convert.ToInt32(Math.Floor(Convert.ToDouble(Nij) / 3)); // {1,..}

            // For example, Nij = 300 and a share of -4 give Xi = 100 and eljmax = 25.
            int eljmax = Convert.ToInt32(Math.Floor(Convert.ToDouble(
                Convert.ToInt32(Math.Floor(Convert.ToDouble(Nij) / 3))) / Convert.ToDouble(Math.Abs(m_deltaNi))));

            int[] p1 = GetP1Array(tti);
            int nFramesPerTTI = p1.Length; // Number of radio frames per a TrCH block (TTI)
            int[] p2 = new int[nFramesPerTTI];

            if (eljmax <= 2)
            {
                for (int i = 0; i <= nFramesPerTTI - 1; i++)
                {
                    // For eljmax ≤ 2, the pattern alternates 0 and 1 across frames, offset per
                    // stream by b.
                    p2[(3 * i + b - 1) % nFramesPerTTI] = (i % 2);
                }
            }
            else
            {
                double k;
                if (eljmax % 2 == 0)
                {
                    // Unlike the non-turbo case, the fraction is subtracted from eljmax here.
                    k = Convert.ToDouble(eljmax) - (Convert.ToDouble(gcd(eljmax, nFramesPerTTI)) / Convert.ToDouble(nFramesPerTTI));
                }
                else
                {
                    k = Convert.ToDouble(eljmax);
                }

                for (int i = 0; i <= nFramesPerTTI - 1; i++)
                {
                    int l = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(i) * k)) % nFramesPerTTI;

                    p2[(3 * l + b - 1) % nFramesPerTTI] = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(i) * k)) / nFramesPerTTI;
                }
            }

            m_Xi = Xi;

            // For example, e = 2, Xi = 100, a p2 value of 1 and a share of 4 give (8 + 100) % 200
            // = 108.
            m_eIni = (e * p2[p1[frameNo]] * Math.Abs(m_deltaNi) + Xi) % (e * Xi);
            /* m_eIni can not be 0 since 1 <= eini <= eplus (TS25.212 Section 4.2.7.5 Note 2) */
            if (m_eIni == 0) m_eIni = e * Xi;

            m_ePlus = e * Xi;
            m_eMinus = e * Math.Abs(m_deltaNi);
        }

        /// <summary>
        /// Utility method to calculate greatest common divisor for two integers.
        /// </summary>
        /// <param name="a">An integer</param>
        /// <param name="b">Another integer</param>
        /// <returns> An integer which means greatest common divisor for the two integers.</returns>
        private int gcd(int a, int b)
        {
            if (b == 0) return a;
            else return gcd(b, a % b);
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
                    int[] p1 = new int[2];
                    p1[1] = 1;
                    return p1;
                case TTIEnum.TTI_40msec:
                    return new int[] { 0, 2, 1, 3 };
                case TTIEnum.TTI_80msec:
                    return new int[] { 0, 4, 2, 6, 1, 5, 3, 7 };
                default:
                    return new int[1];
            }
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
            BitSeparationTurbo bitSep = new BitSeparationTurbo(Nij, tti, frameNo);

            CoderNode bitSepOut0 = new CoderNode();
            CoderNode bitSepOut1 = new CoderNode();
            CoderNode bitSepOut2 = new CoderNode();

            // Only the two parity streams are rate matched. Parameters are recomputed per stream
            // before each cell is constructed, because they overwrite the same fields.
            for (int j = 1; j <= 3; j++)
            {
                switch (j)
                {
                    case 1:
                        // systematic bits are passed through
                        bitSepOut0.ConnectSourceCoder(bitSep, j - 1);
                        break;
                    case 2:
                        {
                            GenerateRateMatchingParameters(Nij, deltaN, tti, frameNo, j);

                            RateMatchingRepeatPuncture ratematch =
                                new RateMatchingRepeatPuncture(m_Xi, deltaN, m_eIni, m_ePlus, m_eMinus);

                            // A stream whose share is zero is wired straight from bit separation.
                            if (m_deltaNi == 0)
                            {
                                bitSepOut1.ConnectSourceCoder(bitSep, j - 1);
                            }
                            else
                            {
                                CoderNode bitSepOut = new CoderNode(bitSep, j - 1);

                                ratematch.ConnectSourceNode(bitSepOut);
                                bitSepOut1.ConnectSourceCoder(ratematch);
                            }
                        }
                        break;
                    case 3:
                        {
                            GenerateRateMatchingParameters(Nij, deltaN, tti, frameNo, j);

                            RateMatchingRepeatPuncture ratematch =
                                new RateMatchingRepeatPuncture(m_Xi, deltaN, m_eIni, m_ePlus, m_eMinus);

                            if (m_deltaNi == 0)
                            {
                                bitSepOut2.ConnectSourceCoder(bitSep, j - 1);
                            }
                            else
                            {
                                CoderNode bitSepOut = new CoderNode(bitSep, j - 1);

                                ratematch.ConnectSourceNode(bitSepOut);
                                bitSepOut2.ConnectSourceCoder(ratematch);
                            }
                        }
                        break;
                    default:
                        break;
                }

            }

            BitCollectionTurbo bitCollection = new BitCollectionTurbo(Nij, deltaN, tti, frameNo);

            // The connection order fixes the collection inputs as systematic, parity 1, parity 2.
            bitCollection.ConnectSourceNode(bitSepOut0);
            bitCollection.ConnectSourceNode(bitSepOut1);
            bitCollection.ConnectSourceNode(bitSepOut2);

            GenerateOutputNode(1);
            m_OutputNode[0].ConnectSourceCoder(bitCollection);

            _inCoder = bitSep;
        }

        /// <summary>Make connection between CoderNode and InputNode.</summary>
        /// <param name="CoderNode">CoderNode which is to be connected to this coder.</param>
        internal override void ConnectSourceNode(CoderNode CoderNode)
        {
            // Input attaches to bit separation, which is the head of the chain.
            m_inCoderNode[0] = CoderNode;
            _inCoder.ConnectSourceNode(m_inCoderNode[0]);
        }
    }
}
