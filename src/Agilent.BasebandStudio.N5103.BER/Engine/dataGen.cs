/*
 * Bit source with a single output port. Each GetData call returns one bit, cycling through a
 * private copy of the initial data.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// データジェネレータ　
    /// </summary>
    internal class dataGen : CoderCell
    {
        #region フィールド
        private DataBitArray _dataBitArray;
        #endregion

        #region constructor

        internal dataGen(string data) {
            _dataBitArray = new DataBitArray(data);
        }

        internal dataGen( DataBitArray data ){
            _dataBitArray = new DataBitArray(data.Length);
            // After all bits are copied from position 0, the read position wraps to 0, so reading
            // starts at the first bit.
            _dataBitArray.CopyValue(data, 0, data.Length - 1, 0);
        }
        #endregion

        #region method
        internal override object GetData(int outPortNo) {
            // The port number is ignored; each call advances the shared read position.
            return _dataBitArray.sequenceRead();
        }
        #endregion

        #region property
        internal override int NumOfOutPorts {
            get {
                return 1;
            }
        }

        internal override int SizeOfBlockData(int OutPortNo)
        {
            // Block access throws ApplicationException, so only GetData serves data.
            throw new System.ApplicationException();
        }

        internal override object[] GetBlockData(int outPortNo)
        {
            throw new System.ApplicationException();
        }
        #endregion
    }

}
