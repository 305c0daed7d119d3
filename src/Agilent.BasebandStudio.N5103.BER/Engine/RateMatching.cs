using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// CoderCell which models rate matching function
    /// (see 3GPP TS25.212 subsection 4.2.7)
    /// </summary>
    class RateMatching : CoderCellSuperCell
    {
        private TrChSetting[] m_trchParam;  // information about transport channels

        private CoderCell[][] m_rmModule; // array of rate matching blocks
                                          // whose size are TC x (number of frames in TTI)

        internal int[] m_outFrameCounter; // Counter for choosing output frames

        /// <summary>
        /// Constructs a rate matching model according to transport format environment 
        /// defined in 3GPP TS25.212 subsection 4.2.7.
        /// </summary>
        /// <param name="nInCoderNodes"> Number of CoderNodes which is connected to this CoderCell. </param>
        /// <param name="trchParam"> Transport format environment 
        /// which defines quality attributes, type and size of transport channels to be coded. </param>
        /// <param name="nPhyFrameBits"> Number of bits in the radio frame of a physical data channel. </param>
        internal RateMatching(int nInCoderNodes, TrChSetting[] trchParam, int nPhyFrameBits)
            : base(nInCoderNodes)
        {
            this.Name = "RateMatching";

            // Store transport format information
            m_trchParam = new TrChSetting[trchParam.Length];
            // This is a copy of the array only; the TrChSetting objects themselves are shared with
            // the caller.
            Array.Copy(trchParam, 0, m_trchParam, 0, trchParam.Length);

            GenerateRateMatchingModel(trchParam, nPhyFrameBits);

            // Initialize frame counter
            m_outFrameCounter = new int[trchParam.Length];
            for (int i = 0; i < m_outFrameCounter.Length; i++)
            {
                // Starting at nFrames makes the modulo select frame 0 first, both here and on the
                // first read.
                m_outFrameCounter[i] = trchParam[i].TTI.nFrames;
            }

            // Generate output nodes
            // number of which = number of transport channels
            GenerateOutputNode(trchParam.Length);

            // Make connections between output nodes and rate matching models
            for (int i = 0; i < m_OutputNode.Length; i++)
            {
                // This is only the initial wiring. GetBlockData reconnects each port before every
                // read.
                m_OutputNode[i].ConnectSourceCoder(m_rmModule[i][m_outFrameCounter[i] % trchParam[i].TTI.nFrames]);
            }
        }

        /// <summary>
        /// Model rate matching function
        /// </summary>
        /// <param name="trchParam"> Transport format environment 
        /// which defines quality attributes, type and size of transport channels to be coded. </param>
        /// <param name="nPhyFrameBits"> Number of bits in the radio frame of a physical data channel. </param>
        private void GenerateRateMatchingModel(TrChSetting[] trchParam, int nPhyFrameBits)
        {
            RateMatchingCalculation rmCalc = new RateMatchingCalculation(trchParam, nPhyFrameBits);

            m_rmModule = new CoderCell[trchParam.Length][];

            for (int i = 0; i < trchParam.Length; i++)
            {
                int Nij = trchParam[i].NumberOfFrameBits;
                int nRMFrame = trchParam[i].TTI.nFrames;
                // A negative deltaN means puncturing and a positive one means repetition.
                int deltaN = rmCalc.deltaNij(i);

                if (Nij != 0)
                {
                    // The turbo module is used only when puncturing turbo-coded data. Repetition
                    // and every other case use the non-turbo module.
                    if (deltaN < 0 && trchParam[i].CodingType == ChannelCodingTypeEnum.TURBO)
                    {
                        m_rmModule[i] = new RateMatchingTurbo[nRMFrame];

                        for (int j = 0; j < nRMFrame; j++)
                        {
                            m_rmModule[i][j] = new RateMatchingTurbo(Nij, deltaN, trchParam[i].TTI, j);
                        }
                    }
                    else
                    {
                        m_rmModule[i] = new RateMatchingNoTurbo[nRMFrame];

                        for (int j = 0; j < nRMFrame; j++)
                        {
                            m_rmModule[i][j] = new RateMatchingNoTurbo(Nij, deltaN, trchParam[i].TTI, j);
                        }
                    }
                }
                else
                {
                    // no data bit in radio frame
                    m_rmModule[i] = new NoCoding[nRMFrame];
                    // A channel with no bits per frame gets pass-through cells of size zero, so
                    // every channel still has nFrames modules.
                    for (int j = 0; j < nRMFrame; j++)
                    {
                        m_rmModule[i][j] = new NoCoding(Nij);
                    }
                }

            }

        }

        /// <summary>
        /// Each read of an output port comes from the next frame's rate matching module.
        /// </summary>
        internal override object[] GetBlockData(int outPortNo)
        {
            // Read k comes from module k % nFrames; at 40 ms, reads cycle through modules 0, 1, 2,
            // 3, 0 and so on. The counter is advanced on every read.
            m_OutputNode[outPortNo].ConnectSourceCoder(m_rmModule[outPortNo][m_outFrameCounter[outPortNo]++ % m_trchParam[outPortNo].TTI.nFrames]);
            return base.GetBlockData(outPortNo);
        }

        /// <summary>
        /// Make connection between CoderNode and InputNode.
        /// Call this method no more than the number of input nodes.
        /// Otherwise, IndexOutOfRangeException will be thrown.
        /// </summary>
        /// <param name="CoderNode"> CoderNode which is to connected to this RateMatching coder.</param>
        internal override void ConnectSourceNode(CoderNode CoderNode)
        {
            // At most m_inCoderNode.Length inputs may be connected.
            if (m_inCoderNodeNo >= m_inCoderNode.Length)
            {
                throw new IndexOutOfRangeException();
            }

            // Inputs are numbered in one flat sequence, channel by channel and frame by frame. For
            // example, with channels at 20 ms and 40 ms, inputs 0–1 go to channel 0 frames 0–1 and
            // inputs 2–5 go to channel 1 frames 0–3.
            int remainderNum = m_inCoderNodeNo;

            for (int i = 0; i < m_trchParam.Length; i++)
            {
                if (remainderNum < m_trchParam[i].TTI.nFrames)
                {
                    m_rmModule[i][remainderNum].ConnectSourceNode(CoderNode);
                    m_inCoderNode[m_inCoderNodeNo++] = CoderNode;
                    return;
                }
                else
                {
                    remainderNum -= m_trchParam[i].TTI.nFrames;
                }
            }
        }
    }
}
