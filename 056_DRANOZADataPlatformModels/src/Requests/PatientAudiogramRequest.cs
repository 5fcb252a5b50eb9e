/*
 * Groups one Patient with its list of RftAudiogram records. Neither property is initialized, so
 * both start null.
 */
using System.Collections.Generic;

namespace DRANOZA.DataPlatform.Models.Requests
{
    public class PatientAudiogramRequest
    {
        public Patient Patient
        {
            get;
            set;
        }
        public List<RftAudiogram> Audiograms
        {
            get;
            set;
        }
    }
}
