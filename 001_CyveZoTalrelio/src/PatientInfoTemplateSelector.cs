/*
 * Two WPF template selectors work as a chain. ExpanderContentSelector maps a nav object's
 * NavigationType to one of its template properties. For patient-info buttons it hands the same
 * item and container to a PatientInfoTemplateSelector, which picks an edit or read-only template
 * depending on whether the item's parent is the Start navigation entry. All templates and the
 * delegate selector are supplied from outside through settable properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Picks the expander content template from the item's navigation type; non-TalrelioNavObject
    /// items and unlisted types get no template.
    /// </summary>
    public class ExpanderContentSelector : DataTemplateSelector
    {

        #region Properties
        /// <summary>
        /// Receives PatientInfoButton items unchanged, so the final template depends on that
        /// selector's parent check rather than on this class.
        /// </summary>
        public PatientInfoTemplateSelector PatientTemplate { get; set; }
        public DataTemplate InternetResources { get; set; }
        public DataTemplate Documentation { get; set; }
        public DataTemplate UserGuideVideos { get; set; }
        public DataTemplate ViewOptions { get; set; }
        public DataTemplate Tools { get; set; }
        #endregion

        #region Public Methods
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            TalrelioNavObject o = item as TalrelioNavObject;

            if (o != null)
            {
                switch (o.NavigationType)
                {
                    // WebSite entries are shown with the Documentation template.
                    case CyveZo.Fuse.Common.NavigationType.WebSite:
                        {
                            return Documentation;
                        }
                    case CyveZo.Fuse.Common.NavigationType.PatientInfoButton:
                        {
                            return PatientTemplate.SelectTemplate(item, container);
                        }
                    // Tool-window and component buttons fall through to the same Tools template.
                    case CyveZo.Fuse.Common.NavigationType.ToolsOpenToolWindow:
                    case CyveZo.Fuse.Common.NavigationType.TalrelioComponentButton:
                        {
                            return Tools;
                        }
                }

            }

            // Returning null lets WPF fall back to its default presentation for the item.
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Makes patient-info items editable only in one place in the navigation tree, and read-only
    /// everywhere else.
    /// </summary>
    public class PatientInfoTemplateSelector : DataTemplateSelector
    {
        private DataTemplate _readOnlyTemplate;
        private DataTemplate _editTemplate;

        #region Properties

        public DataTemplate ReadOnlyTemplate
        {
            get { return _readOnlyTemplate; }
            set { _readOnlyTemplate = value; }
        }

        public DataTemplate EditTemplate
        {
            get { return _editTemplate; }
            set { _editTemplate = value; }
        }

        #endregion

        #region Public Methods
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Casts directly, so items that are not TalrelioNavObject or have no Parent throw here.
            if (((TalrelioNavObject)item).Parent.NavigationID == CyveZo.Fuse.Common.NavigationIDs.Start)
            {
                // For example, a patient-info button whose Parent is the Start entry gets
                // EditTemplate, while the same kind of button under any other parent gets
                // ReadOnlyTemplate.
                return EditTemplate;
            }
            return ReadOnlyTemplate;
        }
        #endregion

    }
}
