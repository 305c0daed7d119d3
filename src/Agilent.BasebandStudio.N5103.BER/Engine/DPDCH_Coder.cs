using System;
using Agilent.BasebandStudio.N5103.BER;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// Coder which implements the coding procesdure for a Dedicated Physical Data CHannel.
    /// </summary>
    class DPDCH_Coder : CoderCellSuperCell
    {
        private TrChCoder _DataCoder; /**< internal coder */

        private DataBitArray[] _trchDataStream = null; /**< user-provided input data stream */

        /// <summary>UP link (MS to BTS)/DOWN link (BTS to MS) </summary>
        internal LinkDirectionEnum LinkDirection = LinkDirectionEnum.UP;
        /// <summary>Type of modulation</summary>
        internal ModulationEnum Modulation = ModulationEnum.MOD_QPSK;
        private DpdchSetting _dpdchSetting = null;

        internal DPDCH_Coder()
        {
            this.Name = "DPDCH_Coder";
        }

        /// <summary>
        /// Get and Set Coding Settings for each dedicated physical data channel.
        /// </summary>
        /// <value>Coding settings.</value>
        internal DpdchSetting DpdchSetting
        {
            get
            {
                return _dpdchSetting;
            }
            set
            {
                // Assigning new settings replaces the per-channel stream array and discards
                // streams set earlier. Set DpdchSetting before calling SetTrchDataStream.
                _trchDataStream = new DataBitArray[value.N_TrCh];
                _dpdchSetting = value;
            }
        }

        /// <summary>
        /// Provide input data to be coded.
        /// </summary>
        /// <param name="chNo">Channel number</param>
        /// <param name="dat">Data to be coded</param>
        internal void SetTrchDataStream(int chNo, DataBitArray dat)
        {
            // chNo must be in 0..N_TrCh-1. Before DpdchSetting is assigned, the array is null and
            // this throws.
            _trchDataStream[chNo] = dat;
        }

        /// <summary>
        /// Prepare internal model to do the coding.
        /// Must be called before doing coding.
        /// </summary>
        internal void Apply()
        {
            // The inner coder and its data generators are built first, because the output nodes
            // below connect to _DataCoder.
            SetupDataGen();

            GenerateOutputNode(_dpdchSetting.N_PhCh);

            for (int i = 0; i < this.NumOfOutPorts; i++)
            {
                // There is one output port per physical channel, mapped to the same port index of
                // the inner coder.
                m_OutputNode[i].ConnectSourceCoder(_DataCoder, i);
            }
        }

        /// <summary>
        /// Make connection between CoderNode and DPDCH_Coder.
        /// </summary>
        /// <param name="CoderNode">CoderNode which is to connected to this DPDCH-Coder.</param>
        internal override void ConnectSourceNode(CoderNode CoderNode)
        {
            // This coder takes its input only through SetTrchDataStream, so an external connection
            // always throws.
            throw (new ApplicationException());
        }

        private void SetupDataGen()
        {
            _DataCoder = new TrChCoder();

            // The settings must be assigned before Apply, which builds the inner model from them.
            _DataCoder.DpdchSetting = _dpdchSetting;
            _DataCoder.Apply();

            CoderNode[] blockNode = new CoderNode[_dpdchSetting.N_TrCh];
            BlockDataGen[] datagen = new BlockDataGen[_dpdchSetting.N_TrCh];

            for (int i = 0; i < datagen.Length; i++)
            {
                // Each transport channel gets a generator that cuts its stream into blocks of that
                // channel's BlockSize. A stream that was never set is passed as null.
                datagen[i] = new BlockDataGen(_trchDataStream[i]);
                datagen[i].BlockSize = _dpdchSetting.TrchSetting[i].BlockSize;

                blockNode[i] = new CoderNode(datagen[i]);
            }

            for (int i = 0; i < blockNode.Length; i++)
            {
                // Nodes are connected in channel index order, so input i of the inner coder is
                // transport channel i.
                _DataCoder.ConnectSourceNode(blockNode[i]);
            }
        }
    }
}
