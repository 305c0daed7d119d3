namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Bit separation for a channel without turbo coding (3GPP TS25.212 subsection 4.2.7.4):
    /// there is no separation, the bits are passed through.
    /// </summary>
    class BitSeparationNoTurbo : NoCoding
    {
        internal BitSeparationNoTurbo(int Nij)
            : base(Nij)
        {
            Name = "BitSeparationNoTurbo";
        }
    }

    /// <summary>
    /// Bit collection for a channel without turbo coding (3GPP TS25.212 subsection 4.2.7.4):
    /// the bits that RateMatchingRepeatPuncture marked as punctured (-1) are left out.
    /// </summary>
    class BitCollectionNoTurbo : CoderCellBlockCoder
    {
        /// <summary>
        /// The input must hold exactly Nij + deltaN entries that are not -1; more entries overrun
        /// the buffer.
        /// </summary>
        internal BitCollectionNoTurbo(int Nij, int deltaN)
            : base(1)
        {
            Name = "BitCollectionNoTurbo";
            GenerateOutputBuffer(Nij + deltaN);
        }

        protected override void doCoding()
        {
            object[] indat = m_inCoderNode[0].GetBlockData();
            int k = 0;
            for (int i = 0; i < indat.Length; i++)
            {
                // Entries must be boxed ints, or the cast throws.
                if ((int)indat[i] != -1)
                {
                    m_OutputBuffer[0][k++] = indat[i];
                }
            }
        }
    }
}
