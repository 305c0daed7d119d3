/*
 * Keeps only the first nOutputBits of each input block and drops the rest, so the input must be at
 * least that long.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
	internal class RadioFrameDeEqualisation:CoderCellBlockCoder
	{
		internal RadioFrameDeEqualisation(int nOutputBits):base(1)
		{
			GenerateOutputBuffer(nOutputBits);
		}

		protected override void doCoding()
		{
			object[] NBits = m_inCoderNode[0].GetBlockData();
			System.Array.Copy(NBits, 0, m_OutputBuffer[0], 0, m_OutputBuffer[0].Length);
		}
	}
}
