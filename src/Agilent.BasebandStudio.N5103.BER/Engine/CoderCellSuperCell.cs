/*
 * Builds a composite coder cell that holds no data of its own. Each output port forwards reads and
 * sizes to a CoderNode in m_OutputNode, so data is pulled from whatever inner cells a subclass
 * attaches to those nodes.
 */
namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Cell built from inner cells: its output ports forward to the inner cells' nodes.
    /// </summary>
    internal abstract class CoderCellSuperCell : CoderCell
    {
        protected CoderNode[] m_OutputNode;

        /// <summary>
        /// Chains to CoderCell(0), so this cell has no input ports.
        /// </summary>
        internal CoderCellSuperCell()
        {
        }

        internal CoderCellSuperCell(int nInPorts)
            : base(nInPorts)
        {
        }

        /// <summary>
        /// Must run before any port is read or counted, because NumOfOutPorts and every accessor
        /// index m_OutputNode.
        /// </summary>
        protected void GenerateOutputNode(int n)
        {
            m_OutputNode = new CoderNode[n];
            for (int i = 0; i < n; i++)
            {
                m_OutputNode[i] = new CoderNode();
            }
        }

        internal override int NumOfOutPorts
        {
            get
            {
                return m_OutputNode.Length;
            }
        }

        internal override object GetData(int outPortNo)
        {
            return m_OutputNode[outPortNo].GetData();
        }

        internal override object[] GetBlockData(int outPortNo)
        {
            return m_OutputNode[outPortNo].GetBlockData();
        }

        internal override int SizeOfBlockData(int outPortNo)
        {
            // The size comes from the node's SizeOfOutBlock rather than from any buffer held here.
            return m_OutputNode[outPortNo].SizeOfOutBlock;
        }
    }
}
