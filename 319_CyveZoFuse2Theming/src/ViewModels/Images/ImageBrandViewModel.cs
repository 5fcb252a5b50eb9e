/*
 * Image selection view model for brand images. All selection work is in the base class, which gets
 * ImageConfigurationTypes.Brand. This class adds its design-time strings the first time Initialize
 * runs. Before it passes an image on to the base, it builds a new message set to
 * ProgressStates.Good, and only the Noah sub-type gets the bitmap rule as that message's title.
 */
using System;
using System.Windows;
using Prism.Events;
using CyveZo.Fuse2.Theming.Common;
using CyveZo.Fuse2.Theming.Extensions;
using CyveZo.Fuse2.Theming.MoveToDLL;
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.Theming.Serializable.Resource;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.WPF.Extensions;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Theming.ViewModels.Images
{
    public class ImageBrandViewModel : ImageSelectionBaseViewModel
    {
        #region Constructor

        /// <summary>
        /// Passes null for all four services, so the base class is built with no application,
        /// imaging service, event aggregator or configuration.
        /// </summary>
        public ImageBrandViewModel()
            : this(null, null, null, null)
        {

        }

        public ImageBrandViewModel(IApplication application, IImaging imaging, IEventAggregator eventAggregator, ThemingConfiguration themingConfiguration)
            : base(application, imaging, eventAggregator, themingConfiguration, ImageConfigurationTypes.Brand)
        {

        }

        #endregion Constructor

        #region Public Methods

        public override void Initialize()
        {
            // The flag turns later calls into no-ops. It is set only after base.Initialize and the
            // string registration have both run.
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(DesignTimeStringIDs));

                IsInitialized = true;
            }
        }

        public override void SetImage(StringResourceViewModel viewModel, string image, MessageViewModel messageViewModel)
        {
            if (viewModel != null)
            {
                // The messageViewModel that came in is replaced here, so the base always gets a
                // fresh Good message from this class. A null viewModel skips the base call
                // altogether.
                messageViewModel = new MessageViewModel
                {
                    ProgressState = ProgressStates.Good
                };

                // Only the Noah sub-type gets a help title. Every other sub-type reaches the base
                // with the Title the initializer left unset.
                if (viewModel.SubType == SubConfigurationTypes.Noah)
                {
                    messageViewModel.Title = DesignTimeStringIDs.NoahHelp.Item2;
                }

                base.SetImage(viewModel, image, messageViewModel);
            }
        }
        #endregion Public Methods

        #region DesignTimeStringIDs Class

        /// <summary>
        /// Each entry pairs a lookup id with an ObjectName built with -1 and display text.
        /// Initialize hands this type to AddStrings, and SetImage reads NoahHelp.Item2.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Logo = new Tuple<string, ObjectName>("Logo", new ObjectName(-1, "Logo Image"));
            public static readonly Tuple<string, ObjectName> Noah = new Tuple<string, ObjectName>("Noah", new ObjectName(-1, "Noah Image"));
            public static readonly Tuple<string, ObjectName> SplashScreen = new Tuple<string, ObjectName>("SplashScreen", new ObjectName(-1, "Splash Screen Image"));
            public static readonly Tuple<string, ObjectName> NoRestrictionHelp = new Tuple<string, ObjectName>("NoRestrictionHelp", new ObjectName(-1, "Image has no restrictions"));
            public static readonly Tuple<string, ObjectName> NoahHelp = new Tuple<string, ObjectName>("NoahHelp", new ObjectName(-1, "Image must have the extention .bmp, be 90x40, and have 8 bits per pixel"));
        }

        #endregion
    }
}
