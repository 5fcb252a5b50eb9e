/*
 * Code-behind for a sign-in dialog view in Prism regions; it asks not to be kept alive and names
 * one nested region.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using CefSharp.Wpf;
using Prism.Regions;
using CyveZo.Fuse3.Dialogs.WPF;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Interaction logic for SignInMainView.xaml
    /// </summary>
    public partial class SignInMainView : DialogContentControl, IRegionMemberLifetime, IRegionsContainer
    {
        public SignInMainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// False lets Prism remove the view from its region once deactivated.
        /// </summary>
        public bool KeepAlive
        {
            get { return false; }
        }

        public IList<string> Regions
        {
            get
            {
                // A new list is built on each read, so caller edits are not kept.
                return new List<string>()
                {
                    "SignInDialogRegion"
                };
            }
        }

        public bool NotAutoPopulate
        {
            get;
            set;
        }

        public bool IsPopulated { get; set; }
    }
}
