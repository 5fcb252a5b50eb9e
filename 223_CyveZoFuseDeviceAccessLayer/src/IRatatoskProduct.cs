using System.Collections.Generic;

using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    /// <summary>
    /// Instrument-side operations on a connected hearing instrument, covering the connection,
    /// programs, identification, info space, DFS and monitoring.
    /// </summary>
    public interface IRatatoskProduct
    {

        /// <summary>
        /// Name of the driver used for this product; it can be reassigned.
        /// </summary>
        string DriverName { get; set; }
        #region properties

        string GetDevicePatientFirstName();
        /// <summary>
        /// Changes the patient name
        /// </summary>
        /// <param name="PatientFirstName"></param>
        void SetDevicePatientFirstName(string PatientFirstName);

        /// <summary>
        /// Returns the Bluetooth LE accessories known to the instrument.
        /// </summary>
        FuseAccessories GetBLEDevices();
        /// <summary>
        /// Replaces the instrument's Bluetooth LE accessory list with the given set.
        /// </summary>
        void SetBLEDevices(IEnumerable<FuseAccessory> bLEDevices);

        void ResetWirelessConnectionStatus();

        /// <summary>
        /// Gets the last signal srength of RF connection.
        /// </summary>
        int SignalStrength { get; }

        bool IsBLEDevice();
        /// <summary>
        /// Which ear this instrument is fitted to; callers may set it.
        /// </summary>
        EarSide InstrumentSide { get; set; }
        void SetBLEDeviceBrandName(string brandName);
        void SetBLEDeviceModelName(string modelName);
        string GetBLEDeviceBrandName();
        string GetBLEDeviceModelName();
        #endregion

        #region events
        /// <summary>
        /// Occurs when the conection status with a Hearing Instrument has changed
        /// </summary>
        event System.EventHandler<ConnectionStatusEventArgs> ConnectionStatus;

        /// <summary>
        /// Occurs when the battery status with a Hearing Instrument has changed
        /// </summary>
        event System.EventHandler<BatteryStatusEventArgs> BatteryStatus;

        /// <summary>
        /// Occurs when the signal strength with a Hearing Instrument has changed
        /// </summary>
        event System.EventHandler<SignalStrengthEventArgs> SignalStrengthStatus;

        #endregion

        #region methods

        #region programs
        /// <summary>
        /// Get or Set the number of programmed slots
        /// </summary>
        int ProgrammedSlotCount { get; }

        /// <summary>
        /// True while a connection to the instrument is open.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Refreshes ProgrammedSlotCount from the instrument.
        /// </summary>
        void ReadProgrammedSlotCount();
        #endregion

        /// <summary>
        /// Returns the curve configured for the given power level.
        /// </summary>
        CyveZo.Fuse.Common.SysCurve Get2ccCorfigCurve(string powerLevelConfigure);
      
        /// <summary>
        /// Connects to a HearingInstrument
        /// </summary>
        CommunicationStatusMessage Connect();

        /// <summary>
        /// Closes the connection
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Reads the connected hearing instrument
        /// </summary>
        /// <returns></returns>
        bool Read();

        /// <summary>
        /// Reads all information from the hearing instrument and writes the data to a file in CDI format
        /// </summary>
        /// <param name="FileName">Name of the file</param>
        /// <param name="CDIImagePath">Path to the CDI Image or null or empty if a CDI Image is not available</param>
        /// <param name="deviceModelNameFromProduct">Uique Model Name for HI</param>


        bool WriteToFile(string FileName, string CDIImagePath, string deviceModelNameFromProduct);

        /// <summary>
        /// Connects to the instrument and reads the pincode. Return 0 if no code is set
        /// </summary>
        /// <returns>4 digit pin code, 0 if no pin exists on instrument</returns>
        short ReadPinCode();

        /// <summary>
        /// Executes a command on the connected hearing instrument
        /// </summary>
        /// <param name="Command">Name of the Command to Execute</param>
        /// <param name="Parameters">Parameters required for the execution of the Command</param>
        /// <returns>Result of the Command</returns>
        object ExecuteCommand(string Command, params object[] Parameters);

        /// <summary>
        /// Merges The Current Copy Of The Product From Firmware With
        /// Whatever The 'Pending' Product COntains.
        /// </summary>
        /// <returns></returns>
        IRatatoskProgram CreateProgram();

        /// <summary>
        /// Merges The Current Copy Of The Product From Firmware With
        /// Whatever The 'Pending' Product COntains.
        /// </summary>
        /// <returns></returns>
        IRatatoskProgram CreateDFSProgram();

        /// <summary>
        /// Merges The Current Copy Of The Product From Firmware With
        /// Whatever The 'Pending' Product COntains.
        /// </summary>
        /// <returns></returns>
        IRatatoskProgram CreateInSituProgram();

        /// <summary>
        /// Gets the active slot count from the product
        /// </summary>
        /// <param name="PresetMode"></param>
        /// <returns></returns>
        int GetActiveSlotCount(ProgramPresetMode PresetMode);

        /// <summary>
        /// Removes the extra programs from the instrument
        /// </summary>
        /// <param name="type"></param>
        /// <param name="actualPrograms"></param>
        void RemoveExtraPrograms(ProgramPresetMode type, IEnumerable<IRatatoskProgram> actualPrograms);

        /// <summary>
        /// Gets an IRatatoskPropertyObject wrapping the specified property ID.
        /// </summary>
        /// <param name="PropertyID">ID of the Property</param>
        /// <returns></returns>
        IRatatoskProperty GetPropertyObject(string PropertyID);

        /// <summary>
        /// Determines if the specified property ID exists for the HI connected.
        /// </summary>
        /// <param name="PropertyID">ID of the Property in question</param>
        /// <returns></returns>
        bool DoesPropertyExistOnHI(string PropertyID);

        /// <summary>
        /// Determines if the specified command name exists on the HI connected.
        /// </summary>
        /// <param name="CommandName">Name of the command in question</param>
        /// <returns></returns>
        bool DoesCommandExistOnHI(string CommandName);

        /// <summary>
        /// Sets the identification data for the connected hearing instrument
        /// </summary>
        /// <param name="Item">Identification info type</param>
        /// <param name="Value">Value to store in the identification table</param>
        void SetIdentificationField(IdentificationInfo Item, object Value);

        /// <summary>
        /// Gets the identification data for the connected hearing instrument
        /// </summary>
        /// <param name="Item">Identification info type</param>
        /// <returns>Value stored in the identification table</returns>
        object GetIdentificationField(IdentificationInfo Item);

        /// <summary>
        /// Writes all identification values to the connected instrument
        /// </summary>
        CommunicationStatusMessage SaveIdentificationData();       

        /// <summary>
        /// reads the raw data in the info space
        /// </summary>
        void ReadInfoSpaceLayoutItem();
        /// <summary>
        /// writes the current raw data in the info space
        /// </summary>
        void WriteInfoSpaceLayoutItem();
        /// <summary>
        /// writes the given raw data in the info space
        /// </summary>
        /// <param name="data">given raw data</param>
        void WriteInfoSpaceLayoutItemOptimized(byte[] data);
        /// <summary>
        /// retruns the current raw info space data
        /// </summary>
        /// <returns>return array of bytes</returns>
        byte[] GetInfoSpaceData();
        /// <summary>
        /// sets raw info space data with the given data
        /// </summary>
        /// <param name="data">raw data</param>
        void SetInfoSpaceData(byte[] data);

        /// <summary>
        /// calibrates the DFS gain into half on the hearing instrument
        /// </summary>
        /// <returns></returns>
        IRatatoskProgram CalibrateDFS(double length, double intensity, string type, bool autoLevelEnabled, bool logIsEnabled, string logFileName);

        /// <summary>
        /// Loads raw DFS data. The online flag selects whether the data applies to the connected
        /// instrument.
        /// </summary>
        void SetDFSData(string rawData,bool online);

        /// <summary>
        /// Reports how far DFS initialisation has progressed for the given program.
        /// </summary>
        object GetDFSInitializationProgress(IRatatoskProgram dfsProgram);

        /// <summary>
        /// Returns the DFS data of the given program in raw text form.
        /// </summary>
        string GetRawDFSData(IRatatoskProgram dfsProgram);

        /// <summary>
        /// Returns the text logged for the given DFS program.
        /// </summary>
        string GetDFSLogData(IRatatoskProgram dfsProgram);

        /// <summary>
        /// Returns the log file name for the given DFS program.
        /// </summary>
        string GetDFSLogFileName(IRatatoskProgram dfsProgram);

        /// <summary>
        /// Starts, stops, pauses and resumes connection monitoring. Battery monitoring can be
        /// paused and resumed on its own.
        /// </summary>
        void StartCommunicationMonitoring();
        void StopCommunicationMonitoring();
        void PauseCommunicationMonitoring();
        void ResumeCommunicationMonitoring();
        void PauseBatteryMonitoring();
        void ResumeBatteryMonitoring();

        /// <summary>
        /// set the DoNotBootFlag on the product specified with the correct reason.
        /// </summary>
        /// <param name="reason">reason for the DoNotBootFlag to be set </param>
        /// <returns>the full DoNotBootFlag (bitmap)</returns>
        FuseDoNotBootFlag SetDoNotBootFlag (FuseDoNotBootFlag reason);
        /// <summary>
        /// delete the DoNotBootFlag on the product specified from the reason present.
        /// </summary>
        /// <param name="reason">reason for the DoNotBootFlag to be removed </param>
        /// <returns>the full DoNotBootFlag (bitmap)</returns>
        FuseDoNotBootFlag ResetDoNotBootFlag ( FuseDoNotBootFlag reason);

        /// <summary>
        /// Returns the full flag bitmap without changing it.
        /// </summary>
        FuseDoNotBootFlag GetDoNotBootFlag();

        /// <summary>
        /// Clears the stored DFS data.
        /// </summary>
        void ClearDFS();
        /// <summary>
        /// Resets ADL on the instrument.
        /// </summary>
        void ResetADL();
        /// <summary>
        /// True when the instrument has not been fitted yet.
        /// </summary>
        bool IsFreshInstrument();
        void Dispose();
        
        /// <summary>
        /// Update the DFS part of Tel data 
        /// </summary>
        void UpdateTelDFSData();

        /// <summary>
        /// Updates the analog volume control parameters. EnableAVC turns the analog control on or
        /// off.
        /// </summary>
        void UpdateAnalogVCOsParams(bool EnableAVC);
        /// <summary>
        /// Updates the volume control button threshold parameters.
        /// </summary>
        void UpdateVCButtonThresoldOsParams();
        /// <summary>
        /// Maps each band split name to its cut-off frequency.
        /// </summary>
        Dictionary<string, int> GetBandSplitCutOffFrequencies();
        /// <summary>
        /// Swaps two programs; returns whether the swap succeeded.
        /// </summary>
        bool SwapPrograms(IRatatoskProgram program1, IRatatoskProgram program2);


        /// <summary>
        /// Reads the algo info space item; SetAlgoInfoSpaceData and WriteAlgoInfoSpaceLayoutItem
        /// store it again.
        /// </summary>
        void ReadAlgoInfoSpaceLayoutItem();

        /// <summary>
        /// set the InfoSpace data
        /// </summary>
        /// <param name="data">this is the array of bytes representing the algo value</param>
        void SetAlgoInfoSpaceData(byte[] data);

        /// <summary>
        /// Writes the current algo info space data to the instrument.
        /// </summary>
        void WriteAlgoInfoSpaceLayoutItem();

        /// <summary>
        /// get the InfoSpace data
        /// </summary>
        /// <returns>this is the array of bytes representing the algo value</returns>
        byte[] GetAlgoInfoSpaceData();

        /// <summary>
        /// Turns ear-to-ear synchronisation on when true and off when false.
        /// </summary>
        void EnableEarToEarSynchronization(bool enableordisable);

        /// <summary>
        /// Clears the stored network address of the other instrument.
        /// </summary>
        void ResetOtherNetworkAddress();

        /// <summary>
        /// Determines if there is connected device.
        /// </summary>
        /// <returns>true if there is connected device, otherwise false.</returns>
        bool IsChannelConnected();

        #endregion
    }
}
