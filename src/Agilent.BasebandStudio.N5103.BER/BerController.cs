/*
 * Runs an uplink bit or block error rate measurement. Setters validate settings into a BerModel
 * and keep the data type, slot format, target channel and measurement type consistent with each
 * other. Result setters push changed values to five status entries. IntermediateStart builds a BER
 * engine, programs the demodulator through HgController and waits for demodulator sync.
 * ProcessData then dispatches each buffer by state: IDLE syncs the engine, READY and RUN feed it,
 * and RUN also refreshes results. Start and stop flags set by public methods are consumed on the
 * next buffer, and the error counter's completion callback publishes final results and raises
 * OnBerComplete.
 */
using System;
using System.Runtime.CompilerServices;
using Agilent.BasebandStudio.N5103.Uplink;
using Agilent.BasebandStudio.N5103.Hardware;
using Agilent.BasebandStudio.N5103.CommonUtilities;
using Agilent.BasebandStudio.N5103.BER.Engine;

namespace Agilent.BasebandStudio.N5103.BER
{
	/// <summary>
	/// BerController
	/// </summary>

   public partial class BerController : Controller, Destination
	{
      #region Constants
		/// <summary>
		/// Each _MIN/_MAX pair for a setting bounds the matching property setter, which throws
		/// ArgumentOutOfRangeException for a value outside it. In this class the result ranges
		/// appear only in the status descriptions built by the StatusMonitorModel setter.
		/// </summary>
		public const int ScramblingCode_MAX = 16777215;
		public const int ScramblingCode_MIN = 0;
		public const int ScramblingCode_DEFAULT = 0;

      public const int DPCCHSlotFormat_MAX = 5;
      public const int DPCCHSlotFormat_MIN = 0;
      public const int DPCCHSlotFormat_DEFAULT = 0;

      public const int DPDCHSlotFormat_MAX = 6;
      public const int DPDCHSlotFormat_MIN = 0;
      /// <summary>
      /// Coupling_DPDCHDataType_DPDCHSlotFormat forces this slot format whenever the data type is
      /// RMC_12_2.
      /// </summary>
      public const int DPDCHSlotFormat_DEFAULT = 2;


      public const DPDCHDataType DPDCHDataType_DEFAULT = DPDCHDataType.RMC_12_2;

      /// <summary>
      /// Coupling_DPDCHDataType_TargetChannel uses this to move the target off DPDCH when the data
      /// type is RMC_12_2.
      /// </summary>
      public const TargetChannel TargetChannel_DEFAULT = TargetChannel.DCH1;

      /// <summary>
      /// Coupling_TargetChannel_MeasurementType forces this type whenever the target is DPDCH.
      /// </summary>
      public const MeasurementType MeasurementType_DEFAULT = MeasurementType.BER;


      public const int NumberOfBitsOrBlocks_MAX = int.MaxValue;
      public const int NumberOfBitsOrBlocks_MIN = 2;
      public const int NumberOfBitsOrBlocks_DEFAULT = 10000;

      public const double PassFailLimit_MAX = 1.0;
      /// <summary>
      /// The PassFailLimit setter rounds to PassFailLimit_DIGIT decimals before it compares with
      /// these bounds.
      /// </summary>
      public const double PassFailLimit_MIN = 0.0001;
      public const double PassFailLimit_DEFAULT = 0.001;
      public const int PassFailLimit_DIGIT = 4;
      public const string PassFailLimit_GUI_FORMAT = "0.0000";


      public const FrameSynchronizationMode FrameSynchronizationMode_DEFAULT = FrameSynchronizationMode.Auto;
      /// <summary>
      /// Bounds both user input and the delay that calibration writes back in DemodSyncLoop.
      /// </summary>
      public const int FrameTriggerDelay_MAX = 38399;
      public const int FrameTriggerDelay_MIN = 0;
      public const int FrameTriggerDelay_DEFAULT = 0;


      public const int TotalBitsBlocks_MAX = int.MaxValue;
      public const int TotalBitsBlocks_MIN = 0;
      public const int TotalBitsBlocks_DEFAULT = 0;

      public const int ErrorBitsBlocks_MAX = int.MaxValue;
      public const int ErrorBitsBlocks_MIN = 0;
      public const int ErrorBitsBlocks_DEFAULT = 0;

      public const double BEROrBLERResult_MAX = 1.0;
      public const double BEROrBLERResult_MIN = 0.0;
      public const double BEROrBLERResult_DEFAULT = 0.0;
      public const int BEROrBLERResult_DIGIT = -1;
      public const string BEROrBLERResult_GUI_FORMAT = "0.00000000";

      /// <summary>
      /// ResetResult sets Pass, so a cleared result reads as passing until UpdateResult compares a
      /// real ratio.
      /// </summary>
      public const PassFail PassFailResult_DEFAULT = PassFail.Pass;

      public const double PilotBERResult_MAX = 1.0;
      public const double PilotBERResult_MIN = 0.0;
      public const double PilotBERResult_DEFAULT = 0.0;
      public const int PilotBERResult_DIGIT = -1;
      public const string PilotBERResult_GUI_FORMAT = "0.00000000";

      #endregion

      #region event and delegate
      /// <summary>
      /// Backing delegate for OnBerComplete. It is invoked on measurement completion and also from
      /// ErrMessage, so listeners hear about every error message too.
      /// </summary>
      private BerCompleteHandler _onBerComplete;
      public event BerCompleteHandler OnBerComplete
      {
         // Synchronized makes add and remove lock on the instance, so concurrent subscribe and
         // unsubscribe calls are serialized.
         [MethodImpl(MethodImplOptions.Synchronized)]
         add { _onBerComplete += value; }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove { _onBerComplete -= value; }
      }
      #endregion

      /// <summary>
      /// Holds the settings and results; the property getters and setters below read and write
      /// through it.
      /// </summary>
      private BerModel _m = null;

      /// <summary>
      /// Set by SetHardwareSystem and null until then. SetupDemodHW, DemodSyncLoop and UpdateResult
      /// all call through it.
      /// </summary>
      private HgController _hgController = null;
      /// <summary>
      /// Its State drives the dispatch in ProcessData, and its SyncRequest flag asks
      /// IdleStateProcessing for one engine sync attempt.
      /// </summary>
      private BerStateMachine _berStateMachine = null;

