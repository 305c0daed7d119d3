namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Cell for a radio frame with no data bits: its input block is passed through.
    /// </summary>
    class NoCoding : RateMatchingNoRm
    {
        internal NoCoding(int nBits)
        {
            this.Name = "NoCoding";
        }
    }
}
