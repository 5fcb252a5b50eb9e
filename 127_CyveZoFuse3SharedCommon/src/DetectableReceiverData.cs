using System;
using System.Xml.Serialization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Identifies a detectable receiver data including its current and initial states, receiver status, and ROM version.
    /// </summary>
    [Serializable]
    public class DetectableReceiverData
    {
        /// <summary>
        /// Gets or sets the receiver ROM version.
        /// </summary>
        public string ReceiverRomVersion { get; set; }

        /// <summary>
        /// Indicates whether a valid receiver is attached based on its status and CRC validity.
        /// </summary>
        /// <returns>True if a valid receiver is attached; otherwise, false.</returns>
        public bool IsValidReceiverAttached()
        {
            // Both checks must be true; a null ReceiverStatus or null flags yields false rather
            // than throwing.
            return ReceiverStatus?.IsReceiverAttached == true && ReceiverStatus?.IsCRCValid == true;
        }

        /// <summary>
        /// Gets or sets a value indicating if a MaRIE calibration is required.
        /// </summary>
        [XmlIgnore]
        public bool CalibrationRequiredForMaRIE { get; set; }

        // Additional properties and methods for change detection

        /// <summary>
        /// Determines if the receiver side has changed compared to the initial receiver data.
        /// </summary>
        /// <returns>True if the side changed; otherwise, false.</returns>
        public bool IsSideChanged()
        {
            // Every Is...Changed check reports false when either snapshot is null, so "unknown"
            // reads as "unchanged".
            var sideChanged = false;
            if (CurrentReceiverData != null && InitialReceiverData != null)
            {
                sideChanged = CurrentReceiverData.Side != InitialReceiverData.Side;
            }

            return sideChanged;
        }

        /// <summary>
        /// Determines if the power level has changed compared to the initial receiver data.
        /// </summary>
        /// <returns>True if the power level changed; otherwise, false.</returns>
        public bool IsPowerLevelChanged()
        {
            var powerLevelChanged = false;
            if (CurrentReceiverData != null && InitialReceiverData != null)
            {
                powerLevelChanged = CurrentReceiverData.PowerLevel != InitialReceiverData.PowerLevel;
            }

            return powerLevelChanged;
        }

        /// <summary>
        /// Determines if the serial number has changed compared to the initial receiver data.
        /// </summary>
        /// <returns>True if the serial number changed; otherwise, false.</returns>
        public bool IsSerialNumberChanged()
        {
            var serialNumberChanged = false;
            if (CurrentReceiverData != null && InitialReceiverData != null)
            {
                serialNumberChanged = CurrentReceiverData.SerialNumber != InitialReceiverData.SerialNumber;
            }

            return serialNumberChanged;
        }

        /// <summary>
        /// Determines if the tube length has changed compared to the initial receiver data.
        /// </summary>
        /// <returns>True if the tube length changed; otherwise, false.</returns>
        public bool IsTubeLengthChanged()
        {
            var tubeLengthChanged = false;
            if (CurrentReceiverData != null && InitialReceiverData != null)
            {
                tubeLengthChanged = CurrentReceiverData.TubeLength != InitialReceiverData.TubeLength;
            }

            return tubeLengthChanged;
        }

        /// <summary>
        /// Determines if the receiver type has changed compared to the initial receiver data.
        /// </summary>
        /// <returns>True if the receiver type changed; otherwise, false.</returns>
        public bool IsReceiverTypeChanged()
        {
            var receiverTypeChanged = false;
            if (CurrentReceiverData != null && InitialReceiverData != null)
            {
                receiverTypeChanged = CurrentReceiverData.ReceiverType != InitialReceiverData.ReceiverType;
            }

            return receiverTypeChanged;
        }

        /// <summary>
        /// Determines if the receiver data has changed compared to the initial receiver data.
        /// </summary>
        /// <returns>True if the receiver data changed; otherwise, false.</returns>
        public bool IsReceiverChanged()
        {
            var receiverChanged = false;
            if (CurrentReceiverData != null && InitialReceiverData != null)
            {
                // Uses ReceiverData.Equals, so what counts as a change depends on that type's
                // equality, not only the fields compared individually here.
                receiverChanged = !CurrentReceiverData.Equals(InitialReceiverData);
            }

            return receiverChanged;
        }

        /// <summary>
        /// Determines if the attached receiver is not compatible.
        /// </summary>
        /// <returns>True if the attached receiver is attached but its CRC validity and ROM version support checks fail; otherwise, false.</returns>
        public bool IsAttachedReceiverNotCompatible()
        {
            // Compares against false explicitly, so null flags never count as incompatible.
            return ReceiverStatus?.IsReceiverAttached == true
                   && ReceiverStatus?.IsCRCValid == false
                   && ReceiverStatus?.IsRomVersionSupported == false;
        }

        /// <summary>
        /// Gets or sets the initial receiver data.
        /// </summary>
        [XmlIgnore]
        public ReceiverData InitialReceiverData { get; private set; }

        /// <summary>
        /// Gets or sets the current receiver data.
        /// </summary>
        public ReceiverData CurrentReceiverData { get; set; }

        /// <summary>
        /// Gets or sets the receiver status.
        /// </summary>
        [XmlIgnore]
        public ReceiverStatus ReceiverStatus { get; set; }

        /// <summary>
        /// Gets the current receiver side.
        /// </summary>
        public EarSide CurrentReceiverSide
        {
            // A null CurrentReceiverData or a side with no ear mapping both give EarSide.None.
            get { return CurrentReceiverData?.Side.ToEarSide() ?? EarSide.None; }
        }

        /// <summary>
        /// Gets the initial receiver side.
        /// </summary>
        public EarSide InitialReceiverSide
        {
            get { return InitialReceiverData?.Side.ToEarSide() ?? EarSide.None; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DetectableReceiverData"/> class.
        /// </summary>
        public DetectableReceiverData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DetectableReceiverData"/> class.
        /// </summary>
        /// <param name="receiverData">The current receiver data.</param>
        /// <param name="receiverStatus">The receiver status.</param>
        /// <param name="initialReceiverData">Optional. The initial receiver data.</param>
        public DetectableReceiverData(ReceiverData receiverData, ReceiverStatus receiverStatus, ReceiverData initialReceiverData = null)
        {
            // Current data is assigned first because AcceptReceiverData snapshots it into the
            // initial state.
            CurrentReceiverData = receiverData;
            if (initialReceiverData != null)
            {
                // The initial data is cloned so later edits to the caller's object do not move the
                // baseline.
                InitialReceiverData = CloneReceiverData(initialReceiverData);
            }
            else
            {
                AcceptReceiverData();
            }
            ReceiverStatus = receiverStatus;
            // The ROM version is also kept as a string because it survives XML serialization; see
            // CorrectRomVersionAfterDeserialization.
            ReceiverRomVersion = receiverData?.RomVersion?.ToString();
        }

        /// <summary>
        /// Sets the current detectable receiver data.
        /// </summary>
        /// <param name="receiverData">The receiver data.</param>
        /// <param name="receiverStatus">The receiver status.</param>
        public void SetCurrentDetectableReceiverData(ReceiverData receiverData, ReceiverStatus receiverStatus)
        {
            // Only initialized the first time around
            if (InitialReceiverData == null)
            {
                // The baseline is cloned from the first data received only; later calls update the
                // current state but keep this baseline.
                InitialReceiverData = CloneReceiverData(receiverData);
            }

            CurrentReceiverData = receiverData;
            ReceiverStatus = receiverStatus;
            ReceiverRomVersion = receiverData?.RomVersion?.ToString();
        }

        /// <summary>
        /// Sets the initial receiver data.
        /// </summary>
        /// <param name="receiverData">The receiver data.</param>
        public void SetInitialReceiverData(ReceiverData receiverData)
        {
            if (receiverData != null)
            {
                // Unlike the other setters this stores the reference without cloning, so changes
                // to the passed object also change the baseline. A null argument is ignored.
                InitialReceiverData = receiverData;
            }
        }

        /// <summary>
        /// Accepts the current receiver data as the initial state.
        /// </summary>
        public void AcceptReceiverData()
        {
            InitialReceiverData = CloneReceiverData(CurrentReceiverData);
        }

        /// <summary>
        /// Rejects the current receiver data by reverting it to the initial state.
        /// </summary>
        public void RejectCurrentReceiverData()
        {
            // Reverting to a null baseline sets the current data to null.
            CurrentReceiverData = CloneReceiverData(InitialReceiverData);
        }

        /// <summary>
        /// Corrects the ROM version after deserialization.
        /// </summary>
        public void CorrectRomVersionAfterDeserialization()
        {
            // new Version throws on a string it cannot parse.
            if (CurrentReceiverData != null && !string.IsNullOrEmpty(ReceiverRomVersion))
            {
                CurrentReceiverData.RomVersion = new Version(ReceiverRomVersion);
            }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            // Hashing is by reference while Equals compares values, so two equal instances usually
            // get different hash codes.
            return 31 * base.GetHashCode();
        }

        /// <summary>
        /// Determines if the specified object is equal to this object.
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        /// <returns>True if the objects are equal; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Equality compares the initial side with the current type, power level and tube
            // length; serial number and ROM version are ignored. If either current data is null
            // the result is false, even against itself.
            var receiverChanged = false;
            if (obj is DetectableReceiverData detectableReceiverData)
            {
                if (detectableReceiverData.CurrentReceiverData != null && CurrentReceiverData != null)
                {
                    receiverChanged = (detectableReceiverData.InitialReceiverSide == InitialReceiverSide)
                     && (detectableReceiverData.CurrentReceiverData.ReceiverType == CurrentReceiverData.ReceiverType)
                     && (detectableReceiverData.CurrentReceiverData.PowerLevel == CurrentReceiverData.PowerLevel)
                     && (detectableReceiverData.CurrentReceiverData.TubeLength == CurrentReceiverData.TubeLength);
                }
            }

            return receiverChanged;
        }

        /// <summary>
        /// Creates a copy of the DetectableReceiverData with cloned current receiver data and receiver status.
        /// The initial receiver data is not copied.
        /// </summary>
        /// <returns>A DetectableReceiverData.</returns>
        public DetectableReceiverData Clone()
        {
            // The clone gets no initial data, so all Is...Changed checks on it return false until
            // a baseline is set.
            var detectableReceiverData = new DetectableReceiverData();
            detectableReceiverData.CurrentReceiverData = CloneReceiverData(CurrentReceiverData);
            detectableReceiverData.ReceiverStatus = CloneReceiverStatus();

            return detectableReceiverData;
        }

        /// <summary>
        /// Clones the ReceiverData.
        /// </summary>
        private ReceiverData CloneReceiverData(ReceiverData receiverDataToClone)
        {
            ReceiverData receiverDataClone = null;

            if (receiverDataToClone != null)
            {
                // Fields are copied one by one, so a field added to ReceiverData must be added
                // here as well or clones will drop it.
                receiverDataClone = new ReceiverData(2);
                receiverDataClone.PowerLevel = receiverDataToClone.PowerLevel;
                receiverDataClone.ReceiverType = receiverDataToClone.ReceiverType;
                receiverDataClone.TubeLength = receiverDataToClone.TubeLength;
                receiverDataClone.RomVersion = receiverDataToClone.RomVersion?.Clone() as Version;
                receiverDataClone.SerialNumber = receiverDataToClone.SerialNumber;
                receiverDataClone.Side = receiverDataToClone.Side;
            }

            return receiverDataClone;
        }

        /// <summary>
        /// Clones the ReceiverStatus.
        /// </summary>
        private ReceiverStatus CloneReceiverStatus()
        {
            ReceiverStatus receiverStatusClone = null;
            if (ReceiverStatus != null)
            {
                receiverStatusClone = new ReceiverStatus();
                receiverStatusClone.IsCRCValid = ReceiverStatus.IsCRCValid;
                receiverStatusClone.IsPowerLevelChanged = ReceiverStatus.IsPowerLevelChanged;
                receiverStatusClone.IsReceiverAttached = ReceiverStatus.IsReceiverAttached;
                receiverStatusClone.IsReceiverTypeChanged = ReceiverStatus.IsReceiverTypeChanged;
                receiverStatusClone.IsRomVersionSupported = ReceiverStatus.IsRomVersionSupported;
                receiverStatusClone.IsSafeLevelApplied = ReceiverStatus.IsSafeLevelApplied;
                receiverStatusClone.IsSideChanged = ReceiverStatus.IsSideChanged;
                receiverStatusClone.IsTubeLengthChanged = ReceiverStatus.IsTubeLengthChanged;
                receiverStatusClone.ReceiverDataVersion = ReceiverStatus.ReceiverDataVersion;
            }

            return receiverStatusClone;
        }

    }
}
