/*
 * Describes control channel slot formats by table lookup. Value selects one of six rows, from
 * which SF, bits per slot, pilot count and TFCI count are read. PilotPattern expands the stored
 * pilot word for one slot into individual bits.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    internal class SlotFormatDpcch
    {
        private static int[,] _slotFormatTable = new int[,]{
            //Index,slotformat, slot size, SF,  bits per slot, NTFCI, N_D=NTFCI+Npilot
            {0,  15,  15,  256,  150, 10, 6, 2, 2, 0},
            {1,  15,  15,  256,  150, 10, 8, 2, 0, 0},
            {2,  15,  15,  256,  150, 10, 5, 2, 2, 1},
            {3,  15,  15,  256,  150, 10, 7, 2, 0, 1},
            {4,  15,  15,  256,  150, 10, 6, 2, 0, 2},
            {5,  15,  15,  256,  150, 10, 5, 1, 2, 2},

        };
        // パイロットビット数 (3～8) ごとのスロット別パイロットパターン
        private static short[][] _pilotBits = new short[][]{
            null,
            null,
            null,
            new short[]{7, 4, 6, 4, 5, 7, 7, 5, 6, 7, 6, 5, 5, 4, 4},
            new short[]{15, 9, 13, 9, 11, 15, 15, 11, 13, 15, 13, 11, 11, 9, 9},
            new short[]{15, 12, 22, 4, 21, 15, 7, 5, 14, 31, 22, 29, 5, 28, 28},
            new short[]{31, 25, 45, 9, 43, 31, 15, 11, 29, 63, 45, 59, 11, 57, 57},
            new short[]{95, 89, 109, 73, 107, 95, 79, 75, 93, 127, 109, 123, 75, 121, 121},
            new short[]{127, 117, 221, 85, 215, 127, 95, 87, 125, 255, 221, 247, 87, 245, 245}
        };

        private int _value = 0;
        /// <summary>
        /// Number of slots the TFCI bits are spread over; N_Tfci divides by it, rounding up.
        /// </summary>
        private int _nSlot = 15;

        #region Constructor
        internal SlotFormatDpcch() {
        }

        internal SlotFormatDpcch(int val) {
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
                return _slotFormatTable[_value, 3];
            }
        }

        internal int N_BitsPerSlot {
            get {
                return _slotFormatTable[_value, 5];
            }
        }

        internal int N_Pilot {
            get {
                // Example for row 0: 6 + 2 - N_Tfci of 2 gives 6 pilot bits.
                return (_slotFormatTable[_value, 6] + _slotFormatTable[_value, 8] - N_Tfci);
            }
        }

        internal int N_Tfci {
            get {
                // Example for row 0: column 8 holds 2, so (2 * 15 + 14) / 15 = 2.
                int retVal = _slotFormatTable[_value, 8] * 15;
                retVal = (retVal + (_nSlot - 1)) / _nSlot;

                return retVal;
            }
        }

        internal int[] PilotPattern(int slotNo){
            // slotNo must be 0..14, and N_Pilot must be 3 or more, because the first three pattern
            // rows are null.
            short pBits = _pilotBits[N_Pilot][slotNo];
            int[] retVal = new int[N_Pilot];
            for (int i = 0; i < retVal.Length; i++) {
                // Bit i of the stored word becomes element i, least significant first, so a word
                // of 6 with three pilot bits gives 0, 1, 1.
                retVal[i] = (pBits >> i) & 1;
            }
            return retVal;
        }
        #endregion

    }
}
