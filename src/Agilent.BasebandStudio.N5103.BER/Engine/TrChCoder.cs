/*
 * Builds the transmit coding chain for all transport channels of a DpdchSetting and exposes one
 * output node per physical channel. The caller sets DpdchSetting, calls Apply, then calls
 * ConnectSourceNode once per transport channel in order. Apply creates the input slots and builds
 * the stages in a fixed order: per-channel CRC-to-frame-segmentation cells, then rate matching
 * over all their outputs, then transport channel multiplexing, physical channel segmentation,
 * second interleaving and physical channel mapping. Each stage is wired to nodes created by the
 * one before, so the order cannot change.
 */
namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// DpdchSetting からトランスポートチャネルの符号化から
    /// 物理チャネルマッピングまでの Coder を構築するクラス。
    /// </summary>
    internal class TrChCoder : CoderCellSuperCell
    {
        // 階層 2
        private TrchCoderCrcToRFSeg[] m_TrchCoderCrcToRFSeg;

        // 階層 1
        private CoderNode[] m_CoderNode_TrchOut;
        private CoderNode[] m_CoderNodeRmOut;
        private CoderNode m_CoderNodeTrMuxOut;
        private CoderNode[] m_CoderNodePhyChSegOut;
        private CoderNode[] m_CoderNodeScndIlOut;
        private CoderNode[] m_CoderNodePhyChMapOut;
    #region Properties
        private DpdchSetting _dpdchSetting = null;
        internal DpdchSetting DpdchSetting
        {
            get
            {
                return _dpdchSetting;
            }
            set
            {
                _dpdchSetting = value;
            }
        }
    #endregion

    #region Constructors
    #endregion 

    #region Methods
        /// <summary>
        /// Compose Tx Dpdch Coder
        /// </summary>
        internal TrChCoder()
        {
            Name = "TrChCoder";
        }

        internal override void ConnectSourceNode(CoderNode CoderNode)
        {
            // The k-th call feeds the k-th transport channel's cell. Calls must therefore follow
            // transport channel order and come after Apply, which creates these cells.
            m_TrchCoderCrcToRFSeg[m_inCoderNodeNo].ConnectSourceNode(CoderNode);
            m_inCoderNode[m_inCoderNodeNo++] = CoderNode;
        }

        internal void Apply()
        {
            GenerateInputCoderNode(_dpdchSetting.N_TrCh);
            GenerateCoderModel();
        }

        // CRC付加 - 無線フレーム等分割
        private void GenerateTrchCoderCrcToRFSeg()
        {
            m_TrchCoderCrcToRFSeg = new TrchCoderCrcToRFSeg[_dpdchSetting.N_TrCh];
            for (int i = 0; i < _dpdchSetting.N_TrCh; i++){
                m_TrchCoderCrcToRFSeg[i] = new TrchCoderCrcToRFSeg(_dpdchSetting.TrchSetting[i]);
            }

            // All output ports of all channel cells are flattened, in channel order, into one node
            // list. A cell with three ports takes three consecutive entries.
            int NumOfOutPorts = 0;
            for(int i = 0; i < m_TrchCoderCrcToRFSeg.Length; i++){
                NumOfOutPorts += m_TrchCoderCrcToRFSeg[i].NumOfOutPorts;
            }

            m_CoderNode_TrchOut = new CoderNode[NumOfOutPorts];

            int num = 0;
            for(int i = 0; i < m_TrchCoderCrcToRFSeg.Length; i++){
                for(int j = 0; j < m_TrchCoderCrcToRFSeg[i].NumOfOutPorts; j++){
                    m_CoderNode_TrchOut[num++] = new CoderNode(m_TrchCoderCrcToRFSeg[i], j);
                }
            }
        }

        // レートマッチング
        private void GenerateRateMatching() {
            // 有効なビットの数（TFCIを除く）を求める
            int N_DataBits = 0;
            for (int i = 0; i < _dpdchSetting.N_PhCh; i++) {
                N_DataBits += (_dpdchSetting.SlotFormat[i].N_Data * 15);
            }

            RateMatching rateMatching;

            // N_DataBits is the sum of N_Data * 15 over the physical channels. Slot format values
            // 2 and 3 give 600 + 1200 = 1800.
            rateMatching = new RateMatching(m_CoderNode_TrchOut.Length, _dpdchSetting.TrchSetting, N_DataBits);

            for (int i = 0; i < m_CoderNode_TrchOut.Length; i++) {
                rateMatching.ConnectSourceNode(m_CoderNode_TrchOut[i]);
            }

            m_CoderNodeRmOut = new CoderNode[rateMatching.NumOfOutPorts];
            for (int i = 0; i < m_CoderNodeRmOut.Length; i++) {
                m_CoderNodeRmOut[i] = new CoderNode(rateMatching, i);
            }
        }

        // トランスポートチャネルの多重
        private void GenerateTrMux() {
            // Each multiplexer input is sized from the block size of the matching rate-matching
            // output.
            int[] numberOfIn = new int[m_CoderNodeRmOut.Length];
            for( int i = 0; i < numberOfIn.Length; i++){
                numberOfIn[i] = m_CoderNodeRmOut[i].SizeOfOutBlock;
            }

            DataMux dataMux = new DataMux(numberOfIn);

            // Only the first N_TrCh rate-matching outputs are connected, in order.
            for( int i = 0; i < _dpdchSetting.N_TrCh; i++){
                dataMux.ConnectSourceNode(m_CoderNodeRmOut[i]);
            }

            m_CoderNodeTrMuxOut = new CoderNode(dataMux);
        }

        // 物理チャネルへ分割
        private void GeneratePhyChSeg() {
            // 有効なビット数のリストを作る
            int N_PhCh = _dpdchSetting.N_PhCh;
            int[] numberOfData = new int[N_PhCh];
            for (int i = 0; i < N_PhCh; i++) {
                // Each physical channel receives N_Data * 15 bits, the same figure its second
                // interleaver is built with.
                numberOfData[i] = (_dpdchSetting.SlotFormat[i].N_Data * 15);
            }

            PhyChSegmentation phyChSegmentation = new PhyChSegmentation(numberOfData);
            phyChSegmentation.ConnectSourceNode(m_CoderNodeTrMuxOut);

            m_CoderNodePhyChSegOut = new CoderNode[phyChSegmentation.NumOfOutPorts];

            for (int i = 0; i < m_CoderNodePhyChSegOut.Length; i++) {
                m_CoderNodePhyChSegOut[i] = new CoderNode(phyChSegmentation, i);
            }
        }

        // 第2インターリービング
        private void GenerateScndIl() {
            SecondInterleaving[] il_2nd = new SecondInterleaving[_dpdchSetting.N_PhCh];
            m_CoderNodeScndIlOut = new CoderNode[il_2nd.Length];

            for( int i = 0; i < il_2nd.Length; i ++){
                int sizeOfBlock = (_dpdchSetting.SlotFormat[i].N_Data * 15);
                il_2nd[i] = new SecondInterleaving( 30, sizeOfBlock);
                // Interleaver i reads segmentation output i, so both lists are indexed by physical
                // channel.
                il_2nd[i].ConnectSourceNode(m_CoderNodePhyChSegOut[i]);
                m_CoderNodeScndIlOut[i] = new CoderNode(il_2nd[i]);
            }
        }

        // 物理チャネルマッピング
        private void GeneratePhyChMap() {
            m_CoderNodePhyChMapOut = new CoderNode[m_CoderNodeScndIlOut.Length];

            for (int i = 0; i < m_CoderNodePhyChMapOut.Length; i++) {
                // Mapping adds no cell; it reuses the interleaver output nodes directly.
                m_CoderNodePhyChMapOut[i] = m_CoderNodeScndIlOut[i];
            }
        }

        private void GenerateCoderModel() {
            GenerateTrchCoderCrcToRFSeg();
            GenerateRateMatching();
            GenerateTrMux();
            GeneratePhyChSeg();
            GenerateScndIl();
            GeneratePhyChMap();

            // The final nodes become this cell's outputs, one per physical channel.
            GenerateOutputNode(m_CoderNodePhyChMapOut.Length);

            for (int i = 0; i < m_OutputNode.Length; i++) {
                m_OutputNode[i] = m_CoderNodePhyChMapOut[i];
            }
        }

    #endregion
    }
}
