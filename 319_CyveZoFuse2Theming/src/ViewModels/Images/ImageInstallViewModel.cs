/*
 * Specialises the shared image-selection view model for installer images. Passing the Install type
 * to the base makes it build its list from the configuration's install images and read and write
 * files under the Images/Install directory. Initialize lets the base build that list first and
 * then registers this class's own strings. SetImage prepares a warning message titled with the
 * size and format rule for the chosen installer subtype, and the base shows that message only when
 * the image fails validation.
 */
using Prism.Events;
using CyveZo.Fuse2.Theming.Common;
using CyveZo.Fuse2.Theming.MoveToDLL;
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using System;
using Enums = CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse2.Theming.ViewModels.Images
{
    public class ImageInstallViewModel : ImageSelectionBaseViewModel
    {
        #region Constructor
        /// <summary>
        /// Chains with null dependencies. With no application the base builds no view models, and
        /// with no event aggregator a rejected image shows no dialog.
        /// </summary>
        public ImageInstallViewModel()
            : this(null, null, null, null) { }

        public ImageInstallViewModel(IApplication application, IImaging imaging, IEventAggregator eventAggregator, ThemingConfiguration themingConfiguration)
            : base(application, imaging, eventAggregator, themingConfiguration, ImageConfigurationTypes.Install) { }

        /// <summary>
        /// The base Initialize already sets IsInitialized, so this guard is read only before that
        /// call; AddStrings then registers this class's strings alongside the base's.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();


                AddStrings(typeof(DesignTimeStringIDs));

                IsInitialized = true;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Builds its own warning message in place of the one passed in, so a caller's message
        /// content is not used here.
        /// </summary>
        public override void SetImage(StringResourceViewModel viewModel, string image, MessageViewModel messageViewModel)
        {
            // A null view model ends the call with no validation and no dialog.
            if (viewModel != null)
            {
                messageViewModel = new MessageViewModel
                {
                    ProgressState = Enums.ProgressStates.Warning
                };

                // Reversed subtypes share the help text of their plain form, matching the single
                // specification each pair uses in the base ValidateImage. Any other subtype leaves
                // Title unset.
                if (viewModel.SubType == SubConfigurationTypes.InstallBanner || viewModel.SubType == SubConfigurationTypes.InstallBannerReversed)
                {
                    messageViewModel.Title = DesignTimeStringIDs.InstallBannerHelp.Item2;
                }

                if (viewModel.SubType == SubConfigurationTypes.InstallWelcome || viewModel.SubType == SubConfigurationTypes.InstallWelcomeReversed)
                {
                    messageViewModel.Title = DesignTimeStringIDs.InstallWelcomeHelp.Item2;
                }

                if (viewModel.SubType == SubConfigurationTypes.InstallSetup)
                {
                    messageViewModel.Title = DesignTimeStringIDs.InstallSetupHelp.Item2;
                }

                // The base sets the button title and publishes the dialog only if validation
                // fails; on success this message is dropped.
                base.SetImage(viewModel, image, messageViewModel);
            }
        }

        #endregion

        #region DesignTimeStringIDs
        /// <summary>
        /// Each entry pairs a lookup key with an ObjectName carrying default text. SetImage uses
        /// the Help entries' Item2 as the message title.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, XPlatform.Common.ObjectName> InstallBanner = new Tuple<string, XPlatform.Common.ObjectName>("InstallBanner", new XPlatform.Common.ObjectName(-1, "Install Banner Image"));
            public static readonly Tuple<string, XPlatform.Common.ObjectName> InstallBannerReversed = new Tuple<string, XPlatform.Common.ObjectName>("InstallBannerReversed", new XPlatform.Common.ObjectName(-1, "Install Banner Reversed Image"));
            public static readonly Tuple<string, XPlatform.Common.ObjectName> InstallWelcome = new Tuple<string, XPlatform.Common.ObjectName>("InstallWelcome", new XPlatform.Common.ObjectName(-1, "Install Welcome Image"));
            public static readonly Tuple<string, XPlatform.Common.ObjectName> InstallReversedWelcome = new Tuple<string, XPlatform.Common.ObjectName>("InstallReversedWelcome", new XPlatform.Common.ObjectName(-1, "Install Welcome Reversed Image"));
            public static readonly Tuple<string, XPlatform.Common.ObjectName> InstallSetup = new Tuple<string, XPlatform.Common.ObjectName>("InstallSetup", new XPlatform.Common.ObjectName(-1, "Install Setup Image"));

            public static readonly Tuple<string, XPlatform.Common.ObjectName> InstallBannerHelp = new Tuple<string, XPlatform.Common.ObjectName>("InstallBannerHelp", new XPlatform.Common.ObjectName(-1, "Image must have the extention .jpg and be 499x58"));
            public static readonly Tuple<string, XPlatform.Common.ObjectName> InstallWelcomeHelp = new Tuple<string, XPlatform.Common.ObjectName>("InstallWelcomeHelp", new XPlatform.Common.ObjectName(-1, "Image must have the extention .jpg and be 499x312"));
            public static readonly Tuple<string, XPlatform.Common.ObjectName> InstallSetupHelp = new Tuple<string, XPlatform.Common.ObjectName>("InstallSetupHelp", new XPlatform.Common.ObjectName(-1, "Image must have the extention .gif, be 163x300, and have 8 bits per pixel"));
        }
        #endregion
    }
}
