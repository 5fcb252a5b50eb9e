using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.UI.Tsg.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Fuse.UI.Tsg.Views
{
    /// <summary>
    /// Represents a TSG Side DataTemplate Selector.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1011:ConsiderPassingBaseTypesAsParameters", Justification = @"The DataTemplate is used to identify the presence of a DataTemplate not as a collection of DataTemplates.")]
    public class SideTsgViewTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the default view template.
        /// </summary>
        /// <value>
        /// The default view template.
        /// </value>
        public DataTemplate DefaultViewTemplate { get; set; }

        /// <summary>
        /// Gets or sets the profile view template.
        /// </summary>
        /// <value>
        /// The profile view template.
        /// </value>
        public DataTemplate ProfileViewTemplate { get; set; }

        /// <summary>
        /// Selects a <see cref="T:System.Windows.DataTemplate"/> based on a custom logic.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param><param name="container">The data-bound object.</param>
        /// <returns>
        /// Returns a <see cref="T:System.Windows.DataTemplate"/> or null. The default value is null.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {    
            // Items that are not a SideTsgViewModel always get the default template.
            DataTemplate template = DefaultViewTemplate;
            
            var sideTsgView = item as SideTsgViewModel;
            
            if(sideTsgView != null)
            {
                //if SideTsgViewModel.Profile property is null, we know to use Default Template
                if (sideTsgView.Profile != null)
                {
                    //Otherwise, we use the Profile Data Template
                    template = ProfileViewTemplate;
                }
              // Called on every selection, so each call adds another one-shot Profile listener
              // until that listener fires.
              RefreshTemplateSelector(container as ContentPresenter, sideTsgView);
            }


            return template;
        }

        /// <summary>
        /// Refreshes the template selector once the Profile of the view model changes.
        /// Setting the ContentTemplateSelector to null and back allows it to refresh.
        /// </summary>
        /// <param name="cp">The content presenter.</param>
        /// <param name="viewModel">The level 1 profile based tsg's view model.</param>
        private void RefreshTemplateSelector(ContentPresenter cp, SideTsgViewModel viewModel)
        {
            PropertyChangedEventHandler handler = null;
            // The handler removes itself on the first Profile change, then sets the selector to
            // null and back so WPF selects again.
            handler = (o, args) =>
            {
                if (args.PropertyName == "Profile")
                {
                    viewModel.PropertyChanged -= handler;
                    // Throws NullReferenceException when the container was not a ContentPresenter,
                    // because cp is then null.
                    cp.ContentTemplateSelector = null;
                    cp.ContentTemplateSelector = this;
                }
            };
            if (viewModel == null)
            {
                return;
            }
            viewModel.PropertyChanged += handler;
        }
    }
}