      /// <summary>
      /// Replaced on each IntermediateStart with a DpdchRawBerEngine or a DchBerEngine, chosen by
      /// TargetChannel; it is null before the first start.
      /// </summary>
      private BerEngine _berEngine = null;

      /// <summary>
      /// Status entry IDs filled in by the StatusMonitorModel setter; the result setters use them
      /// to update those entries.
      /// </summary>
      private string _totalBitsBlocksStatusID;
      private string _errorBitsBlocksStatusID;
      private string _resultStatusID;
      private string _pilotBerStatusID;
      private string _passFailStatusID;

      /// <summary>
      /// Passed as Scale to DchBerEngine only; nothing in this class changes it.
      /// </summary>
      private int _iqScale = 0x1FFFF;

      /// <summary>
      /// Front-panel values that reach the hardware only in SetupDemodHW, so a change takes effect
      /// at the next IntermediateStart.
      /// </summary>
      private int _sampleWidth;
      private int _overSamplingRatio;

      /// <summary>
      /// Single returns the state machine to READY after each completed count; other modes leave it
      /// in RUN.
      /// </summary>
      private MeasurementMode _measurementMode = MeasurementMode.Single;
      /// <summary>
      /// Demodulator sync is accepted when the pilot BER falls below 0.2, measured once at least
      /// 400 pilot bits have been counted.
      /// </summary>
      private double _pilotBerThreshOfDemodSync = 0.2;
      private int _numOfPilotBitsToCheckDemodSync = 400;

      /// <summary>
      /// Frame accumulation values that DemodSyncLoop tries in turn, restarting the demodulator
      /// once per entry: first 0, then 8.
      /// </summary>
      private uint[] _demodFrameAccumulationForSync = new uint[] { 0, 8 };

      /// <summary>
      /// Seconds allowed for each DemodSyncLoop attempt before the sync gives up.
      /// </summary>
      private static int DEMOD_SYNC_TIMEOUT = 10;

      /// <summary>
      /// Requests from StartBerMeasurement, StopBerMeasurement and UplinkOperatingStateChanged.
      /// Setting them changes nothing at once; ProcessData consumes them on the next buffer.
      /// </summary>
      private bool _berStartRequest = false;
      private bool _berStopRequest = false;
      private bool _demodResyncRequest = false;

      // for debug
      public BerDiag Diag = null;

      /// <summary>
      /// Creates the model, registers it as ControllerModel, and creates the state machine and
      /// diagnostics. The hardware controller and the engine are supplied later.
      /// </summary>
      public BerController()
      {
         _m = new BerModel();
         ControllerModel = _m;

         _berStateMachine = new BerStateMachine();
         Diag = new BerDiag();
      }
      public void Dispose()
      {

      }

      public bool ReadyForData
      {
         get
         {
            // Always accepts data; ProcessData itself ignores buffers while the state is DORMANT.
            return true;
         }
      }
      public BerStateMachine GetBerStateMachine()
      {
         return _berStateMachine;
      }

      /// <summary>
      /// Must be called before IntermediateStart, which programs the demodulator through this
      /// controller.
      /// </summary>
      public void SetHardwareSystem(HgController c)
      {
         _hgController = c;
      }

      public override void PostLoad()
      {
    
      }

      #region properties
      public override StatusMonitorModel StatusMonitorModel
      {
         get
         {
            return base.StatusMonitorModel;
         }
         // Besides storing the model, the setter registers five status entries seeded with the
         // current results and keeps their IDs. Assigning again adds another five entries and
         // repoints the IDs to the new ones.
         set
         {
            base.StatusMonitorModel = value;

            String msgTmp;
            String descTmp;

            String category = "6. Bit Error Rate Measurement";

            msgTmp = "The total number of bits(BER measurement) or blocks(BLER measurement) received. "
               + "This count starts after decoder synchronization is established and then measurement is started. ";
            descTmp = "[" + TotalBitsBlocks_MIN + " - " + TotalBitsBlocks_MAX + "]";
            Status ts = new Status(category, "Total Bits or Blocks", msgTmp + descTmp, TotalBitsBlocks.ToString());
            _totalBitsBlocksStatusID = ts.getID();

            msgTmp = "The number of bits(BER measurement) or blocks(BLER measurement) that were in error. ";
            descTmp = "[" + ErrorBitsBlocks_MIN + " - " + ErrorBitsBlocks_MAX + "]";
            Status ers = new Status(category, "Error Bits or Blocks", msgTmp + descTmp, ErrorBitsBlocks.ToString());
            _errorBitsBlocksStatusID = ers.getID();

            msgTmp = "The number of error bits as a proportion of the total number of bits received. ";
            descTmp = "[" + BEROrBLERResult_MIN.ToString(BEROrBLERResult_GUI_FORMAT)
               + " - " + BEROrBLERResult_MAX.ToString(BEROrBLERResult_GUI_FORMAT) + "]";
            Status rs = new Status(category, "BER or BLER Result", msgTmp + descTmp, BEROrBLERResult.ToString(BEROrBLERResult_GUI_FORMAT));
            _resultStatusID = rs.getID();

            msgTmp = "Indicate whether the BER or BLER measurement has passed or failed. ";
            descTmp = "[" + PassFail.Pass.ToString() + ", " + PassFail.Fail.ToString() + "]";
            Status pfs = new Status(category, "Pass/Fail", msgTmp + descTmp, PassFailResult.ToString());
            _passFailStatusID = pfs.getID();

            msgTmp = "The number of error bits as a proportion of received pilot bits. ";
            descTmp = "[" + PilotBERResult_MIN.ToString(PilotBERResult_GUI_FORMAT)
               + " - " + PilotBERResult_MAX.ToString(PilotBERResult_GUI_FORMAT) + "]";
            Status pbs = new Status(category, "Pilot BER Result", msgTmp + descTmp, PilotBERResult.ToString(PilotBERResult_GUI_FORMAT));
            _pilotBerStatusID = pbs.getID();

            // The entries are added only after all five IDs have been captured; from here on the
            // result setters update them by ID.
            StatusMonitorModel.AddStatus(ts);
            StatusMonitorModel.AddStatus(ers);
            StatusMonitorModel.AddStatus(rs);
            StatusMonitorModel.AddStatus(pfs);
            StatusMonitorModel.AddStatus(pbs);
         }
      }

