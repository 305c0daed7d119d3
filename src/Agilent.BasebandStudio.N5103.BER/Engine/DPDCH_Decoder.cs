/*
 * Puts a TrChDecoder behind an interface with one input per physical channel, and can place a
 * SymbolMapper in front of each physical channel. DpdchSetting, Scale and InputTypeIsBit must be
 * set before Apply, because Apply reads all three when it builds the decoder. ConnectSourceNode
 * may be called only after Apply, once per physical channel and in order. The outputs are the
 * TrChDecoder's own output ports, passed through unchanged.
 */
namespace Agilent.BasebandStudio.N5103.BER.Engine
{
	internal class DPDCH_Decoder : CoderCellSuperCell
	{
		const int MaxTrCHs = 8;
		private SymbolMapper[] m_SymbolMapper;
		private TrChDecoder m_DataDecoder;
		/// <summary>
		/// When true, Apply builds one SymbolMapper per slot format and ConnectSourceNode feeds
		/// those mappers; when false, sources go straight to the decoder.
		/// </summary>
		internal bool InputTypeIsBit = true;

		private CoderNode[] m_CoderNode_DataDecoderOut;

		private int m_totalNumOfPhyCh;
		private DpdchSetting _dpdchSetting = null;

		private int m_scale = 256;

		internal DPDCH_Decoder()
		{
			Name = "DPDCH_Decoder";
		}

		internal void Apply()
		{
			SetupPhysicalChannel();
			GenerateInputCoderNode(m_totalNumOfPhyCh);

			SetupDecoder();

			GenerateOutputNode(m_DataDecoder.NumOfOutPorts);
			for(int i=0; i<m_OutputNode.Length; i++)
			{
				m_OutputNode[i] = m_CoderNode_DataDecoderOut[i];
			}
		}

		internal override void ConnectSourceNode(CoderNode CoderNode)
		{   
			// m_inCoderNodeNo counts the calls, so the n-th source goes to the n-th mapper; the
			// number of calls must not exceed the number of slot formats.
			if(InputTypeIsBit)
			{
				m_SymbolMapper[m_inCoderNodeNo].ConnectSourceNode(CoderNode);
			}
			else
			{
				m_DataDecoder.ConnectSourceNode(CoderNode);
			}
			m_inCoderNode[m_inCoderNodeNo] = CoderNode;
			m_inCoderNodeNo ++;
		}

		internal DpdchSetting DpdchSetting
		{
			set{ _dpdchSetting = value;}
			get{ return _dpdchSetting;}
		}

		private void SetupPhysicalChannel()
		{
			m_totalNumOfPhyCh =  _dpdchSetting.SlotFormat.Length;
		}
	
		internal int Scale
		{
			get{return m_scale;}
			set{m_scale = value;}
		}

		internal int SymbolPerFrame
		{
			get
			{
				int nResult = 0;
				for(int i=0; i<_dpdchSetting.SlotFormat.Length; i++)
				{
					// Each slot format adds N_Data * 15 symbols; for example, N_Data values of 40
					// and 80 give 600 + 1200 = 1800.
					nResult += _dpdchSetting.SlotFormat[i].N_Data * 15;
				}
				return nResult;
			}
		}

		private void SetupDecoder()
		{
			m_DataDecoder = new TrChDecoder();
			m_DataDecoder.DpdchSetting = _dpdchSetting;
			m_DataDecoder.Scale = m_scale;
			m_DataDecoder.Apply();

			if(InputTypeIsBit)
			{
				m_SymbolMapper = new SymbolMapper[_dpdchSetting.SlotFormat.Length];
				CoderNode[] symbolMappers = new CoderNode[_dpdchSetting.SlotFormat.Length];
				for (int i = 0; i<m_SymbolMapper.Length; i++)
				{
					m_SymbolMapper[i] = new SymbolMapper(_dpdchSetting.SlotFormat[i].N_Data*15);
					symbolMappers[i] = new CoderNode(m_SymbolMapper[i]);
					m_DataDecoder.ConnectSourceNode(symbolMappers[i]);
				}
			}

			m_CoderNode_DataDecoderOut = new CoderNode[m_DataDecoder.NumOfOutPorts];
			for(int i=0; i<m_CoderNode_DataDecoderOut.Length; i++)
			{
				m_CoderNode_DataDecoderOut[i] = new CoderNode(m_DataDecoder, i);
			}
		}
	}
}
