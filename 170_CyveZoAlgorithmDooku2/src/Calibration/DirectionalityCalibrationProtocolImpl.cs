/*
 * Runs two microphone calibrations on a hearing instrument. IAD calibration is a state machine:
 * StartIADCalibrationAsync prepares the handler and State, then each GoToNext call moves one step
 * through form-factor input, firmware load, start confirmation, measurement and read-back,
 * repeating per angle up to 360 degrees and ending with a log file. FMM calibration runs in one
 * call, measuring under a 90-degree label and designing rear filter coefficients kept in
 * FMMCalibrationData. The two DeviceSpecific methods write that data to, or read it from, the
 * instrument's calibration layout item. _angle, the handler, State and the measurement text are
 * shared by all these calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2.Calibration
{
    /// <summary>
    /// State, ProtocolStatus and SendEvent come from the base class; each step sets State fields
    /// and then calls SendEvent to report them.
    /// </summary>
    public class DirectionalityCalibrationProtocolImpl : DirectionalityCalibrationEventProtocol
    {

        #region Constructors & Setup

        /// <summary>
        /// Allows the device to be booted if an instrument must later be identified.
        /// </summary>
        public DirectionalityCalibrationProtocolImpl(Channel channel, HearingInstrument hearingInstrument) : this(channel, hearingInstrument, true)
        {
        }

        /// <summary>
        /// hearingInstrument may be null; the read and write methods then identify it, which works
        /// only when allowDeviceBoot is true.
        /// </summary>
        public DirectionalityCalibrationProtocolImpl(Channel channel, HearingInstrument hearingInstrument , bool allowDeviceBoot)
        {
            _hearingInstrument = hearingInstrument;
            _channel = channel;
            _allowBootOnStart = allowDeviceBoot;
        }

        #endregion

        #region IADCalibration Properties

        private const int MaxAngle = 360;
        private readonly Channel _channel;
        private HearingInstrument _hearingInstrument;
        private ProtocolType _calibration;
        private DirectionalityCalibrationSetup _dcSetup;
        private DirectionalityCalibrationFirmwareHandler _calibrationFirmwareHandler;
        private Dictionary<string, string> _fields;
        private StringBuilder _calibrationMeasurementData;
        private readonly bool _allowBootOnStart;
        /// <summary>
        /// _angle is the angle of the next measurement; ReadCalibration advances it by _angleStep
        /// after each successful read, and the IAD run ends once it reaches _angleStop. The step
        /// must be positive for that to happen.
        /// </summary>
        private int _angle;
        private int _angleStep;
        private int _angleStop;
        public DirectionalityCalibrationStatus Status => ProtocolStatus;
        /// <summary>
        /// Keeps this initial value unless an IAD run with a 360-degree step completes the delay
        /// calculation in GoToNext.
        /// </summary>
        public double DelayBetweenMicrophones { get; private set;  } = -0.9999;
        public int FrontDelay { get; set; }
        public bool FmmLoggingEnable { get; set; }
        public PrivateAppCalibrationData FMMCalibrationData { get; set; }
        /// <summary>
        /// Copied into each firmware handler when the handler is created, so it affects only
        /// calibrations started afterwards; nothing here clears it again.
        /// </summary>
        private bool _resetFrmFilterCoefficients = false;

        #endregion

        #region IAD Calibration Methods

        /// <summary>
        /// Must run before GoToNext. With the default step of 10, measurements run at 0, 10, ...,
        /// 350 degrees, 36 in all. Without a form factor in the setup the UI is asked for text.
        /// Otherwise GoToNext is called at once with empty data, which skips the prompt and loads
        /// the firmware.
        /// </summary>
        public void StartIADCalibrationAsync(DirectionalityCalibrationSetup setup)
        {
            _calibration = ProtocolType.IadCalibration;
            this.PrepareForCalibration(setup, _channel);
            _angle = 0;
            // Called before AngleStepsize is read, so a null setup is first replaced by defaults.
            // The Formfactor field is still empty here, so an existing setup keeps its form
            // factor.
            this.SetSetupData();
            _angleStep = _dcSetup.AngleStepsize;

            _angleStop = MaxAngle;
            if (_dcSetup.FormFactor == string.Empty)
            {
                this.State.State = DirectionalityCalibrationEventState.RequiresTextInput;
                this.State.MessageType = DirectionalityCalibrationMessageType.WaitingUserText;
                this.State.FieldName = "Formfactor";
                this.SendEvent("Please specify form factor");
            }
            else
            {
                this.State.State = DirectionalityCalibrationEventState.RequiresTextInput;
                this.State.FieldName = "Formfactor";
                // The empty data is stored in _fields, but SetSetupData ignores an empty field, so
                // the preset form factor survives.
                this.GoToNext(true, "");
            }
        }

        /// <summary>
        /// Only sets the flag; it reaches the firmware handler made by the next Start call, not a
        /// handler that already exists.
        /// </summary>
        public void ResetFrmFilterCoefficients()
        {
            _resetFrmFilterCoefficients = true;
        }

        #endregion

        #region FMM Calibration Methods

        /// <summary>
        /// 3 sets both bits: measure, then read and design.
        /// </summary>
        public void StartFMMCalibration()
        {
            StartFmmCalibration(3);
        }

        /// <summary>
        /// Bit value 1 starts a measurement and 2 reads its result and designs the filter. For
        /// example, select 2 only reads, using the handler left by an earlier measurement, and
        /// select 1 only starts measuring. A start that returns false skips the read.
        /// </summary>
        public void StartFmmCalibration(int select)
        {
            if ((select & 1) != 0)
            {
                if (!MeasureFmmCalibration())
                    return;
            }

            if ((select & 2) != 0)
                ReadFmmCalibration();
        }

        /// <summary>
        /// Starts one FMM measurement with a fresh firmware handler. On this path _angle only
        /// labels the logged lines (fftf_90deg_1 and so on). FMMCalibrationData is cleared so that
        /// a failed run leaves null rather than an earlier result. The firmware is loaded here,
        /// whereas the IAD path loads it in GoToNext after the form factor is given.
        /// </summary>
        private bool MeasureFmmCalibration()
        {
            if (_channel == null)
            {
                throw new DirectionalityCalibrationException("Channel is not set to an instance of an object", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);
            }
            
            this._calibration = ProtocolType.FmmCalibration;
            FMMCalibrationData = null;
            this._angle = 90;
            _calibrationMeasurementData = new StringBuilder();
            _calibrationFirmwareHandler = new DirectionalityCalibrationFirmwareHandler(_channel, _hearingInstrument, _allowBootOnStart);
            _calibrationFirmwareHandler.ResetFrmFilterCoefficients = _resetFrmFilterCoefficients;
            _calibrationFirmwareHandler.LoadFirmware();

            return MeasureCalibration();

        }

        /// <summary>
        /// Reads the measured spectra and designs the rear filter from them, FrontDelay, and the
        /// weights and tolerances stored as Vector properties on the program blackboard. A null
        /// design sets a Failed status and leaves FMMCalibrationData unset. Any exception inside
        /// the try, including a missing property or a failed cast, is rethrown as
        /// PCFilterDesignFailed. Success is reported only after FMMCalibrationData is assigned.
        /// </summary>
        private void ReadFmmCalibration()
        {
            // On failure ReadCalibration has already copied the handler's status into
            // ProtocolStatus.
            if (!ReadCalibration())
                return;

            var directionalityCalibrationFilterDesign = new DirectionalityCalibrationFilterDesign(FmmLoggingEnable);
            var fconjf = _calibrationFirmwareHandler.GetData().fconjf;
            var rconjr = _calibrationFirmwareHandler.GetData().rconjr;
            var refconjr = _calibrationFirmwareHandler.GetData().refconjr;
            var imfconjr = _calibrationFirmwareHandler.GetData().imfconjr;
            var correction4fconjr = _calibrationFirmwareHandler.GetData().correction4fconjr;

            try
            {
                var weightingPerformance = (Vector)_hearingInstrument.Program.Blackboard.Properties["FmmFilterDesignFilterWeights"].Value;
                var toleranceLevel = (Vector)_hearingInstrument.Program.Blackboard.Properties["FmmFilterDesignTolerances"].Value;
                
                var microphoneFilterCoefficients = directionalityCalibrationFilterDesign.PerformFilterDesign(fconjf, 
                    rconjr, refconjr, imfconjr, correction4fconjr, FrontDelay, weightingPerformance, toleranceLevel);

                if (microphoneFilterCoefficients == null)
                {
                    SetProtocolStatusAsync("Failed", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);
                    return;
                }

                // The mode is Direct when the blackboard's GetForceDirectFrmFilter is true and
                // FrmFilter otherwise; both offsets stay at 0.0.
                FMMCalibrationData =
                    new PrivateAppCalibrationData()
                    {
                        MicRearFilterCoefficients = microphoneFilterCoefficients,
                        FrmFilterMode = _hearingInstrument.Program.Blackboard.Properties.GetForceDirectFrmFilter()
                            ? FrmFilterMode.Direct
                            : FrmFilterMode.FrmFilter
                    };

            }
            catch (Exception ex)
            {
                throw new DirectionalityCalibrationException("Error processing FMM data.\n" + ex.Message, DirectionalityCalibrationStatusCode.PCFilterDesignFailed, ex);
            }
            SetProtocolStatusAsync("Success", DirectionalityCalibrationStatusCode.CalibrationSuccessfull);
        }

        #endregion

        #region Other methods and properties
        /// <summary>
        /// Loads synchronously, so a failure is rethrown as FileImportError before ImportedData is
        /// assigned, and ImportedData keeps the last successful result.
        /// </summary>
        public ImportData ImportData(string filename)
        {
            ImportedData = ImportData(filename, false);
            return ImportedData;
        }
        public ImportData ImportedData { get; private set; }

        /// <summary>
        /// Advances the state machine one step per call, chosen by State. The blocks are tested in
        /// the order read, start, text input. A step that moves State into a case tested earlier
        /// therefore waits for the next call: starting a measurement sets ReadFromDevice but the
        /// read happens on the next call. Likewise, after text input the firmware is loaded but
        /// measuring waits for the next confirmation.
        /// </summary>
        public void GoToNext(bool proceed, string data)
        {
            if (this.State.State == DirectionalityCalibrationEventState.StartingCalibration && this.State.MessageType == DirectionalityCalibrationMessageType.ReadFromDevice)
            {
                // A successful read logs the spectra and advances _angle, so the test below
                // compares the next angle with the stop.
                if (this.ReadCalibration())
                {
                    if (this._angle < this._angleStop)
                    {
                        this.State.State = DirectionalityCalibrationEventState.RequiresStartConfirmation;
                        this.State.MessageType = DirectionalityCalibrationMessageType.WaitingUserNext;
                        this.SendEvent($"Please turn device and press the button to run the\nnext calibration at {_angle} degrees on {_dcSetup.FormFactor}");
                    }
                    else
                    {

                        this.State.State = DirectionalityCalibrationEventState.ReadyForMatLab;
                        this.State.MessageType = DirectionalityCalibrationMessageType.UserInformation;
                        // Copies a form factor typed by the user into the setup before the log is
                        // built from it.
                        this.SetSetupData();
                        var log = new IadCalibrationLog(_dcSetup);
                        log.AddMeasurementData(_calibrationMeasurementData.ToString());
                        // A step of 360 means a single measurement at 0 degrees, and only then is
                        // the microphone delay computed. _angle is already 360 here, so the logged
                        // name is micdelay_360deg_1.
                        if (_angleStep == MaxAngle)
                        {
                            try
                            {
                                DelayBetweenMicrophones =
                                    DirectionalityCalibrationFilterDesign.PerformDelayCalculation(_dcSetup.SampleFrequency, 128,
                                        _calibrationFirmwareHandler.GetData().rconjr,
                                        _calibrationFirmwareHandler.GetData().refconjr,
                                        _calibrationFirmwareHandler.GetData().imfconjr);
                                log.AddMeasurementData($"micdelay_{_angle}deg_1 = {DelayBetweenMicrophones.ToString(NumberFormatInfo.InvariantInfo)};");
                            }
                            catch (Exception ex)
                            {
                                throw new DirectionalityCalibrationException("Error processing IAD data for delay find. " + ex.Message, DirectionalityCalibrationStatusCode.PCFilterDesignFailed, ex);
                            }
                            finally
                            {
                                // The log is saved even when the delay calculation throws.
                                log.SaveToFile();
                            }
                        }
                        else
                        {
                            log.SaveToFile();
                        }
                        SendEvent("IAD calibration complete.\n\nFile saved as: " + log.FilePathAndName);

                    }
                }
                else
                {
                    State.State = DirectionalityCalibrationEventState.Failed;
                    State.MessageType = DirectionalityCalibrationMessageType.UserInformation;
                    ProtocolStatus = _calibrationFirmwareHandler.Status;
                    SendEvent("IAD calibration failed.\n\n" + ProtocolStatus.Message);
                }
                return;
            }
            if (this.State.State == DirectionalityCalibrationEventState.RequiresStartConfirmation)
            {
                // A false proceed, or a non-IAD calibration, cancels the run. With proceed true,
                // once _angle has reached the stop a confirmation does nothing.
                if (proceed && _calibration == ProtocolType.IadCalibration)
                {
                    if (_angle < _angleStop)
                    {
                        this.State.State = DirectionalityCalibrationEventState.StartingCalibration;
                        this.State.MessageType = DirectionalityCalibrationMessageType.Message;
                        this.SendEvent($"Starting calibration at {_angle} degrees");
                        // Only starts the measurement; its result is fetched by the next GoToNext
                        // call in the read state.
                        this.MeasureCalibration();
                        this.State.MessageType = DirectionalityCalibrationMessageType.ReadFromDevice;
                        this.SendEvent();                                
                    }
                }
                else
                {
                    this.State.State = DirectionalityCalibrationEventState.Cancelled;
                    this.State.MessageType = DirectionalityCalibrationMessageType.Message;
                    this.SendEvent("Measurement aborted.");
                }
            }
            if (this.State.State == DirectionalityCalibrationEventState.RequiresTextInput && (this._calibration == ProtocolType.IadCalibration || _calibration == ProtocolType.FmmCalibration))
            {
                this._fields[this.State.FieldName] = data;
                if (this.State.FieldName == "Formfactor")
                {
                    try
                    {
                        // Loading can fail on the device; the error text is then reported in a
                        // Failed event instead of being thrown.
                        this._calibrationFirmwareHandler.LoadFirmware();
                        this.State.State = DirectionalityCalibrationEventState.RequiresStartConfirmation;
                        this.State.MessageType = DirectionalityCalibrationMessageType.WaitingUserNext;
                        this.SendEvent($"The calibration application has been loaded.\n\nPress the button when you are ready to start\nthe calibration of: '{_dcSetup.FormFactor}'\n\nStarting at {_angle} degrees.");
                    }
                    catch (Exception ex)
                    {
                        this.State.State = DirectionalityCalibrationEventState.Failed;
                        this.State.MessageType = DirectionalityCalibrationMessageType.UserInformation;
                        this.State.Message = ex.Message;
                        this.SendEvent(ex.Message);
                    }

                }
            }
        }

        /// <summary>
        /// Writes FMMCalibrationData into the instrument's calibration layout item. The item is
        /// read first, so values not assigned here keep their device contents. FMMCalibrationData
        /// must be set by ReadFmmCalibration, ReadDeviceSpecificApplicationCalibration or the
        /// property; a null value fails inside the try and is rethrown as GeneralPCSoftwareError.
        /// After an FMM run the offsets are still 0.0, so passing true writes zeros over the device
        /// offsets.
        /// </summary>
        public void WriteDeviceSpecificApplicationCalibration(bool overWriteOffsets)
        {
            
            if (_channel == null)
            {
                throw new DirectionalityCalibrationException("Channel not set to an instance of an object", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);
            }
            // Identifying an instrument boots the device, which needs allowDeviceBoot.
            if (_hearingInstrument == null)
            {
                try
                {
                    _hearingInstrument = IdentifyHearingInstrument(_channel);
                }
                catch (Exception ex)
                {
                    throw new DirectionalityCalibrationException("Unable to identify HearingInstrument. ", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError, ex);
                }
            }

            if (!_hearingInstrument.Program.Blackboard.LayoutItems.ContainsKey(PrivateAppCalibrationInformation.Name))
            {
                throw new DirectionalityCalibrationException("The hearing Instrument configuration does not contain a LayoutItem called '" + PrivateAppCalibrationInformation.Name + "'. Unable to operate on this HI instance.", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);
            }

            try
            {
                var data = FMMCalibrationData;
                var layerItem = (PrivateAppCalibration)_hearingInstrument.Program.Blackboard.LayoutItems[PrivateAppCalibrationInformation.Name];
                ((LayoutItem)layerItem).Read(_channel);
                layerItem.ZoomRearFilterCoefficients = data.MicRearFilterCoefficients;
                layerItem.FrmFilterMode = data.FrmFilterMode;
                if (overWriteOffsets)
                {
                    layerItem.OutputCalibrationProductionOffset = data.OutputCalProdOffset;
                    layerItem.InputCalibrationProductionOffset = data.InputCalProdOffset;
                }

                ((LayoutItem)layerItem).Write(_channel);
                
            }
            catch (Exception ex)
            {
                throw new DirectionalityCalibrationException(ex.Message, DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);
            }
        }

        /// <summary>
        /// Reads the layout item from the device and copies its four values into a new data object.
        /// That object also becomes FMMCalibrationData, so a following write with overWriteOffsets
        /// puts back the same offsets.
        /// </summary>
        public PrivateAppCalibrationData ReadDeviceSpecificApplicationCalibration()
        {
            if (_channel == null)
            {
                throw new DirectionalityCalibrationException("Channel not set to an instance of an object", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);
            }
            
            if (_hearingInstrument == null)
            {
                try
                {
                    _hearingInstrument = IdentifyHearingInstrument(_channel);
                }
                catch (Exception ex)
                {
                    throw new DirectionalityCalibrationException("Unable to identify HearingInstrument. ", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError, ex);
                }
            }

            if (!_hearingInstrument.Program.Blackboard.LayoutItems.ContainsKey(PrivateAppCalibrationInformation.Name))
            {
                throw new DirectionalityCalibrationException("The hearing Instrument configuration does not contain a LayoutItem called '" + PrivateAppCalibrationInformation.Name + "'. Unable to operate on this HI instance.", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);
            }

            try
            {
                var layerItem = (PrivateAppCalibration)_hearingInstrument.Program.Blackboard.LayoutItems[PrivateAppCalibrationInformation.Name];
                ((LayoutItem)layerItem).Read(_channel);

                // FrmFilterMode is read back along with the other values.
                var privateAppStoreItem = new PrivateAppCalibrationData()
                {
                    MicRearFilterCoefficients = layerItem.ZoomRearFilterCoefficients,
                    FrmFilterMode = layerItem.FrmFilterMode,
                    OutputCalProdOffset = layerItem.OutputCalibrationProductionOffset,
                    InputCalProdOffset = layerItem.InputCalibrationProductionOffset
                };
                FMMCalibrationData = privateAppStoreItem;
                return privateAppStoreItem;
            }
            catch (Exception ex)
            {
                throw new DirectionalityCalibrationException(ex.Message, DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);
            }
        }

        private double _maximumMeasurementTime = 20.0;
        /// <summary>
        /// Passed to the firmware handler each time a measurement starts. Accepts 10 to 35
        /// inclusive: 10 and 35 are stored, while 9.9 or 35.1 throw ArgumentException and keep the
        /// old value.
        /// </summary>
        public double MaximumMeasurementTime
        {
            get => _maximumMeasurementTime;
            set
            {
                if (value < 10.0 || value > 35.0)
                    throw new ArgumentException("The MaximumMeasurementTime value is out of range.");
                
                _maximumMeasurementTime = value;
            }
        }

        /// <summary>
        /// Copied from the handler after every read, whether the read succeeded or not.
        /// </summary>
        public double ActualMeasurementTime { get; private set; }
        #endregion

        #region Private Methods

        /// <summary>
        /// With async true a failure sets a PCFilterDesignFailed status and returns null instead of
        /// throwing; this class calls only the false form. The result is the object from
        /// GetImportData.
        /// </summary>
        private ImportData ImportData(string filename, bool async)
        {
            var importData = new ImportData();
            try
            {
                importData.LoadFile(filename);
                return importData.GetImportData();
            }
            catch (Exception ex)
            {
                if (async)
                {
                    SetProtocolStatusAsync(ex.Message, DirectionalityCalibrationStatusCode.PCFilterDesignFailed);
                    return null;
                }

                throw new DirectionalityCalibrationException(ex.Message, DirectionalityCalibrationStatusCode.FileImportError);
            }
        }

        /// <summary>
        /// Resets per-run state and reports Initialized. _fields gets both keys so that
        /// SetSetupData and GoToNext can index them. A null setup keeps any setup from an earlier
        /// run.
        /// </summary>
        private void PrepareForCalibration(DirectionalityCalibrationSetup setup, Channel channel)
        {
            this._fields = new Dictionary<string, string>
            {
                { "Filename", "" },
                { "Formfactor", "" }
            };
            this._calibrationMeasurementData = new StringBuilder();
            this._calibrationFirmwareHandler = new DirectionalityCalibrationFirmwareHandler(channel, _hearingInstrument, _allowBootOnStart);
            this._calibrationFirmwareHandler.ResetFrmFilterCoefficients = _resetFrmFilterCoefficients;
            if (setup != null)
            {
                this._dcSetup = setup;
            }
            this.State = new DirectionalityCalibrationEventArgs
            {
                State = DirectionalityCalibrationEventState.Initialized,
                MessageType = DirectionalityCalibrationMessageType.Message
            };
            this.SendEvent();
        }

        /// <summary>
        /// Builds a default setup when none exists; otherwise copies a non-empty, changed
        /// Formfactor field into it. Example: a setup form factor "A" with field "" stays "A", and
        /// with field "B" it becomes "B". _fields must already exist, so PrepareForCalibration has
        /// to run first.
        /// </summary>
        private void SetSetupData()
        {
            if (this._dcSetup == null)
            {
                this._dcSetup = new DirectionalityCalibrationSetup
                {
                    AngleStepsize = 10,
                    SampleFrequency = 20833,
                    FFTSize = 64,
                    FormFactor = this._fields["Formfactor"]
                };
            }
            else if (this._dcSetup.FormFactor != this._fields["Formfactor"] && this._fields["Formfactor"] != string.Empty)
            {
                this._dcSetup.FormFactor = this._fields["Formfactor"];
            }
        }

        /// <summary>
        /// Returns false only when no handler exists; the status message is set first so a caller
        /// has text for that case. The handler is told true for an IAD run and false for FMM.
        /// </summary>
        private bool MeasureCalibration()
        {
            ProtocolStatus.Message = "Calibration firmware handler not initialized.";
            if (_calibrationFirmwareHandler == null)
                return false;

            _calibrationFirmwareHandler.StartCalibration(_calibration == ProtocolType.IadCalibration, _maximumMeasurementTime);
            return true;
        }

        /// <summary>
        /// On success appends four name = value; lines named by the current angle, for example
        /// fftf_30deg_1 = ...; at 30 degrees, then advances _angle by the step. On failure the
        /// handler's status replaces ProtocolStatus.
        /// </summary>
        private bool ReadCalibration()
        {
            ProtocolStatus.Message = "Calibration firmware handler not initialized.";
            if (_calibrationFirmwareHandler == null)
                return false;

            if (_calibrationFirmwareHandler.ReadCalibration())
            {
                ActualMeasurementTime = _calibrationFirmwareHandler.ActualMeasurementTime;
                _calibrationMeasurementData.AppendLine($"fftf_{_angle}deg_1 = {_calibrationFirmwareHandler.GetData().fftf.ToMatlabString()};");
                _calibrationMeasurementData.AppendLine($"fftfconjf_{_angle}deg_1 = {_calibrationFirmwareHandler.GetData().fconjf.ToMatlabString()};");
                _calibrationMeasurementData.AppendLine($"fftrconjr_{_angle}deg_1 = {_calibrationFirmwareHandler.GetData().rconjr.ToMatlabString()};");
                _calibrationMeasurementData.AppendLine($"fftfconjr_{_angle}deg_1 = {_calibrationFirmwareHandler.GetData().fconjr.ToMatlabString()};");
                _angle += _angleStep;
                return true;
            }

            ActualMeasurementTime = _calibrationFirmwareHandler.ActualMeasurementTime;
            ProtocolStatus = _calibrationFirmwareHandler.Status;
            return false;
        }

        /// <summary>
        /// Returns the known instrument if there is one. Otherwise, if booting is allowed, boots
        /// the channel normally and builds an instrument from the detected product identification.
        /// </summary>
        private HearingInstrument IdentifyHearingInstrument(Channel channel)
        {
            if (_hearingInstrument != null)
                return _hearingInstrument;
            if(!_allowBootOnStart)
                throw new DirectionalityCalibrationException("When specifying that device may not boot a HearingInstrument must be supplied during read or write of FMM calibration data.");

            channel.Boot(BootType.Normal);
            return HearingInstrument.CreateHearingInstrument(HearingInstrument.DetectProductIdentification(channel));
        }

        #endregion
    }
}
