/*
 * Tests drive BerController through Host. Host gives it the stub hardware and monitors, so a test
 * can set readings such as PilotBitErrorsPerFrame or DemodOutputBufferUsagePercentage directly.
 * Results are read back from the controller and from the posted statuses and messages. The
 * measurement tests generate an uplink with a fade that inverts every Nth frame, so the expected
 * error counts follow from the frame count. DiagnosticsTests change a process-wide environment
 * variable, so their collection does not run in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Agilent.BasebandStudio.N5101A;
using Agilent.BasebandStudio.N5103.BER;
using Agilent.BasebandStudio.N5103.BER.Engine;
using Agilent.BasebandStudio.N5103.CommonUtilities;
using Agilent.BasebandStudio.N5103.Hardware;
using BerHost;
using Xunit;

namespace Ber.Tests
{
    public class BerControllerTests
    {
        /// <summary>
        /// Single throws if the name is missing or appears twice, so each call also checks that
        /// there is exactly one status of that name.
        /// </summary>
        private static string StatusValue(Host host, string name)
        {
            return host.StatusMonitor.Statuses.Single(s => s.Name == name).Value;
        }

        /// <summary>
        /// Counts exact text matches, so a result of 0 shows the message was never posted.
        /// </summary>
        private static int Posted(Host host, string text)
        {
            return host.MessageMonitor.Messages.Count(m => m.Text == text);
        }

        [Fact]
        public void SettingsAreCheckedCoupledAndMarkTheModel()
        {
            BerController ber = new BerController();
            BerModel model = (BerModel)ber.ControllerModel;
            List<BerParam> changed = new List<BerParam>();
            model.ModelChanged += (sender, e) => changed.Add(((BerEventArgs)e).Param);

            // Refused values leave the old ones in place. The asserts below show the defaults 0
            // and 10000 kept and the model still clean.
            Assert.Throws<ArgumentOutOfRangeException>(() => ber.ScramblingCode = 16777216);
            Assert.Throws<ArgumentOutOfRangeException>(() => ber.NumberOfBitsOrBlocks = 1);
            Assert.Throws<ArgumentOutOfRangeException>(() => ber.PassFailLimit = 0.00004);
            Assert.Equal(0, ber.ScramblingCode);
            Assert.Equal(10000, ber.NumberOfBitsOrBlocks);
            Assert.False(model.IsDirty);

            // BLER is set first on purpose. Choosing PN9 then forces TargetChannel to DPDCH and
            // MeasurementType back to BER, while DPDCHSlotFormat stays free to set.
            ber.MeasurementType = MeasurementType.BLER;
            ber.DPDCHDataType = DPDCHDataType.PN9;
            Assert.Equal(TargetChannel.DPDCH, ber.TargetChannel);
            Assert.Equal(MeasurementType.BER, ber.MeasurementType);
            ber.DPDCHSlotFormat = 4;
            Assert.Equal(4, ber.DPDCHSlotFormat);

            // Switching back to RMC_12_2 resets the slot format to 2 and the channel to DCH1. The
            // first four change events are checked in the order they are raised.
            ber.DPDCHDataType = DPDCHDataType.RMC_12_2;
            Assert.Equal(2, ber.DPDCHSlotFormat);
            Assert.Equal(TargetChannel.DCH1, ber.TargetChannel);
            Assert.True(model.IsDirty);
            Assert.Equal(new[] { BerParam.MeastumentType, BerParam.DPCCHDataType, BerParam.TargetChannel, BerParam.MeastumentType },
                changed.Take(4));
        }

        [Fact]
        public void SavedModelRestoresTheSettingsAndNotTheResults()
        {
            BerController ber = new BerController();
            ber.ScramblingCode = 1234;
            ber.DPCCHSlotFormat = 3;
            ber.TargetChannel = TargetChannel.DCH2;
            ber.MeasurementType = MeasurementType.BLER;
            ber.NumberOfBitsOrBlocks = 500;
            ber.FrameSynchronizationMode = FrameSynchronizationMode.Manual;
            ber.FrameTriggerDelay = 100;
            ((BerModel)ber.ControllerModel).TotalBitsBlocks = 77;

            XmlSerializer serializer = new XmlSerializer(typeof(BerModel));
            StringWriter saved = new StringWriter();
            serializer.Serialize(saved, ber.ControllerModel);
            BerModel loaded = (BerModel)serializer.Deserialize(new StringReader(saved.ToString()));

            BerController restored = new BerController();
            // Restores in two steps, Copy from the deserialized model and then PostLoad, before
            // the settings are read.
            restored.ControllerModel.Copy(loaded);
            restored.PostLoad();

            Assert.Equal(1234, restored.ScramblingCode);
            Assert.Equal(3, restored.DPCCHSlotFormat);
            Assert.Equal(TargetChannel.DCH2, restored.TargetChannel);
            Assert.Equal(MeasurementType.BLER, restored.MeasurementType);
            Assert.Equal(500, restored.NumberOfBitsOrBlocks);
            Assert.Equal(FrameSynchronizationMode.Manual, restored.FrameSynchronizationMode);
            Assert.Equal(100, restored.FrameTriggerDelay);
            Assert.Equal(0, restored.TotalBitsBlocks);
        }

        [Fact]
        public void SessionStartProgramsTheDemodulator()
        {
            Host host = new Host();
            host.Ber.ScramblingCode = 5;
            host.Ber.DPCCHSlotFormat = 1;
            host.Ber.FrameSynchronizationMode = FrameSynchronizationMode.Manual;
            host.Ber.FrameTriggerDelay = 123;
            host.StartSession(0);

            // The expected code has 38400 entries, each packing code[0] into bit 1 and code[1]
            // into bit 0 of a ulong.
            DataBitArray[] code = new ScramblingCodeGen().LongCode(5, 38400);
            Assert.Equal(Enumerable.Range(0, 38400).Select(i => (ulong)((code[0][i] << 1) | code[1][i])), host.Hardware.ScramblingCode);
            SlotFormatDpcch dpcch = new SlotFormatDpcch(1);
            // PilotBits entries with bit 1 set are pilot bits, so 15 slots give 15 × N_Pilot of
            // them.
            Assert.Equal(15 * dpcch.N_Pilot, host.Hardware.PilotBits.Count(x => (x & 2) != 0));
            // Skip(140) lands on slot 14, which implies 10 entries per slot. Each pilot entry is 2
            // | bit.
            Assert.Equal(dpcch.PilotPattern(14).Select(b => (ulong)(2 | b)), host.Hardware.PilotBits.Skip(140).Take(dpcch.N_Pilot));
            // Manual mode is checked to set Slot_Timing, with FrameTriggerDelay (123) as the
            // test-mode data and the external frame trigger on.
            Assert.Equal(DemodTestSelect.Slot_Timing, host.Hardware.DemodTestMode);
            Assert.Equal(123u, host.Hardware.DemodTestModeData);
            Assert.True(host.Hardware.DemodExternalFrameTrigger);
            Assert.Equal(DemodInputWidthEnum.ACQUMEMORY_REC_IW8BIT, host.Hardware.DemodInputWidth);
            Assert.True(host.Hardware.IsDemodRunning);
            Assert.Equal(1, Posted(host, "Demodulator sync established."));

            // In Calibration mode the test mode returns to Normal. FrameTriggerDelay is read back
            // from DemodAcquMaxLocation, here 777.
            host.Ber.FrameSynchronizationMode = FrameSynchronizationMode.Calibration;
            host.Hardware.DemodAcquMaxLocation = 777;
            host.StartSession(0);
            Assert.Equal(DemodTestSelect.Normal, host.Hardware.DemodTestMode);
            Assert.True(host.Hardware.DemodExternalFrameTrigger);
            Assert.Equal(777, host.Ber.FrameTriggerDelay);
        }

        [Fact]
        public void DemodulatorSyncFailureStopsTheSession()
        {
            Host host = new Host();
            host.Hardware.PilotBitErrorsPerFrame = 30; // of 90 pilot bits a frame
            host.Ber.NumberOfBitsOrBlocks = 1000;
            host.StartSession(0);

            // With a third of the pilot bits in error, demodulator sync fails. The later asserts
            // show the sync accumulation set to 8 and no decoder sync attempted or bits counted
            // while streaming.
            Assert.Equal(1, Posted(host, "Demodulator sync failed."));
            Assert.Equal(8u, host.Hardware.DemodFrameAccumulationForSync);
            host.Stream(3);
            Assert.Equal(0, Posted(host, "Try to establish decoder sync..."));
            Assert.Equal(0, host.Ber.TotalBitsBlocks);
        }

        [Fact]
        public void RawPn9BerCountsTheInvertedFrames()
        {
            Host host = new Host();
            host.Ber.DPDCHDataType = DPDCHDataType.PN9;
            host.Ber.NumberOfBitsOrBlocks = 12000;
            // With 90 pilot bits a frame, 9 errors per frame gives a pilot BER of 9/90 = 0.1.
            host.Hardware.PilotBitErrorsPerFrame = 9;
            // Fade 10 inverts every 10th frame, so every bit of 1 frame in 10 is wrong. That gives
            // 1200 of 12000 bits, a BER of 0.1, shown with 8 decimals in the status.
            host.StartSession(10);
            host.Stream(10);

            Assert.Equal(1, host.Completions);
            Assert.Equal(12000, host.Ber.TotalBitsBlocks);
            Assert.Equal(1200, host.Ber.ErrorBitsBlocks);
            Assert.Equal(0.1, host.Ber.BEROrBLERResult);
            Assert.Equal(PassFail.Fail, host.Ber.PassFailResult);
            Assert.Equal(0.1, host.Ber.PilotBERResult);
            Assert.Equal("1200", StatusValue(host, "Error Bits or Blocks"));
            Assert.Equal("0.10000000", StatusValue(host, "BER or BLER Result"));
            Assert.Equal("Fail", StatusValue(host, "Pass/Fail"));
            // A single measurement ends back in READY once it completes.
            Assert.Equal(BerInternalState.READY, host.Ber.GetBerStateMachine().GetState());
        }

        [Fact]
        public void Dch1BerOfACleanUplinkPasses()
        {
            Host host = new Host();
            host.Ber.NumberOfBitsOrBlocks = 2000;
            int totalSeen = 0;
            // The handler reads the total when the event fires, which shows that 2000 is already
            // counted at completion.
            host.Ber.OnBerComplete += (sender, e) => totalSeen = host.Ber.TotalBitsBlocks;
            host.StartSession(0);
            host.Stream(10);

            Assert.Equal(1, host.Completions);
            Assert.Equal(2000, totalSeen);
            Assert.Equal(2000, host.Ber.TotalBitsBlocks);
            Assert.Equal(0, host.Ber.ErrorBitsBlocks);
            Assert.Equal(PassFail.Pass, host.Ber.PassFailResult);

            // a 10-frame buffer leaves 6 frames after sync, more than the 4 frames of the 40 ms TTI; then 1-frame buffers
            host.StartSession(0);
            host.Ber.ProcessData(host.Uplink.NextBuffer(10));
            // Feeds single frames, up to 40, until the second completion. This shows a measurement
            // that resumes from leftover frames still completes without errors.
            for (int n = 0; n < 40 && host.Completions == 1; n++)
            {
                host.Ber.ProcessData(host.Uplink.NextBuffer(1));
            }
            Assert.Equal(2, host.Completions);
            Assert.Equal(0, host.Ber.ErrorBitsBlocks);
        }

        [Fact]
        public void ExampleRefusesAnUnknownArgument()
        {
            // Main is invoked through the assembly entry point. DCH3 fails Enum.Parse, so Main
            // returns 1.
            Assert.Equal(1, typeof(Host).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "DCH3", "BER" } }));
        }

        [Fact]
        public void Dch2BlerCountsTheBlocksOfInvertedFrames()
        {
            Host host = new Host();
            host.Ber.TargetChannel = TargetChannel.DCH2;
            host.Ber.MeasurementType = MeasurementType.BLER;
            host.Ber.NumberOfBitsOrBlocks = 20;
            // With fade 10, frames 10 and 20 are inverted and fall in two different 4-frame
            // blocks.
            host.StartSession(10);
            host.Stream(20);

            Assert.Equal(1, host.Completions);
            Assert.Equal(20, host.Ber.TotalBitsBlocks);
            Assert.Equal(8, host.Ber.ErrorBitsBlocks); // 2 of every 5 blocks of 4 frames hold an inverted frame
            Assert.Equal(PassFail.Fail, host.Ber.PassFailResult);
        }

        [Fact]
        public void ContinuousModeRepeatsUntilStopped()
        {
            Host host = new Host();
            int stateChanges = 0;
            host.Ber.GetBerStateMachine().BERStateChanged += (sender, e) => stateChanges++;
            // In continuous mode each completion restarts the measurement, so each Stream call
            // stops at one more completion while the state stays RUN.
            host.Ber.MeasurementMode = MeasurementMode.Continuous;
            host.Ber.NumberOfBitsOrBlocks = 2000;
            host.StartSession(0);
            host.Stream(10);
            host.Stream(10);

            Assert.Equal(2, host.Completions);
            Assert.Equal(BerInternalState.RUN, host.Ber.GetBerStateMachine().GetState());
            host.Ber.StopBerMeasurement();
            // StopBerMeasurement takes effect only when the next buffer is processed, which is why
            // one buffer is streamed before READY is checked.
            host.Stream(1);
            Assert.Equal(BerInternalState.READY, host.Ber.GetBerStateMachine().GetState());
            Assert.True(stateChanges > 0);

            host.Ber.Stop();
            int total = host.Ber.TotalBitsBlocks;
            // After Stop, streamed buffers are ignored: the state is DORMANT and the total does
            // not change.
            host.Stream(3);
            Assert.False(host.Ber.IsPlaying);
            Assert.Equal(BerInternalState.DORMANT, host.Ber.GetBerStateMachine().GetState());
            Assert.Equal(total, host.Ber.TotalBitsBlocks);
        }

        [Fact]
        public void OverflowStopsAndUplinkChangeResyncs()
        {
            Host host = new Host();
            host.Ber.NumberOfBitsOrBlocks = 2000;
            host.StartSession(0);
            host.Stream(1);
            // A full output buffer posts the overflow message and drops the state to IDLE. The
            // next two buffers at 0% leave exactly one decoder-sync message posted.
            host.Hardware.DemodOutputBufferUsagePercentage = 100;
            host.Stream(1);

            Assert.Equal(1, Posted(host, "Overflow error in BER."));
            Assert.Equal(BerInternalState.IDLE, host.Ber.GetBerStateMachine().GetState());
            host.Hardware.DemodOutputBufferUsagePercentage = 0;
            host.Stream(2);
            Assert.Equal(1, Posted(host, "Decoder sync established."));

            // An uplink change restarts the measurement. It posts a second "Start BER." and a
            // second decoder sync, then counts the full 2000 bits.
            host.Ber.UplinkOperatingStateChanged(true);
            host.Stream(10);
            Assert.Equal(2, Posted(host, "Start BER."));
            Assert.Equal(2, Posted(host, "Decoder sync established."));
            Assert.Equal(2000, host.Ber.TotalBitsBlocks);
            Assert.True(host.Ber.IsPlaying);
        }
    }

    /// <summary>
    /// Setting the environment variable affects the whole process, so these tests must not overlap
    /// with others that could read it.
    /// </summary>
    [CollectionDefinition("Environment", DisableParallelization = true)]
    public class EnvironmentCollection
    {
    }

    [Collection("Environment")]
    public class DiagnosticsTests
    {
        /// <summary>
        /// Capture files are written only while this variable is set. The first session, run
        /// without it, is checked to create no file.
        /// </summary>
        private const string DiagVariable = "AgilentEnigmaBerDiag";

        /// <summary>
        /// Returns the buffer that was fed in so the test can compare it with the file. The file is
        /// read only after IntermediateStop.
        /// </summary>
        private static StreamingBuffer CaptureSession(BerDiagDemodCapture capture, string file)
        {
            Host host = new Host();
            host.Ber.Diag.DiagSwDemodBitCapture = capture;
            host.Ber.Diag.FileName = file;
            host.StartSession(0);
            StreamingBuffer buffer = host.Uplink.NextBuffer(1);
            host.Ber.ProcessData(buffer);
            host.Ber.IntermediateStop();
            return buffer;
        }

        [Fact]
        public void DiagnosticCaptureWritesTheStreamOnlyWhenEnabled()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            CaptureSession(BerDiagDemodCapture.BIN, Path.Combine(dir, "off.bin"));
            Assert.False(File.Exists(Path.Combine(dir, "off.bin")));

            Environment.SetEnvironmentVariable(DiagVariable, "1");
            try
            {
                StreamingBuffer bin = CaptureSession(BerDiagDemodCapture.BIN, Path.Combine(dir, "demod.bin"));
                Assert.Equal(bin.Data, File.ReadAllBytes(Path.Combine(dir, "demod.bin")));

                StreamingBuffer text = CaptureSession(BerDiagDemodCapture.TEXT, Path.Combine(dir, "demod.txt"));
                string[] lines = File.ReadAllLines(Path.Combine(dir, "demod.txt"));
                // The TEXT capture has an "I Q" header and one line per 8-byte symbol. The
                // generated uplink puts 0 on Q, so each line ends in " 0".
                Assert.Equal(1 + text.Length / 8, lines.Length);
                Assert.Equal("I Q", lines[0]);
                Assert.Equal(BitConverter.ToInt32(text.Data, 0) + " 0", lines[1]);
            }
            finally
            {
                // Cleared in finally so that later tests run with capture off even when an assert
                // fails.
                Environment.SetEnvironmentVariable(DiagVariable, null);
                Directory.Delete(dir, true);
            }
        }
    }
}
