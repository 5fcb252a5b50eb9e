using System.Windows.Controls;

namespace CyveZo.Fuse.UI.AutoREMControls
{
    /// <summary>
    /// A page of the automated REM wizard: its ID, its view and its view model.
    /// </summary>
    public class PageInfo
    {
        public AutoREMNavigationIDs ID { get; set; }
        public Control Page { get; set; }
        public AutoREMViewModelBase ViewModel { get; set; }
    }

    /// <summary>
    /// The wizard pages' IDs; NotSet is no page.
    /// </summary>
    public enum AutoREMNavigationIDs
    {
        NotSet
    }

    /// <summary>
    /// The level categories the input levels are registered under.
    /// </summary>
    public enum LevelCategory
    {
    }
}