      public int ScramblingCode
      {
         get
         {
            return _m.ScramblingCode;
         }
         set
         {
            // The code reaches the hardware only through StreamDataOfScramblingCode at the next
            // IntermediateStart.
            if (value < ScramblingCode_MIN || value > ScramblingCode_MAX)
            {
               throw new ArgumentOutOfRangeException("Invalid scrambling code.  Must be in the range of " + ScramblingCode_MIN + " and " + ScramblingCode_MAX);
            }
            else
            {
               if (_m.ScramblingCode != value)
               {
                  _m.ScramblingCode = value;
               }
            }
         }
      }

      public int DPCCHSlotFormat
      {
         get
         {
            return _m.DPCCHSlotFormat;
         }
         set
         {
            if (value < DPCCHSlotFormat_MIN || value > DPCCHSlotFormat_MAX)
            {
               throw new ArgumentOutOfRangeException("Invalid slot format of DPCCH.  Must be in the range of " + DPCCHSlotFormat_MIN + " and " + DPCCHSlotFormat_MAX);
            }
            else
            {
               if (_m.DPCCHSlotFormat != value)
               {
                  _m.DPCCHSlotFormat = value;
               }
            }
         }
      }


      public int DPDCHSlotFormat
      {
         get
         {
            return _m.DPDCHSlotFormat;
         }
         set
         {
            // While the data type is RMC_12_2, the coupling call below pins the slot format. For
            // example, setting 4 stores 4 and then resets it to 2; with PN9 the 4 stays.
            if (value < DPDCHSlotFormat_MIN || value > DPDCHSlotFormat_MAX)
            {
               throw new ArgumentOutOfRangeException("Invalid slot format of DPDCH.  Must be in the range of " + DPDCHSlotFormat_MIN + " and " + DPDCHSlotFormat_MAX);
            }
            else
            {
               if (_m.DPDCHSlotFormat != value)
               {
                  _m.DPDCHSlotFormat = value;
                  Coupling_DPDCHDataType_DPDCHSlotFormat();
               }
            }
         }
      }

      public DPDCHDataType DPDCHDataType
      {
         get
         {
            return _m.DPDCHDataType;
         }
         set
         {
            // Coupling can chain through other setters. Setting PN9 leaves the slot format alone,
            // forces TargetChannel to DPDCH, and that setter then forces MeasurementType to BER.
            // Each setter returns early when the value is unchanged, which ends the recursion.
            if (_m.DPDCHDataType != value)
            {
               _m.DPDCHDataType = value;
               Coupling_DPDCHDataType_DPDCHSlotFormat();
               Coupling_DPDCHDataType_TargetChannel();
            }
         }
      }

      public TargetChannel TargetChannel
      {
         get
         {
            return _m.TargetChannel;
         }
         set
         {
            // Data type coupling runs first, so choosing DCH1 or DCH2 while the data type is PN9
            // is turned back to DPDCH. The measurement type coupling then reads the final target.
            if (_m.TargetChannel != value)
            {
               _m.TargetChannel = value;
               Coupling_DPDCHDataType_TargetChannel();
               Coupling_TargetChannel_MeasurementType();
            }
         }
      }


      public MeasurementType MeasurementType
      {
         get
         {
            return _m.MeasurementType;
         }
         set
         {
            // Setting BLER while the target is DPDCH is reverted to BER by the coupling call.
            if (_m.MeasurementType != value)
            {
               _m.MeasurementType = value;
               Coupling_TargetChannel_MeasurementType();
            }
         }
      }


      public int NumberOfBitsOrBlocks
      {
         get
         {
            return _m.NumberOfBitsOrBlocks;
         }
         set
         {
            // The value is passed to the engine's ResetErrorCounter each time a count starts or
            // restarts.
            if (value < NumberOfBitsOrBlocks_MIN || value > NumberOfBitsOrBlocks_MAX)
            {
               throw new ArgumentOutOfRangeException("Invalid number of Bits or Blocks.  Must be in the range of " + NumberOfBitsOrBlocks_MIN + " and " + NumberOfBitsOrBlocks_MAX);
            }
            else
            {
               if (_m.NumberOfBitsOrBlocks != value)
               {
                  _m.NumberOfBitsOrBlocks = value;
               }
            }
         }
      }


      public double PassFailLimit
      {
         get
         {
            return _m.PassFailLimit;
         }
         set
         {
            // The range check applies to the rounded value. For example, 0.00012 is stored as
            // 0.0001 and accepted, while 0.00004 rounds to 0 and throws.
            double newVal = Math.Round(value, PassFailLimit_DIGIT);
            if (newVal < PassFailLimit_MIN || newVal > PassFailLimit_MAX)
            {
               throw new ArgumentOutOfRangeException("Invalid number of Pass/Fail Limit.  Rounded value must be in the range of " + PassFailLimit_MIN + " and " + PassFailLimit_MAX);
            }
            else
            {
               if (_m.PassFailLimit != newVal)
               {
                  _m.PassFailLimit = newVal;
               }
            }
         }
      }

      public FrameSynchronizationMode FrameSynchronizationMode
      {
         get
         {
            return _m.FrameSynchronizationMode;
         }
         set
         {
            if (_m.FrameSynchronizationMode != value)
            {
               _m.FrameSynchronizationMode = value;
            }
         }
      }


      public int FrameTriggerDelay
      {
         get
         {
            return _m.FrameTriggerDelay;
         }
         set
         {
            if (value < FrameTriggerDelay_MIN || value > FrameTriggerDelay_MAX)
            {
               throw new ArgumentOutOfRangeException("Invalid number of Frame Trigger Delay.  Must be in the range of " + FrameTriggerDelay_MIN + " and " + FrameTriggerDelay_MAX);
            }
            else
            {
               if (_m.FrameTriggerDelay != value)
               {
                  _m.FrameTriggerDelay = value;
               }
            }
         }
      }

