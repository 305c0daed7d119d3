/*
 * Maps a slot format number to a spreading factor and per-slot bit counts by reading one row of a
 * fixed table. Value selects the row and must lie in 0..6; otherwise the lookups throw
 * IndexOutOfRangeException.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    internal class SlotFormat
    {
        #region Fields
        private static int[,] _slotFormatTable = new int[,]{
            //Index,slotformat,slot size,SF,  bits per slot,Ndata,Ndata
            {0, 15, 15, 256, 150, 10, 10},
            {1, 30, 30, 128, 300, 20, 20},
            {2, 60, 60, 64, 600, 40, 40},
            {3, 120, 120, 32, 1200, 80, 80},
            {4, 240, 240, 16, 2400, 160, 160},
            {5, 480, 480, 8, 4800, 320, 320},
            {6, 960, 960, 4, 9600, 640, 640},
	};

        private int _value = 0;
        #endregion

        #region Constructor
        internal SlotFormat() {
        }

        internal SlotFormat(int val) {
            _value = val;
        }
        #endregion

        #region Properties
        internal int Value {
            get {
                return _value;
            }
            set {
                _value = value;
            }
        }

        internal int SF {
            get {
                // Example: Value 2 gives SF 64, N_BitsPerSlot 40 and N_Data 40. TrChCoder uses
                // N_Data * 15, which is 600 for this row.
                return _slotFormatTable[_value, 3];
            }
        }

        internal int N_BitsPerSlot {
            get {
                return _slotFormatTable[_value, 5];
            }
        }

        internal int N_Data {
            get {
                return _slotFormatTable[_value, 6];
            }
        }
        #endregion

    }
}
