namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Coder which performs:
    /// Concatenation of transport blocks.
    /// 
    /// This coder will be constructed internally by CrcTrCh coder,
    /// so users need not to care about this coder.
    /// </summary>
    class ConcOfTrBlks : DataMux
    {
        /// <summary>
        /// Construct a ConcOfTrBlks instance.
        /// </summary>
        /// <param name="nBlocks">Number of transport blocks to be concatenated.</param>
        /// <param name="nInputBits">Number of bits in each transport block.</param>
        internal ConcOfTrBlks(int nBlocks, int nInputBits)
            : base(nInputBits, nBlocks)
        {
            // The output is nBlocks * nInputBits long, and blocks are appended in the order their
            // nodes were connected, so block 0 comes first.
            this.Name = "ConcOfTrBlks";
        }
    }
}
