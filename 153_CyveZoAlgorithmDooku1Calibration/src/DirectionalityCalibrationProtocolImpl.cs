/*
 * Runs two calibration flows over one device channel and reports progress through events and a
 * shared State object. IAD calibration is an operator-driven state machine:
 * StartIADCalibrationAsync prepares the fields, the setup and a firmware handler. Each later
 * GoToNext call then moves through form-factor entry, firmware loading, a measurement and a read
 * at the current angle, stepping _angle up to 360 before saving a Matlab-style log. FMM
 * calibration measures once at 90 degrees, reads the results and designs two filter coefficient
 * sets, which it holds as PrivateAppCalibrationData. The Write and Read methods move that data
 * between this instance and the hearing instrument's PrivateApp layout item, identifying and
 * possibly booting the instrument first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CyveZo.Algorithm.Dooku1.Platform.EepromLayout;
using CyveZo.Algorithm.Dooku1.Protocol.Messages;
using CyveZo.Communication.Mihini;
using CyveZo.Ratatosk.Firmware;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using BootType = CyveZo.Ratatosk.BootType;

namespace CyveZo.Algorithm.Dooku1.Calibration
{
    /// <summary>
    /// GoToNext must only be called after StartIADCalibrationAsync, because that call creates
    /// _fields, the setup and the firmware handler that GoToNext dereferences.
    /// </summary>
    public class DirectionalityCalibrationProtocolImpl : DirectionalityCalibrationEventProtocol
    {
        /// <summary>
        /// Selects the running flow: GoToNext starts measurements only for IadCalibration, and
        /// MeasureCalibration tells the firmware handler whether the flow is IAD.
        /// </summary>
        private ProtocolType _calibration;
        private ImportData _importedMatLabData;
        private DirectionalityCalibrationSetup _dcSetup;
        private PrivateAppCalibrationData _privateAppCalibrationData;
        /// <summary>
        /// Recreated by PrepareForCalibration and MeasureFmmCalibration. StartFmmCalibration(2)
        /// reuses whatever handler an earlier measurement left behind, and ReadCalibration returns
        /// false while it is null.
        /// </summary>
        private DirectionalityCalibrationFirmwareHandler _calibrationFirmwareHandler;
        private readonly Channel _channel;
        private HearingInstrument _hearingInstrument;
        /// <summary>
        /// Holds the text the operator entered, keyed by field name; PrepareForCalibration creates
        /// it with Filename and Formfactor both empty.
        /// </summary>
        private Dictionary<string,string> _fields;
        /// <summary>
        /// Accumulates Matlab-style lines, four per successful read, which IadCalibrationLog writes
        /// out.
        /// </summary>
        private StringBuilder _calibrationMeasurementData;
        private readonly bool _allowBootOnStart;
        /// <summary>
        /// Angle in degrees of the next measurement; ReadCalibration labels its output with this
        /// value and then adds _angleStep.
        /// </summary>
        private int _angle;
        private int _angleStep;
        private const int MaxAngle = 360;
        /// <summary>
        /// Set to MaxAngle for IAD, and a run ends once _angle reaches it; with a step of 10,
        /// readings are taken at 0, 10, ... 350, 36 in all.
        /// </summary>
        private int _angleStop;
        private double _actualMeasurementTime;
        private bool _enableFmmLogging;
        // FMM max measurement time from protocol sheet is 20 seconds
        private double _maximumMeasurementTime=20;
        // FMM delay extimated to this initial non sense value
        private double _delayBetweenMicrophonesForThisAngle=-0.9999;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channel">Ratatosk Channel object</param>
        /// <param name="hearingInstrument">The CyveZo.Ratatosk.Product.HearingInstrument instance being calibrated or null if device HI is not determined yet.</param>
        public DirectionalityCalibrationProtocolImpl(Channel channel, HearingInstrument hearingInstrument) : 
            this(channel, hearingInstrument, true) 
        { 
        }

        /// <summary>
        /// allowDeviceBoot is passed to every firmware handler created here. It also decides
        /// whether IdentifyHearingInstrument may boot the device when no instrument was supplied.
        /// </summary>
        public DirectionalityCalibrationProtocolImpl(Channel channel, HearingInstrument hearingInstrument, bool allowDeviceBoot)
        {
            _hearingInstrument = hearingInstrument;
            _channel = channel;
            _allowBootOnStart = allowDeviceBoot;
        }

        /// <summary>
        /// Retrieve current status of Directionality Calibration
        /// </summary>
        public DirectionalityCalibrationStatus Status => ProtocolStatus;

        /// <summary>
        /// Enable FMM logging
        /// </summary>
        public bool FmmLoggingEnable
        {
            get => this._enableFmmLogging;
            set => this._enableFmmLogging = value;
        }

        /// <summary>
        /// Delay (in seconds) between microphones if the wearer was to speak around the device is
        /// available after an IAD calibration has been successfully performed.
        /// </summary>
        public double DelayBetweenMicrophones => _delayBetweenMicrophonesForThisAngle;

        /// <summary>
        /// Filled by ReadFmmCalibration and ReadDeviceSpecificApplicationCalibration, cleared by
        /// MeasureFmmCalibration, and consumed by WriteDeviceSpecificApplicationCalibration.
        /// </summary>
        public PrivateAppCalibrationData FMMCalibrationData
        {
            get => this._privateAppCalibrationData; 
            set => this._privateAppCalibrationData = value;
        }

        /// <summary>
        /// Start calibration with the specified settings
        /// </summary>
        public void StartIADCalibrationAsync(DirectionalityCalibrationSetup setup)
        {
            // The flow type must be set before GoToNext runs, because only IadCalibration lets a
            // start confirmation begin a measurement.
            _calibration = ProtocolType.IadCalibration;
            PrepareForCalibration(setup, _channel);

            // If no setup was supplied, SetSetupData builds a default with a 10 degree step and
            // the Formfactor field, which is still empty at this point.
            _angle = 0;
            SetSetupData();

            _angleStep = _dcSetup.AngleStepsize;
            _angleStop = MaxAngle;

            // An empty form factor stops here and waits for the operator, who supplies the text
            // through GoToNext(true, text), taking the RequiresTextInput branch.
            if (_dcSetup.FormFactor == string.Empty)
            {
                State.State = DirectionalityCalibrationEventState.RequiresTextInput;
                State.MessageType = DirectionalityCalibrationMessageType.WaitingUserText;
                State.FieldName = "Formfactor";

                SendEvent("Please specify form factor");
                return;   
            }

            State.State = DirectionalityCalibrationEventState.RequiresTextInput;
            State.FieldName = "Formfactor";
            // Entering the text-input branch with an empty string stores "" in the Formfactor
            // field; because SetSetupData ignores empty fields, the supplied form factor survives,
            // and firmware loading follows.
            GoToNext(true, "");
        }

        /// <summary>
        /// Start the FMM calibration sequence, reading calibration details from the device
        /// </summary>
        public void StartFMMCalibration()
        {
            // 3 sets both bits, so the device is measured and the results are then read and turned
            // into filters.
            StartFmmCalibration(3);
        }

        public void StartFmmCalibration(int select)
        {
            // Bit 1 measures, and a false result skips the read. Bit 2 reads and designs filters;
            // select 2 alone works on an earlier measurement through the existing handler.
            if ((select & 1) != 0)
                if (MeasureFmmCalibration() == false)
                    return;

            if ((select & 2) != 0)
                ReadFmmCalibration();
        }

        private bool MeasureFmmCalibration()
        {
            if (_channel == null)
                throw new DirectionalityCalibrationException("Channel is not set to an instance of an object", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);

            _calibration = ProtocolType.FmmCalibration;
            // Clearing the old result means FMMCalibrationData stays null until the read and the
            // filter design both succeed.
            _privateAppCalibrationData = null;
            // FMM measures at the single angle of 90 degrees, which also labels the logged data.
            _angle = 90;
            _calibrationMeasurementData = new StringBuilder();

            _calibrationFirmwareHandler = new DirectionalityCalibrationFirmwareHandler(_channel, _hearingInstrument, _allowBootOnStart);
            // Firmware is loaded before MeasureCalibration starts the measurement with the IAD
            // flag off and _maximumMeasurementTime as the limit.
            _calibrationFirmwareHandler.LoadFirmware();

            return MeasureCalibration();
        }

        private void ReadFmmCalibration()
        {
            // Read FMM calibration measurements from the device
            if (ReadCalibration() == false)
                return;

            DirectionalityCalibrationFilterDesign _dDesign 
                = new DirectionalityCalibrationFilterDesign(_enableFmmLogging);

            var fftfconjf = _calibrationFirmwareHandler.GetData().fconjf;
            var rconjrMagSqd = _calibrationFirmwareHandler.GetData().rconjr;
            var refConjr = _calibrationFirmwareHandler.GetData().refconjr;
            var imFconjr = _calibrationFirmwareHandler.GetData().imfconjr;
            var correctionEconjr = _calibrationFirmwareHandler.GetData().correction4fconjr;

            // Perform directionality calibration filter design
            try
            {
                var filterCoefficients = _dDesign.PerformFilterDesign(fftfconjf, rconjrMagSqd,refConjr, imFconjr, correctionEconjr); 
                // A null design result marks the protocol as failed without throwing and leaves
                // FMMCalibrationData null.
                if (filterCoefficients == null)
                {
                    SetProtocolStatusAsync("Failed", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);
                    return;
                }
                // The first coefficient set becomes the unswapped rear filter and the last becomes
                // the swapped one; if there is only one set, both take it.
                _privateAppCalibrationData = new PrivateAppCalibrationData
                {
                    MicRearFilterCoefficients = filterCoefficients.First(),
                    SwappedMicRearFilterCoefficients = filterCoefficients.Last(),
                };
            }
            catch (Exception e)
            {
                // Any design exception, including the one First throws on an empty collection, is
                // rethrown with the PCFilterDesignFailed code and the original as inner exception.
                throw new DirectionalityCalibrationException("Error processing FMM data.\n" + e.Message, DirectionalityCalibrationStatusCode.PCFilterDesignFailed, e);
            }
            
            SetProtocolStatusAsync("Success", DirectionalityCalibrationStatusCode.CalibrationSuccessfull);
        }


        /// <summary>
        /// Supply test Measurement data as a text file.
        /// </summary>
        public ImportData ImportData(string filename)
        {
            // Uses the throwing mode, so a bad file raises a FileImportError exception and leaves
            // the previous import in place.
            _importedMatLabData = ImportData(filename, false);
            return _importedMatLabData;
        }

        /// <summary>
        /// Supply the data lastly imported by a called to DirectionalityCalibrationProtocolImpl.ImportData
        /// </summary>
        public ImportData ImportedData=> _importedMatLabData;

        /// <summary>
        /// Advances the IAD state machine by one operator step. The branch that runs depends on the
        /// State.State and State.MessageType left by the previous step, and several branches fall
        /// through to the final text-input check.
        /// </summary>
        public void GoToNext(bool proceed, string data)
        {
            // Reached on the call after a measurement was started, because that step leaves
            // StartingCalibration together with ReadFromDevice.
            if (State.State == DirectionalityCalibrationEventState.StartingCalibration &&
                State.MessageType == DirectionalityCalibrationMessageType.ReadFromDevice)
            {
                if (ReadCalibration())
                {
                    // ReadCalibration has already advanced _angle, so this asks for the next
                    // angle; after the read at 350 with step 10, _angle is 360 and the run
                    // finishes.
                    if (_angle < _angleStop)
                    {
                        State.State = DirectionalityCalibrationEventState.RequiresStartConfirmation;
                        State.MessageType = DirectionalityCalibrationMessageType.WaitingUserNext;
                        SendEvent(string.Format("Please turn device and press the button to run the\n" +
                            "next calibration at {0} degrees on {1}", _angle, _dcSetup.FormFactor));
                        return;
                    }

                    State.State = DirectionalityCalibrationEventState.ReadyForMatLab;
                    State.MessageType = DirectionalityCalibrationMessageType.UserInformation;

                    // Called again so that a form factor typed after the start reaches _dcSetup
                    // before the log is created.
                    SetSetupData();

                    IadCalibrationLog _iadCalLog = new IadCalibrationLog(_dcSetup);
                    _iadCalLog.AddMeasurementData(_calibrationMeasurementData.ToString());
                    // Delay estimation only runs when the step is 360, meaning one measurement at
                    // 0 degrees; _angle is already 360 by then, so the entry is named
                    // micdelay_360deg_1.
                    if (_angleStep == 360)
                    {
                        try
                        {
                            _delayBetweenMicrophonesForThisAngle 
                                = DirectionalityCalibrationFilterDesign.PerformDelayCalculation(
                                    _dcSetup.SampleFrequency, 128, 
                                    _calibrationFirmwareHandler.GetData().rconjr,
                                    _calibrationFirmwareHandler.GetData().refconjr,
                                    _calibrationFirmwareHandler.GetData().imfconjr);
                            _iadCalLog.AddMeasurementData(string.Format("micdelay_{0}deg_1 = {1};",_angle, _delayBetweenMicrophonesForThisAngle.ToString(NumberFormatInfo.InvariantInfo)));
                        }
                        catch (Exception e)
                        {
                            throw new DirectionalityCalibrationException("Error processing IAD data for delay find. " + e.Message, DirectionalityCalibrationStatusCode.PCFilterDesignFailed, e);
                        }
                        finally
                        {
                            // The log is saved even when the delay calculation throws.
                            _iadCalLog.SaveToFile();
                        }
                    }
                    else
                    {
                        _iadCalLog.SaveToFile();
                    }

                    SendEvent("IAD calibration complete.\n\n" + "File saved as: " + _iadCalLog.FilePathAndName);
                    return;
                }

                // A failed read ends the run, with the status and message taken from the firmware
                // handler.
                State.State = DirectionalityCalibrationEventState.Failed;
                State.MessageType = DirectionalityCalibrationMessageType.UserInformation;
                ProtocolStatus = _calibrationFirmwareHandler.Status;
                SendEvent("IAD calibration failed.\n\n" + ProtocolStatus.Message);
                return;
            }

            if (State.State == DirectionalityCalibrationEventState.RequiresStartConfirmation)
            {
                // Proceeding in an FMM flow, or passing proceed as false, cancels the run;
                // proceeding in IAD with _angle already at the stop does nothing.
                if (proceed && _calibration == ProtocolType.IadCalibration)
                {
                    if (_angle < _angleStop)
                    {
                        State.State = DirectionalityCalibrationEventState.StartingCalibration;
                        State.MessageType = DirectionalityCalibrationMessageType.Message;
                        SendEvent(string.Format("Starting calibration at {0} degrees", _angle));
                        // MeasureCalibration only starts the measurement; the next GoToNext call
                        // reads the results through the ReadFromDevice branch.
                        MeasureCalibration();
                        State.MessageType = DirectionalityCalibrationMessageType.ReadFromDevice;
                        SendEvent();
                    }
                }
                else
                {
                    State.State = DirectionalityCalibrationEventState.Cancelled;
                    State.MessageType = DirectionalityCalibrationMessageType.Message;
                    SendEvent("Measurement aborted.");
                }
            }

            // Only the text-input state continues past here; every branch above has already
            // finished its work.
            if (State.State != DirectionalityCalibrationEventState.RequiresTextInput)
                return;

            if (_calibration == ProtocolType.IadCalibration ||
                _calibration == ProtocolType.FmmCalibration)
            {
                // Any field name is stored, but only Formfactor moves the flow on to firmware
                // loading; other fields wait for further input.
                _fields[State.FieldName] = data;
                if (State.FieldName != "Formfactor")
                    return;

                try
                {
                    // A loading failure is reported as a Failed event rather than thrown.
                    _calibrationFirmwareHandler.LoadFirmware();
                    State.State = DirectionalityCalibrationEventState.RequiresStartConfirmation;
                    State.MessageType = DirectionalityCalibrationMessageType.WaitingUserNext;
                    SendEvent(string.Format("The calibration application has been loaded.\n\n" +
                        "Press the button when you are ready to start\nthe calibration of: '{0}'\n\n" +
                        "Starting at {1} degrees.", _dcSetup.FormFactor, _angle));
                }
                catch (Exception e)
                {
                    State.State = DirectionalityCalibrationEventState.Failed;
                    State.MessageType = DirectionalityCalibrationMessageType.UserInformation;
                    State.Message = e.Message;
                    SendEvent(e.Message);
                }
            }
            
        }

        /// <summary>
        /// Write FMM calibration data to the IHAL blackboard for buffering
        /// but do not commit this to the device.
        /// 
        /// It is up to the caller to Persist the configuration or to do so on device shut down.
        /// </summary>
        /// <remarks>
        /// This method requires that a known <see cref="PrivateAppCalibrationData"/> have been 
        /// provided already.
        /// </remarks>
        /// <param name="overWriteOffsets">set to true to overwrite calibration offsets with the values supplied to this instance.</param>
        public void WriteDeviceSpecificApplicationCalibration(bool overWriteOffsets)
        {
            if (_channel == null)
                throw new DirectionalityCalibrationException("Channel not set to an instance of an object", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);

            if (_hearingInstrument ==null)
            {
                try
                {
                    // Without a supplied instrument the device is identified, which may boot it; a
                    // failure there, including the boot-disallowed case, surfaces as a
                    // GeneralPCSoftwareError exception.
                    _hearingInstrument = IdentifyHearingInstrument(_channel);
                }
                catch (Exception e)
                {
                    throw new DirectionalityCalibrationException("Unable to identify HearingInstrument. ", 
                        DirectionalityCalibrationStatusCode.GeneralPCSoftwareError, e);
                }
            }

            // The PrivateApp item must exist in the instrument's blackboard layout before it is
            // cast and read below.
            if (!_hearingInstrument.Program.Blackboard.LayoutItems.ContainsKey(PrivateAppCalibrationInformation.Name))
                throw new DirectionalityCalibrationException("The hearing Instrument configuration does not contain a LayoutItem called '" + PrivateAppCalibrationInformation.Name + "'. Unable to operate on this HI instance.", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);

            try
            {
                // If no calibration data has been set, data is null and the property access below
                // throws inside the try, ending as a DirectionalityCalibrationException.
                var data = FMMCalibrationData;

                var privateApp = (PrivateAppCalibration) _hearingInstrument.Program.Blackboard.LayoutItems[PrivateAppCalibrationInformation.Name];
                // Reading first fills the item from the device, so fields not assigned here, such
                // as the offsets when overWriteOffsets is false, are written back unchanged.
                privateApp.Read(_channel);

                // The names of the properties in DirectionalityCalibrationData refer to the filter
                // coefficients as Mic and Zoom mics. This is the application of use.
                // However, the PrivateApp eeprom configuration uses generic naming that models the
                // typical location of the mics. Therefore the Mic/Zoom names do not match the
                // application of use (Zoom=Front Microphone = microphone vented towards the ear
                // canal, Mic = Back Microphone vented towards the wind when BTE.)
                // In summary:
                // _dirStore[0] - Front Microphone (Zoom) --> Rear filter coefficients -- unswapped
                // _dirStore[1] - Back Microphone (Mic) --> Rear filter coefficients -- swapped

                privateApp.ZoomRearFilterCoefficients = data.MicRearFilterCoefficients;
                privateApp.SwappedZoomRearFilterCoefficients = data.SwappedMicRearFilterCoefficients;

                if (overWriteOffsets)
                {
                    privateApp.ProductionSystemCalibrationOffset = data.ProdSystemCalOffset;
                    privateApp.ProductionInputCalibrationOffset = data.ProdInputCalOffset;
                }

                // Write sends the item over the channel; any failure is rethrown carrying only its
                // message and a GeneralPCSoftwareError code.
                privateApp.Write(_channel);
            }
            catch (Exception e)
            {
                throw new DirectionalityCalibrationException(e.Message, DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);
            }
        }

        public PrivateAppCalibrationData ReadDeviceSpecificApplicationCalibration()
        {
            if (_channel == null)
                throw new DirectionalityCalibrationException("Channel not set to an instance of an object", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);

            if (_hearingInstrument ==null)
            {
                try
                {
                    _hearingInstrument = IdentifyHearingInstrument(_channel);
                }
                catch (Exception e)
                {
                    throw new DirectionalityCalibrationException("Unable to identify HearingInstrument. ", 
                        DirectionalityCalibrationStatusCode.GeneralPCSoftwareError, e);
                }
            }

            if (!_hearingInstrument.Program.Blackboard.LayoutItems.ContainsKey(PrivateAppCalibrationInformation.Name))
                throw new DirectionalityCalibrationException("The hearing Instrument configuration does not contain a LayoutItem called '" + PrivateAppCalibrationInformation.Name + "'. Unable to operate on this HI instance.", DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);

            try
            {
                var privateApp = (PrivateAppCalibration) _hearingInstrument.Program.Blackboard.LayoutItems[PrivateAppCalibrationInformation.Name];
                // After this read, the returned object is also stored as FMMCalibrationData, so a
                // later write uses these device values unless they are replaced first.
                privateApp.Read(_channel);

                // The names of the properties in DirectionalityCalibrationData refer to the filter
                // coefficients as Mic and Zoom mics. This is the application of use.
                // However, the PrivateApp eeprom configuration uses generic naming that models the
                // typical location of the mics. Therefore the Mic/Zoom names do not match the
                // application of use (Zoom=Front Microphone = microphone vented towards the ear
                // canal, Mic = Back Microphone vented towards the wind when BTE.)
                // In summary:
                // _dirStore[0] - Front Microphone (Zoom) - Rear filter coefficients -- unswapped
                // _dirStore[1] - Back Microphone (Mic) - Rear filter coefficients -- swapped

                return _privateAppCalibrationData = new PrivateAppCalibrationData
                {
                    MicRearFilterCoefficients = privateApp.ZoomRearFilterCoefficients,
                    SwappedMicRearFilterCoefficients = privateApp.SwappedZoomRearFilterCoefficients,
                    ProdSystemCalOffset = privateApp.ProductionSystemCalibrationOffset,
                    ProdInputCalOffset = privateApp.ProductionInputCalibrationOffset
                };
            }
            catch (Exception e)
            {
                throw new DirectionalityCalibrationException(e.Message, DirectionalityCalibrationStatusCode.GeneralPCSoftwareError);
            }
        }

        public double MaximumMeasurementTime
        {
            get => _maximumMeasurementTime;
            set
            {
                // Accepts 10 to 35 seconds inclusive; a value such as 9.5 or 36 throws and keeps
                // the previous value, which starts at 20.
                if (value < 10 || value > 35)
                    throw new ArgumentException("The MaximumMeasurementTime value is out of range.");
                _maximumMeasurementTime = value;
            }
        }

        /// <summary>
        /// Updated from the firmware handler after every read, whether it succeeds or fails.
        /// </summary>
        public double ActualMeasurementTime => _actualMeasurementTime;

        /// <summary>
        /// With async false, errors are rethrown as FileImportError; with async true, the message
        /// is reported as PCFilterDesignFailed status and null is returned.
        /// </summary>
        private ImportData ImportData(string filename, bool async)
        {
            ImportData importedData = new ImportData();
            try
            {
                importedData.LoadFile(filename);
                return importedData.GetImportData();
            }
            catch (Exception e)
            {
                // handle exceptions below this line

                if (async == false)
                    throw new DirectionalityCalibrationException(e.Message, DirectionalityCalibrationStatusCode.FileImportError);
                else
                {
                    SetProtocolStatusAsync(e.Message, DirectionalityCalibrationStatusCode.PCFilterDesignFailed);
                    return null;
                }
            }
        }

        private void PrepareForCalibration(DirectionalityCalibrationSetup setup, Channel channel)
        {
            // Each run starts with empty Filename and Formfactor fields, so text entered in an
            // earlier run is discarded.
            _fields = new Dictionary<string, string>
                {
                    {"Filename", ""},
                    {"Formfactor", ""}
                };

            _calibrationMeasurementData = new StringBuilder();
            _calibrationFirmwareHandler = new DirectionalityCalibrationFirmwareHandler(channel, _hearingInstrument, _allowBootOnStart);

            // A null setup keeps the setup from an earlier run, if there is one.
            if (setup != null)
                _dcSetup = setup;

            // State is replaced with a new object in Initialized state before the first event is
            // sent.
            State = new DirectionalityCalibrationEventArgs
                {
                    State = DirectionalityCalibrationEventState.Initialized,
                    MessageType = DirectionalityCalibrationMessageType.Message
                };
            SendEvent();
        }

        private void SetSetupData()
        {
            // The defaults are 10 degree steps, 20833 Hz sampling, FFT size 64 and whatever
            // Formfactor text is stored.
            if (_dcSetup == null)
            {
                _dcSetup = new DirectionalityCalibrationSetup
                    {
                        AngleStepsize = 10,
                        SampleFrequency = 20833,
                        FFTSize = 64,
                        FormFactor = _fields["Formfactor"]
                    };
                return;
            }

            // An empty field never overwrites the setup's form factor, while a different non-empty
            // one replaces it.
            if (_dcSetup.FormFactor != _fields["Formfactor"] && _fields["Formfactor"] != string.Empty)
                _dcSetup.FormFactor = _fields["Formfactor"];
        }

        /// <summary>
        /// Initiates a non-blocking invokation of the calibration 
        /// </summary>
        /// <returns>true if calibration measurement was successful</returns>
        private bool MeasureCalibration()
        {
            // The message is set beforehand so that it is in place when the handler is null;
            // otherwise StartCalibration runs with the IAD flag and the maximum time.
            ProtocolStatus.Message = "Calibration firmware handler not initialized.";
            if(_calibrationFirmwareHandler == null)
                return false;

            _calibrationFirmwareHandler.StartCalibration(_calibration == ProtocolType.IadCalibration,_maximumMeasurementTime);
            return true;
        }       

        /// <returns>true if reading IAD calibration data was successfully read</returns>
        private bool ReadCalibration()
        {
            ProtocolStatus.Message = "Calibration firmware handler not initialized.";
            if(_calibrationFirmwareHandler == null)
                return false;
            
            if (_calibrationFirmwareHandler.ReadCalibration())
            {
                _actualMeasurementTime = _calibrationFirmwareHandler.ActualMeasurementTime;
                // Each successful read appends four lines labelled with the current angle, for
                // example fftf_0deg_1 = ...; for the first IAD angle, with the data formatted by
                // ToMatlabString.
                _calibrationMeasurementData.AppendLine(
                    string.Format("fftf_{0}deg_1 = {1};", _angle, _calibrationFirmwareHandler.GetData().fftf.ToMatlabString()));
                _calibrationMeasurementData.AppendLine(
                    string.Format("fftfconjf_{0}deg_1 = {1};", _angle, _calibrationFirmwareHandler.GetData().fconjf.ToMatlabString()));
                _calibrationMeasurementData.AppendLine(
                    string.Format("fftrconjr_{0}deg_1 = {1};", _angle, _calibrationFirmwareHandler.GetData().rconjr.ToMatlabString()));
                _calibrationMeasurementData.AppendLine(
                    string.Format("fftfconjr_{0}deg_1 = {1};", _angle, _calibrationFirmwareHandler.GetData().fconjr.ToMatlabString()));

                // The angle advances only after a successful read, so a failed read leaves it
                // unchanged.
                _angle += _angleStep;
                return true;
            }
            
            _actualMeasurementTime = _calibrationFirmwareHandler.ActualMeasurementTime;
            // On failure the handler's status replaces ProtocolStatus, and GoToNext reports it.
            ProtocolStatus = _calibrationFirmwareHandler.Status;
            return false;
        }

        /// <summary>
        /// Identify the device type of the provided channel
        /// </summary>
        /// <remarks>
        /// The device may be booted.
        /// </remarks>
        /// <param name="channel">Channel to use for identification</param>
        private HearingInstrument IdentifyHearingInstrument(Channel channel)
        {
            // Returns an already known instrument without touching the device.
            if (_hearingInstrument != null)
                return _hearingInstrument;

            // When booting is disallowed, identification cannot proceed, so the caller must have
            // supplied the instrument.
            if(!_allowBootOnStart)
                throw new DirectionalityCalibrationException("When specifying that device may not boot a HearingInstrument " +
                                                             "must be supplied during read or write of FMM calibration data.");
            // The device is booted into its application before its product identification is read
            // and used to create the instrument.
            channel.Boot(BootType.BootApplication);
            var productId = HearingInstrument.DetectProductIdentification(channel);
            return HearingInstrument.CreateHearingInstrument(productId);
        }
    }
}
