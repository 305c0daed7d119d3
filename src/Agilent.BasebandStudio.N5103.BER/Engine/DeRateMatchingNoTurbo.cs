/*
 * RateMatchingNoRm forwards each call to the input node with the same number, unchanged.
 * DeRateMatchingNoTurbo shrinks a repeated block back to Nij values by averaging the repeated
 * copies of each value, using the per-output repeat counts in _repetition.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
	internal class RateMatchingNoRm: CoderCell
	{
		internal RateMatchingNoRm():base(1)
		{
			Name = "RateMatchingNoRm";
		}

		internal override object[] GetBlockData(int OutPortNo)
		{
			return m_inCoderNode[OutPortNo].GetBlockData();
		}

        internal override object GetData(int OutPortNo)
		{
			return m_inCoderNode[OutPortNo].GetData();
		}

		internal override int SizeOfBlockData(int OutPortNo)
		{
			return m_inCoderNode[OutPortNo].SizeOfOutBlock;
		}
	}

	internal partial class DeRateMatchingNoTurbo : CoderCellBlockCoder
	{
		int[] _repetition;
		internal DeRateMatchingNoTurbo(int Nij, int deltaN, TTI tti, int frameNo) : base(1)
		{
			Name = "DeRateMatchingNoTurbo";
			GenerateOutputBuffer(Nij);
			GenerateRateMatchingTable(Nij, deltaN, tti, frameNo);
		}

		protected override void doCoding()
		{
			object[] NBits = m_inCoderNode[0].GetBlockData();
			int item = 0;
			for(int i=0; i<m_OutputBuffer[0].Length; i++)
			{
				int sum = 0;
				// Each term is divided before the sum, so a repeat count of 2 with inputs 5 and 6
				// gives 2 + 3 = 5; a count of 0 gives 0 and consumes no input.
				for(int ri=0; ri<_repetition[i]; ri++)
				{
					sum += ((int)NBits[item++]) / _repetition[i];
				}
				m_OutputBuffer[0][i] = sum;
			}
		}
	}

	internal class DeRateMatchingTurbo : CoderCellBlockCoder
	{
		internal DeRateMatchingTurbo(int Nij, int deltaN, TTI tti, int frameNo) : base(1)
		{
			throw new System.ApplicationException();
		}

		protected override void doCoding()
		{
			throw new System.ApplicationException();
		}
	}
}
