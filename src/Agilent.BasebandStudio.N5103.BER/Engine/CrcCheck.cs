/*
 * Splits each input block into _blockSize data bits and _crcSize trailing CRC bits, passes the
 * data bits on, and appends one flag: 0 when CrcCalc matches the received CRC, 1 when it does not.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
	internal class CrcCheck : CrcAttach
	{
		internal CrcCheck(CRCSizeEnum crcSize, int blockSize) : base(crcSize, blockSize)
		{
			setCodingParams(blockSize, crcSize);
			GenerateOutputBuffer(_blockSize + 1);
		}

		protected override void doCoding()
		{
			object[] NBits = m_inCoderNode[0].GetBlockData();
			int receivedCrc = 0;
			for(int i=0; i<_crcSize; i++)
			{
				// Bit i of the CRC field becomes bit i of receivedCrc, so the first CRC bit
				// received is the least significant.
				receivedCrc |= (int)NBits[_blockSize + i] << i;
			}
			System.Array.Copy(NBits, 0, m_OutputBuffer[0], 0, _blockSize);
			m_OutputBuffer[0][_blockSize] = (CrcCalc(NBits) == receivedCrc) ? 0 : 1;
		}
	}
}
