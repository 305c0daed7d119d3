using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// CoderCell which represents procedure of physical channel mapping for downlink.
    /// This coder is available ONLY for downlink DPCH coding. NOT for uplink coding.
    /// 
    /// This coder will be constructed internally by DataGen coder,
    /// so users need not to care about this coder.
    /// </summary>
    class PhysicalChannelMapping : CoderCellBlockCoder
    {
        internal PhysicalChannelMapping(Agilent.BasebandStudio.N5103.BER.Engine.SlotFormat[] SlotFormat)
            : base(1)
        {
            SetCodingParameters(SlotFormat);

            // There is one output buffer per slot format, sized by its N_Data.
            int[] outPortBufSize = new int[SlotFormat.Length];
            for (int i = 0; i < outPortBufSize.Length; i++)
            {
                outPortBufSize[i] = SlotFormat[i].N_Data;
            }

            GenerateOutputBuffer(outPortBufSize);

            Name = "PhysicalChannelMapping";
        }

        private void SetCodingParameters(SlotFormat[] SlotFormat)
        {
            throw (new ApplicationException());
        }

        protected override void doCoding()
        {
            throw (new ApplicationException());
        }
    }
}
