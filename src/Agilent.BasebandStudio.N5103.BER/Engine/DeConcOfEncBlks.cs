/*
 * Reuses DataSeg behaviour under its own name, passing the size and block count straight through.
 */
namespace Agilent.BasebandStudio.N5103.BER.Engine
{
	internal class DeConcOfEncBlks : DataSeg
	{
		internal DeConcOfEncBlks(int nOutputBits, int nBlocks):base(nOutputBits, nBlocks)
		{   
			Name = "De-ConcatenationOfEncodedBlocks";
		}
	}
}
