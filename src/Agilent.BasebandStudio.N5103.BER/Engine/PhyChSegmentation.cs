namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Coder which implements physical channel segmentation:
    /// In 3GPP TS25.212 subsection 4.2.11
    /// </summary>
    class PhyChSegmentation : DataSeg
    {
        internal PhyChSegmentation(int[] phyBits) : base(phyBits) 
		{
			// Each phyBits entry is one physical channel's bit count, and the input is split
			// across the channels in order.
			Name = "PhysicalChannelSegmentation";
		}
    }
}
