using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Coder which implements Radio Frame Equalisation:
    /// In accordance with 3GPP TS25.212 subsection 4.2.5
    /// </summary>
    class RadioFrameEqualisation : CoderCellBlockCoder
    {
        private int _Ei;
        private int _paddingBitValue = 0;

        /// <summary>
        /// Construct a RadioFrameEqualisation instance.
        /// RadioFrameEqualisation executes padding operation into the end of transport block concatenation
        /// as specified in 3GPP TS25.212 subsection 4.2.5.
        /// </summary>
        /// <param name="nInputBits">Number of input bits.</param>
        /// <param name="tti">Transmission Time Interval for the transport channel.</param>
        internal RadioFrameEqualisation(int nInputBits, TTI tti)
            : base(1)
        {

            this.Name = "RadioFrameEq";
            _Ei = nInputBits;
            int nFrames = tti.nFrames; // number of radio frames in a TTI

            /* if TTI = 10ms, tmpM = 1; if TTI = 20 ms, tmpM = 2; if 40ms, tmpM = 4; if 80ms, tmpM = 8; */

            GenerateOutputBuffer(nFrames * ((_Ei + (nFrames - 1)) / nFrames));
            // each radio frame has (_Ei+(nFrames-1))/nFrames output bits.
        }

        /// <summary>Do Radio Frame Equalisation coding.</summary>
        protected override void doCoding()
        {
            object[] indat = m_inCoderNode[0].GetBlockData(); // Input data stream

            Array.Copy(indat, 0, m_OutputBuffer[0], 0, indat.Length);

            // Padding fills positions _Ei onward. When _Ei is already a multiple of nFrames, this
            // loop does not run.
            for (int i = _Ei; i < this.m_OutputBuffer[0].Length; i++)
            {
                m_OutputBuffer[0][i] = this._paddingBitValue;
            }
        }
    }
}
