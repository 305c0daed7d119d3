/*
 * Builds the coding chain for one transport channel as a single composite cell. The stages are one
 * CrcAttach per transport block, concatenation, code block segmentation, channel coding, radio
 * frame equalisation, first interleaving and radio frame segmentation, each fed by an output node
 * of the stage before. The segmentation outputs become this cell's output ports. All wiring
 * happens in the constructor; ConnectSourceNode afterwards feeds the single upstream node to every
 * CrcAttach cell.
 */
namespace Agilent.BasebandStudio.N5103.BER.Engine {
    /// <summary>
    /// 指定されたトランスポート チャネル パラメータから
    ///  CRC 付加 / Transport Block Concatenation / Code Block Segmentation / Channel Coding /
    ///  Radio Frame Equalisation / First Interleaving / Radio Frame Segmentation
    ///  の Coder を生成するクラス。
    /// </summary>
    internal class TrchCoderCrcToRFSeg : CoderCellSuperCell {
        private CoderCell[] _inCoder;

        #region constructor

        /// <summary>
        /// パラメータを指定して TrchCoderCrcToRFSeg を初期化する。
        /// </summary>
        internal TrchCoderCrcToRFSeg(TrChSetting trchParam)
            : base(1) {
            Name = "TrchCoderCrcToRFSeg";

            GenerateCoder(trchParam);
        }

        #endregion

        #region methods

        /// <summary>
        /// パラメータから Coder を生成する。
        /// </summary>
        /// <param name="trchParam"></param>
        private void GenerateCoder(TrChSetting trchParam) {

            // TrChSetting にトランスポートブロックの数のプロパティが存在しないので
            // CoderNode 数をブロック数から決定する。
            CrcAttach[] crc = new CrcAttach[trchParam.NumberOfBlocks];
            // NumberOfBlocks must be at least 1, because the concatenation stage takes its block
            // size from crcOut[0].
            CoderNode[] crcOut = new CoderNode[trchParam.NumberOfBlocks];

            for (int i = 0; i < trchParam.NumberOfBlocks; i++) {
                crc[i] = new CrcAttach(trchParam.CRCSize, trchParam.BlockSize);
                crcOut[i] = new CoderNode(crc[i]);
            }

            // Transport Block Concatenation
            ConcOfTrBlks conc = new ConcOfTrBlks(crcOut.Length, crcOut[0].SizeOfOutBlock);

            for (int i = 0; i < trchParam.NumberOfBlocks; i++) {
                conc.ConnectSourceNode(crcOut[i]);
            }

            CoderNode concOut = new CoderNode(conc);

            // Code Block Segmentation
            CodeBlockSeg cbSeg = new CodeBlockSeg(trchParam);

            cbSeg.ConnectSourceNode(concOut);

            CoderNode[] cbSegOut = new CoderNode[cbSeg.NumOfOutPorts];

            for (int i = 0; i < cbSegOut.Length; i++) {
                cbSegOut[i] = new CoderNode(cbSeg, i);
            }

            // Channel Coding
            ChannelCoding chcd = new ChannelCoding(cbSeg.SizeOfBlockData(0), cbSeg.NumOfOutPorts, trchParam.CodingType, trchParam.CodingRate);

            // Channel coding is sized from segmentation port 0 and gets one input per code block,
            // connected in port order.
            for (int i = 0; i < cbSegOut.Length; i++) {
                chcd.ConnectSourceNode(cbSegOut[i]);
            }

            CoderNode chcdOut = new CoderNode(chcd);

            // Radio Frame Equalisation 追加
            RadioFrameEqualisation rfe = new RadioFrameEqualisation(chcdOut.SizeOfOutBlock, trchParam.TTI);
            CoderNode rfeOut = new CoderNode(rfe);

            rfe.ConnectSourceNode(chcdOut);

            // First Interleaving
            FirstInterleaving first = new FirstInterleaving(rfe.SizeOfBlockData(0), trchParam.TTI);
            CoderNode firstOut = new CoderNode(first);

            first.ConnectSourceNode(rfeOut);

            // Radio Frame Segmentation
            RadioFrameSegmentation rfs = new RadioFrameSegmentation(first.SizeOfBlockData(0), trchParam.TTI);
            // The segmentation stage's source node reads port 0 of the first interleaver.
            CoderNode rfsOut = new CoderNode(first);

            rfs.ConnectSourceNode(rfsOut);

            // 出力ポートの形成
            GenerateOutputNode(rfs.NumOfOutPorts);

            for (int i = 0; i < rfs.NumOfOutPorts; i++) {
                // Output node i points at segmentation port i, so the port count follows the
                // segmentation stage.
                m_OutputNode[i].ConnectSourceCoder(rfs, i);
            }

            // Kept so that ConnectSourceNode can reach the CRC cells, the only cells that take
            // external input.
            _inCoder = crc;
        }

        internal override void ConnectSourceNode(CoderNode CoderNode) {
            // Every CRC cell shares this one upstream node.
            m_inCoderNode[0] = CoderNode;

            for (int i = 0; i < _inCoder.Length; i++) {
                _inCoder[i].ConnectSourceNode(m_inCoderNode[0]);
            }
        }

        #endregion
    }
}
