/*
 * Passes uncoded blocks through as hard decisions: each doCoding reads a block from input node 0
 * and writes codeBlockSize decided bits to output port 0.
 */
namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Use CoderEngine library コーディング実装クラス
    /// </summary>
    internal class DecoderNoCoding : CoderCellBlockCoder{
        #region fields
        private int _codeBlockSize;
        #endregion
        #region constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="codeBlockSize"></param>
        internal DecoderNoCoding(int codeBlockSize)
            : base(1) {
            this._codeBlockSize = codeBlockSize;
            this.GenerateOutputBuffer(this._codeBlockSize);
            this.Name = "DECODER_NOCODING";
        }
        #endregion
        #region method
        protected override void doCoding() {
            object[] inBlk;
            inBlk = this.m_inCoderNode[0].GetBlockData();
            for (int i = 0; i < _codeBlockSize; i++) {
                // A value above zero becomes 0 and anything else becomes 1, so 5, -3, 0 give 0, 1,
                // 1. Elements must be boxed ints for the cast to succeed.
                m_OutputBuffer[0][i] = ((int)(inBlk[i])) > 0 ? 0 : 1;
            }
        }
        #endregion
    }
}
