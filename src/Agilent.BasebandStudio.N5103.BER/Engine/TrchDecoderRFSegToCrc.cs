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

			ChannelDecoding channelEncoder = new ChannelDecoding(trchParam.NumberOfChannelCodingOutBits,
				trchParam.CodeBlockSize,
				trchParam.NumberOfCodeBlocks,
				trchParam.CodingType,
				trchParam.CodingRate,
				scale);
			channelEncoder.ConnectSourceNode(radioFrameDeEquOut_1);

			CoderNode[] channelDecOut_n = new CoderNode[channelEncoder.NumOfOutPorts];
			for(int i = 0; i<channelDecOut_n.Length; i++)
			{
				channelDecOut_n[i] = new CoderNode(channelEncoder, i);
			}
			
			CodeBlockDeSeg codeBlkSeg = new CodeBlockDeSeg(trchParam);
			for(int i=0; i<codeBlkSeg.NumOfInPorts; i++)
			{
				codeBlkSeg.ConnectSourceNode(channelDecOut_n[i]);
			}

			CoderNode codeBlkSegOut_1 = new CoderNode(codeBlkSeg);

			DeConcOfTrBlks concOfTrBlks = new DeConcOfTrBlks(trchParam.BlockSize + trchParam.CrcLength, trchParam.NumberOfBlocks);
			concOfTrBlks.ConnectSourceNode(codeBlkSegOut_1);

			CoderNode[] concOfTrBlkOut_n = new CoderNode[concOfTrBlks.NumOfOutPorts];
			for(int i=0; i<concOfTrBlkOut_n.Length; i++)
			{
				concOfTrBlkOut_n[i] = new CoderNode(concOfTrBlks, i);
			}

			CrcCheck[] crcCheker = new CrcCheck[concOfTrBlkOut_n.Length];
			CoderNode[] crcCheckerOut_n = new CoderNode[concOfTrBlkOut_n.Length];
			for(int i = 0; i<crcCheker.Length; i++)
			{
				crcCheker[i] = new CrcCheck(trchParam.CRCSize, trchParam.BlockSize);
				crcCheker[i].ConnectSourceNode(concOfTrBlkOut_n[i]);
				crcCheckerOut_n[i] = new CoderNode(crcCheker[i]);
			}

			_inCoder = rateMatchingSeg;
			GenerateOutputNode(crcCheckerOut_n.Length);
			m_OutputNode = crcCheckerOut_n;
		}

		internal override void ConnectSourceNode(CoderNode CoderNode)
		{   
			_inCoder.ConnectSourceNode(CoderNode);
			m_inCoderNode[m_inCoderNodeNo ++] = CoderNode;
		}
	}
}
