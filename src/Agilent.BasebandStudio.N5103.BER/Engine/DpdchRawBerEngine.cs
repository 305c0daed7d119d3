/*
 * Measures bit error rate on raw DPDCH samples without channel decoding. Each integer sample is
 * hard-decided into a bit and checked against a PN9 sequence by one BerPn9 and one ErrorCounter.
 * Apply must run before the other calls, and Synchronization locks on a single buffer. Each
 * Measurement call then scores its own buffer, with no carry-over between calls.
 */
namespace Agilent.BasebandStudio.N5103.BER.Engine {
    internal class DpdchRawBerEngine : BerEngine {
        private DpdchSetting _dpdchSetting = null;

        private BerPn9 _bertPn9 = null;
        private ErrorCounter _berCounter = null;

        private double _syncThreshold = 0;

        internal DpdchRawBerEngine() { }

        internal DpdchSetting DpdchSetting {
            get { return _dpdchSetting; }
            set { _dpdchSetting = value; }
        }

        /// <summary>
        /// SyncThreshold is copied only here, so changes made after Apply do not reach the checker.
        /// </summary>
        private void InitializeBer() {
            _bertPn9 = new BerPn9();
            _berCounter = new ErrorCounter();
            _bertPn9.SyncThreshold = SyncThreshold;
        }

        private void ResetPn9SyncBer() {
            _bertPn9.Initialize();
            _berCounter.CounterReset();
        }

        public void ResetErrorCounter(int upperLimit) {
            _berCounter.CounterReset();
            _berCounter.CounterUpperLimit = upperLimit;
        }

        public ErrorCounter GetErrorCounter() {
            return _berCounter;
        }

        public bool Apply() {
            InitializeBer();
            return true;
        }

        private object[] hardDecision(int[] iqData) {
            object[] boolArray = new object[iqData.Length];
            for (int i = 0; i < boolArray.Length; i++) {
                // Positive samples become 0, and zero or negative samples become 1; for example,
                // {5, -3, 0} gives {0, 1, 1}.
                boolArray[i] = iqData[i] > 0 ? 0 : 1;
            }
            return boolArray;
        }

        public bool Synchronization(int[] iqData) {
            bool result = false;
            ResetPn9SyncBer();

            result = _bertPn9.SyncPn9(hardDecision(iqData), _berCounter);

            return result;
        }

        public double SyncThreshold {
            get {
                return _syncThreshold;
            }
            set {
                if (_syncThreshold != value) {
                    _syncThreshold = value;
                }
            }
        }

        public void Measurement(int[] iqData) {
            _bertPn9.UpdateBerResult(hardDecision(iqData), _berCounter);
        }
    }
}
