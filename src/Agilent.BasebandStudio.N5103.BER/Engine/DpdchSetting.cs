/*
 * Holds the physical-channel slot formats and transport-channel settings of one DPDCH setup and
 * derives counts and the longest TTI from them. Both constructors copy the given arrays; the
 * single-format one first wraps its argument in a one-element array.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    internal class DpdchSetting
    {
        #region const
        private const int MaxTrCHs = 8;

        internal DpdchSetting(SlotFormat slotFormat, TrChSetting[] trchSetting) {
            SlotFormat[] sf = new SlotFormat[1];
            sf[0] = slotFormat;

            Apply(sf, trchSetting);
        }

        internal DpdchSetting(SlotFormat[] slotFormat, TrChSetting[] trchSetting) {
            Apply(slotFormat, trchSetting);
        }

        private void Apply(SlotFormat[] slotFormat, TrChSetting[] trchSetting ){
            _SlotFormat = new SlotFormat[slotFormat.Length];
            // Array.Copy copies references, so the SlotFormat and TrChSetting objects stay shared
            // with the caller.
            Array.Copy(slotFormat, 0, _SlotFormat, 0, slotFormat.Length);

            // More than MaxTrCHs (8) transport channels throws ApplicationException. The slot
            // format count is not limited here.
            if (trchSetting.Length > MaxTrCHs) {
                throw new System.ApplicationException();
            }

            _TrchSetting = new TrChSetting[trchSetting.Length];
            Array.Copy(trchSetting, 0, _TrchSetting, 0, trchSetting.Length);
        }

        #endregion

    #region properties
        private SlotFormat[] _SlotFormat = null;
        private TrChSetting[] _TrchSetting = null;

        internal int N_TrCh {
            get {
                return TrchSetting.Length;
            }
        }

        internal int N_PhCh {
            get {
                return SlotFormat.Length;
            }
        }

        internal SlotFormat[] SlotFormat {
            get {
                return _SlotFormat;
            }
        }

        internal TrChSetting[] TrchSetting {
            get {
                return _TrchSetting;
            }
        }

        internal TTI MaxTTI {
            get {
                // Starts at one frame, so an empty setting list yields a new 10 ms TTI. Otherwise
                // the first channel with the strictly largest frame count wins, and its own TTI
                // object is returned.
                TTI retTTI = new TTI(TTIEnum.TTI_10msec);

                for (int i = 0; i < _TrchSetting.Length; i++) {
                    if (_TrchSetting[i].TTI.nFrames > retTTI.nFrames) {
                        retTTI = _TrchSetting[i].TTI;
                    }
                }
                return retTTI;
            }
        }

        internal int TrchNumOfMaxTTI {
            get {
                TTI maxTTI = MaxTTI;
                int retVal = 0;
                // Example: TTIs of 20, 40 and 40 ms give index 1. With no match the result stays
                // 0.
                for (int i = 0; i < _TrchSetting.Length; i++) {
                    if (MaxTTI.Value == _TrchSetting[i].TTI.Value) {
                        retVal = i;
                        break;
                    }
                }
                return retVal;
            }
        }
    #endregion
    }
}
