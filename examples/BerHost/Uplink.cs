using System;
using System.Buffers.Binary;
using Agilent.BasebandStudio.N5101A;
using Agilent.BasebandStudio.N5103.BER;
using Agilent.BasebandStudio.N5103.BER.Engine;

namespace BerHost
{
    /// <summary>
    /// Stand-in for the uplink of the UE under test, as the demodulator streams it: PN9 data coded by the
    /// project's DPDCH_Coder for RMC 12.2, or PN9 bits straight on the DPDCH. Bit 0 is sent as +0x1FFFF and
    /// bit 1 as -0x1FFFF on I, Q is 0; with fade N > 0 every Nth radio frame is sent inverted.
    /// </summary>
    internal class Uplink
    {
        private const int IqScale = 0x1FFFF;

        private readonly CoderCell _frames;
        private readonly int _fade;
        private int _frameNo = 0;

        /// <summary>The uplink that the controller's settings expect.</summary>
        internal Uplink(BerController ber, int fade)
            : this((ber.DPDCHDataType == DPDCHDataType.PN9) ? Pn9Frames(ber.DPDCHSlotFormat) : Rmc12_2Coder(ber.Dpdch_Rmc12_2Setup()), fade)
        {
        }

        /// <summary>The radio frames that port 0 of a coder cell gives.</summary>
        internal Uplink(CoderCell frames, int fade)
        {
            _frames = frames;
            _fade = fade;
        }

        private static BlockDataGen Pn9Frames(int dpdchSlotFormat)
        {
            BlockDataGen pn9 = new BlockDataGen(Pn9());
            pn9.BlockSize = new SlotFormat(dpdchSlotFormat).N_Data * 15;
            return pn9;
        }

        internal static DPDCH_Coder Rmc12_2Coder(DpdchSetting setting)
        {
            DPDCH_Coder coder = new DPDCH_Coder();
            coder.DpdchSetting = setting;
            for (int i = 0; i < setting.N_TrCh; i++)
            {
                coder.SetTrchDataStream(i, Pn9());
            }
            coder.Apply();
            return coder;
        }

        /// <summary>One period of PN9, x^9 + x^5 + 1: b[n] = b[n-9] xor b[n-5].</summary>
        internal static DataBitArray Pn9()
        {
            DataBitArray pn9 = new DataBitArray(511);
            for (int n = 0; n < pn9.Length; n++)
            {
                pn9[n] = (n < 9) ? 1 : pn9[n - 9] ^ pn9[n - 5];
            }
            return pn9;
        }

        /// <summary>The next radio frame as soft values on I.</summary>
        internal int[] NextFrame()
        {
            object[] bits = _frames.GetBlockData(0);
            int sign = (_fade > 0 && ++_frameNo % _fade == 0) ? -1 : 1;
            return Array.ConvertAll(bits, b => sign * ((int)b == 0 ? IqScale : -IqScale));
        }

        /// <summary>The next nFrames radio frames as a block of the stream.</summary>
        internal StreamingBuffer NextBuffer(int nFrames)
        {
            int nSymbols = _frames.SizeOfBlockData(0);
            byte[] data = new byte[nFrames * nSymbols * 8];
            for (int f = 0; f < nFrames; f++)
            {
                int[] iData = NextFrame();
                for (int i = 0; i < nSymbols; i++)
                {
                    BinaryPrimitives.WriteInt32LittleEndian(data.AsSpan((f * nSymbols + i) * 8), iData[i]);
                }
            }
            return new StreamingBuffer(data, 0, data.Length);
        }
    }
}
