using CyveZo.Fuse.Common.Validation;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Assembly
{
    /// <summary>
    /// This class encapsulates the file names for the spl data for each ear of the Auricals
    /// that come packaged with a RealEar machine
    /// </summary>
    public class RemFileConfiguration : ISelfValidating
    {
        /// <summary>
        /// A properly instantiated Null-Object of this class
        /// </summary>
        public static RemFileConfiguration Null { get { return new RemFileConfiguration { IsNullObject = true }; } }

        /// <summary>
        /// Starts empty, so a new configuration is invalid until all three paths are set.
        /// </summary>
        private string _AuricalLeftEarFile = string.Empty;

        /// <summary>
        /// The file that contains SPL data for the auricals left channel
        /// </summary>
        public string AuricalLeftEarFile
        {
            get
            {
                // A null-object always reports empty paths, whatever was stored.
                return IsNullObject ? string.Empty : _AuricalLeftEarFile;
            }
            // Assigning null keeps the previous value, so these fields can never become null.
            set { _AuricalLeftEarFile = value ?? _AuricalLeftEarFile; }
        }

        private string _AuricalRightEarFile = string.Empty;
        /// <summary>
        /// The file that contains SPL data for the auricals right channel
        /// </summary>
        public string AuricalRightEarFile
        {
            get
            {
                return IsNullObject ? string.Empty : _AuricalRightEarFile;
            }
            set { _AuricalRightEarFile = value ?? _AuricalRightEarFile; }
        }

        private string _FreeFitWizardConfigPath = string.Empty;

        /// <summary>
        /// The configuration information for the Freefit Wizard for this device and fitting system
        /// </summary>
        public string FreeFitWizardConfigPath
        {
            get
            {
                return IsNullObject ? string.Empty : _FreeFitWizardConfigPath;
            }
            set { _FreeFitWizardConfigPath = value ?? _FreeFitWizardConfigPath; }
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public RemFileConfiguration()
            : this(null)
        { }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="target">An instance of this class</param>
        public RemFileConfiguration(RemFileConfiguration target)
        {
            if (target != null)
            {
                // Copies the fields directly, so a source null-object's stored paths are kept and
                // not blanked.
                _AuricalLeftEarFile = target._AuricalLeftEarFile;
                _AuricalRightEarFile = target._AuricalRightEarFile;
                _FreeFitWizardConfigPath = target._FreeFitWizardConfigPath;
                IsNullObject = target.IsNullObject;
            }
        }

        /// <summary>
        /// Whether the data is valid
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Checks the fields, not the getters; every path must be non-empty.
                return
                    !IsNullObject &&
                    !string.IsNullOrEmpty(_AuricalLeftEarFile) &&
                    !string.IsNullOrEmpty(_AuricalRightEarFile) &&
                    !string.IsNullOrEmpty(_FreeFitWizardConfigPath);
            }
        }

        /// <summary>
        /// Whether the Objects of this class are Null-Objects
        /// </summary>
        public bool IsNullObject { get; set; }
    }
}
