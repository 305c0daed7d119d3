/*
 * Decodes one TTI of a single transport channel, from its per-frame rate-matched blocks to
 * CRC-checked transport blocks. The constructor wires a fixed chain: join the frames, first
 * de-interleave, cut to length by radio frame de-equalisation, channel decode, code-block
 * de-segment, split into NumberOfBlocks blocks of BlockSize + CrcLength bits, and pass each block
 * through its own CrcCheck. Inputs go to the joining stage and outputs are the CrcCheck nodes. So
 * there are TTI.nFrames inputs and one output per transport block, each holding the block's data
 * followed by its pass flag.
 */
namespace Agilent.BasebandStudio.N5103.BER.Engine
{
	internal class TrchDecoderRFSegToCrc : CoderCellSuperCell
	{
		CoderCell _inCoder = null;

		internal TrchDecoderRFSegToCrc(TrChSetting trchParam, int scale) : base(trchParam.TTI.nFrames)
		{
			generateDecoder(trchParam, scale);
		}
		
		private void generateDecoder(TrChSetting trchParam, int scale)
		{
			// For example, a 2-frame TTI with 300 frame bits is joined into one 600-bit block for
			// the first de-interleaver.
			int[] nInputBits = new int[trchParam.TTI.nFrames];
			for(int i=0; i<nInputBits.Length; i++)
			{
				nInputBits[i] = trchParam.NumberOfFrameBits;
			}
			DataMux rateMatchingSeg = new DataMux(nInputBits); // output 1 Port

			CoderNode rateMatchingSegOut_1 = new CoderNode(rateMatchingSeg);

			FirstDeInterleaving firstDeInterleaver = new FirstDeInterleaving(rateMatchingSegOut_1.SizeOfOutBlock, trchParam.TTI);
			firstDeInterleaver.ConnectSourceNode(rateMatchingSegOut_1);

			CoderNode firstDeIl_Out_1 = new CoderNode(firstDeInterleaver);

			RadioFrameDeEqualisation radioFrameDeEqualisation = new RadioFrameDeEqualisation(trchParam.NumberOfChannelCodingOutBits);
			radioFrameDeEqualisation.ConnectSourceNode(firstDeIl_Out_1);

			CoderNode radioFrameDeEquOut_1 = new CoderNode(radioFrameDeEqualisation);

			ChannelDecoding channelDecoder = new ChannelDecoding(trchParam.NumberOfChannelCodingOutBits,
				trchParam.CodeBlockSize,
				trchParam.NumberOfCodeBlocks,
				trchParam.CodingType,
				trchParam.CodingRate,
				scale);
			channelDecoder.ConnectSourceNode(radioFrameDeEquOut_1);

			CoderNode[] channelDecOut_n = new CoderNode[channelDecoder.NumOfOutPorts];
			for(int i = 0; i<channelDecOut_n.Length; i++)
			{
				channelDecOut_n[i] = new CoderNode(channelDecoder, i);
			}
			
			CodeBlockDeSeg codeBlkDeSeg = new CodeBlockDeSeg(trchParam);
			// Each code block from the channel decoder goes to its own de-segmentation port.
			for(int i=0; i<codeBlkDeSeg.NumOfInPorts; i++)
			{
				codeBlkDeSeg.ConnectSourceNode(channelDecOut_n[i]);
			}

			CoderNode codeBlkDeSegOut_1 = new CoderNode(codeBlkDeSeg);

			DeConcOfTrBlks deConcOfTrBlks = new DeConcOfTrBlks(trchParam.BlockSize + trchParam.CrcLength, trchParam.NumberOfBlocks);
			deConcOfTrBlks.ConnectSourceNode(codeBlkDeSegOut_1);

			CoderNode[] deConcOfTrBlkOut_n = new CoderNode[deConcOfTrBlks.NumOfOutPorts];
			for(int i=0; i<deConcOfTrBlkOut_n.Length; i++)
			{
				deConcOfTrBlkOut_n[i] = new CoderNode(deConcOfTrBlks, i);
			}

			CrcCheck[] crcCheker = new CrcCheck[deConcOfTrBlkOut_n.Length];
			CoderNode[] crcCheckerOut_n = new CoderNode[deConcOfTrBlkOut_n.Length];
			for(int i = 0; i<crcCheker.Length; i++)
			{
				crcCheker[i] = new CrcCheck(trchParam.CRCSize, trchParam.BlockSize);
				crcCheker[i].ConnectSourceNode(deConcOfTrBlkOut_n[i]);
				crcCheckerOut_n[i] = new CoderNode(crcCheker[i]);
			}

			_inCoder = rateMatchingSeg;
			GenerateOutputNode(crcCheckerOut_n.Length);
			// The array made by GenerateOutputNode is replaced by the CrcCheck nodes, which become
			// the outputs.
			m_OutputNode = crcCheckerOut_n;
		}

		internal override void ConnectSourceNode(CoderNode CoderNode)
		{   
			_inCoder.ConnectSourceNode(CoderNode);
			m_inCoderNode[m_inCoderNodeNo ++] = CoderNode;
		}
	}
}
