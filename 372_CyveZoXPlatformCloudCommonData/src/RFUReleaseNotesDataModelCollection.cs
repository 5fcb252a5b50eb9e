/*
 * Wraps a list of RFUReleaseNotesDataModel. The constructor starts the list empty rather than
 * null, so callers can add entries at once.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData
{
    public class RFUReleaseNotesDataModelCollection
    {
        public RFUReleaseNotesDataModelCollection()
        {
            ReleaseNotesList = new List<RFUReleaseNotesDataModel>();
        }

        public List<RFUReleaseNotesDataModel> ReleaseNotesList;
    }
}
