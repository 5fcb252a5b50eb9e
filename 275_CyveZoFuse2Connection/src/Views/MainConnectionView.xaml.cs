/*
 * Binds the view to its view model and declares the one named region it hosts, with flags tracking
 * that region's population.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.Connection.ViewModels;

namespace CyveZo.Fuse2.Connection.Views
{
    public partial class MainConnectionView : IRegionsContainer, IRegionMemberLifetime
    {
        public MainConnectionView(MainConnectionViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        #region IRegionsContainer

        public bool KeepAlive => false;

        /// <summary>
        /// A fresh list is built on every read, so changes callers make to it are not kept.
        /// </summary>
        public IList<string> Regions => new List<string> { "MainConnectionContent" };

        public bool IsPopulated { get; set; }
        public bool NotAutoPopulate { get; set; } = true;
        #endregion Implementation of IRegionsContainer

    }
}
