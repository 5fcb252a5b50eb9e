using System.Windows.Controls;
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.InSitu.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;
namespace CyveZo.Fuse2.InSitu.Views
{
    /// <summary>
    ///     Interaction logic for InSituMainPreparationView.xaml
    /// </summary>
    public partial class InSituMainPreparationView : ContentPresenter, IRegionsContainer, IRegionMemberLifetime
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="InSituMainPreparationView" /> class.
        /// </summary>
        public InSituMainPreparationView()
            : this(null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="InSituMainPreparationView" /> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public InSituMainPreparationView(InSituPrepViewModel viewModel)
        {
            // Null when created through the parameterless constructor, leaving bindings empty
            // until a DataContext is assigned.
            DataContext = viewModel;           

            InitializeComponent();
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [is populated].
        /// </summary>
        /// <value>
        ///     true if [is populated]; otherwise, false.
        /// </value>
        public bool IsPopulated { get; set; }

        /// <summary>
        ///     Gets a value indicating whether [keep alive].
        /// </summary>
        /// <value>
        ///     true if [keep alive]; otherwise, false.
        /// </value>
        public bool KeepAlive => false;

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is auto populate.
        /// </summary>
        /// <value>
        ///     true if this instance is auto populate; otherwise, false.
        /// </value>
        public bool NotAutoPopulate { get; set; }

        /// <summary>
        ///     Gets the regions.
        /// </summary>
        /// <value>
        ///     The regions.
        /// </value>
        public IList<string> Regions
        {
            get
            {
                // Declares PreparationRegion as owned by this view so the preparation step views
                // can be hosted inside it.
                var regions = new List<string>();
                regions.Add("PreparationRegion");
                return regions;
            }
        }
    }
}
