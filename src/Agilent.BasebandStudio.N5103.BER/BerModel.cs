/*
 * Holds the settings and latest results of a BER or BLER measurement and notifies listeners
 * through the base Model's ModelHasChanged. Settings carry XmlElement names and are serialized,
 * while results are marked XmlIgnore. Each setting setter stores the value without checks, sets
 * IsDirty and raises a BerEventArgs naming a BerParam; result setters raise the event but leave
 * IsDirty alone. Copy moves only the settings from another instance and raises a single
 * EventType.Other notification.
 */
using Agilent.BasebandStudio.N5103.CommonUtilities;
using System;
using System.Xml.Serialization;

namespace Agilent.BasebandStudio.N5103.BER
{
    public class BerModel : Model
    {
        #region Members

        /// <summary>
        /// Settings: serialized and copied by Copy.
        /// </summary>
        int _scramblingCode = 0;
        int _dpcchSlotFormat = 0;
        int _dpdchSlotFormat = 2;
        DPDCHDataType _dpdchDataType = DPDCHDataType.RMC_12_2;
        /// <summary>
        /// Defaults describe a run of 10000 bits or blocks with a pass/fail limit of 0.001.
        /// </summary>
        int _numberOfBitsOrBlocks = 10000;
        double _passFailLimit = 0.001;
        TargetChannel _targetChannel = TargetChannel.DCH1;
        MeasurementType _measurementType = MeasurementType.BER;
        FrameSynchronizationMode _frameSynchronizationMode = FrameSynchronizationMode.Auto;
        int _frameTriggerDelay = 0;//0: Normal, 1: Through-Delay; 2: Mixed

        /// <summary>
        /// Results: not serialized and not copied by Copy.
        /// </summary>
        int _totalBitsBlocks = 0;
        int _errorBitsBlocks = 0;
        double _berOrBlerResult = 0.0;
        PassFail _passFailResult = PassFail.Pass;
        double _pilotBERResult = 0.0;
        
        #endregion

        #region Constructors / Destructors

        /// <summary>
        /// Fields start at their declared defaults; nothing else is set here.
        /// </summary>
        public BerModel()
            : base()
        {

        }
        #endregion

        #region Model overrides
        // clone in the sense that it copies to this instance all those
        // things that the BER modification controls can change,
        // but not attributes like serial number which are not under the control
        // of the BER modification controls.
        public override void Copy(Model m)
        {
            // The as cast yields null for a Model of another type, and the next line then throws
            // NullReferenceException, so a BerModel must be passed. Fields are assigned directly,
            // so no per-property events fire and IsDirty is not set.
            BerModel tm = m as BerModel;
            _scramblingCode = tm._scramblingCode;
            _dpcchSlotFormat = tm._dpcchSlotFormat;
            _dpdchSlotFormat = tm._dpdchSlotFormat;
            _dpdchDataType = tm._dpdchDataType;
            _numberOfBitsOrBlocks = tm._numberOfBitsOrBlocks;
            _passFailLimit = tm._passFailLimit;
            _targetChannel = tm._targetChannel;
            _measurementType = tm._measurementType;
            _frameSynchronizationMode = tm._frameSynchronizationMode;
            _frameTriggerDelay = tm._frameTriggerDelay;

            // One EventType.Other event follows all the copies, so listeners are told once after
            // every field has its new value.
            ModelHasChanged(this, new ModelEventArgs(EventType.Other));
        }

        #endregion
        #region Primitives

