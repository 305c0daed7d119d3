/*
 * Produces fixed-size blocks of values by reading a stored copy of source data cyclically. A
 * constructor copies the data into an object buffer, resets the read position and builds an output
 * buffer of the default block size of one. Each doCoding call then fills port 0 of that buffer
 * with the next BlockSize values, wrapping to the start of the data, so successive blocks continue
 * where the previous one stopped.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine {
    /// <summary>
    /// object[] 配列から BlockData を生成する CoderCell。
    /// ブロック サイズ / ループ時のデータ先頭位置 に必要な情報を
    /// コンストラクタで指定する。
    /// </summary>
    internal class BlockDataGen : CoderCellBlockCoder {

        #region フィールド
        protected object[] m_dataBuf;
        /// <summary>
        /// Next element of m_dataBuf to emit. The modulo in doCoding keeps it in 0..Length-1, and
        /// each SetSourceData resets it to 0.
        /// </summary>
        protected int m_dataBufReadPtr = 0;
        protected int m_BlockSize = 1;
        #endregion

        #region constructors

        /// <summary>
        /// string型のデータ初期化
        /// </summary>
        /// <param name="data"></param>
        internal BlockDataGen(string data)
            : base(0) {

            Name = "BlockDataGen";

            DataBitArray dbarr = new DataBitArray(data);
            SetSourceData(dbarr);

            GenerateOutputBuffer(m_BlockSize);
        }

        internal BlockDataGen(DataBitArray data)
            : base(0) {

            Name = "BlockDataGen";

            SetSourceData(data);

            GenerateOutputBuffer(m_BlockSize);
        }

        internal BlockDataGen(object[] data)
            : base(0) {
            Name = "BlockDataGen";

            SetSourceData(data);

            GenerateOutputBuffer(m_BlockSize);
        }
        #endregion

        #region properties

        internal void SetSourceData(DataBitArray data) {
            m_dataBuf = new object[data.Length];
            for( int i = 0; i < m_dataBuf.Length; i ++){
                m_dataBuf[i] = data[i];
            }
            m_dataBufReadPtr = 0;
        }

        internal void SetSourceData(Array data) {
            m_dataBuf = new object[data.Length];
            Array.Copy(data, 0, m_dataBuf, 0, data.Length);
            m_dataBufReadPtr = 0;
        }

        internal int BlockSize {
            get {
                return m_BlockSize;
            }
            set {
                // The output buffer is rebuilt only on a real change, so assigning the current
                // size keeps the existing buffer.
                if (m_BlockSize != value) {
                    GenerateOutputBuffer(value);
                }
                m_BlockSize = value;
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// ブロック単位のコーディングを実行
        /// </summary>
        protected override void doCoding() {
            // 0 データ 0 or 1 代入
            for (int i = 0; i < m_BlockSize; i++) {
                m_OutputBuffer[0][i] = m_dataBuf[m_dataBufReadPtr++];
                // Example: with data 1,0,1 and BlockSize 2, successive blocks are 1,0 then 1,1
                // then 0,1. Empty data makes this modulo divide by zero.
                m_dataBufReadPtr %= m_dataBuf.Length;
            }
        }
        #endregion
    }
}
