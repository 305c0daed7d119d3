namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Coder which performs:
    /// several block data into several radio frame data.
    /// 
    /// nInBits/nTotalBits data arrives at each output port every emulation cycle.
    /// nTotalBits/nInputPorts data arrives at each output ports every emulation cycle.
    /// </summary>
    class RadioFrameSegmentation : DataSeg
    {
        /// <summary>
        /// Construct a RadioFrameSegmentation instance.
        /// </summary>
        /// <param name="nInBits">Number of input bits.</param>
        /// <param name="tti">Transmission Time Interval for the transport channel.</param>
        internal RadioFrameSegmentation(int nInBits, TTI tti)
            : base((nInBits / tti.nFrames), tti.nFrames)
        {
            // Integer division gives each frame nInBits / nFrames bits; for example, 104 bits at
            // 40 ms give four 26-bit frames. Any remainder would not be output.
            Name = "RadioFrameSegmentation";
        }
    }
}
