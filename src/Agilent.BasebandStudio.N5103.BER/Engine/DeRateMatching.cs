/*
 * Undoes rate matching for all transport channels together. The constructor creates one output
 * port per transport channel per frame of the longest TTI. It also builds one inner
 * de-rate-matching cell per frame of each channel's own TTI, each fed through its own CoderNode.
 * doCoding takes a copy of every input port's block. Then, for each channel, it repeats that
 * channel's TTI cycle until the longest TTI is filled, plugs each frame into the matching inner
 * cell and copies that cell's output into the next output port.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
	internal class DeRateMatching:CoderCellBlockCoder
	{
		TrChSetting[] _trchParam = null;
		CoderCell[][] m_rmModule = null;
		CoderNode[][] m_nodeRmOut = null;
		int _MaxTTI = 1;

		internal DeRateMatching(TrChSetting[] trchParam, int nPhyFrameBits):base(trchParam.Length)
		{
			int trchCount = trchParam.Length;

			_trchParam = new TrChSetting[trchCount];
			System.Array.Copy(trchParam, 0, _trchParam, 0, trchCount);

			for(int i=0; i<trchCount; i++)
			{
				if(trchParam[i].TTI.nFrames > _MaxTTI)
				{
					_MaxTTI = trchParam[i].TTI.nFrames;
				}
			}

			// Ports are ordered by channel, then by frame; two channels with _MaxTTI 4 give 8
			// ports, each NumberOfFrameBits long.
			int[] outputBits = new int[trchCount *_MaxTTI];
			int item = 0;
			for (int i=0; i<trchCount; i++)
			{
				for(int j = 0; j<_MaxTTI; j++)
				{
					outputBits[item++] = trchParam[i].NumberOfFrameBits;
				}
			}
			
			GenerateOutputBuffer(outputBits);
			GenerateDeRateMatchingModel(trchParam, nPhyFrameBits);
		}

		private void GenerateDeRateMatchingModel(TrChSetting[] trchParam, int nPhyFrameBits)
		{
			RateMatchingCalculation rmCal = new RateMatchingCalculation(trchParam, nPhyFrameBits);
			m_rmModule = new CoderCell[trchParam.Length][];
			for(int i = 0; i<trchParam.Length; i++)
			{
				int Nij = trchParam[i].NumberOfFrameBits;
				int tti = trchParam[i].TTI.nFrames;
				int deltaN = rmCal.deltaNij(i);
				// A channel with no frame bits gets NoCoding cells; otherwise, a negative deltaN
				// on a turbo-coded channel selects the turbo variant.
				if(Nij != 0)
				{
					if((deltaN<0)&&(trchParam[i].CodingType == ChannelCodingTypeEnum.TURBO))
					{
						m_rmModule[i] = new DeRateMatchingTurbo[tti];
						for(int f = 0; f<tti; f++)
						{
							m_rmModule[i][f] = new DeRateMatchingTurbo(trchParam[i].NumberOfFrameBits, deltaN, trchParam[i].TTI, f);
						}
					}
					else
					{
						m_rmModule[i] = new DeRateMatchingNoTurbo[tti];
						for(int f = 0; f<tti; f++)
						{
							m_rmModule[i][f] = new DeRateMatchingNoTurbo(trchParam[i].NumberOfFrameBits, deltaN, trchParam[i].TTI, f);
						}
					}
				}
				else
				{
					m_rmModule[i] = new NoCoding[tti];
					for(int f = 0; f<tti; f++)
					{
						m_rmModule[i][f] = new NoCoding(trchParam[i].NumberOfFrameBits);
					}
				}
			}

			m_nodeRmOut = new CoderNode[m_rmModule.Length][];
			for (int i = 0; i<m_nodeRmOut.Length; i++)
			{
				m_nodeRmOut[i] = new CoderNode[m_rmModule[i].Length];
				for(int j = 0; j<m_nodeRmOut[i].Length; j++)
				{
					// These nodes start empty and get their source coder later, in doCoding, once
					// for each frame.
					m_nodeRmOut[i][j] = new CoderNode();
					m_rmModule[i][j].ConnectSourceNode(m_nodeRmOut[i][j]);
				}
			}
		}

		protected override void doCoding()
		{   
			object[][][] NBits = new object[_MaxTTI][][];
			for(int i=0; i<NBits.Length; i++)
			{
				NBits[i] = new object[NumOfInPorts][];
				for(int j=0; j<NBits[i].Length; j++)
				{
					NBits[i][j] = new object[m_inCoderNode[j].SizeOfOutBlock];
					System.Array.Copy(m_inCoderNode[j].GetBlockData(), 0, NBits[i][j], 0, NBits[i][j].Length);
				}
			}

			int outIndex = 0;
			for(int i=0; i<_trchParam.Length; i++)
			{
				for(int j=0; j<_MaxTTI / _trchParam[i].TTI.nFrames; j++)
				{
					for(int k=0; k<_trchParam[i].TTI.nFrames; k++)
					{
						// For example, with TTI 2 and _MaxTTI 4, j runs 0..1 and k runs 0..1, so
						// index takes 0, 1, 2, 3 while inner cells k = 0 and 1 are each used
						// twice.
						int index = k + j *_trchParam[i].TTI.nFrames;
						BlockDataGen bdSrc = new BlockDataGen(NBits[index][i]);
						bdSrc.BlockSize = NBits[index][i].Length;
						m_nodeRmOut[i][k].ConnectSourceCoder(bdSrc);
						System.Array.Copy(m_rmModule[i][k].GetBlockData(0), 0, m_OutputBuffer[outIndex], 0, m_OutputBuffer[outIndex].Length);
						outIndex ++;
					}
				}
			}
		}
	}
}
