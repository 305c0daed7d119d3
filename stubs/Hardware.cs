// Stand-in for the demodulator hardware (Agilent.BasebandStudio.N5103.Hardware): not a device model.
// Each setting keeps the value written to it; while the demodulator runs, each read of DemodPilotBer
// counts one more received radio frame of pilot bits, PilotBitErrorsPerFrame of them in error.
using System;

namespace Agilent.BasebandStudio.N5103.Hardware
{
    [Flags]
    public enum PVD_Mask
    {
        I_P = 1,
        Q_P = 2
    }

    [Flags]
    public enum DemodSmbControl
    {
        I_P = 1,
        Q_P = 2
    }

    public enum DemodInput
    {
        Selection_111_101
    }

    public enum DemodChannel
    {
        Order_I_Q
    }

    public enum DemodInputWidthEnum
    {
        ACQUMEMORY_REC_IW4BIT,
        ACQUMEMORY_REC_IW5BIT,
        ACQUMEMORY_REC_IW6BIT,
        ACQUMEMORY_REC_IW7BIT,
        ACQUMEMORY_REC_IW8BIT,
        ACQUMEMORY_REC_IW9BIT,
        ACQUMEMORY_REC_IW10BIT
    }

    public enum DemodOsr
    {
        os2,
        os4
    }

    public enum DemodCodeSelect
    {
        NORMAL
    }

    public enum DemodTestSelect
    {
        Normal,
        Slot_Timing
    }

    public class HgController
    {
        private uint _pilotBitsPerFrame = 0;
        private uint _pilotBits = 0;
        private uint _pilotBitErrors = 0;

        public PVD_Mask SmbControl { get; set; }
        public ulong DemodSmbControl { get; set; }
        public DemodTestSelect DemodTestMode { get; set; }
        public uint DemodTestModeData { get; set; }
        public bool DemodExternalFrameTrigger { get; set; }
        public DemodInput DemodInputSelect { get; set; }
        public DemodChannel DemodChannelSelect { get; set; }
        public DemodInputWidthEnum DemodInputWidth { get; set; }
        public DemodOsr DemodOsrSelect { get; set; }
        public int DemodDataScaling { get; set; }
        public DemodCodeSelect DemodScrambleCodeSelect { get; set; }
        public DemodCodeSelect DemodPilotBitSelect { get; set; }
        public int DemodOutputBufferSize { get; set; }
        public int DemodOutputBufferStatusThreshold { get; set; }
        public bool DemodDisablePhaseCompensation { get; set; }
        public uint DemodFrameAccumulationForSync { get; set; }
        public uint DemodReg103H { get; set; }
        public uint DemodReg103L { get; set; }
        public uint DemodReg104H { get; set; }
        public uint DemodReg104L { get; set; }
        public uint DemodReg105H { get; set; }
        public uint DemodReg105L { get; set; }

        public ulong[] ScramblingCode { get; private set; }
        public ulong[] PilotBits { get; private set; }
        public bool IsDemodRunning { get; private set; }

        // readings
        public uint PilotBitErrorsPerFrame { get; set; }
        public uint DemodAcquMaxLocation { get; set; }
        public int DemodOutputBufferUsagePercentage { get; set; }

        public void InitScramblingCode(ulong[] code)
        {
            ScramblingCode = code;
        }

        public void InitPilotBits(ulong[] pilot)
        {
            PilotBits = pilot;
            _pilotBitsPerFrame = (uint)Array.FindAll(pilot, x => (x & 2) != 0).Length;
        }

        public void StartDemod()
        {
            IsDemodRunning = true;
        }

        public void StopDemod()
        {
            IsDemodRunning = false;
        }

        public void DemodResetErrorReport()
        {
        }

        public void DemodResetPilotRawBER()
        {
            _pilotBits = 0;
            _pilotBitErrors = 0;
        }

        public uint[] DemodPilotBer
        {
            get
            {
                if (IsDemodRunning && PilotBits != null)
                {
                    _pilotBits += _pilotBitsPerFrame;
                    _pilotBitErrors += PilotBitErrorsPerFrame;
                }
                return new uint[] { _pilotBits, _pilotBitErrors };
            }
        }
    }
}
