namespace Agilent.BasebandStudio.N5103.BER.Engine {
    /// <summary>
    /// PN9 checker, x^9 + x^5 + 1: b[n] = b[n-9] xor b[n-5].
    /// One instance follows one continuous sequence across calls.
    /// </summary>
    internal class BerPn9 {
        private const int _pn9Length = 9;

        /// <summary>
        /// Each element of bits must be a boxed int 0 or 1, or the casts throw.
        /// </summary>
        private int _register = 0; // the last 9 bits, the newest in bit 0

        private double _syncThreshold = 0;

        internal BerPn9() { }

        internal double SyncThreshold {
            get { return _syncThreshold; }
            set { _syncThreshold = value; }
        }

        internal void Initialize() {
            _register = 0;
        }

        internal bool SyncPn9(object[] bits, ErrorCounter c) {
            return SyncPn9(bits, bits.Length, c);
        }

        /// <summary>
        /// Loads the generator from the first 9 bits and compares the rest of the first length bits.
        /// </summary>
        /// <returns>true when the error ratio of the compared bits is under SyncThreshold</returns>
        internal bool SyncPn9(object[] bits, int length, ErrorCounter c) {
            // The first 9 received bits seed the register with the oldest in bit 8, so they are
            // never counted as errors.
            _register = 0;
            for (int i = 0; i < _pn9Length; i++) {
                _register = (_register << 1) | (int)bits[i];
            }
            int errors = Compare(bits, _pn9Length, length, c);
            // With length 9 the division is 0/0, which gives NaN; the comparison is then false, so
            // there is no sync.
            return (double)errors / (length - _pn9Length) < _syncThreshold;
        }

        internal void UpdateBerResult(object[] bits, ErrorCounter c) {
            UpdateBerResult(bits, bits.Length, c);
        }

        internal void UpdateBerResult(object[] bits, int length, ErrorCounter c) {
            Compare(bits, 0, length, c);
        }

        private int Compare(object[] bits, int start, int length, ErrorCounter c) {
            int errors = 0;
            for (int i = start; i < length; i++) {
                // Bit 8 holds b[n-9] and bit 4 holds b[n-5].
                int expected = ((_register >> 8) ^ (_register >> 4)) & 1;
                // The generated bit is shifted in, not the received one, so a received error does
                // not carry into later expectations.
                _register = ((_register << 1) | expected) & 0x1FF;
                int error = (int)bits[i] ^ expected;
                c.AddDataBit(error);
                errors += error;
            }
            return errors;
        }
    }
}
