using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// CoderCell の前方または後方の連結を保持するクラス
    /// </summary>
    internal class CoderNode
    {
        /// <summary>
        /// A node holds no data itself. Every request is forwarded to port m_sourceCoderPortNo of
        /// m_sourceCoder.
        /// </summary>
        CoderCell m_sourceCoder;
        int m_sourceCoderPortNo;

        /// <summary>
        /// A node built this way has no source. It must be connected before any getter is used, or
        /// the getters throw NullReferenceException.
        /// </summary>
        internal CoderNode()
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="coder"></param>
        internal CoderNode(CoderCell coder)
        {
            ConnectSourceCoder(coder);
        }

        internal CoderNode(CoderCell coder, int portNo)
        {
            ConnectSourceCoder(coder, portNo);
        }

        /// <summary>
        /// 前方の CoderCell の OutputNode を公開する
        /// </summary>
        /// <param name="coder"></param>
        internal void ConnectSourceCoder(CoderCell coder)
        {
            // The overload without a port number accepts only single-output cells. A cell with
            // several outputs needs an explicit port number.
            if (coder.NumOfOutPorts == 1)
            {
                ConnectSourceCoder(coder, 0);
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// portNo is not checked here. A bad port shows up only when data is requested.
        /// </summary>
        internal void ConnectSourceCoder(CoderCell coder, int portNo)
        {
            m_sourceCoder = coder;
            m_sourceCoderPortNo = portNo;
        }

        /// <summary>
        /// Output data Size / Size of Output Blcok 
        /// </summary>
        /// <returns></returns>
        internal int SizeOfOutBlock
        {
            get
            {
                return m_sourceCoder.SizeOfBlockData(m_sourceCoderPortNo);
            }
        }

        internal object GetData()
        {
            return m_sourceCoder.GetData(m_sourceCoderPortNo);
        }

        /// <summary>
        /// Method of to get Output Block Data
        /// </summary>
        /// <returns></returns>
        internal object[] GetBlockData()
        {
            return m_sourceCoder.GetBlockData(m_sourceCoderPortNo);
        }

    }
}
