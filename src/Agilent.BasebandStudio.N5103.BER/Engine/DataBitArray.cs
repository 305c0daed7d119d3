/*
 * Stores a fixed-length sequence of 0/1 values packed eight per byte, most significant bit first,
 * with indexed access, bulk fill, bytewise AND/OR and ranged copies. Both constructors turn wrap
 * on, so the indexer maps any index into 0..Length-1 by modulo and the array behaves as a circular
 * sequence. With wrap off, out-of-range indexes throw. A separate read position supports cyclic
 * reading through sequenceRead and is moved by CopyValue and SequenceIndex.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    ///   0/1 で構成されるビット列データを表現するのに使用する java の BitSet のクラス
    /// </summary>
    public class DataBitArray
    {
        /// <summary>
        /// Backing store of (Length + 7) / 8 bytes. Bits past Length in the last byte are padding,
        /// and SetValue and the AND/OR methods change them too.
        /// </summary>
        protected byte[] m_bits;
        private int m_length;
        bool m_wrap;
        int m_sequenceIndex;

        /// <summary>
        /// 指定されたデータ長で初期化するコンストラクタ
        /// </summary>
        /// <param name="length"></param>
        /// <exception cref="System.ArgumentException" />
        public DataBitArray(int length)
        {
            m_wrap = true;

            if (length < 0)
            {
                throw new ArgumentException();
            }
            // Rounds up to whole bytes, so a length of 13 needs 2 bytes.
            m_bits = new byte[(length + 7) >> 3];

            for (int i = 0; i < m_bits.Length; i++)
            {
                m_bits[i] = (byte)(0);
            }
            m_length = length;
            m_sequenceIndex = 0;
        }

        /// <summary>
        /// '0','1'から構成される文字列で初期化するコンストラクタ
        /// </summary>
        /// <param name="initialSequence"></param>
        public DataBitArray(string initialSequence)
        {
            m_wrap = true;

            m_length = initialSequence.Length;
            m_bits = new byte[(m_length + 7) >> 3];
            m_sequenceIndex = 0;

            for (int i = 0; i < m_length; i++)
            {
                // Any character other than '1' is stored as 0.
                this[i] = (initialSequence[i] == '1' ? 1 : 0);
            }
        }

        /// <summary>
        /// データの長さ
        /// </summary>
        /// <returns></returns>
        public int Length
        {
            get
            {
                return m_length;
            }
        }

        /// <summary>
        /// Index演算の折り返し
        /// </summary>
        public bool wrap
        {
            get
            {
                return m_wrap;
            }
            set
            {
                m_wrap = value;
            }
        }

        /// <summary>
        ///   indexer
        /// </summary>
        /// <exception cref="IndexOutOfRangeException" />
        public int this[int index]
        {
            get
            {
                if (m_wrap)
                {
                    // Example with Length 10: index -3 becomes (-3 % 10) + 10 = 7. Index -10
                    // becomes 10, and the next check reduces it to 0. With Length 0 the modulo
                    // throws DivideByZeroException.
                    if (index < 0)
                    {
                        // 加算
                        index = (index % m_length) + m_length;
                    }
                    if (index >= m_length)
                    {
                        index %= m_length;
                    }
                }
                else
                {
                    if ((index < 0) || (index >= m_length))
                    {
                        throw new IndexOutOfRangeException();
                    }
                }
                // Bits are counted from the top of each byte, so index 10 is byte 1 with mask 0x80
                // >> 2 = 0x20.
                byte bit = (byte)(0x80 >> (index & (8 - 1)));

                return ((m_bits[index >> 3] & bit) == 0) ? 0 : 1;
            }
            set
            {
                if (m_wrap)
                {
                    if (index < 0)
                    {
                        index = (index % m_length) + m_length;
                    }
                    if (index >= m_length)
                    {
                        index %= m_length;
                    }
                }
                else
                {
                    if ((index < 0) || (index >= m_length))
                    {
                        throw new IndexOutOfRangeException();
                    }
                }
                byte bit = (byte)(0x80 >> (index & (8 - 1)));

                // Zero clears only the selected bit, and any nonzero value sets it.
                if (value == 0)
                {
                    m_bits[index >> 3] &= (byte)~bit;
                }
                else
                {
                    m_bits[index >> 3] |= bit;
                }
            }
        }

        /// <summary>
        /// バイト配列でデータアクセスするときのインデクサ
        /// </summary>
        public byte[] ByteData
        {
            get
            {
                // Returns the internal array itself, so writes through it change this object.
                return m_bits;
            }
        }

        /// <summary>
        /// 配列の現在の読み出し位置のデータを返して、読み出し位置を次に進める。
        /// 最後の要素の読み出しの後は、次は最初の要素から読み出される。
        /// </summary>
        public int sequenceRead()
        {
            int bit = this[m_sequenceIndex++];
            if (m_sequenceIndex >= m_length)
            {
                m_sequenceIndex = 0;
            }
            return bit;
        }

        /// <summary>
        /// sequenceRead で使用している現在の読み出し位置を最初(0)に戻す。
        /// </summary>
        public void sequenceReset()
        {
            m_sequenceIndex = 0;
        }

        /// <summary>
        /// 配列の全要素を指定の値にセットする。
        /// </summary>
        /// <param name="val"></param>
        public void SetValue(int val)
        {
            // Fills whole bytes, so the padding bits past Length are also set when val is nonzero.
            byte value = (val == 0 ? (byte)0x00 : (byte)0xff);
            for (int n = m_bits.Length, i = 0; i < n; i++)
            {
                m_bits[i] = value;
            }
        }

        /// <summary>
        /// この配列の各要素と、配列 data の各要素とを AND 演算する。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool OperationAndValue(DataBitArray data)
        {
            // Arrays of different lengths leave this one unchanged and return false. Equal lengths
            // mean equal byte counts, so the loop stays in range.
            if (Length != data.Length)
            {
                return false;
            }
            for (int n = m_bits.Length, i = 0; i < n; i++)
            {
                m_bits[i] = (byte)(m_bits[i] & data.m_bits[i]);
            }
            return true;
        }
        /// <summary>
        /// この配列の各要素と、配列 data の各要素とを OR 演算する。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool OperationOrValue(DataBitArray data)
        {
            if (Length != data.Length)
            {
                return false;
            }
            for (int n = m_bits.Length, i = 0; i < n; i++)
            {
                m_bits[i] = (byte)(m_bits[i] | data.m_bits[i]);
            }
            return true;
        }

        /// <summary>
        /// 指定された配列の値と等しくなるようにこの配列の各要素の値をセットする。
        /// コピー開始位置dstStart は、sequenceRead で使用している現在の読み出し位置となる。
        /// コピーが成功すれば、copyValue 実行後は、sequenceRead の現在の読み出し位置は、コピー終了位置＋1 となる。
        /// </summary>
        /// <param name="from"></param>
        /// <returns></returns>
        public bool CopyValue(DataBitArray from)
        {
            // Copies the whole source, starting at the current read position.
            return CopyValue(from, 0, from.Length - 1, m_sequenceIndex);
        }

        public bool CopyValue(DataBitArray from, int srcStart, int srcEnd)
        {
            return CopyValue(from, srcStart, srcEnd, m_sequenceIndex);
        }

        /// <summary>
        /// 指定された配列の区間(srcStart 以上 srcEnd 以下)にある値と等しくなるようにこの配列の区間(dstStart 以上 dstStart+srcEnd-srcStart+1未満 以下)にある
        /// 各要素の値をセットする。コピーが成功すれば、copyValue 実行後は、sequenceRead の現在の読み出し位置は、コピー終了位置＋1 となる。
        /// </summary>
        /// <param name="from"></param>
        /// <param name="srcStart"></param>
        /// <param name="srcEnd"></param>
        /// <param name="dstStart"></param>
        /// <returns></returns>
        public bool CopyValue(DataBitArray from, int srcStart, int srcEnd, int dstStart)
        {
            // n is taken from the requested bounds before srcStart may be clamped below.
            int n = srcEnd - srcStart + 1; // コピーする長さ
            int dstEnd = dstStart + n - 1;

            // A start beyond the source is moved to its last bit. Source reads go through the
            // source's own indexer, so they wrap when its wrap flag is on.
            if (from.Length <= srcStart)
            {
                srcStart = from.Length - 1;
            }
            if (srcStart > srcEnd || dstStart < 0 || srcStart < 0)
            {
                return false;
            }
            if (dstEnd >= this.m_length) // 配列からはみ出る部分は切捨て
            {
                dstEnd = this.m_length - 1;
                n = dstEnd - dstStart + 1;
            }
            // Example: copying an 8-bit source from 0 to 7 into a 10-bit array at dstStart 4 gives
            // dstEnd 11, clipped to 9. So n is 6, bits 0..5 land at 4..9, and the read position
            // becomes 10 % 10 = 0.
            for (int i = 0; i < n; i++)
            {
                this[i + dstStart] = from[i + srcStart];
            }

            m_sequenceIndex = dstEnd + 1;
            if (m_sequenceIndex >= m_length)
            {
                m_sequenceIndex %= m_length;
            }
            return true;
        }

        /// <summary>
        /// データアクセスインデックスの設定/参照
        /// </summary>
        public int SequenceIndex
        {
            get
            {
                return m_sequenceIndex;
            }
            set
            {
                // Example with Length 10: 23 becomes 3, and -3 becomes 7.
                if (value >= 0)
                {
                    m_sequenceIndex = value % m_length;
                }
                else
                {
                    m_sequenceIndex = (value % m_length) + m_length;
                }
            }
        }

        public override string ToString()
        {
            char[] chars = new char[m_length];
            for (int i = 0; i < m_length; ++i)
            {
                // Only the first Length bits are written, so padding bits never appear in the
                // text.
                chars[i] = (this[i] != 0) ? '1' : '0';
            }
            string s = new string(chars);
            chars = null;
            return s;
        }
    }
}
