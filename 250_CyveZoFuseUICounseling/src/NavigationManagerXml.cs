/*
 * Holds the name of the navigation XML's root element.
 */
namespace CyveZo.Fuse.UI.Counseling
{
    public class NavigationManagerXml : Constants
    {
        /// <summary>
        /// Root element.
        /// </summary>
        public const string RootElement = "Root";
    }
}
