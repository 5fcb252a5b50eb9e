/*
 * Describes one problem on a discovered device: its error kind, message, optional tooltip,
 * criticality and progress state. Equality and hashing go only by DeviceError, so two errors of
 * the same kind count as equal even with different messages or criticality.
 */
using Prism.Mvvm;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;


namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class DiscoveredItemError : BindableBase
    {
        #region CTOR
        public DiscoveredItemError(DeviceError deviceError, ObjectName errorMessage)
        {
            DeviceError = deviceError;
            ErrorMessage = errorMessage;
        }

        #endregion

        #region Properties
        public DeviceError DeviceError { get; set; }

        public ObjectName ErrorMessage { get; set; }

        public ObjectName ErrorToolTip { get; set; }

        public bool IsCritical { get; set; }

        /// <summary>
        /// Defaults to Error; SetDiscoveredItemError always supplies its own value.
        /// </summary>
        public ProgressStates ErrorState { get; set; } = ProgressStates.Error;

        #endregion

        #region Methods
        public override bool Equals(object obj)
        {
            // One DiscoveredItemError is equal than another if the problem is similar.
            bool isEqual = false;

            DiscoveredItemError error = obj as DiscoveredItemError;
            if (error != null)
            {
                isEqual = (error.DeviceError == DeviceError);
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            // Hashes DeviceError alone, matching Equals.
            return 31 * DeviceError.GetHashCode();
        }

        public override string ToString()
        {
            return DeviceError.ToString();
        }
        #endregion
    }
}
