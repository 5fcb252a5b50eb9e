using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// This feature handles all the UI features for the Ear 2 Ear requirement.
    /// </summary>
    public class E2EUIFeatureStatus
    {
        /// <summary>
        /// Null at first, but every constructor replaces these with non-null ObjectName instances.
        /// </summary>
        private ObjectName _DisplayName = null;
        private bool _IsFeatureAvailable = false;
        private bool _IsFeatureEnabled = false;
        private ObjectName _Tooltip = null;
        private ObjectName _DisableWarningMsg = null;

        /// <summary>
        /// Overloaded Constructor
        /// </summary>
        public E2EUIFeatureStatus() : this(string.Empty, null, false, false, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="E2EUIFeatureStatus"/> class.
        /// </summary>
        /// <param name="earToEarFeatureName">Name of the ear to ear feature.</param>
        /// <param name="displayName">Feature name which is to be displayed on UI.</param>
        /// <param name="isFeatureAvailable">if set to <c>true</c> [is feature available].</param>
        /// <param name="isFeatureEnabled">if set to <c>true</c> [is feature enabled].</param>
        /// <param name="toolTip">Message which is to be shown as tooltip.</param>
        /// <param name="disableWarningMsg">Message which is to be shown as tooltip.</param>
        public E2EUIFeatureStatus(string earToEarFeatureName, ObjectName displayName, bool isFeatureAvailable,
            bool isFeatureEnabled, ObjectName toolTip, ObjectName disableWarningMsg)
        {
            // The passed availability and enabled flags are overwritten below, so they currently
            // have no effect.
            this.EarToEarFeatureName = earToEarFeatureName;
            this.IsFeatureAvailable = isFeatureAvailable;
            this.IsFeatureEnabled = isFeatureEnabled;
            // Null arguments are replaced with empty names, so the UI can read these without null
            // checks.
            this.DisplayName = displayName ?? new ObjectName();
            this.Tooltip = toolTip ?? new ObjectName();
            this.DisableWarningMsg = disableWarningMsg ?? new ObjectName();

            //Phase -I : Making all witch cases as Available and Enabled, in Phase - II the setting will be from PluginSequence.
            this.IsFeatureAvailable = true;
            // Always true after construction; only a later set can change this.
            this.IsFeatureEnabled = true;
        }

        /// <summary>
        /// Gets or sets the name of the ear to ear feature.
        /// </summary>
        /// <value>The name of the ear to ear feature.</value>
        public string EarToEarFeatureName { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public ObjectName DisplayName
        {
            get { return _DisplayName; }
            set { _DisplayName = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is feature available.
        /// </summary>
        /// <value><c>true</c> if this instance is feature available; otherwise, <c>false</c>.</value>
        public bool IsFeatureAvailable
        {
            get { return _IsFeatureAvailable; }
            set { _IsFeatureAvailable = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is feature enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is feature enabled; otherwise, <c>false</c>.</value>
        public bool IsFeatureEnabled
        {
            get { return _IsFeatureEnabled; }
            set { _IsFeatureEnabled = value; }
        }

        /// <summary>
        /// Gets or sets the tool tip value.
        /// </summary>
        /// <value>The tool tip.</value>
        public ObjectName Tooltip
        {
            get { return _Tooltip; }
            set { _Tooltip = value; }
        }

        /// <summary>
        /// Gets or sets the disable warning message.
        /// </summary>
        /// <value>The disable warning message.</value>
        public ObjectName DisableWarningMsg
        {
            get { return _DisableWarningMsg; }
            set { _DisableWarningMsg = value; }
        }
    }
}
