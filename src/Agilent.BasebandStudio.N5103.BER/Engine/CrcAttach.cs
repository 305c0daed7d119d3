using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Coder which appends CRC bits
    /// In accordance with 3GPP TS25.212 subsection 4.2.1
    /// </summary>
    class CrcAttach : CoderCellBlockCoder
    {
        protected int _crcSize; //! \brief CRC size in bits.
        protected int _blockSize; //! \brief block size in bits.
        protected int _crcShift;  //! \brief shift amount which brings the top bit of the register to bit 0.
        /*! CRC calculation has LFSR calculation feature.
            _crcShift specifies which part of the bit stream 
            should be tapped at CRC calculation. */
        protected int _crcTaps;
        /*! CRC calculation has LFSR calculation feature.
            _crcTaps specifies feed-back taps of LFSR. */
        protected int _crcMask;
        /*! CRC calculation has LFSR calculation feature.
            There is no need to use upper bits which are dropped out of the register.
            _crcMask helps to reduce burden to drop upper bits by the masking. */


        /// <summary>
        /// Construct a CrcAttach instance.
        /// CrcAttach performs CRC appending specified by 3GPP TS25.212 subsection 4.2.1.
        /// </summary>
        /// <param name="crcSize">Size of CRC in bits.</param>
        /// <param name="blockSize">Size of input block.</param>
        internal CrcAttach
        (
            CRCSizeEnum crcSize,
            int blockSize
        )
            : base(1)
        {
            this.Name = "CrcAttach";
            setCodingParams(blockSize, crcSize);
            // The output is the data followed by the CRC. For CRC_0 the output length equals the
            // block size.
            GenerateOutputBuffer(_crcSize + _blockSize);
        }

        /*! A utility function to set up CRC coding parameters. */
        /// <summary>
        /// Set up CRC coding parameters.
        /// </summary>
        /// <param name="blockSize">Size of input block.</param>
        /// <param name="crcSize">Size of CRC in bits.</param>
        protected void setCodingParams(int blockSize, CRCSizeEnum crcSize)
        {
            _blockSize = blockSize;

            // Any value not listed falls through to the 24-bit CRC.
            switch (crcSize)
            {
                case CRCSizeEnum.CRC_0:
                    _crcSize = 0;
                    _crcShift = 0;
                    _crcTaps = 0;
                    _crcMask = 0;
                    break;

                case CRCSizeEnum.CRC_8:
                    _crcSize = 8;
                    // _crcShift selects the register's top bit, which is the only bit fed back.
                    // Bits shifted above it are never read again.
                    _crcShift = _crcSize - 1; // 7
                    _crcTaps = 0x009B; // Taps are, 7, 3, 2, 1, and 0.
                    _crcMask = 0x00FF;
                    break;

                case CRCSizeEnum.CRC_12:
                    _crcSize = 12;
                    _crcShift = _crcSize - 1; // 11
                    _crcTaps = 0x080F; // Taps are, 11, 3, 2, 1, and 0.
                    _crcMask = 0x0FFF;
                    break;

                case CRCSizeEnum.CRC_16:
                    _crcSize = 16;
                    _crcShift = _crcSize - 1; // 15
                    _crcTaps = 0x1021; // Taps are, 15, 12, 5, and 0.
                    _crcMask = 0xFFFF;
                    break;

                case CRCSizeEnum.CRC_24:
                default:
                    _crcSize = 24;
                    _crcShift = _crcSize - 1; // 23
                    _crcTaps = 0x00800063; // Taps are, 23, 6, 5, 1, and 0.
                    _crcMask = 0x00FFFFFF;
                    break;
            }
        }

        /// <summary>
        /// Calculate CRC value for the input stream.
        /// </summary>
        /// <param name="dat">Input data stream for calculation.</param>
        /// <returns>CRC value.</returns>
        protected int CrcCalc(object[] dat)
        {
            int lfsr = 0;
            // Only the first _blockSize entries are used, so dat must hold at least that many.
            for (int i = 0; i < _blockSize; i++)
            {
                // Each entry must be a boxed int of 0 or 1; the cast throws InvalidCastException
                // for any other boxed type.
                int feed = (int)(dat[i]) ^ ((lfsr >> _crcShift) & 0x01);
                lfsr <<= 1;
                if (feed == 1)
                {
                    lfsr ^= _crcTaps;
                }
            }
            // The mask drops the bits that accumulated above the CRC width. For CRC_0, taps and
            // mask are both zero, so the result is 0.
            lfsr &= _crcMask;
            return lfsr;
        }

        /// <summary>
        /// Do CRC appending as specified by 3GPP TS25.212 subsection 4.2.1.
        /// </summary>
        protected override void doCoding()
        {
            object[] indat = m_inCoderNode[0].GetBlockData(); // Input data stream

            // Copy indat into _OutputBuffer
            Array.Copy(indat, 0, m_OutputBuffer[0], 0, indat.Length);

            // The CRC is written starting at _blockSize, so the data must occupy positions 0 to
            // _blockSize - 1.
            int crc = CrcCalc(indat);

            // The CRC is stored least significant bit first. For example, an 8-bit value of 0x01
            // is appended as 1 followed by seven 0s.
            for (int i = 0; i < _crcSize; i++)
            {
                m_OutputBuffer[0][_blockSize + i] = crc & 0x01;
                crc >>= 1;
            }
        }
    }
}
