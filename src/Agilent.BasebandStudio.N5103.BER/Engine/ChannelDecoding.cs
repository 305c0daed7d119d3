/*
 * Builds a decoding stage for a set of code blocks. A DeConcOfEncBlks cell splits the incoming
 * stream into nCdBlks parts, and each part feeds its own decoder chosen by coding type and rate.
 * Each decoder's output becomes one output node of this cell, and the scale value reaches only the
 * convolutional decoders. ConnectSourceNode hands the upstream node to the splitter, so it relies
 * on the wiring the constructor builds.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    internal class ChannelDecoding : CoderCellSuperCell
    {
        //階層 3
        private int _scale;

        //階層 2
        private CoderNode[] m_outNode;
        private CoderCell m_inCoder;

        #region constructor
        internal ChannelDecoding(int nInBits, int cdBlkSize, int nCdBlks, ChannelCodingTypeEnum codingType, ChannelCodingRateEnum codingRate, int scale)
            : base(nCdBlks) {
            Name = "ChannelDecoding";

            _scale = scale;

            GenerateDecoder(nInBits, cdBlkSize, nCdBlks, codingType, codingRate);
        }

        private void GenerateDecoder(int nInBits, int cdBlkSize, int nCdBlks, ChannelCodingTypeEnum codingType, ChannelCodingRateEnum codingRate) {
            DeConcOfEncBlks deConc;
            CoderNode[] deConcOut;
            CoderCell[] cc;
            CoderNode[] ccOut;

            // Each part gets nInBits / nCdBlks bits by integer division, so 1000 bits in 3 blocks
            // give 333 bits per part.
            deConc = new DeConcOfEncBlks(nInBits/nCdBlks, nCdBlks);

            deConcOut = new CoderNode[deConc.NumOfOutPorts];
            for (int i = 0; i < deConcOut.Length; i++) {
                deConcOut[i] = new CoderNode(deConc, i);
            }

            cc = new CoderCell[nCdBlks];
            ccOut = new CoderNode[nCdBlks];

            // Decoder i reads splitter port i, so the splitter needs at least nCdBlks output
            // ports.
            for (int i = 0; i < nCdBlks; i++) {
                cc[i] = m_generateDecoderModule(codingType, codingRate, cdBlkSize);
                cc[i].ConnectSourceNode(deConcOut[i]);
                ccOut[i] = new CoderNode(cc[i]);
            }

            GenerateInputCoderNode(deConc.NumOfInPorts);

            this.m_inCoder = deConc;
            this.m_outNode = ccOut;

            GenerateOutputNode(m_outNode.Length);

            for (int i = 0; i < m_outNode.Length; i++) {
                m_OutputNode[i] = m_outNode[i];
            }
        }

        /// <summary>
        /// デコーダー構築メソッド。コーディングタイプ毎に分割したケースの使用を想定。
        /// </summary>
        /// <returns>新規生成したデコーダー</returns>
        private CoderCell m_generateDecoderModule(ChannelCodingTypeEnum codingType, ChannelCodingRateEnum codingRate, int cdBlkSize) {
            CoderCell decoder;
            // CONV with RATE2 builds DecoderConvCoding_1_2, and any other CONV rate builds
            // DecoderConvCoding_1_3. NONE builds DecoderNoCoding, and every other type throws
            // ApplicationException.
            switch (codingType) {
                case ChannelCodingTypeEnum.CONV:
                    if (codingRate == ChannelCodingRateEnum.RATE2) {
                        decoder = new DecoderConvCoding_1_2(cdBlkSize, _scale);
                    } else {
                        decoder = new DecoderConvCoding_1_3(cdBlkSize, _scale);
                    }
                    break;
                case ChannelCodingTypeEnum.NONE:
                    decoder = new DecoderNoCoding(cdBlkSize);
                    break;
                default:
                    throw new System.ApplicationException();
            }
            return decoder;
        }

        #endregion

        #region method
        internal override void ConnectSourceNode(CoderNode CoderNode) {
            this.m_inCoder.ConnectSourceNode(CoderNode);
            // The node is also stored in the next input slot, so each call uses up one slot
            // created by GenerateInputCoderNode.
            m_inCoderNode[m_inCoderNodeNo++] = CoderNode;
        }
        #endregion   

    }
}