      public int TotalBitsBlocks
      {
         get
         {
            return _m.TotalBitsBlocks;
         }
         set
         {
            // Result setters update the status monitor only when the value changes, so a repeated
            // ResetResult posts nothing. The status ID must already exist from the
            // StatusMonitorModel setter.
            if (_m.TotalBitsBlocks != value)
            {
               _m.TotalBitsBlocks = value;
               StatusMonitorModel.UpdateStatus(_totalBitsBlocksStatusID, value.ToString());
            }
         }
      }

      public int ErrorBitsBlocks
      {
         get
         {
            return _m.ErrorBitsBlocks;
         }
         set
         {
            if (_m.ErrorBitsBlocks != value)
            {
               _m.ErrorBitsBlocks = value;
               StatusMonitorModel.UpdateStatus(_errorBitsBlocksStatusID, value.ToString());
            }
         }
      }

      public double BEROrBLERResult
      {
         get
         {
            return _m.BEROrBLERResult;
         }
         set
         {
            if (_m.BEROrBLERResult != value)
            {
               _m.BEROrBLERResult = value;
               // The status text uses the eight-decimal GUI format; for example, 0.00123 shows as
               // 0.00123000.
               StatusMonitorModel.UpdateStatus(_resultStatusID, value.ToString(BEROrBLERResult_GUI_FORMAT));
            }
         }
      }

      public PassFail PassFailResult
      {
         get
         {
            return _m.PassFailResult;
         }
         set
         {
            if (_m.PassFailResult != value)
            {
               _m.PassFailResult = value;
               StatusMonitorModel.UpdateStatus(_passFailStatusID, value.ToString());
            }
         }
      }

      public double PilotBERResult
      {
         get
         {
            return _m.PilotBERResult;
         }
         set
         {
            if (_m.PilotBERResult != value)
            {
               _m.PilotBERResult = value;
               StatusMonitorModel.UpdateStatus(_pilotBerStatusID, value.ToString(PilotBERResult_GUI_FORMAT));
            }
         }
      }

      // interface for front panel
      public int SampleWidth
      {
         get
         {
            return _sampleWidth;
         }
         set
         {
            if (_sampleWidth != value)
            {
               _sampleWidth = value;
            }
         }
      }
      public int OverSamplingRatio
      {
         get
         {
            return _overSamplingRatio;
         }
         set
         {
            if (_overSamplingRatio != value)
            {
               _overSamplingRatio = value;
            }
         }
      }
      public MeasurementMode MeasurementMode
      {
         get
         {
            return _measurementMode;
         }
         set
         {
            if (_measurementMode != value)
            {
               _measurementMode = value;
            }
         }
      }

      #endregion

      #region Coupling
      /// <summary>
      /// PN9 forces the target to DPDCH. RMC_12_2 moves a DPDCH target to DCH1 and leaves DCH1 or
      /// DCH2 unchanged.
      /// </summary>
      private void Coupling_DPDCHDataType_TargetChannel()
      {
         switch (DPDCHDataType)
         {
            case DPDCHDataType.PN9:
               TargetChannel = TargetChannel.DPDCH;
               break;
            case DPDCHDataType.RMC_12_2:
               if (TargetChannel == TargetChannel.DPDCH)
               {
                  TargetChannel = BerController.TargetChannel_DEFAULT;
               }
               break;
         }
      }

      /// <summary>
      /// Only RMC_12_2 constrains the slot format, pinning it to DPDCHSlotFormat_DEFAULT; PN9 keeps
      /// whatever format was chosen.
      /// </summary>
      private void Coupling_DPDCHDataType_DPDCHSlotFormat()
      {
         switch (DPDCHDataType)
         {
            case DPDCHDataType.PN9:
               break;
            case DPDCHDataType.RMC_12_2:
               DPDCHSlotFormat = DPDCHSlotFormat_DEFAULT;
               break;
         }
      }

      /// <summary>
      /// A DPDCH target allows only the default BER type; DCH targets keep either BER or BLER.
      /// </summary>
      private void Coupling_TargetChannel_MeasurementType()
      {
         switch (TargetChannel)
         {
            case TargetChannel.DPDCH:
               MeasurementType = MeasurementType_DEFAULT;
               break;
            case TargetChannel.DCH1:
            case TargetChannel.DCH2:
               break;
         }
      }

      #endregion

      #region BER Control Routines

      public void Start()
      {
         // Only clears results; the engine and hardware are set up in IntermediateStart.
         ResetResult();
      }
      public void Stop()
      {
         // After this, ProcessData ignores buffers and IsPlaying is false. Unlike
         // IntermediateStop, it does not close diagnostics.
         _berStateMachine.State = BerInternalState.DORMANT;
      }

      public void IntermediateStart()
      {
         // Rebuilds the measurement from scratch before any buffer is processed: a new engine is
         // created and subscribed, the results and counter are reset, and the demodulator is
         // reprogrammed and synced.
         InfoMessage("Start BER.");
         _demodResyncRequest = false;

         // The flag is raised and the state moved to IDLE first; the final SyncRequest value set
         // below records whether demodulator sync succeeded.
         _berStateMachine.SyncRequest = true;
         changeStatusAllToIdle();


         // Create and setup BER engine
         //
         if (TargetChannel == TargetChannel.DPDCH)
         {
            // Raw BER, single dpdch
            _berEngine = new DpdchRawBerEngine();
         }
         else
         {
            _berEngine = new DchBerEngine();
            (_berEngine as DchBerEngine).DpdchSetting = Dpdch_Rmc12_2Setup();
            (_berEngine as DchBerEngine).Scale = _iqScale;
            (_berEngine as DchBerEngine).TargetCh = GetTargetChannelForBerEngine();
            (_berEngine as DchBerEngine).TargetMeas = GetTargetMeasForBerEngine();
         }

         // The sync threshold is 0.3 unless diagnostics override it, and it is set before Apply is
         // called.
         _berEngine.SyncThreshold = 0.3;
         if (Diag.MasterSwitch)
         {
            _berEngine.SyncThreshold = Diag.DiagPn9SyncThresh;
         }
         _berEngine.Apply();


         // setup callback for ErrorCounter
         //
         _berEngine.GetErrorCounter().OnErrorCountComplete += new ErrorCountCompleteHandler(_resultErrorCounter_OnErrorCountComplete);

         _berEngine.ResetErrorCounter(NumberOfBitsOrBlocks);



         ResetResult();

         if (Diag.MasterSwitch)
         {
            Diag.SetupDemodFile();
         }

         // Demodulator and BerEngine sync
         //
         SetupDemodHW();

         // On success SyncRequest stays set, so the first buffer in IDLE triggers an engine sync.
         // On failure it is cleared and the controller stays IDLE with nothing to do until it is
         // restarted.
         bool syncSuccess = DemodulatorSync();

         if (syncSuccess)
         {
            _berStateMachine.SyncRequest = true;
            return;
         }
         _berStateMachine.SyncRequest = false;
      }

