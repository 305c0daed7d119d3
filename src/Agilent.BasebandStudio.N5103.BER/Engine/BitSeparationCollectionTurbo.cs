namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Bit separation for turbo coded channels: turbo coding is not supported by this engine.
    /// </summary>
    class BitSeparationTurbo : CoderCellBlockCoder
    {
        /// <summary>
        /// Building any turbo cell throws. A turbo configuration therefore fails while the coder
        /// graph is built, before any data is read.
        /// </summary>
        internal BitSeparationTurbo(int Nij, TTI tti, int frameNo)
            : base(1)
        {
            throw new System.ApplicationException();
        }

        protected override void doCoding()
        {
            throw new System.ApplicationException();
        }
    }

    /// <summary>
    /// Bit collection for turbo coded channels: turbo coding is not supported by this engine.
    /// </summary>
    class BitCollectionTurbo : CoderCellBlockCoder
    {
        internal BitCollectionTurbo(int Nij, int deltaN, TTI tti, int frameNo)
            : base(3)
        {
            throw new System.ApplicationException();
        }

        protected override void doCoding()
        {
            throw new System.ApplicationException();
        }
    }
}
