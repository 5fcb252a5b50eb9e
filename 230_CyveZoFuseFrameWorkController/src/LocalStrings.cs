/*
 * Holds numeric identifiers as named string values, grouped by the product, connect, write and
 * prompt flows their names describe. The values are digit strings of the same form that
 * PatientNameValidation passes to the string service for lookup, not display text. Nothing here
 * holds state or runs logic, so callers read the members straight off the type.
 */
using CyveZo.Fuse.Config;
namespace CyveZo.Fuse.FrameWorkController
{
    /// <summary>
    /// The class is not static and can be instantiated, but every member is const or static
    /// readonly and is reached through the type name.
    /// </summary>
    public class LocalStrings
    {
        public const string CreatingProduct = "4197";
        /// <summary>
        /// Shares its value with LoadProductInfo, so both names resolve to the same entry, and
        /// changing one value separates them.
        /// </summary>
        public const string LoadingProduct = "3956";
        public const string InitializingProduct = "4198";
        public const string ProductActivated = "4199";
        public const string PerformingInitialFit = "6001";
        /// <summary>
        /// Left and Right use different identifiers from LeftEar and RightEar further down, so the
        /// two pairs are not interchangeable.
        /// </summary>
        public const string Left = "329";
        public const string Right = "330";

        public const string DetectingDevice = "3954";
        public const string CancelingConnect = "4061";
        public const string ConnectingDevice = "4062";
        public const string ConnectingProduct = "3958";
        public const string DeviceConnected = "4063";
        public const string PairingAccessory = "4064";
        public const string ReadingDevice = "4072";

        public const string InitializeWrite = "3953";
        public const string PrepareData = "4065";
        public const string WritingInformation = "3960";
        public const string Finalizedata = "4066";
        public const string WriteHICompleted = "4067";
        public const string StartValidation = "4068";
        public const string ValidateWrite = "3955";
        public const string ReconfigureDevice = "4069";
        public const string ConvertDevice = "4070";
        public const string RestartMonitor = "4071";
        /// <summary>
        /// Same identifier as LoadingProduct above.
        /// </summary>
        public const string LoadProductInfo = "3956";
        public const string WriteCDIInfo = "3957";
        public const string RestoreDeviceInfo = "3959";

        /// <summary>
        /// Unlike the const members around them, these two are static readonly. Const values are
        /// copied into each compiled assembly that references them, while these are read at run
        /// time, so changing them takes effect without rebuilding the callers.
        /// </summary>
        public static readonly string BassThree = "6706";
        public static readonly string BassTwo = "291";

        public const string LeftEar = "8098";
        public const string RightEar = "8097";

        public const string CanceledDFSCalibration = "5029";

        //ConnectController
        public const string ConnectValidation = "5310";
        /// <summary>
        /// Values are not sequential across or within sections, so a new entry needs its own
        /// identifier checked against the existing ones.
        /// </summary>
        public const string ValidatingSide = "5311";
        public const string SetupConnections = "5312";
        public const string RefreshingAccessories = "5313";
        public const string StartingProgram = "5314";
        public const string ConnectCompleted = "5315";
        public const string ConnectingProductSide = "5316";
        public const string UpdatingDevices = "5687";
        public const string SavingFittingData = "5688";
        public const string RetrieveFirstFitDate = "5837";
        public const string BackupDeviceUpdateRight = "5930";
        public const string RestoreDeviceUpdateRight = "5942";
        public const string BackupDeviceUpdateLeft = "5947";
        public const string RestoreDeviceUpdateLeft = "5948";

        //connect issues
        public const string DFSDataMissing = "5321";
        public const string ConversionRestriction = "5324";
        public const string PartialConversionRestriction = "5326";
        public const string UnsupportedProduct = "5325";
        public const string AccessoryMismatch = "5329";
        public const string HostNoDataWarning = "6002";

        //LoadFromHost
        public const string LoadFromHostText = "6000";

        //General prompts
        public const string Information = "5038";
        public const string AdjustingPrograms = "6932";
        //Save file successfully
        public const string TransferComplete = "7868";

        //----------- WriteController --------------
        public const string ConfirmSaveCaption = "3403";
        public const string SaveOnFixMode = "5421";
        public const string SavedHost = "4178";
        public const string SavedBothNOAH = "5580";
        public const string SavedHostNOAH = "5581";
        public const string SaveFailedInstrument = "2173";
        public const string SaveFailedHost = "4188";
        public const string SaveFailedBoth = "4189";
        public const string AutorelatePrompt = "4195";
        public const string PerformAutorelate = "4196";
        public const string ClosingApplication = "6754";
        public const string ResetingTheInstrument = "8916";
        public const string UpdatingTheFirmware = "8917";

    }
}
