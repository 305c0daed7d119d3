/*
 * Wraps a TTIEnum and converts it to a count of 10 ms frames. The default is 10 ms.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// TTI の 10msec フレーム単位での取り扱いを可能にする
    /// </summary>
    internal class TTI
    {
        private TTIEnum _tti = TTIEnum.TTI_10msec;

#region Constructor
        internal TTI() {
            // do nothing
        }

        internal TTI(TTIEnum tti) {
            _tti = tti;
        }
#endregion
#region プロパティ
        internal TTIEnum Value {
            get {
                return _tti;
            }
            set {
                _tti = value;
            }
        }

        internal int nFrames {
            get {
                // 10, 20, 40 and 80 ms map to 1, 2, 4 and 8 frames, and any other value throws
                // ApplicationException. DpdchSetting and TrChSetting compare and divide by this
                // count.
                switch (_tti) {
                    case TTIEnum.TTI_10msec:
                        return 1;
                    case TTIEnum.TTI_20msec:
                        return(2);
                    case TTIEnum.TTI_40msec:
                        return(4);
                    case TTIEnum.TTI_80msec:
                        return(8);
                    default:
                        throw new System.ApplicationException();
                }
            }
        }
#endregion
    }

}
