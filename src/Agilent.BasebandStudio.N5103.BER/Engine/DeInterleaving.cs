/*
 * Undoes the two interleaving stages by reading the input through the base class's column table.
 * Each output bit is taken from a table entry plus a row offset, and the offset grows by one after
 * every full pass through the table.
 */
namespace Agilent.BasebandStudio.N5103.BER.Engine
{
	internal class FirstDeInterleaving: FirstInterleaving
	{
		internal FirstDeInterleaving(int nInputBits, TTI tti):base(nInputBits, tti)
		{
			Name = "1stDeInterleaving";
		}
		
		protected override void doCoding()
		{
			object[] NBits = m_inCoderNode[0].GetBlockData();
			int item = 0;
			int rowIndex = 0;
			for(int i=0; i<NBits.Length; i++)
			{
				// For example, a table {0, 4} reads inputs 0, 4, 1, 5, 2, 6 and so on.
				int pos = _il[item++] + rowIndex;
				m_OutputBuffer[0][i] = NBits[pos];
                if (item == _il.Length)
				{
					item = 0;
					rowIndex++;
				}
			}
		}
	}

	internal class DeSecondInterleaving: SecondInterleaving
	{
		internal DeSecondInterleaving(int permuteLength, int dataSize):base(permuteLength, dataSize)
		{
			Name = "DeSecondInterleaving";
		}

		protected override void doCoding()
		{
			object[] NBits = m_inCoderNode[0].GetBlockData();
			int item = 0;
			int rowIndex = 0;
			// The loop runs over the output length, so the input must cover every position that
			// the table and the row offset reach.
			for(int i=0; i<m_OutputBuffer[0].Length; i++)
			{
				int pos = _permutationTable[item++] + rowIndex;
				if(item == _permutationTable.Length)
				{
					item = 0;
					rowIndex ++;
				}
				m_OutputBuffer[0][i] = NBits[pos];
			}
		}
	}
}
