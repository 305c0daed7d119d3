using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// CoderCell which only multiplexes several block data into a single block data.
    /// No coding will be executed.
    /// </summary>
    class DataMux : CoderCellBlockCoder
    {
        /// <summary>
        /// Construct a DataMux instance.
        /// </summary>
        /// <param name="nInputBits">Number of input bits for each input port.</param>
        internal DataMux(int[] nInputBits)
            : base(nInputBits.Length)
        {
            this.Name = "DataMux";
            // The output length is the sum of the per-port sizes; for example, {100, 60} gives
            // 160.
            int nTotalOutBits = 0;
            for (int i = 0; i < nInputBits.Length; i++)
            {
                nTotalOutBits += nInputBits[i];
            }

            GenerateOutputBuffer(nTotalOutBits);
        }

        /// <summary>
        /// Construct a DataMux instance.
        /// </summary>
        /// <param name="nInputBits">Number of input bits for each input port.</param>
        /// <param name="nInputPorts">Number of input ports.</param>
        internal DataMux(int nInputBits, int nInputPorts)
            : base(nInputPorts)
        {
            this.Name = "DataMux";
            // For example, 3 ports of 40 bits give a 120-bit output.
            GenerateOutputBuffer(nInputBits * nInputPorts);
        }

        /// <summary>
        /// Do block coding.
        /// Input data streams will be multiplexed into a single data stream.
        /// </summary>
        protected override void doCoding()
        {
            int n = 0;
            for (int i = 0; i < m_inCoderNode.Length; i++)
            {
                object[] buf = m_inCoderNode[i].GetBlockData();
                // Offsets advance by each block's actual length, not the configured size. The
                // total must fit the output buffer.
                Array.Copy(buf, 0, m_OutputBuffer[0], n, buf.Length);
                n += buf.Length;
            }
        }
    }
}