      public void IntermediateStop()
      {
         // Any state other than DORMANT becomes IDLE, not DORMANT. ProcessData therefore keeps
         // calling IdleStateProcessing, which does nothing while SyncRequest is false. A DORMANT
         // controller stays DORMANT.
         if (Diag.MasterSwitch)
         {
            Diag.Close();
         }

         _berStateMachine.SyncRequest = false;
         if (_berStateMachine.State != BerInternalState.DORMANT)
         {
            changeStatusAllToIdle();
         }
         else
         {
            _berStateMachine.State = BerInternalState.DORMANT;
         }
      }
      public void ProcessData(Agilent.BasebandStudio.N5101A.StreamingBuffer data)
      {
         if (_berStateMachine.State == BerInternalState.DORMANT)
         {
            return;
         }

         // A pending resync, set when the uplink turns on, restarts the whole setup on the data
         // path and drops this buffer; IntermediateStart clears the flag.
         if (_demodResyncRequest)
         {
            IntermediateStop();
            IntermediateStart();
            return;
         }

         // Only the first array returned by ConvertStreamDataToIq is used.
         int[] iq = ConvertStreamDataToIq(data)[0];

         switch (_berStateMachine.State)
         {
            case BerInternalState.DORMANT:
               break;
            case BerInternalState.IDLE:
               IdleStateProcessing(iq);
               break;
            case BerInternalState.READY:
               ReadyStateProcessing(iq);
               break;
            case BerInternalState.RUN:
               RunStateProcessing(iq);
               break;
         }
      }


      private int GetTargetChannelForBerEngine()
      {
         // Maps DCH1 to engine channel 0 and DCH2 to 1; any other value falls back to 0.
         int ch = 0;
         switch (TargetChannel)
         {
            case TargetChannel.DCH1:
               ch = 0;
               break;
            case TargetChannel.DCH2:
               ch = 1;
               break;
         }
         return ch;
      }

      private int GetTargetMeasForBerEngine()
      {
         // Engine code 1 means BER and 0 means BLER; unmatched values fall back to 0.
         int meas = 0;
         switch (MeasurementType)
         {
            case MeasurementType.BER:
               meas = 1; // BER
               break;
            case MeasurementType.BLER:
               meas = 0; // BLER
               break;
         }
         return meas;
      }

      // Demodulator
      private void SetupDemodHW()
      {
         // The demodulator is stopped before any of its registers are reprogrammed.
         _hgController.StopDemod();

         // Auto uses normal mode without an external frame trigger. Manual selects slot-timing
         // test mode with FrameTriggerDelay as its data and an external trigger. Calibration uses
         // normal mode with an external trigger, and DemodSyncLoop later stores the delay it
         // finds.
         switch (FrameSynchronizationMode)
         {
            case FrameSynchronizationMode.Auto:
               _hgController.DemodTestMode = DemodTestSelect.Normal;
               _hgController.DemodExternalFrameTrigger = false;
               break;

            case FrameSynchronizationMode.Manual:
               _hgController.DemodTestMode = DemodTestSelect.Slot_Timing;
               _hgController.DemodTestModeData = Convert.ToUInt32(FrameTriggerDelay);
               _hgController.DemodExternalFrameTrigger = true;
               break;

            case FrameSynchronizationMode.Calibration:
               _hgController.DemodTestMode = DemodTestSelect.Normal;
               _hgController.DemodExternalFrameTrigger = true;
               break;
         }

         _hgController.SmbControl = PVD_Mask.I_P | PVD_Mask.Q_P;
         _hgController.DemodSmbControl = Convert.ToUInt64(DemodSmbControl.I_P | DemodSmbControl.Q_P);

         _hgController.DemodInputSelect = DemodInput.Selection_111_101;
         _hgController.DemodChannelSelect = DemodChannel.Order_I_Q;
         _hgController.DemodInputWidth = GetDemodInputWidth();
         _hgController.DemodOsrSelect = GetDemodOsr();
         _hgController.DemodDataScaling = 3;

         // Loads the 38400-entry scrambling table and the 150-entry pilot table, both built from
         // the current settings.
         _hgController.InitScramblingCode(StreamDataOfScramblingCode());
         _hgController.DemodScrambleCodeSelect = DemodCodeSelect.NORMAL;
         _hgController.InitPilotBits(StreamDataOfPilot());
         _hgController.DemodPilotBitSelect = DemodCodeSelect.NORMAL;
         _hgController.DemodOutputBufferSize = 0;
         _hgController.DemodOutputBufferStatusThreshold = 16;
         _hgController.DemodResetErrorReport();

         if (Diag.MasterSwitch)
         {
            _hgController.DemodDisablePhaseCompensation = Diag.DiagSwDemodPhaseCompenOff;
         }

      }

