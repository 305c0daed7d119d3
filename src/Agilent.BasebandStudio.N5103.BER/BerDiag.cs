/*
 * Holds optional BER diagnostic settings and, when enabled, writes captured demodulation data to a
 * file. Every method that touches a file is gated by MasterSwitch, which the constructor turns on
 * only when the environment variable named by BER_DIAG_ID equals the PASSWORD constant. A caller
 * picks a capture format with DiagSwDemodBitCapture and a path with FileName, then calls
 * SetupDemodFile to open the file, one of the DumpDemodData overloads for each batch, and Close at
 * the end. The remaining properties are clamped or hex-parsed values kept here for other code to
 * read.
 */
using System;
using System.Text;
using System.IO;

namespace Agilent.BasebandStudio.N5103.BER
{
    /// <summary>
    /// Chooses the demodulated-data capture format: NONE opens no file, BIN writes raw bytes, and
    /// TEXT writes one "I Q" pair per line under a header.
    /// </summary>
    public enum BerDiagDemodCapture
    {
        NONE = 0,
        BIN = 1,
        TEXT = 2
    }

    public class BerDiag
    {
        /// <summary>
        /// Name of the environment variable read by SetMasterSwitch; its value must match PASSWORD
        /// exactly for diagnostics to turn on.
        /// </summary>
        private const string BER_DIAG_ID = "AgilentEnigmaBerDiag";
        private const string PASSWORD = "1";
        private bool _masterSwitch = false;

        private BerDiagDemodCapture _diagSwDemodBitCapture = BerDiagDemodCapture.NONE;
        public bool DiagSwDemodPhaseCompenOff = false;
        private int _diagDpcchSlotFormat = 0;
        /// <summary>
        /// Path handed to FileInfo in SetupDemodFile; a relative name like this one resolves
        /// against the process's current directory, and no extension is added.
        /// </summary>
        private string _diagCaptureFileName = "berDemodBitDump";
        private bool _diagSwFrameAccumulationDiagMode = false;
        private int _diagSwFrameAccumulationNumOfAcc = 0;
        private int _diagSwFrameAccumulationNumOfRetry = 0;
        private bool _diagSwRegSetManual = false;
        private UInt32 _diagReg103H = 0;
        private UInt32 _diagReg103L = 0;
        private UInt32 _diagReg104H = 0;
        private UInt32 _diagReg104L = 0;
        private UInt32 _diagReg105H = 0;
        private UInt32 _diagReg105L = 0;
        private double _diagPn9SyncThresh = 0.3;
        /// <summary>
        /// SetupDemodFile opens at most one of these two, matching the capture format; the other
        /// stays null, and the DumpDemodData overloads use that null to skip writing.
        /// </summary>
        FileStream _diagFileStream = null;
        StreamWriter _diagStreamWriterForTextDemodBit = null;

        internal BerDiag()
        {
            // Reset clears _masterSwitch, so SetMasterSwitch must run after it; swapping the two
            // calls would leave diagnostics off whatever the environment says.
            Reset();
            SetMasterSwitch();
        }

        #region functions

        private void SetMasterSwitch()
        {
            // Compared with ==, so an unset variable (null) or any other value, including one with
            // extra spaces, leaves diagnostics off.
            string strDiagEnable = Environment.GetEnvironmentVariable(BER_DIAG_ID);
            if (strDiagEnable == PASSWORD)
            {
                _masterSwitch = true;
            }
            else
            {
                _masterSwitch = false;
            }
        }

        #endregion

        #region properties

        public bool MasterSwitch
        {
            get { return _masterSwitch; }
        }

        public BerDiagDemodCapture DiagSwDemodBitCapture
        {
            get { return _diagSwDemodBitCapture; }
            set { _diagSwDemodBitCapture = value; }
        }

        public int DiagDpcchSlotFormat
        {
            get { return _diagDpcchSlotFormat; }
            set { 
                // Clamps to 0..6: for example -2 stores 0 and 9 stores 6.
                if (value < 0) {_diagDpcchSlotFormat = 0;}
                else if (value > 6){_diagDpcchSlotFormat = 6;}
                else{_diagDpcchSlotFormat = value;} 
            }
        }

        public string FileName
        {
            get { return _diagCaptureFileName; }
            set { if (value != _diagCaptureFileName) { _diagCaptureFileName = value; }
            }
        }

        public bool DiagSwFrameAccumulationDiagMode
        {
            get { return _diagSwFrameAccumulationDiagMode; }
            set { if (value != _diagSwFrameAccumulationDiagMode) { _diagSwFrameAccumulationDiagMode = value; } }
        }

        public int DiagSwFrameAccumulationNumOfAcc
        {
            get { return _diagSwFrameAccumulationNumOfAcc; }
            set
            {
                if (value != _diagSwFrameAccumulationNumOfAcc)
                {
                    // Clamps to 0..8, so 12 stores 8 and -1 stores 0.
                    if (value < 0){_diagSwFrameAccumulationNumOfAcc = 0;}
                    else if (value > 8){_diagSwFrameAccumulationNumOfAcc = 8;}
                    else{_diagSwFrameAccumulationNumOfAcc = value;}
                }
            }
        }

        public int DiagSwFrameAccumulationNumOfRetry
        {
            get { return _diagSwFrameAccumulationNumOfRetry; }
            set
            {
                if (value != _diagSwFrameAccumulationNumOfRetry)
                {
                    // Only a lower bound applies; negatives become 0 and any positive count is
                    // kept as given.
                    if (value < 0) { _diagSwFrameAccumulationNumOfRetry = 0; }
                    else { _diagSwFrameAccumulationNumOfRetry = value; }
                }
            }
        }

