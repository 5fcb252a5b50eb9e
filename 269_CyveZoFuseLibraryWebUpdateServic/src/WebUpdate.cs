using MitaRo;

namespace CyveZo.Fuse.Library.WebUpdateService
{
    public partial class WebUpdateService
    {
        public partial class WebUpdate
        {
            /// <summary>
            /// Wraps one of the agent's notifications and passes its download and update events on.
            /// </summary>
            public WebUpdate(Notification notice)
            {
                thisNotice = notice;
                thisNotice.OnDownloadBegin += thisNotice_OnDownloadBegin;
                thisNotice.OnProgressChanged += thisNotice_OnProgressChanged;
                thisNotice.OnDownloadComplete += thisNotice_OnDownloadComplete;
                thisNotice.OnUpdateBegin += thisNotice_OnUpdateBegin;
                thisNotice.OnUpdateComplete += thisNotice_OnUpdateComplete;
            }
        }
    }
}