      private DemodInputWidthEnum GetDemodInputWidth()
      {
         // SampleWidth values 4 to 10 map to the matching input width; any other value gets the
         // 8-bit setting.
         DemodInputWidthEnum w = DemodInputWidthEnum.ACQUMEMORY_REC_IW8BIT;
         switch (SampleWidth)
         {
            case 4:
               w = DemodInputWidthEnum.ACQUMEMORY_REC_IW4BIT;
               break;
            case 5:
               w = DemodInputWidthEnum.ACQUMEMORY_REC_IW5BIT;
               break;
            case 6:
               w = DemodInputWidthEnum.ACQUMEMORY_REC_IW6BIT;
               break;
            case 7:
               w = DemodInputWidthEnum.ACQUMEMORY_REC_IW7BIT;
               break;
            case 8:
               w = DemodInputWidthEnum.ACQUMEMORY_REC_IW8BIT;
               break;
            case 9:
               w = DemodInputWidthEnum.ACQUMEMORY_REC_IW9BIT;
               break;
            case 10:
               w = DemodInputWidthEnum.ACQUMEMORY_REC_IW10BIT;
               break;
         }
         return w;
      }

      private DemodOsr GetDemodOsr()
      {
         // Ratios 2 and 3 both select os2 and 4 selects os4; any other value gets os2.
         DemodOsr osr = DemodOsr.os2;
         switch (OverSamplingRatio)
         {
            case 2:
               osr = DemodOsr.os2;
               break;
            case 3:
               osr = DemodOsr.os2;
               break;
            case 4:
               osr = DemodOsr.os4;
               break;
         }
         return osr;
      }

      private void changeStatusAllToIdle()
      {
         _berStateMachine.State = BerInternalState.IDLE;
      }
      private void changeStatusIdleToReady()
      {
         _berStateMachine.State = BerInternalState.READY;
         InfoMessage("BER measurement Ready.");
      }
      private void changeStatusReadyToRun()
      {
         // Entering RUN restarts the error counter and the hardware pilot BER counters, so the
         // results cover only this run.
         _berEngine.ResetErrorCounter(NumberOfBitsOrBlocks);
         _hgController.DemodResetPilotRawBER();
         _berStateMachine.State = BerInternalState.RUN;
         InfoMessage("Start BER measurement.");
      }
      private void changeStatusRunToRun()
      {
         // A restart within RUN resets the same counters without changing state.
         _berEngine.ResetErrorCounter(NumberOfBitsOrBlocks);
         _hgController.DemodResetPilotRawBER();
         InfoMessage("Start BER measurement.");
      }
      private void changeStatusRunToReady()
      {
         _berStateMachine.State = BerInternalState.READY;
         InfoMessage("BER measurement Ready.");
      }

      private void IdleStateProcessing(int[] data)
      {
         // The sync request is consumed before the attempt, so a failed engine sync is not retried
         // on later buffers. On success the state moves to READY and StartBerMeasurement queues a
         // start request, so the next buffer enters RUN.
         if (_berStateMachine.SyncRequest == true)
         {
            _berStateMachine.SyncRequest = false;

            bool syncSuccess = DpdchSync(data);

            if (syncSuccess)
            {
               changeStatusIdleToReady();
               StartBerMeasurement();
               return;
            }
            // sync failed
            changeStatusAllToIdle();
         }
      }

      private void ReadyStateProcessing(int[] data)
      {
         // The start request is handled before measuring, so the counter reset precedes this
         // buffer. In READY the engine still consumes data, but results are not refreshed here.
         if (_berStartRequest)
         {
            _berStartRequest = false;
            changeStatusReadyToRun();
         }

         if (DemodMemoryUsageCheck())
         {
            _berEngine.Measurement(data);
         }
      }

      private void RunStateProcessing(int[] data)
      {
         if (_berStartRequest)
         {
            _berStartRequest = false;
            changeStatusRunToRun();
         }
         if (_berStopRequest)
         {
            _berStopRequest = false;
            changeStatusRunToReady();
         }

         if (DemodMemoryUsageCheck())
         {
            _berEngine.Measurement(data);

            // The state is checked again after Measurement because the stop request handled above
            // may have moved it to READY.
            if (_berStateMachine.State == BerInternalState.RUN)
            {
               UpdateResult();
            }
         }
      }

      private bool DemodMemoryUsageCheck()
      {
         // Only a completely full output buffer (exactly 100 percent) stops the measurement,
         // through IntermediateStop, and reports it; the current buffer is then skipped. Any lower
         // usage lets measurement go on.
         int usage = _hgController.DemodOutputBufferUsagePercentage;
         if (usage == 100)
         {
            IntermediateStop();

            ErrMessage("Overflow error in BER.");
            InfoMessage("Stop BER measurement.");
            return false;
         }
         return true;
      }

      private bool DemodulatorSync()
      {
         bool ret = false;

         InfoMessage("Try to establish demodulator sync...");
         ret = DemodSyncLoop();
         if (ret)
         {
            InfoMessage("Demodulator sync established.");
         }
         else
         {
            ErrMessage("Demodulator sync failed.");
         }
         return ret;
      }

