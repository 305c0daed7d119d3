/*
 * Generates two sequences of length bits from a pair of 25-bit shift registers seeded by codeNo,
 * and returns them as two DataBitArrays.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Short Code は使用しない BER の Long Code のみの場合に ScramblingCode を生成するクラス。
    /// TR25.213 スペック 4.3.2 章、 FDD の場合のスクランブル生成方式のみをサポート。
    /// </summary>
    internal class ScramblingCodeGen
    {
    #region Methods

        internal DataBitArray[] LongCode( int codeNo, int length )
        {
            UInt32 x;
            UInt32 y;
            UInt32 regX;
            UInt32 regY;

            DataBitArray[] ret = new DataBitArray[2];
            ret[0] = new DataBitArray(length);
            ret[1] = new DataBitArray(length);

            int[] z0 = new int[length];
            int[] z1 = new int[length];

            // x starts with bit 24 forced to 1 and its lower bits taken from codeNo. y starts with
            // all 25 bits set.
            x = (1 << 24) | ((uint)codeNo & 0x01FFFFFF);
            y = 0x01FFFFFF;

            for( int i = 0; i < length; i ++){
                z0[i] = (int)((x ^ y) & 1);

                z1[i] = (int)(((y >> 4) ^ (y >> 6) ^ (y >> 17) ^ (x >> 4) ^ (x >> 7) ^ (x >> 18)) & 1);

                // Each register shifts right by one and feeds the XOR of its tap bits back into
                // bit 24.
                regX = (((x >> 3) ^ x) & 1);
                x = ((x >> 1) | (regX << 24));
                regY = ((y ^ (y >> 1) ^ (y >> 2) ^ (y >> 3)) & 1);
                y = ((y >> 1) | (regY << 24));
            }

            for( int i = 0; i < length; i ++){
                ret[0][i] = z0[i];
                // The second output works on pairs of positions: i = 5 uses z1[4] and inverts it
                // through i & 1.
                ret[1][i] = (z0[i] ^ z1[i / 2 * 2] ^ (i & 1));
            }
            return ret;
        }

    #endregion
    }
}
