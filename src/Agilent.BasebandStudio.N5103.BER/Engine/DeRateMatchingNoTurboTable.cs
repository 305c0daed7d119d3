namespace Agilent.BasebandStudio.N5103.BER.Engine
{
	internal partial class DeRateMatchingNoTurbo
	{
		/// <summary>
		/// Counts how many times each bit of the frame was sent (0 when punctured),
		/// by running the transmit side's rate matching on the bit indices.
		/// </summary>
		private void GenerateRateMatchingTable(int Nij, int deltaN, TTI tti, int frameNo)
		{
			// Each item carries its own position, so the rate matcher's output tells which input
			// bits survived and how often.
			object[] indices = new object[Nij];
			for(int i=0; i<Nij; i++)
			{
				indices[i] = i;
			}
			BlockDataGen bdSrc = new BlockDataGen(indices);
			bdSrc.BlockSize = Nij;

			RateMatchingNoTurbo rm = new RateMatchingNoTurbo(Nij, deltaN, tti, frameNo);
			rm.ConnectSourceNode(new CoderNode(bdSrc));

			_repetition = new int[Nij];
			// An index absent from output port 0 keeps a count of 0.
			foreach(object index in rm.GetBlockData(0))
			{
				_repetition[(int)index]++;
			}
		}
	}
}
