namespace CyveZo.Fuse2.StatemachinePresentation.Common
{
   /// <summary>
   /// Keys for the parameters passed between fitting-flow states; the string values must match on
   /// both the writing and the reading side.
   /// </summary>
   public static class StateMachineParameter
   {
      public const string Context = "Context"; // IFuseContext
      public const string MainRegionName = "MainRegionName"; // string with main region name
      public const string LeftProduct = "LeftProduct"; // IProduct - the left product currently discovered
      public const string RightProduct = "RightProduct"; // IProduct - the right product currently discovered
      public const string LeftDeviceInformation = "LeftDeviceInformation"; // IDeviceInformation - the left device information
      public const string RightDeviceInformation = "RightDeviceInformation"; // IDeviceInformation - the right device information
      public const string LeftDeviceCalibration = "LeftDeviceCalibration"; // IDeviceCalibration - the left device actual calibration 
      public const string RightDeviceCalibration = "RightDeviceCalibration"; // IDeviceCalibration - the right device actual calibration
      public const string LeftDeviceSessionCalibration = "LeftDeviceSessionCalibration"; // IDeviceCalibration - the left device session calibration 
      public const string RightDeviceSessionCalibration = "RightDeviceSessionCalibration"; // IDeviceCalibration - the right device session calibration
      public const string LeftPhysicalProperties = "LeftPhysicalProperties"; //PhysicalProperties - the left device physical properties
      public const string RightPhysicalProperties = "RightPhysicalProperties"; // PhysicalProperties - the right device physical properties
      public const string LeftGainAdjustmentProperties = "LeftGainAdjustmentProperties"; // GainAdjustmentProperties - the left Gain Adjustment fitting definition information
      public const string RightGainAdjustmentProperties = "RightGainAdjustmentProperties"; // GainAdjustmentProperties - the right Gain Adjustment fitting definition information
      public const string IsRequestSmartLauncher = "IsRequestSmartLauncher"; // Boolean - request launching of NOAH SmartLauncher HORI view
      public const string LeftInitialSessionProduct = "LeftInitialSessionProduct"; // IProduct - the left session product
      public const string RightInitialSessionProduct = "RightInitialSessionProduct"; // IProduct - the right session product
      public const string ReconfigureSide = "ReconfigureSide"; // EarSide - the side that needs reconfiguration
      /// <summary>
      /// EarSide of the ear whose receiver changed.
      /// </summary>
      public const string ReceiverChangedSide = "ReceiverChangedSide";
      /// <summary>
      /// Marks that reconfiguring a side did not succeed.
      /// </summary>
      public const string ReconfigurationFailed = "ReconfigurationFailed";
      public const string Exit = "Exit"; // Start exiting
      public const string Back = "Back"; // Start navigating back
      public const string Cancel = "Cancel"; // Cancel the self-fit session
      /// <summary>
      /// Set when auto fit is entered straight from the connection step.
      /// </summary>
      public const string IsAutoFitFromConnection = "IsAutoFitFromConnection";

   }
}
