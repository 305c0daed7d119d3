/*
 * Holds the parameters of one transport channel and derives the bit count of each coding step from
 * them. Every derived value is recomputed from the public fields on each read, so changing a field
 * changes all results at once. With the defaults (244-bit block, one block, CRC 16, convolutional
 * rate 1/3, 20 ms), the chain gives 260 coder input bits, one code block of 260, 804 coded bits,
 * 804 TTI bits and 402 bits per frame.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    internal class TrChSetting
    {
        #region フィールド
        internal int BlockSize = 244;           /* BlockSize=0 のとき、Block数も０であること*/
        internal int NumberOfBlocks = 1;        /* ブロックセットあたりのブロック数 */
        internal CRCSizeEnum CRCSize = CRCSizeEnum.CRC_16;
        internal TTI TTI = new TTI(TTIEnum.TTI_20msec);
        internal int RMAttr = 256;
        internal ChannelCodingRateEnum CodingRate = ChannelCodingRateEnum.RATE3;
        internal ChannelCodingTypeEnum CodingType = ChannelCodingTypeEnum.CONV;
        #endregion

        #region プロパティ

        internal int BlockSetSize {
            get {
                return BlockSize * NumberOfBlocks;
            }
        }

        private int _CoderInBits {
            get {
                // CRC bits are added to each block, so the defaults give (244 + 16) * 1 = 260.
                return (BlockSize + CrcLength) * NumberOfBlocks;
            }
        }

        internal int CrcLength {
            get {
                // Any CRC size not listed throws ApplicationException.
                switch (CRCSize) {
                    case CRCSizeEnum.CRC_0:
                        return 0;
                    case CRCSizeEnum.CRC_8:
                        return 8;
                    case CRCSizeEnum.CRC_12:
                        return 12;
                    case CRCSizeEnum.CRC_16:
                        return 16;
                    case CRCSizeEnum.CRC_24:
                        return 24;
                    default:
                        throw new System.ApplicationException();
                }
            }
        }

        internal int CodeBlockSize {
            get {
                int nCodeBlocks = NumberOfCodeBlocks;
                int nInBits = _CoderInBits;
                int retVal = 0;

                if (nCodeBlocks != 0) {
                    // Turbo coding pads an input under 40 bits to one 40-bit block. Otherwise the
                    // bits are split into equal blocks, rounding up, so 1016 bits in 3 blocks give
                    // 339 each.
                    if ((nInBits < 40) && (CodingType == ChannelCodingTypeEnum.TURBO)) {
                        retVal = 40;
                    } else {
                        retVal = (nInBits + (nCodeBlocks - 1)) / nCodeBlocks;
                    }
                }
                return retVal;
            }
        }

        private int _Z {
            get {
                switch (this.CodingType) {
                    case ChannelCodingTypeEnum.CONV:
                        return (504);
                    case ChannelCodingTypeEnum.TURBO:
                        return (5114);
                    case ChannelCodingTypeEnum.NONE:
                        return 0;
                    default:
                        throw new System.ApplicationException();
                }
            }
        }

        internal int NumberOfCodeBlocks {
            get {
                // Ceiling division by the maximum code block size, so 1016 convolutional bits need
                // (1016 + 503) / 504 = 3 blocks. Without coding, any nonzero input is one block.
                if (_Z != 0) {
                    return ((_CoderInBits + (_Z - 1)) / _Z);
                } else if (_CoderInBits == 0) {
                    return 0;
                } else {
                    return 1;
                }
            }
        }

        internal int NumberOfChannelCodingOutBits {
            get {
                switch (CodingType) {
                    case ChannelCodingTypeEnum.CONV:
                        // Convolutional output adds 8 bits per block before the rate is applied;
                        // turbo output adds 12 after it.
                        return (NumberOfCodeBlocks * (CodeBlockSize + 8) * _codingRate);
                    case ChannelCodingTypeEnum.TURBO:
                        return (NumberOfCodeBlocks * (CodeBlockSize * _codingRate + 12));
                    case ChannelCodingTypeEnum.NONE:
                        return (NumberOfCodeBlocks * CodeBlockSize);
                    default:
                        throw new System.ApplicationException();
                }
            }
        }

        internal int NumberOfTtiBits {
            get {
                // Rounds the coded bits up to a multiple of the frame count, so 805 bits over 2
                // frames become 806.
                return ((NumberOfChannelCodingOutBits + (this.TTI.nFrames - 1)) / this.TTI.nFrames) * this.TTI.nFrames;
            }
        }

        internal int NumberOfFrameBits {
            get {
                return NumberOfTtiBits / this.TTI.nFrames;
            }
        }
        private int _codingRate {
            get {
                switch (CodingRate) {
                    case ChannelCodingRateEnum.RATE1:
                        return 1;
                    case ChannelCodingRateEnum.RATE2:
                        return 2;
                    case ChannelCodingRateEnum.RATE3:
                        return 3;
                    default:
                        throw new System.ApplicationException();
                }
            }
        }

        internal int NumberOfFillerBits {
            get {
                // Padding caused by rounding block sizes up: 3 blocks of 339 for 1016 bits leave 1
                // filler bit.
                return NumberOfCodeBlocks * CodeBlockSize - _CoderInBits;
            }

        }
    #endregion
    }

}
