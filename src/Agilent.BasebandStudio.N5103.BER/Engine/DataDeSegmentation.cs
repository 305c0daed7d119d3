/*
 * Reverses the segmentation stages on the receive side. CodeBlockDeSeg joins the decoded code
 * blocks and drops the filler bits at the front of the first block. The other classes reuse
 * DataSeg or DataMux behaviour unchanged, under their own names.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
	internal class CodeBlockDeSeg : CoderCellBlockCoder
	{   
		int _Yi;
		internal CodeBlockDeSeg(TrChSetting trchParam): base(trchParam.NumberOfCodeBlocks)
		{
			_Yi = trchParam.NumberOfFillerBits;
			GenerateOutputBuffer(trchParam.NumberOfCodeBlocks * trchParam.CodeBlockSize);
			Name = "CodeBlockDeSegmentation";
		}

		protected override void doCoding()
		{
			int byteCounter = 0;
			object[] NBits = m_inCoderNode[0].GetBlockData();
			// Only the first block carries the _Yi filler bits; for example, two 100-bit blocks
			// with 4 filler bits give 96 + 100 = 196 bits.
			System.Array.Copy(NBits, _Yi, m_OutputBuffer[0], byteCounter, NBits.Length - _Yi);
			byteCounter += NBits.Length - _Yi;

			// The remaining ports are copied whole, in port order, each one directly after the
			// last.
			for(int i = 1; i<NumOfInPorts; i++)
			{
				NBits = m_inCoderNode[i].GetBlockData();
				System.Array.Copy(NBits, 0, m_OutputBuffer[0], byteCounter, NBits.Length);
				byteCounter += NBits.Length;
			}
		}
	}

	internal class DataDeMux : DataSeg
	{
		internal DataDeMux(int[] nOutputBits):base(nOutputBits)
		{
            Name = "DataDeMux";
		}
	}

	/// <summary>
	/// DataDeSeg simulates the Data De-Segmentation 
	/// Run-time behavior.
	/// </summary>
	internal class DataDeSeg:DataMux
	{
		internal DataDeSeg(int[] nInputBits):base(nInputBits)
		{   
			Name = "DataDeSeg";
		}

		internal DataDeSeg(int nInputBits, int nPorts):base(nInputBits, nPorts)
		{
			Name = "DataDeSeg";
		}
	}

	internal class DeConcOfTrBlks : DataSeg
	{   
		internal DeConcOfTrBlks(int nInputBits, int nBlocks):base(nInputBits,nBlocks)
		{   
			Name = "DeConcOfTrBlks";
		}
	}

	internal class PhyChDeSegmentation : DataDeSeg
	{   
		internal PhyChDeSegmentation(int[] phyBits):base(phyBits)
		{   
			Name = "PhysicalChannelDeSegmentation";
		}
	}
}