        public bool DiagSwRegSetManual
        {
            get { return _diagSwRegSetManual; }
            set { if (value != _diagSwRegSetManual) { _diagSwRegSetManual = value; } }
        }

        public string DiagReg103H
        {
            // Returns lowercase hex with no leading zeros or prefix, e.g. 255 gives "ff" and 0
            // gives "0".
            get { return Convert.ToString(_diagReg103H,16); }
            set
            {
                // Parses base 16; a non-hex string throws FormatException and a value wider than
                // 32 bits throws OverflowException, leaving the field unchanged. The other five
                // register properties follow the same pattern.
                UInt32 uTemp = Convert.ToUInt32(value,16);
                if (uTemp != _diagReg103H) { _diagReg103H = uTemp; }
            }
        }

        public string DiagReg103L
        {
            get { return Convert.ToString(_diagReg103L,16); }
            set
            {
                UInt32 uTemp = Convert.ToUInt32(value,16);
                if (uTemp != _diagReg103L) { _diagReg103L = uTemp; }
            }
        }

        public string DiagReg104H
        {
            get { return Convert.ToString(_diagReg104H,16); }
            set
            {
                UInt32 uTemp = Convert.ToUInt32(value,16);
                if (uTemp != _diagReg104H) { _diagReg104H = uTemp; }
            }
        }

        public string DiagReg104L
        {
            get { return Convert.ToString(_diagReg104L,16); }
            set
            {
                UInt32 uTemp = Convert.ToUInt32(value,16);
                if (uTemp != _diagReg104L) { _diagReg104L = uTemp; }
            }
        }

        public string DiagReg105H
        {
            get { return Convert.ToString(_diagReg105H,16); }
            set
            {
                UInt32 uTemp = Convert.ToUInt32(value,16);
                if (uTemp != _diagReg105H) { _diagReg105H = uTemp; }
            }
        }

        public string DiagReg105L
        {
            get { return Convert.ToString(_diagReg105L,16); }
            set
            {
                UInt32 uTemp = Convert.ToUInt32(value,16);
                if (uTemp != _diagReg105L) { _diagReg105L = uTemp; }
            }
        }

        public double DiagPn9SyncThresh
        {
            get { return _diagPn9SyncThresh; }
            set { 
                if (value != _diagPn9SyncThresh) 
                { 
                    _diagPn9SyncThresh = value; 
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Restores defaults for the capture, phase-compensation, slot-format and accumulation-mode
        /// settings, but not the file name, counts, register values or threshold. It also clears
        /// _masterSwitch, and since only the constructor reads the environment, calling Reset later
        /// leaves every file method doing nothing for the rest of this object's life.
        /// </summary>
        public void Reset()
        {
            _masterSwitch = false;
            DiagSwDemodBitCapture = BerDiagDemodCapture.NONE;
            DiagSwDemodPhaseCompenOff = false;
            DiagDpcchSlotFormat = 0;
            DiagSwFrameAccumulationDiagMode = false;
        }

        public void SetupDemodFile()
        {
            if (MasterSwitch == false) { return; }

            // Both handles are cleared first so that with a format of NONE nothing is open and the
            // dump methods write nothing.
            _diagFileStream = null;
            _diagStreamWriterForTextDemodBit = null;

            FileInfo fileInfo = new FileInfo(FileName);
            if (DiagSwDemodBitCapture == BerDiagDemodCapture.BIN)
            {
                // FileMode.Create replaces any existing file of that name, so each setup starts an
                // empty binary capture.
                _diagFileStream = fileInfo.Open(System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
            }
            if (DiagSwDemodBitCapture == BerDiagDemodCapture.TEXT)
            {
                // Registering the code-pages provider makes the "sjis" encoding available on
                // runtimes that do not ship it built in; GetEncoding would fail without it.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                // The header goes through a non-appending writer, which truncates the file; the
                // writer is then reopened in append mode so later DumpDemodData calls add lines
                // after the header.
                _diagStreamWriterForTextDemodBit = new StreamWriter(fileInfo.FullName, false, System.Text.Encoding.GetEncoding("sjis"));
                _diagStreamWriterForTextDemodBit.Write("I Q\n");
                _diagStreamWriterForTextDemodBit.Close();
                _diagStreamWriterForTextDemodBit = new StreamWriter(fileInfo.FullName, true, System.Text.Encoding.GetEncoding("sjis"));
            }
        }

        public void Close()
        {
            // With diagnostics off, SetupDemodFile opened nothing, so there is nothing to close.
            if (MasterSwitch == false) { return; }

            if (_diagFileStream != null)
            {
                _diagFileStream.Close();
                _diagFileStream = null;
            }
            if (_diagStreamWriterForTextDemodBit != null)
            {
                _diagStreamWriterForTextDemodBit.Close();
                _diagStreamWriterForTextDemodBit = null;
            }
        }

        public void DumpDemodData(byte[] array, int offset, int length)
        {
            // Writes bytes only in BIN mode; in TEXT or NONE mode _diagFileStream is null and the
            // call does nothing.
            if (MasterSwitch == false) { return; }

            if (_diagFileStream != null)
            {
                _diagFileStream.Write(array, offset, length);
            }
        }

        public void DumpDemodData(int[] iData, int[] qData)
        {
            // Writes one line per index, e.g. iData {1,-1} and qData {0,1} give "1 0" and "-1 1".
            // qData must be at least as long as iData, or the indexing throws.
            if (MasterSwitch == false) { return; }

            if (_diagStreamWriterForTextDemodBit != null)
            {
                for (int i = 0; i < iData.Length; i++)
                {
                    // StreamWriter buffers its output, so these lines may not reach the file until
                    // Close flushes it.
                    _diagStreamWriterForTextDemodBit.Write(iData[i].ToString() + " " + qData[i].ToString() + "\n");
                }
            }
        }

        #endregion
    }
}
