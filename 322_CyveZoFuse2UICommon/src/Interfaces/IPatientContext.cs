namespace CyveZo.Fuse2.UICommon.Interfaces
{
    /// <summary>
    /// Represents the context of a patient's session in the Fuse2 application, including visibility flags for various UI elements.
    /// </summary>
    /// <remarks>This interface is used to track and manage the visibility of specific UI components related to
    /// the patient's session in the Fuse2 application. It provides properties to control the display of features such
    /// as fitting options, data logging or timeline views, footer, save button, and patient-specific profiles.</remarks>
    public interface IPatientContext
    {
        /// <summary>
        /// Set from outside rather than derived, so each flag holds whatever a caller last wrote;
        /// nothing here keeps the flags consistent with one another.
        /// </summary>
        bool IsDataLoggingOrTimeLine { get; set; }
        bool IsFitVisible { get; set; }
        bool IsFooterVisible { get; set; }
        /// <summary>
        /// Kept apart from IsPatientProfile, so a session may carry both or neither.
        /// </summary>
        bool IsInSitu { get; set; }
        bool IsPatientProfile { get; set; }
        bool IsSaveVisible { get; set; }
    }
}
