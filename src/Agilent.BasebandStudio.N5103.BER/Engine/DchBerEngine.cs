/*
 * Measures bit and block error rates on DPDCH transport channels from soft I/Q symbols. Apply
 * builds a DPDCH_Decoder fed by a BlockDataGen source, one CoderNode per decoded block, and a PN9
 * checker, BER counter and BLER counter per transport channel. Synchronization slides a
 * one-max-TTI window across its input a frame at a time until the target channel locks, and keeps
 * the symbols after that window. Measurement prepends those leftovers to each new input, decodes
 * whole max TTIs and carries the rest forward. Scale, DpdchSetting and SyncThreshold must be set
 * before Apply.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine {
    internal class DchBerEngine : BerEngine {
        private ErrorCounter _errorCounter = null;

        private ErrorCounter[] _berCounter = null;
        private ErrorCounter[] _blerCounter = null;

        /// <summary>
        /// Outer index is the transport channel and inner index is the block within one max TTI.
        /// </summary>
        private CoderNode[][] _DecoderOutNode = null;

        private BlockDataGen _iqDataGen = null;

        private BerPn9[] _BertPn9 = null;

        private int _symbolsPerMaxTti;
        private int _symbolsPerFrame;

        private int _scale = 0;

        private int _targetCh = 0;
        private int _synchCh;
        private int _targetMeas = 0;

        private DpdchSetting _dpdchSetting = null;

        private double _syncThreshold = 0;

        /// <summary>
        /// Input symbols not yet decoded, which stay null until Synchronization locks.
        /// </summary>
        private object[] _restSymbols = null;

        internal DchBerEngine() { }

        internal int TargetCh {
            get { return _targetCh; }
            set { _targetCh = value; }
        }

        internal int TargetMeas {
            get { return _targetMeas; }
            set { _targetMeas = value; }
        }

        internal int Scale {
            get { return _scale; }
            set { _scale = value; }
        }

        internal DpdchSetting DpdchSetting {
            get { return _dpdchSetting; }
            set { _dpdchSetting = value; }
        }

        /// <summary>
        /// The decoder and counters are rebuilt on each call, so earlier counts are dropped. When
        /// TargetMeas is 0, GetErrorCounter returns the target channel's BLER counter, and for any
        /// other value it returns the BER counter.
        /// </summary>
        public bool Apply() {
            SetupDecoder(_dpdchSetting);

            InitializeBerBler(_dpdchSetting.TrchSetting.Length);
            SetPn9SyncThreshold();

            if (TargetMeas == 0) {
                // for synchronization
                _errorCounter = _blerCounter[TargetCh];
            }
            else {
                // for measurement
                _errorCounter = _berCounter[TargetCh];
            }
            return true;
        }

        private void SetupDecoder(DpdchSetting dpdchSetting) {
            DPDCH_Decoder dpdchDecoder = new DPDCH_Decoder();
            dpdchDecoder.DpdchSetting = dpdchSetting;
            dpdchDecoder.InputTypeIsBit = false;
            dpdchDecoder.Scale = _scale;

            dpdchDecoder.Apply();

            _DecoderOutNode = new CoderNode[dpdchSetting.TrchSetting.Length][];
            int blockIndex = 0;
            for (int i = 0; i < dpdchSetting.TrchSetting.Length; i++) {
                // Blocks per max TTI: 1 block with a 2-frame TTI under a 4-frame max TTI gives 1 *
                // (4 / 2) = 2 nodes. blockIndex keeps counting across channels, so each node
                // addresses a distinct decoder output block.
                int numberOfBlocks = dpdchSetting.TrchSetting[i].NumberOfBlocks * (dpdchSetting.MaxTTI.nFrames / dpdchSetting.TrchSetting[i].TTI.nFrames);
                _DecoderOutNode[i] = new CoderNode[numberOfBlocks];
                for (int j = 0; j < _DecoderOutNode[i].Length; j++, blockIndex++) {
                    _DecoderOutNode[i][j] = new CoderNode(dpdchDecoder, blockIndex);
                }
            }

            _iqDataGen = new BlockDataGen("0");
            _iqDataGen.BlockSize = dpdchDecoder.SymbolPerFrame;
            CoderNode node = new CoderNode(_iqDataGen);
            dpdchDecoder.ConnectSourceNode(node);

            _symbolsPerMaxTti = dpdchDecoder.SymbolPerFrame * dpdchSetting.MaxTTI.nFrames;
            _symbolsPerFrame = dpdchDecoder.SymbolPerFrame;

            _synchCh = dpdchSetting.TrchNumOfMaxTTI;
        }

        private void InitializeBerBler(int nChannels) {
            _BertPn9 = new BerPn9[nChannels];
            _berCounter = new ErrorCounter[nChannels];
            _blerCounter = new ErrorCounter[nChannels];
            for (int i = 0; i < nChannels; i++) {
                _BertPn9[i] = new BerPn9();
                _berCounter[i] = new ErrorCounter();
                _blerCounter[i] = new ErrorCounter();
            }
        }

        public double SyncThreshold {
            get {
                return _syncThreshold;
            }
            set {
                if (value != _syncThreshold) {
                    _syncThreshold = value;
                }
            }
        }

        /// <summary>
        /// This clears PN9 state and BER counts only, so BLER counts survive. The current
        /// SyncThreshold is then pushed to every checker again.
        /// </summary>
        private void ResetPn9SyncBer() {
            int nChannel = _BertPn9.Length;
            for (int i = 0; i < nChannel; i++) {
                _BertPn9[i].Initialize();
                _berCounter[i].CounterReset();
            }
            SetPn9SyncThreshold();
        }

        private void SetPn9SyncThreshold() {
            int nChannel = _BertPn9.Length;
            for (int i = 0; i < nChannel; i++) {
                _BertPn9[i].SyncThreshold = _syncThreshold;
            }
        }

        /// <summary>
        /// Unlike the sync reset, this clears both the BER and BLER counters of every channel and
        /// gives them all the same upper limit.
        /// </summary>
        public void ResetErrorCounter(int upperLimit) {
            int nChannel = _BertPn9.Length;
            for (int i = 0; i < nChannel; i++) {
                _berCounter[i].CounterReset();
                _blerCounter[i].CounterReset();
                _berCounter[i].CounterUpperLimit = upperLimit;
                _blerCounter[i].CounterUpperLimit = upperLimit;
            }
        }

        public ErrorCounter GetErrorCounter() {
            return _errorCounter;
        }

        public bool Synchronization(int[] iqData) {
            bool result = false;

            ResetPn9SyncBer();
            _restSymbols = null;
            // Input too short for one max TTI returns false and leaves _restSymbols null, so
            // Measurement would throw.
            if (iqData.Length < _symbolsPerMaxTti) return result;

            object[] sourceData = new object[_symbolsPerMaxTti];
            // Counts the extra one-frame shifts that still fit a full window. With 100 symbols per
            // frame, 400 per max TTI and 750 inputs, nBlock = 3 and windows start at 0, 100, 200
            // and 300.
            int nBlock = (iqData.Length - _symbolsPerMaxTti) / _symbolsPerFrame;

            // The || result keeps the loop going for one pass after lock, so the branch below can
            // save the leftovers.
            for (int b = 0; b <= nBlock || result; ++b) {
                if (result == true) {
                    // This is the end of the window that locked one pass earlier. A lock at b = 1
                    // is handled at b = 2, using 100 + 400 = 500 symbols and keeping 250.
                    int numUsedInputSymbol = (b - 1) * _symbolsPerFrame + _symbolsPerMaxTti;
                    _restSymbols = new object[iqData.Length - numUsedInputSymbol];
                    Array.Copy(iqData, numUsedInputSymbol, _restSymbols, 0, _restSymbols.Length);
                    return true;
                }
                Array.Copy(iqData, b * _symbolsPerFrame, sourceData, 0, sourceData.Length);
                _iqDataGen.SetSourceData(sourceData);

                for (int i = 0; i < _DecoderOutNode.Length; i++) {
                    for (int j = 0; j < _DecoderOutNode[i].Length; j++) {
                        object[] decodedBlock = _DecoderOutNode[i][j].GetBlockData();
                        // After a lock mid-window, the remaining blocks of that window are already
                        // counted. Every channel's last-element flag goes to BLER, and the target
                        // channel also updates BER.
                        if (result == true) { //synced
                            _blerCounter[i].AddDataBit((int)decodedBlock[decodedBlock.Length - 1]);
                            if (i == _targetCh) {
                                _BertPn9[i].UpdateBerResult(decodedBlock, decodedBlock.Length - 1, _berCounter[i]);
                            }
                        }
                        else { // not synced
                            if (i == _targetCh) {
                                // Before lock, only target-channel blocks whose last element is 0
                                // are counted. With TargetMeas 1, lock needs a PN9 match on the
                                // payload; otherwise the first such block counts as lock.
                                if ((int)decodedBlock[decodedBlock.Length - 1] == 0) {
                                    _blerCounter[i].AddDataBit((int)decodedBlock[decodedBlock.Length - 1]);
                                    if (_targetMeas == 1) {
                                        result = _BertPn9[i].SyncPn9(decodedBlock, decodedBlock.Length - 1, _berCounter[i]);
                                    }
                                    else {
                                        result = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        public void Measurement(int[] iqData) {
            object[] targetTtiSymbols = null;
            int remain = 0;
            int nTargetTTI = 0;

            // Synchronization must have locked first.
            if (_restSymbols == null) throw new ApplicationException();

            remain = _restSymbols.Length + iqData.Length;
            // Only whole max TTIs are decoded. For example, 250 leftover plus 600 new gives 850,
            // so 2 TTIs (800 symbols) are decoded and 50 are kept.
            nTargetTTI = remain / _symbolsPerMaxTti;
            targetTtiSymbols = new object[nTargetTTI * _symbolsPerMaxTti];

            object[] remainSymbols = new object[remain];
            Array.Copy(_restSymbols, 0, remainSymbols, 0, _restSymbols.Length);
            Array.Copy(iqData, 0, remainSymbols, _restSymbols.Length, iqData.Length);
            Array.Copy(remainSymbols, 0, targetTtiSymbols, 0, targetTtiSymbols.Length);
            _restSymbols = new object[remain - targetTtiSymbols.Length];
            Array.Copy(remainSymbols, targetTtiSymbols.Length, _restSymbols, 0, _restSymbols.Length);

            _iqDataGen.SetSourceData(targetTtiSymbols);

            // Each pass reads every block node once. Here every channel, not just the target,
            // updates both BLER and BER.
            for (int n = 0; n < nTargetTTI; n++) {
                for (int i = 0; i < _DecoderOutNode.Length; i++) {
                    for (int j = 0; j < _DecoderOutNode[i].Length; j++) {
                        object[] decodedBlock = _DecoderOutNode[i][j].GetBlockData();
                        _blerCounter[i].AddDataBit((int)decodedBlock[decodedBlock.Length - 1]);
                        _BertPn9[i].UpdateBerResult(decodedBlock, decodedBlock.Length - 1, _berCounter[i]);
                    }
                }
            }
        }
    }
}