      private bool DemodSyncLoop()
      {
         uint[] x = null;
         bool ret = false;
         uint[] acc;
         // TimeSpan counts 100 ns ticks, so 10 * 1000 * 1000 * 10 ticks gives 10 seconds per
         // attempt.
         TimeSpan timeout = new TimeSpan(DEMOD_SYNC_TIMEOUT * 1000 * 1000 * 10);

         // Diagnostics replace the default list with NumOfRetry + 1 attempts that all use the same
         // accumulation count; for example, a retry count of 2 and a count of 4 give {4, 4, 4}.
         if (Diag.MasterSwitch && Diag.DiagSwFrameAccumulationDiagMode)
         {
            // accumulate pilot bit for demodulator synchronization
            acc = new uint[Diag.DiagSwFrameAccumulationNumOfRetry + 1];
            for (int i = 0; i < acc.Length; i++)
            {
               acc[i] = Convert.ToUInt32(Diag.DiagSwFrameAccumulationNumOfAcc);
            }
         }
         else
         {
            // accumulate pilot bit for demodulator synchronization
            acc = new uint[_demodFrameAccumulationForSync.Length];
            Array.Copy(_demodFrameAccumulationForSync, 0, acc, 0, acc.Length);
         }


         // Each attempt restarts the demodulator with fresh pilot BER counters and the next
         // accumulation value.
         for (int i = 0; i < acc.Length; i++)
         {
            _hgController.StopDemod();
            _hgController.DemodResetPilotRawBER();

            _hgController.DemodFrameAccumulationForSync = acc[i];
            StartDemod();


            // Check Manual measurement mode
            if (FrameSynchronizationMode == FrameSynchronizationMode.Manual)
            {
               // Manual mode is accepted as soon as the demodulator starts, without checking pilot
               // BER.
               ret = true;
               break;
            }

            DateTime startTime = DateTime.Now;
            do
            {
               // A timeout stops the demodulator and fails the whole sync, without trying the
               // remaining accumulation values.
               if ((DateTime.Now - startTime) > timeout)
               {
                  _hgController.StopDemod();
                  InfoMessage("Demodulator sync timeout.");
                  return false;
               }

               // Polls until at least 400 pilot bits are counted, which also keeps the division
               // below from dividing by zero.
               x = _hgController.DemodPilotBer;
            }
            while (x[0] < _numOfPilotBitsToCheckDemodSync);

            // x[0] is the pilot count and x[1] the pilot errors. For example, 400 bits with 60
            // errors gives 0.15, below 0.2, so sync is accepted; 100 errors gives 0.25, and the
            // next accumulation value is tried.
            double pilotBer = ((double)x[1])
               / ((double)x[0]);
            if (pilotBer < _pilotBerThreshOfDemodSync)
            {
               ret = true;
               // Calibration writes through the FrameTriggerDelay setter, so a location outside 0
               // to 38399 throws ArgumentOutOfRangeException.
               if (FrameSynchronizationMode == FrameSynchronizationMode.Calibration)
               {
                  // calibration, set frameTriggerDelay with dynamic value
                  FrameTriggerDelay = Convert.ToInt32(_hgController.DemodAcquMaxLocation);
               }
               break;
            }
         }

         return ret;
      }

      private void StartDemod()
      {
         // When manual register setting is on, the six diagnostic strings are parsed as
         // hexadecimal and written before the start. This check does not depend on
         // Diag.MasterSwitch, and a string that is not hexadecimal makes Convert throw
         // FormatException.
         if (Diag.DiagSwRegSetManual)
         {
            _hgController.DemodReg103H = Convert.ToUInt32(Diag.DiagReg103H, 16);
            _hgController.DemodReg103L = Convert.ToUInt32(Diag.DiagReg103L, 16);

            _hgController.DemodReg104H = Convert.ToUInt32(Diag.DiagReg104H, 16);
            _hgController.DemodReg104L = Convert.ToUInt32(Diag.DiagReg104L, 16);

            _hgController.DemodReg105H = Convert.ToUInt32(Diag.DiagReg105H, 16);
            _hgController.DemodReg105L = Convert.ToUInt32(Diag.DiagReg105L, 16);
         }

         _hgController.StartDemod();
      }

      private bool DpdchSync(int[] data)
      {
         // Chooses the sync routine by the engine's runtime type. Both routines call the engine's
         // Synchronization and differ only in their messages.
         bool syncSuccess = false;
         if (_berEngine is DchBerEngine)
         {
            syncSuccess = DecoderSync(data);
         }
         if (_berEngine is DpdchRawBerEngine)
         {
            syncSuccess = DpdchRawBerSync(data);
         }
         return syncSuccess;
      }
      

      private bool DpdchRawBerSync(int[] data)
      {
         bool ret = false;

         InfoMessage("Try to establish DPDCH PN9 sync...");
         ret = _berEngine.Synchronization(data);
         if (ret)
         {
            InfoMessage("DPDCH PN9 sync established.");
         }
         else
         {
            ErrMessage("DPDCH PN9 sync failed.");
         }
         return ret;
      }

      private bool DecoderSync(int[] data)
      {
         bool ret = false;

         InfoMessage("Try to establish decoder sync...");
         ret = _berEngine.Synchronization(data);
         if (ret)
         {
            InfoMessage("Decoder sync established.");
         }
         else
         {
            ErrMessage("Decoder sync failed.");
         }
         return ret;
      }

      private ulong[] StreamDataOfPilot()
      {
         // Builds 15 slots of 10 entries each. Each pilot bit b of the slot's pattern becomes 2 |
         // b, so 2 or 3, and the slot is padded with zeros from N_Pilot up to 10. For example, a
         // six-bit pattern starting 1,1,0 gives 3,3,2 and so on, followed by four zeros.
         ulong[] x = new ulong[15 * 10];

         int dpcc = DPCCHSlotFormat;
         // Diagnostics can replace the DPCCH slot format used for the pilot pattern.
         if (Diag.MasterSwitch)
         {
            dpcc = Diag.DiagDpcchSlotFormat;
         }

         SlotFormatDpcch slotDpcch = new SlotFormatDpcch(dpcc);

         int j = 0;
         for (int i = 0; i < 15; i++)
         {
            int[] pattern = slotDpcch.PilotPattern(i);
            for (int k = 0; k < pattern.Length; k++)
            {
               x[j++] = Convert.ToUInt64(2 | pattern[k]);
            }

            for (int k = slotDpcch.N_Pilot; k < 10; k++)
            {
               x[j++] = Convert.ToUInt64(0);
            }
         }

         return x;
      }

      private ulong[] StreamDataOfScramblingCode()
      {
         // 10ms : total 38400 chip

         ulong[] x = new ulong[38400];

         ScramblingCodeGen scramGen = new ScramblingCodeGen();

         // Each of the 38400 entries packs the bit from the first long-code sequence into bit 1
         // and the bit from the second into bit 0; for example, bits 1 and 0 give 2.
         DataBitArray[] code2 = scramGen.LongCode(_m.ScramblingCode, x.Length);
         for (int i = 0; i < x.Length; i++)
         {
            x[i] = Convert.ToUInt64((code2[0][i] << 1) | code2[1][i]);
         }

         return x;
      }

