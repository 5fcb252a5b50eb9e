using System;
using System.Linq;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Data to be processed to fitting file
    /// </summary>
    public class WriteFDIData
    {
        // Constructors
        //
        public WriteFDIData(DetectedDeviceInformation? right, DetectedDeviceInformation? left, int? defaultGains, string fdiFileName)
        {
            Right = right;
            Left = left;
            // A null gain is stored as 0, so callers cannot tell "not given" from zero.
            DefaultGains = defaultGains ?? 0;
            // With one file name, both sides write to the same fitting file.
            FDIFileNameRight = fdiFileName;
            FDIFileNameLeft = fdiFileName;
            // Shorter constructors leave reset and activation off and progress messages null; only
            // the full overload sets sides apart.
            ResetFirstFittingDate = false;
            NeedToActivateProduct = false;
            // Null progress messages mean no side-specific text was supplied.
            ProgressMessageRight = null;
            ProgressMessageLeft = null;
        }

        public WriteFDIData(DetectedDeviceInformation? right, DetectedDeviceInformation? left, int? defaultGains, string fdiFileName, bool bResetFirstFitDate)
        {
            Right = right;
            Left = left;
            DefaultGains = defaultGains ?? 0;
            FDIFileNameRight = fdiFileName;
            FDIFileNameLeft = fdiFileName;
            ResetFirstFittingDate = bResetFirstFitDate;
            NeedToActivateProduct = false;
            ProgressMessageRight = null;
            ProgressMessageLeft = null;
        }

        public WriteFDIData(DetectedDeviceInformation? right, DetectedDeviceInformation? left, int? defaultGains, string fdiFileName, bool bResetFirstFitDate, bool needToActivateProduct)
        {     
             Right = right;
             Left = left;
             DefaultGains = defaultGains ?? 0;
             FDIFileNameRight = fdiFileName;
             FDIFileNameLeft = fdiFileName;
             ResetFirstFittingDate = bResetFirstFitDate;
             NeedToActivateProduct = needToActivateProduct;
             ProgressMessageRight = null;
             ProgressMessageLeft = null;
        }

        /// <summary>
        /// Full form: separate file names and progress messages per ear, e.g. when right and left
        /// devices are written to different files.
        /// </summary>
        public WriteFDIData(DetectedDeviceInformation? right, DetectedDeviceInformation? left, int? defaultGains, string fdiFileNameRight, string fdiFileNameLeft, bool bResetFirstFitDate, bool needToActivateProduct, string rightProgressMessage, string leftProgressMessage)
        {
            Right = right;
            Left = left;
            DefaultGains = defaultGains ?? 0;
            FDIFileNameRight = fdiFileNameRight;
            FDIFileNameLeft = fdiFileNameLeft;
            ResetFirstFittingDate = bResetFirstFitDate;
            NeedToActivateProduct = needToActivateProduct;
            ProgressMessageRight = rightProgressMessage;
            ProgressMessageLeft = leftProgressMessage;
        }

        // Properties
        //
        /// <summary>
        /// Information which is fetch from the device that IS connected to the computer
        /// </summary>
        public DetectedDeviceInformation? Right { get; set; }

        /// <summary>
        /// Information which is fetch from the device that IS connected to the computer
        /// </summary>
        public DetectedDeviceInformation? Left { get; set; }

        /// <summary>
        /// Represents the value for global gain change. GG to Minimize of FDI needs to be changed
        /// </summary>
        public int DefaultGains { get; set; }

        /// <summary>
        /// Contains fdi information to which the copy to need to be done
        /// The flag "IsOriginatedFromTemporary" will be set depending of this file
        /// - write fdi file name of right hearing instrument
        /// </summary>
        public string FDIFileNameRight { get; set; }

        /// <summary>
        /// Contains fdi information to which the copy to need to be done
        /// The flag "IsOriginatedFromTemporary" will be set depending of this file
        /// - write fdi file name of left hearing instrument
        /// </summary>
        public string FDIFileNameLeft { get; set; }

        /// <summary>
        /// Conditional property: reset first fitting date if set to true
        /// </summary>
        public bool ResetFirstFittingDate { get; set; }

        /// <summary>
        /// Conditional property: set NeedToActivateProduct in fitting data
        /// </summary>
        public bool NeedToActivateProduct { get; set; }

        /// <summary>
        /// Progress message for right device.
        /// </summary>
        public string ProgressMessageRight { get; set; }

        /// <summary>
        /// Progress message for left device.
        /// </summary>
        public string ProgressMessageLeft { get; set; }
    }   
}
