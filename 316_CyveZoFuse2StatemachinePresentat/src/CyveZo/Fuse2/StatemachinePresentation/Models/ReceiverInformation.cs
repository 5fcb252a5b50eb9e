using System;
using System.Globalization;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse2.StatemachinePresentation.Models
{
    /// <summary>
    /// Consolidates the information coming from the receiver to be consumed for the UI on the T-Note
    /// </summary>
    public class ReceiverInformation
    {
        private const string RECEIVER_MP = "MP";

        /// <summary>
        /// Type of the receiver i.e. SR, SP, MR, MP
        /// </summary>
        public ReceiverType ReceiverType { get; }

        /// <summary>
        /// Receiver Power Level, S, M, P
        /// </summary>
        public string PowerLevel { get; }

        /// <summary>
        /// The length of the tube in mm or the mode of the receiver
        /// </summary>
        public byte TubeLength { get; }

        /// <summary>
        /// A Label for the receiver. ex. &quot;RIGHT&quot;
        /// </summary>
        public string ReceiverLabel { get; set; }

        /// <summary>
        /// The serial number of the receiver
        /// </summary>
        public string ReceiverSerialNumber { get; set; }

        /// <summary>
        /// With null receiver data every property stays at its default, so PowerLevel and
        /// ReceiverLabel are null.
        /// </summary>
        public ReceiverInformation(ReceiverData receiverData)
        {
            if (receiverData != null)
            {
                ReceiverType = receiverData.ReceiverType;
                PowerLevel = GetReceiverPowerLevel(receiverData);
                TubeLength = receiverData.TubeLength;
                ReceiverLabel = string.Empty;
                ReceiverSerialNumber = receiverData.SerialNumber.ToString(CultureInfo.InvariantCulture);
            }
        }

        public override string ToString()
        {
            // PowerLevel is null when the object was built from null receiver data, and is then
            // written as empty.
            return
                $" {ReceiverType.ToString()} {TubeLength.ToString(CultureInfo.InvariantCulture)} {PowerLevel?.ToString(CultureInfo.InvariantCulture)} {ReceiverLabel}";
        }

        private string GetReceiverPowerLevel(ReceiverData receiverData)
        {
            string powerLevel = null;
            // An SR receiver at power level M is reported as "MP" rather than following the
            // general rule below.
            if (receiverData.ReceiverType == ReceiverType.RIE && receiverData.PowerLevel == CyveZo.XPlatform.HardwareExtensions.PowerLevel.Normal)
            {
                powerLevel = RECEIVER_MP;
            }
            else
            {
                // Keeps only the first character of the enum name and appends "P", e.g. a level
                // named "M" gives "MP" and "S" gives "SP".
                powerLevel = receiverData.PowerLevel.ToString().Remove(1, receiverData.PowerLevel.ToString().Length - 1) + "P";
            }

            return powerLevel;
        }
    }
}