      public void ResetResult()
      {
         // Restores all five results through their setters, so the status monitor shows zeros and
         // Pass.
         BEROrBLERResult = BEROrBLERResult_DEFAULT;
         PassFailResult = PassFailResult_DEFAULT;
         PilotBERResult = PilotBERResult_DEFAULT;

         TotalBitsBlocks = TotalBitsBlocks_DEFAULT;
         ErrorBitsBlocks = ErrorBitsBlocks_DEFAULT;
      }

      public void UpdateResult()
      {
         // While the state is DORMANT or a start is pending, results are cleared instead of
         // copied, so stale values from the previous count are not shown.
         if (_berStateMachine.State == BerInternalState.DORMANT
            || _berStartRequest)
         {
            ResetResult();
            return;
         }

         TotalBitsBlocks = _berEngine.GetErrorCounter().NumberOfData;
         ErrorBitsBlocks = _berEngine.GetErrorCounter().NumberOfError;
         BEROrBLERResult = _berEngine.GetErrorCounter().ErrorRatio;

         uint[] d;
         d = _hgController.DemodPilotBer;

         // A pilot count of zero reports 0 instead of dividing by zero.
         if (d[0] == 0)
         {
            PilotBERResult = 0;
         }
         else
         {
            PilotBERResult = ((double)d[1])
               / ((double)d[0]);
         }

         // Pass needs the ratio to be strictly below the limit. With the default limit of 0.001, a
         // ratio of 0.001 fails and 0.0009 passes.
         PassFailResult = PassFailLimit > BEROrBLERResult ? PassFail.Pass : PassFail.Fail;
      }

      internal DpdchSetting Dpdch_Rmc12_2Setup()
      {
         // Builds the fixed two-transport-channel setup given to DchBerEngine. The first is a
         // 244-bit block with a 16-bit CRC on a 20 ms TTI, the second a 100-bit block with a
         // 12-bit CRC on a 40 ms TTI; both are convolutional with RMAttr 256 and use the current
         // DPDCH slot format.
         SlotFormat dpchSf = new SlotFormat(DPDCHSlotFormat);
         TrChSetting[] dchSetting = new TrChSetting[2];
         dchSetting[0] = new TrChSetting();
         dchSetting[0].BlockSize = 244;
         dchSetting[0].NumberOfBlocks = 1;
         dchSetting[0].CRCSize = CRCSizeEnum.CRC_16;
         dchSetting[0].CodingType = ChannelCodingTypeEnum.CONV;
         dchSetting[0].CodingRate = ChannelCodingRateEnum.RATE3;
         dchSetting[0].RMAttr = 256;
         dchSetting[0].TTI = new TTI(TTIEnum.TTI_20msec);

         dchSetting[1] = new TrChSetting();
         dchSetting[1].BlockSize = 100;
         dchSetting[1].NumberOfBlocks = 1;
         dchSetting[1].CRCSize = CRCSizeEnum.CRC_12;
         dchSetting[1].CodingType = ChannelCodingTypeEnum.CONV;
         dchSetting[1].CodingRate = ChannelCodingRateEnum.RATE3;
         dchSetting[1].RMAttr = 256;
         dchSetting[1].TTI = new TTI(TTIEnum.TTI_40msec);

         DpdchSetting x = new DpdchSetting(dpchSf, dchSetting);
         return x;
      }

      private void _resultErrorCounter_OnErrorCountComplete(object sender, ErrorCounterEventArgs e)
      {
         // Ignored unless the state is RUN, so a count that completes in READY publishes nothing.
         // Otherwise the final results are posted and OnBerComplete is raised; Single mode then
         // drops back to READY, while other modes stay in RUN.
         if (_berStateMachine.State == BerInternalState.RUN)
         {
            UpdateResult();

            if (_onBerComplete != null)
            {
               _onBerComplete(this, EventArgs.Empty);
            }

            if (MeasurementMode == N5103.BER.MeasurementMode.Single)
            {
               _berStateMachine.State = BerInternalState.READY;
               InfoMessage("BER measurement Ready.");
            }
         }
      }

      public void StartBerMeasurement()
      {
         // Ignored in DORMANT and IDLE. ReadyStateProcessing or RunStateProcessing picks up the
         // flag, and clearing the stop flag lets a later start override an earlier stop.
         if (_berStateMachine.State == BerInternalState.READY
            || _berStateMachine.State == BerInternalState.RUN)
         {
            // reset result, in order not to set Fail during BER measurement
            ResetResult();

            _berStartRequest = true;
            _berStopRequest = false;
         }
      }

      public void StopBerMeasurement()
      {
         // Takes effect only in RUN; a pending start is cancelled, so the next buffer moves the
         // state to READY.
         if (_berStateMachine.State == BerInternalState.RUN)
         {
            _berStartRequest = false;
            _berStopRequest = true;
         }
      }

      public void UplinkOperatingStateChanged(bool newState)
      {
         // Only a change to true requests a resync; false is ignored.
         if (newState)
         {
            _demodResyncRequest = true;
         }
      }

      public bool IsPlaying
      {
         get
         {
            // True in IDLE as well, including after IntermediateStop or a failed sync.
            if (_berStateMachine.State == BerInternalState.DORMANT)
            {
               return false;
            }
            return true;
         }
      }
      #endregion

      // message
      #region Message

      private void InfoMessage(string msg)
      {
         // Each message is stamped with the local time and posted to MessageMonitorModel.
         Message m = new Message(this, msg, DateTime.Now, MessageType.Information);
         MessageMonitorModel.PostMessage(m);
      }

      private void ErrMessage(string msg)
      {
         // Every error message also raises OnBerComplete, so listeners are notified of failures
         // such as a sync failure or a buffer overflow as well as of completion.
         if (_onBerComplete != null)
         {
            _onBerComplete(this, EventArgs.Empty);
         }

         Message m = new Message(this, msg, DateTime.Now, MessageType.Error);
         MessageMonitorModel.PostMessage(m);
      }

      /// <summary>
      /// Conditional on DEBUG, so calls are removed from builds without that symbol; the body is
      /// empty in any case.
      /// </summary>
      [System.Diagnostics.Conditional("DEBUG")]
      private void DiagMsg(string msg)
      {
      }

      #endregion
   }
}
