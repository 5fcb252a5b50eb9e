using System.Windows.Controls;
using CyveZo.Fuse.StandaloneDomain;

namespace CyveZo.Fuse.UI.CustomControls.StandaloneModeControl
{
    /// <summary>
    /// Base of the pages StandAloneModeControl shows in its frame. A frame
    /// does not hand its page a data context, so each page binds to the stand-alone domain (its CurrentPatient).
    /// </summary>
    public class SASubPage : Page
    {
        public SASubPage()
        {
            DataContext = SADomain.Instance;
        }
    }
}
