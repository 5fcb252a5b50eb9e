/*
 * Image selection view model for icons. The base class does the selection under
 * ImageConfigurationTypes.Icon. This class registers its design-time strings on the first
 * Initialize. Before each image goes to the base, it builds a new message set to
 * ProgressStates.Good and adds the .ico rule as the title when the sub-type is one of the four
 * icon kinds.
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
    public class ImageIconViewModel : ImageSelectionBaseViewModel
    {
        #region Constructor

        /// <summary>
        /// Passes null for all four services, so the base class is built with no application,
        /// imaging service, event aggregator or configuration.
        /// </summary>
        public ImageIconViewModel()
            : this(null, null, null, null)
        {

        }

        public ImageIconViewModel(IApplication application, IImaging imaging, IEventAggregator eventAggregator, ThemingConfiguration themingConfiguration)
            : base(application, imaging, eventAggregator, themingConfiguration, ImageConfigurationTypes.Icon)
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

                // The accessory, application, Noah and title-bar icon sub-types share the same
                // help text. Any other sub-type reaches the base with the Title the initializer
                // left unset.
                if (viewModel.SubType == SubConfigurationTypes.AccIcon || viewModel.SubType == SubConfigurationTypes.AppIcon || viewModel.SubType == SubConfigurationTypes.NoahIcon || viewModel.SubType == SubConfigurationTypes.TitleIcon)
                {
                    messageViewModel.Title = DesignTimeStringIDs.IconHelp.Item2;
                }

                base.SetImage(viewModel, image, messageViewModel);
            }
        }
        #endregion Public Methods

        #region DesignTimeStringIDs Class

        /// <summary>
        /// Each entry pairs a lookup id with an ObjectName built with -1 and display text.
        /// Initialize hands this type to AddStrings, and SetImage reads IconHelp.Item2.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> TitleIcon = new Tuple<string, ObjectName>("TitleIcon", new ObjectName(-1, "Title Bar Icon"));
            public static readonly Tuple<string, ObjectName> ApplicationIcon = new Tuple<string, ObjectName>("ApplicationIcon", new ObjectName(-1, "Application Icon"));
            public static readonly Tuple<string, ObjectName> NoahIcon = new Tuple<string, ObjectName>("NoahIcon", new ObjectName(-1, "Noah Icon"));
            public static readonly Tuple<string, ObjectName> AccessoryIcon = new Tuple<string, ObjectName>("AccessoryIcon", new ObjectName(-1, "Accessory Icon"));
            public static readonly Tuple<string, ObjectName> IconHelp = new Tuple<string, ObjectName>("IconHelp", new ObjectName(-1, "Icons must have the extention .ico"));
        }

        #endregion
    }
}
