namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Base of every cell of the coder graph: its input CoderNodes and its output ports.
    /// </summary>
    internal abstract class CoderCell
    {
        /// <summary>
        /// There is one slot per input port, filled in call order by ConnectSourceNode.
        /// </summary>
        protected CoderNode[] m_inCoderNode;
        protected int m_inCoderNodeNo;

        /// <summary>
        /// This constructor gives a cell with no input ports.
        /// </summary>
        internal CoderCell()
            : this(0)
        {
        }

        internal CoderCell(int nInPorts)
        {
            GenerateInputCoderNode(nInPorts);
        }

        internal string Name { get; set; }

        protected void GenerateInputCoderNode(int n)
        {
            m_inCoderNode = new CoderNode[n];
            m_inCoderNodeNo = 0;
        }

        /// <summary>
        /// Connect a source node to the next input port.
        /// </summary>
        internal virtual void ConnectSourceNode(CoderNode CoderNode)
        {
            // The order of the calls sets the port numbers. Connecting more sources than ports
            // throws IndexOutOfRangeException.
            m_inCoderNode[m_inCoderNodeNo++] = CoderNode;
        }

        internal int NumOfInPorts
        {
            get
            {
                return m_inCoderNode.Length;
            }
        }

        internal virtual int NumOfOutPorts
        {
            get
            {
                return 1;
            }
        }

        internal abstract object GetData(int outPortNo);

        internal abstract object[] GetBlockData(int outPortNo);

        internal abstract int SizeOfBlockData(int outPortNo);
    }
}
