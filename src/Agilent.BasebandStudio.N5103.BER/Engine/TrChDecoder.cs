/*
 * Builds the receive chain for all transport channels on a DPDCH. The chain has a second
 * de-interleaver per physical channel, one physical-channel de-segmentation that joins them, a
 * demultiplexer that splits the result into one stream per transport channel, DeRateMatching, then
 * one TrchDecoderRFSegToCrc per channel and TTI period. Each Generate step reads the node array
 * made by the step before it, so GenerateCoderModel must run them in this order. DpdchSetting and
 * Scale must be set before Apply. ConnectSourceNode works only after Apply, and its n-th call
 * feeds the n-th de-interleaver.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
	internal class TrChDecoder : CoderCellSuperCell
	{   
		// output node of the last stage
		CoderNode[] m_CoderNode_TrchOut;
		CoderNode[] m_CoderNodeDeRmOut;
		CoderNode[] m_CoderNodeDeTrMuxOut;
		CoderNode[] m_CoderNodeDePhyChSegOut;
		CoderNode[] m_CoderNodeDeScndIlOut;
		DeSecondInterleaving[] m_deScndIl = null;

		int _scale = 256;
		DpdchSetting _dpdchSetting = null;

		internal TrChDecoder()
		{
			Name = "TrChDecoder";
		}
    
		internal int Scale
		{
			get{return _scale;}
			set{_scale = value;}
		}

		internal DpdchSetting DpdchSetting
		{
			set{ _dpdchSetting = value;}
			get{ return _dpdchSetting;}
		}

		internal void Apply()
		{
			GenerateInputCoderNode(_dpdchSetting.SlotFormat.Length);
			GenerateCoderModel();
		}

		private void GenerateCoderModel()
		{   
			GenerateScndDeIl();
			GeneratePhyChDeSeg();
			GenerateTrDeMux();
			GenerateDeRateMatching();
			GenerateTrchDecoder();

			GenerateOutputNode(m_CoderNode_TrchOut.Length);

			// connect output node
			for(int i=0; i<m_OutputNode.Length; i++)
			{
				m_OutputNode[i] = m_CoderNode_TrchOut[i];
			}
		}

		internal override void ConnectSourceNode(CoderNode CoderNode)
		{   
			m_inCoderNode[m_inCoderNodeNo] = CoderNode;

			m_deScndIl[m_inCoderNodeNo].ConnectSourceNode(m_inCoderNode[m_inCoderNodeNo]);
			m_inCoderNodeNo ++;
		}

		private void GenerateTrchDecoder()
		{
			int nTrChSegCntr = 0;
			TrchDecoderRFSegToCrc[][] trchDecoders = new TrchDecoderRFSegToCrc[_dpdchSetting.TrchSetting.Length][];
			for(int i=0; i<trchDecoders.Length; i++)
			{
				// One decoder is made per TTI period inside the longest TTI; for example, a MaxTTI
				// of 4 frames and a 2-frame channel give 2 decoders.
				trchDecoders[i] = new TrchDecoderRFSegToCrc[_dpdchSetting.MaxTTI.nFrames/_dpdchSetting.TrchSetting[i].TTI.nFrames];
				for(int j=0; j<trchDecoders[i].Length; j++)
				{
					trchDecoders[i][j] = new TrchDecoderRFSegToCrc(_dpdchSetting.TrchSetting[i], _scale);
					for(int k=0; k<trchDecoders[i][j].NumOfInPorts; k++)
					{
						// nTrChSegCntr walks the de-rate-matching ports in their
						// channel-then-frame order, and each decoder takes TTI.nFrames consecutive
						// ports.
						trchDecoders[i][j].ConnectSourceNode(m_CoderNodeDeRmOut[nTrChSegCntr++]);
					}
				}
			}

			int totalTrCh = 0;
			for(int i=0; i<trchDecoders.Length; i++)
			{
				for(int j=0; j<trchDecoders[i].Length; j++)
				{
					totalTrCh +=  trchDecoders[i][j].NumOfOutPorts;
				}
			}
			m_CoderNode_TrchOut = new CoderNode[totalTrCh];

			int coderNodeCntr= 0;
			for(int i=0; i<trchDecoders.Length; i++)
			{
				for(int j=0; j<trchDecoders[i].Length; j++)
				{
					for(int k = 0; k<trchDecoders[i][j].NumOfOutPorts; k++)
					{
						m_CoderNode_TrchOut[coderNodeCntr ++] = new CoderNode(trchDecoders[i][j], k);
					}
				}
			}
		}

		private void GenerateDeRateMatching()
		{
			int phyChBits = 0;
			for(int i=0; i<_dpdchSetting.SlotFormat.Length; i++)
			{
				// Sums N_Data * 15 over all slot formats to get the bit count of one physical
				// frame, which DeRateMatching uses for its rate-matching calculation.
				phyChBits += _dpdchSetting.SlotFormat[i].N_Data * 15;
			}

			DeRateMatching deRateMatchingDecoder = new DeRateMatching(_dpdchSetting.TrchSetting, phyChBits);
			for(int i=0; i<_dpdchSetting.TrchSetting.Length; i++)
			{
				deRateMatchingDecoder.ConnectSourceNode(m_CoderNodeDeTrMuxOut[i]);
			}
			m_CoderNodeDeRmOut = new CoderNode[deRateMatchingDecoder.NumOfOutPorts];
			for(int i=0; i<m_CoderNodeDeRmOut.Length; i++)
			{
				m_CoderNodeDeRmOut[i] = new CoderNode(deRateMatchingDecoder, i);
			}
		}

		private void GenerateTrDeMux()
		{
			// The demultiplexer reads a single joined stream, so any other port count throws
			// ApplicationException.
			if(m_CoderNodeDePhyChSegOut.Length != 1)
			{
				throw new System.ApplicationException();
			}

			RateMatchingCalculation rmCal = new RateMatchingCalculation(_dpdchSetting.TrchSetting, m_CoderNodeDePhyChSegOut[0].SizeOfOutBlock);

			int[] trChOutBits = new int[_dpdchSetting.N_TrCh];
			for(int i=0; i<trChOutBits.Length; i++)
			{
				// Each stream keeps its rate-matched length; for example, 300 frame bits with
				// deltaN -20 give 280 bits.
				trChOutBits[i] = _dpdchSetting.TrchSetting[i].NumberOfFrameBits + rmCal.deltaNij(i);
			}
			DataDeMux trDeMux = new DataDeMux(trChOutBits);
			trDeMux.ConnectSourceNode(m_CoderNodeDePhyChSegOut[0]);

			m_CoderNodeDeTrMuxOut = new CoderNode[trDeMux.NumOfOutPorts];
			for(int i=0; i<m_CoderNodeDeTrMuxOut.Length; i++)
			{
				m_CoderNodeDeTrMuxOut[i] = new CoderNode(trDeMux, i);
			}
		}

		private void GeneratePhyChDeSeg()
		{
			int[] phyChBits = new int[_dpdchSetting.N_PhCh];
			for(int i=0; i<phyChBits.Length; i++)
			{
				phyChBits[i] = _dpdchSetting.SlotFormat[i].N_Data * 15;
			}
			PhyChDeSegmentation phyChDeSeg= new PhyChDeSegmentation(phyChBits);
			for(int i=0; i<phyChDeSeg.NumOfInPorts; i++)
			{
				phyChDeSeg.ConnectSourceNode(m_CoderNodeDeScndIlOut[i]);
			}
			m_CoderNodeDePhyChSegOut = new CoderNode[phyChDeSeg.NumOfOutPorts];
			for(int i=0; i<m_CoderNodeDePhyChSegOut.Length; i++)
			{
				m_CoderNodeDePhyChSegOut[i] = new CoderNode(phyChDeSeg, i);
			}
		}

		private void GenerateScndDeIl()
		{   
			m_deScndIl = new DeSecondInterleaving[_dpdchSetting.N_PhCh];
			m_CoderNodeDeScndIlOut = new CoderNode[_dpdchSetting.N_PhCh];
			for(int i=0; i<m_deScndIl.Length; i++)
			{
				int nData = _dpdchSetting.SlotFormat[i].N_Data * 15;
				// Every physical channel uses a permutation length of 30 over its N_Data * 15
				// bits.
				m_deScndIl[i] = new DeSecondInterleaving(30, nData);
				m_CoderNodeDeScndIlOut[i] = new CoderNode(m_deScndIl[i]);
			}
		}
	}
}
