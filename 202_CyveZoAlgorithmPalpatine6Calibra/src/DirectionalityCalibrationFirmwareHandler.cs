/*
 * Runs a directionality calibration on a hearing instrument by loading a calibration application
 * firmware, starting it through the OS firmware, configuring its DSP symbols and polling until it
 * finishes. The constructor takes the OS blackboard from the instrument and builds an application
 * blackboard around the calibration firmware file. LoadFirmware then boots the device or stops its
 * application and writes that firmware. StartCalibration starts the application, configures it,
 * waits, collects results and stops it again. Problems found during a run are reported through
 * SetFirmwareStatus.
 */
using System;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Collections;

using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;
using CyveZo.Algorithm.Core;


namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    public class DirectionalityCalibrationFirmwareHandler : DirectionalityCalibrationFirmwareHandlerLogBase
    {
        /// <summary>
        /// Set when the boot indicator first shows the DSP running; ActualMeasurmentTime counts
        /// from here.
        /// </summary>
        private DateTime calibrationStarted;
        private double measurementTimeSpent;

        /// <summary>
        /// Maximum boot-indicator reads in StartApplication before the start is declared failed.
        /// </summary>
        private const short allowedNumberOfBootRead = 20;
        private const string appFirmwareFilename = @"App_ViragoIADCalibration.elf";

        private HearingInstrument hearingInstrument;

        private CalibrationConfigXML config_ = new CalibrationConfigXML();

        /// <summary>
        /// Measurement time in seconds written to the DSP; StartCalibration replaces the default 15
        /// with maximumTime minus 5.
        /// </summary>
        private short measurmentTime_ = 15;

        #region osApp
        Blackboard osblackboard = new Blackboard();
        DspCommandSynchronizer myOsCmdSync = new DspCommandSynchronizer();
        FirmwareVariableSynchronizer myOsFwVarSync = new FirmwareVariableSynchronizer();
        
        #endregion

        #region app
        Blackboard appblackboard = new Blackboard();
        DspCommandSynchronizer myAppCmdSync = new DspCommandSynchronizer();
        FirmwareVariableSynchronizer myAppFwVarSync = new FirmwareVariableSynchronizer();
        
        #endregion
        
        
        
        public DirectionalityCalibrationFirmwareHandler(Channel channel, HearingInstrument hearingInstrument, bool bootAllowed)
        {
            if (channel == null) { throw new ArgumentException("The Channel must be a valid object instance.", "channel"); }
            if (hearingInstrument == null) { throw new ArgumentException("The HearingInstrument must be a valid object instance.", "hearingInstrument"); }

            this.hearingInstrument = hearingInstrument;

            this.channel = channel;
            this.bootAllowedFromClient = bootAllowed;
            FmmCoefficients = defaultFmmCoeffs;


            osblackboard = this.hearingInstrument.Program.Blackboard;
            this.osFirmware = osblackboard.Firmware;

            // The application firmware is found through the project of the first sound-processing
            // program; for example, project P gives path P\App_ViragoIADCalibration.elf.
            var program = hearingInstrument.Programs.First(p => p.ProgramType == ProgramType.SoundProcessing);

            if (program == null)
                throw new AlgorithmException("No program of type SoundProcessing could be found on the HearingInstrument. Unable to determine the location of firmware needed for calibrating this device.");

            string path = program.Blackboard.ProjectName + @"\" + appFirmwareFilename;
            appFirmware = new Firmware(path);
            appblackboard.Firmware = this.appFirmware;
            appblackboard.Add(this.myAppCmdSync);
            appblackboard.Add(this.myAppFwVarSync);
            // Through reflection, sets the firmware's non-public OsVariables property to the OS
            // firmware's variable collection before the blackboard is initialised.
            appblackboard.Firmware.GetType().GetProperty("OsVariables", System.Reflection.BindingFlags.Instance| System.Reflection.BindingFlags.NonPublic).SetValue(appblackboard.Firmware,osblackboard.Firmware.Variables);
            appblackboard.Initialize();
        }

        

        /// <summary>
        /// Prepares the device for StartCalibration: it reboots the device or stops any running
        /// application, checks the entry point and writes the application firmware over the
        /// channel.
        /// </summary>
        public void LoadFirmware()
        {
            if (bootAllowedFromClient)
            {
                try
                {
                    channel.Boot(BootType.Normal);
                }
                catch (Exception exception)
                {
                    throw new DirectionalityCalibrationException("Unable to boot the device. Please check the connection.", exception);
                }
            }
            else
            { StopApplication(); }

            // StartAddress resolves to the firmware entry point; zero means none was found, so
            // nothing is written.
            if (StartAddress == 0)
                throw new DirectionalityCalibrationException("The start address in firmware was not found. Unable to perform calibration.", DirectionalityCalibrationStatusCode.FirmwareConfigurationError);
           
            appFirmware.Write(channel);
        }

        /// <summary>
        /// Returns true when calibration data was collected. A timeout status replaces a
        /// sound-level status because it is set later.
        /// </summary>
        public bool StartCalibration(bool iadCalibration, double maximumTime)
        {
            PrepareLogging();
            
            if (StartApplication())
            { calibrationData = null;

                // Leaves the firmware five seconds less than the polling budget; for example,
                // maximumTime 20 gives 15 seconds of measurement, and the cast drops fractions.
                measurmentTime_ = (short)(maximumTime-5);

                ConfigureSymbols(iadCalibration);
                //Give some time -> DSP is running
                int endTime = (int)(maximumTime+1);
                short completed = 1;
                // Reads iadcal_enable_pc after each one-second wait and stops when it reads 0 or
                // after endTime waits, so maximumTime 20 allows at most 21 waits. completed starts
                // at 1, so at least one wait happens.
                for (;(completed != 0) && (endTime-->0); completed = GetSymbol("iadcal_enable_pc"))
                { Wait(1000); }

                // Counts from when the DSP was seen running, so it includes configuration and
                // polling time.
                measurementTimeSpent = (DateTime.Now - calibrationStarted).TotalSeconds;

                Thread.Sleep(500);  //Wait for last time measurement
                short vx_bitshift_max = GetSymbol("VX_bitshift_max");
                short vx_bitshift_all = GetSymbol("VX_bitshift_all");
                // Too loud when the maximum shift exceeds the overall shift. Too soft when the
                // overall shift exceeds the maximum by more than 3; for example, max 5 and all 9.
                // Either case only sets status and does not stop data collection.
                if ((vx_bitshift_max > vx_bitshift_all) || (vx_bitshift_all - vx_bitshift_max) > 3)
                {
                    if (vx_bitshift_max > vx_bitshift_all)
                    {
                        SetFirmwareStatus("Signal too loud", DirectionalityCalibrationStatusCode.SoundLevelToHigh);
                    }
                    else
                    {
                        SetFirmwareStatus("Signal too soft or both microphones dead", DirectionalityCalibrationStatusCode.SoundLevelToLow);
                    }
                }
                if (completed != 0)
                {
                    SetFirmwareStatus("Calibration code timed out.", DirectionalityCalibrationStatusCode.FirmwareTimedOut);
                }
                else
                { calibrationData = GetCalibrationData();}
            }

            StopApplication();
            
            return calibrationData != null;
        }
       

        public double ActualMeasurmentTime
        {
            get { return measurementTimeSpent; }
        }

        private void ConfigureSymbols(bool iadCalibration)
        {
            //First disable dsp 
            SetSymbol("iadcal_enable_pc", 0); 

            SetSymbol("iadcal_measurementtime_seconds", measurmentTime_);

            SetFmmFilter(iadCalibration ? fmmFilterEnabledIAD : fmmFilterEnabledFMM);
            SetSymbol("front_mic_delay", 2); //Front microfon delay a samples
            // Config entries are written after the fixed symbols, so an entry with the same name,
            // such as front_mic_delay, overrides them.
            ArrayList varInfo = config_.GetVariableInfos("dspvariable");
            if(varInfo.Count >0 )
            { 
                
                foreach (VariableInfo info in varInfo)
                {
                    SetSymbolByVarInfo(info);
                }
            }

            
            //Code is ready - Give a go to the dsp
            SetSymbol("VX_PrgReset", 1);
            SetSymbol("iadcal_enable_pc", 1);  
            Thread.Sleep(100);
        }
        
        /// <summary>
        /// Several comma-separated values go to an array symbol and one value to a short symbol; an
        /// empty Values array throws.
        /// </summary>
        private void SetSymbolByVarInfo(VariableInfo info)
        {

            if (info.Values.Length > 1)
            {
                SetSymbolArray(info.Name,info.Values);
            }
            else if (info.Values.Length == 1)
            {
                SetSymbol(info.Name, Convert.ToInt16(info.Values[0]));
            }
            else
            {
                throw new DirectionalityCalibrationException(string.Format("Variable {0} has wrong value", info.Name));
            }
        }
        /// <summary>
        /// Indexes the data from the last StartCalibration, which resets it to null once the
        /// application starts. After a run that started but collected nothing, indexing null
        /// throws.
        /// </summary>
        public string GetData(string fieldName)
        {
            return calibrationData[fieldName];
        }
        private bool StartApplication()
        {
            BlackboardCommand blackboardCommand = osblackboard.Commands["StartHandler.StartApplicationFirmware"];
            
            VariableSymbol variableSymbol = osblackboard.Firmware.Variables["osAppOverlayCount"];
            variableSymbol.Value = (short)0;
            variableSymbol.Write(channel);
            
            // Set as the failure status only when no start address is found.
            if (StartAddress == 0)
                SetFirmwareStatus("Start address is wrong.", DirectionalityCalibrationStatusCode.FirmwareConfigurationError);
            else
            {
                // Timing starts just before the start command, so TimingSeconds in the failure
                // message covers the launch and all boot-indicator reads.
                StartTiming();
                blackboardCommand.Invoke(channel, appblackboard.Firmware);
                Wait(1000);
                
                int readCount = 0;
                // Up to 20 back-to-back reads with no pause between them. Each read updates
                // EndTiming and the indicator value that the failure message shows in hex.
                while (readCount++ < allowedNumberOfBootRead)
                {
                    EndTiming();
                    if (IsDspRunning())
                    {
                        calibrationStarted = DateTime.Now;
                        Wait(500);
                        return true;
                    }
                }
                SetFirmwareStatus("The firmware application could not be started.\n\nBootIndicator = 0x" + DspRunningFlag.ToString("X") + "\n\nTime out after " + TimingSeconds.ToString("N") + " seconds.", DirectionalityCalibrationStatusCode.FirmwareStartFailed);
            }
            return false;
        }
        
        /// <summary>
        /// Looks up the stop command on the instrument's current program and ignores both its
        /// absence and any exception it throws. This lets LoadFirmware and StartCalibration call it
        /// unconditionally.
        /// </summary>
        private void StopApplication()
        {
            BlackboardCommand blackboardCommand = null;
            if (hearingInstrument.Program.Blackboard.Commands.TryGetValue("StartHandler.StopApplicationFirmware", out blackboardCommand))
            {
                try
                {
                    blackboardCommand.Invoke(channel);
                }
                catch { }
            }
        }
        private short fmmFilterEnabledFMM = 0;
        private short fmmFilterEnabledIAD = 1;

        short[] defaultFmmCoeffs = { 0, 0, 0, 0, 16384, 0, 0, 0, 0 };

        short[] fmmCoeffs;
        /// <summary>
        /// The setter rejects arrays whose length differs from the nine defaults and stores the
        /// caller's array without copying.
        /// </summary>
        short[] FmmCoefficients
        {
            get { return fmmCoeffs; }
            set
            {
                int expectedFmmCoeffsLength = defaultFmmCoeffs.GetLength(0);
                if (value.GetLength(0) != expectedFmmCoeffsLength)
                    throw new ArgumentException(string.Format("The value supplied does not match the expected array size which is: {0}", expectedFmmCoeffsLength), "value");

                fmmCoeffs = value;
            }
        }
        /// <summary>
        /// Writes into the symbol's existing short array in place, so the values must not outnumber
        /// its elements. Trailing elements keep their old contents, and the array goes to the
        /// device in one write.
        /// </summary>
        private void SetSymbolArray(string varName, string[] values)
        {
            VariableSymbol variableSymbol = this.appFirmware.Variables[varName];
            if (values.Length > 1)
            {
                for (int index = 0; index < values.Length; index++)
                {

                    ((short[])variableSymbol.Value)[index] = Convert.ToInt16(values[index]);
                }
                variableSymbol.Write(channel);
            }
        }
        /// <summary>
        /// Writes the flag to both enable symbols and chooses coefficient set 2 when enabled or -1
        /// when disabled; for example, IAD passes 1 and gets set 2.
        /// </summary>
        private void SetFmmFilter(int fmmFilterEnabled)
        {
            if (fmmFilterEnabled == -1) throw new DirectionalityCalibrationException("Internal error: proper calibration type has not been specified (IAD or FMM).");

            SetSymbol("VX_FmmEnable", (short)fmmFilterEnabled);
            SetSymbol("fmm_enable_pc", (short)fmmFilterEnabled);

            if (fmmFilterEnabled != 0)
            {
                SetSymbol("fmm_coeff_set_pc", 2);
            }
            else
            {
                SetSymbol("fmm_coeff_set_pc", -1);
            }
        }
    }
    




}