        /// <summary>
        /// The XmlElement name fixes the element that XmlSerializer reads and writes, so renaming
        /// the property does not change saved files.
        /// </summary>
        [XmlElement("ScramblingCode")]
        public int ScramblingCode
        {
            get { return _scramblingCode; }
            set
            {
                // No range or equality test: assigning the same value still marks the model dirty
                // and raises the event, and each setting setter below behaves the same way.
                _scramblingCode = value;
                IsDirty = true;
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.ScramblingCode));
            }
        }

        [XmlElement("DPCCHSlotFormat")]
        public int DPCCHSlotFormat
        {
            get { return _dpcchSlotFormat; }
            set
            {
                _dpcchSlotFormat = value;
                IsDirty = true;
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.DPCCHSlotFormat));
            }
        }

        [XmlElement("DPDCHSlotFormat")]
        public int DPDCHSlotFormat
        {
            get { return _dpdchSlotFormat; }
            set
            {
                _dpdchSlotFormat = value;
                IsDirty = true;
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.DPDCHSlotFormat));
            }
        }

        [XmlElement("DPDCHDataType")]
        public DPDCHDataType DPDCHDataType
        {
            get { return _dpdchDataType; }
            set
            {
                _dpdchDataType = value;
                IsDirty = true;
                // The event carries BerParam.DPCCHDataType, so listeners must watch that value to
                // see this property change.
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.DPCCHDataType));
            }
        }

        [XmlElement("NumberOfBitsOrBlocks")]
        public int NumberOfBitsOrBlocks
        {
            get { return _numberOfBitsOrBlocks; }
            set
            {
                _numberOfBitsOrBlocks = value;
                IsDirty = true;
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.NumberOfBitsOrBlocks));
            }
        }

        [XmlElement("PassFailLimit")]
        public double PassFailLimit
        {
            get { return _passFailLimit; }
            set
            {
                _passFailLimit = value;
                IsDirty = true;
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.PassFailLimit));
            }
        }

        [XmlElement("TargetChannel")]
        public TargetChannel TargetChannel
        {
            get { return _targetChannel; }
            set
            {
                _targetChannel = value;
                IsDirty = true;
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.TargetChannel));
            }
        }

        [XmlElement("MeasurementType")]
        public MeasurementType MeasurementType
        {
            get { return _measurementType; }
            set
            {
                _measurementType = value;
                IsDirty = true;
                // Listeners see this change as BerParam.MeastumentType.
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.MeastumentType));
            }
        }

        [XmlElement("FrameSynchronizationMode")]
        public FrameSynchronizationMode FrameSynchronizationMode
        {
            get { return _frameSynchronizationMode; }
            set
            {
                _frameSynchronizationMode = value;
                IsDirty = true;
                // Reported as BerParam.AutoMode whichever mode is assigned, including Manual and
                // Calibration.
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.AutoMode));
            }
        }

        [XmlElement("FrameTriggerDelay")]
        public int FrameTriggerDelay
        {
            get { return _frameTriggerDelay; }
            set
            {
                _frameTriggerDelay = value;
                IsDirty = true;
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.FrameTriggerDelay));
            }
        }

        /// <summary>
        /// XmlIgnore keeps results out of saved settings, and result setters skip IsDirty, so
        /// updating them does not mark the settings as edited.
        /// </summary>
        [XmlIgnore]
        public int TotalBitsBlocks
        {
            get { return _totalBitsBlocks; }
            set
            {
                _totalBitsBlocks = value;
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.TotalBitsBlocks));
            }
        }

        [XmlIgnore]
        public int ErrorBitsBlocks
        {
            get { return _errorBitsBlocks; }
            set
            {
                _errorBitsBlocks = value;
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.ErrorBitsBlocks));
            }
        }

        [XmlIgnore]
        public double BEROrBLERResult
        {
            get { return _berOrBlerResult; }
            set
            {
                _berOrBlerResult = value;
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.BEROrBLERResult));
            }
        }

        [XmlIgnore]
        public PassFail PassFailResult
        {
            get { return _passFailResult; }
            set
            {
                _passFailResult = value;
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.PassFailResult));
            }
        }

        [XmlIgnore]
        public double PilotBERResult
        {
            get { return _pilotBERResult; }
            set
            {
                _pilotBERResult = value;
                ModelHasChanged(this,
                    new BerEventArgs(CommonUtilities.BerParam.PilotBERResult));
            }
        }        
        #endregion
    }

    /// <summary>
    /// Stored by the model's FrameSynchronizationMode property, which defaults to Auto.
    /// </summary>
    public enum FrameSynchronizationMode
    {
        Auto = 0,
        Manual = 1,
        Calibration = 2,
    }

    /// <summary>
    /// The model's DPDCHDataType starts at RMC_12_2.
    /// </summary>
    public enum DPDCHDataType
    {
        PN9 = 0,
        RMC_12_2 = 1
    }

    /// <summary>
    /// The model starts with BER; the same model fields hold either a bit count and ratio or a
    /// block count and ratio.
    /// </summary>
    public enum MeasurementType
    {
        BER = 0, BLER = 1
    }

    /// <summary>
    /// The model's TargetChannel starts at DCH1.
    /// </summary>
    public enum TargetChannel
    {
        DPDCH = 0, DCH1 = 1, DCH2 = 2
    }

    /// <summary>
    /// Identifies one of two possible measurement modes.
    /// </summary>
    public enum MeasurementMode
    {
        /// <summary>
        /// Model of pushbutton used to perform a test once, returning no
        /// results if an error occurs, and returning whatever results are
        /// obtained otherwise.  A partial PASS/FAIL result (where a FAIL's
        /// only condition was the measurement not-completed) is therefore
        /// reported as being a FAIL.
        /// </summary>
        Single,
        /// <summary>
        /// Model of pushbutton used to perform a test repeatedly until the test
        /// system is commanded to stop.  This requires the panel and so on
        /// to be able to show live results as they happen; also the panel
        /// is to run while this is going on, i.e. return to the event loop.
        /// </summary>
        Continuous
    }

    /// <summary>
    /// The model starts at Pass before any result is written.
    /// </summary>
    public enum PassFail
    {
        Pass,
        Fail
    }
}
