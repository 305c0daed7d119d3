/*
 * Convolutional decoder cell for one code block. The constructor creates a ViterbiDecoder3gppRate3
 * with the given scale and an output buffer of codeBlockSize. Each doCoding decodes the block from
 * input node 0.
 */
namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Use CoderEngine library コーディング実装クラス
    /// </summary>
    internal class DecoderConvCoding_1_3 : CoderCellBlockCoder{
        private ViterbiDecoder3gppRate3 m_DecoderEngine;
        #region constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="codeBlockSize"></param>
        internal DecoderConvCoding_1_3(int codeBlockSize, int scale)
            : base(1) {
            m_DecoderEngine = new ViterbiDecoder3gppRate3(scale);
            this.GenerateOutputBuffer(codeBlockSize);
            this.Name = "DECODER_CONV_1/3";
        }
        #endregion

        #region method
        protected override void  doCoding()
        {
            object[] inBlk = this.m_inCoderNode[0].GetBlockData();
            // The engine's returned array replaces output port 0 rather than being copied into the
            // buffer made by the constructor.
            this.m_OutputBuffer[0] = m_DecoderEngine.Decode(inBlk);
        }
        #endregion
    }
}
