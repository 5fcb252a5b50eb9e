/*
 * Property-only record of one consent: its type, ID, package, status and three timestamps.
 * Optional consents are held both as a raw string and as an OptionalConsentModel list, and a flag
 * marks a newer version.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData
{
    public class ConsentModel
    {
        public ConsentTypes ConsentType { get; set; }
        public string ConsentID { get; set; }
        public string ConsentPackage { get; set; }
        public ConsentStatus Status { get; set; }
		public string OptionalConsents { get; set; }
        public DateTimeOffset AcceptedDate { get; set; }
        public DateTimeOffset StatusChangedDate { get; set; }
        public DateTimeOffset ExpirationDate { get; set; }

		public List<OptionalConsentModel> OptionalConsentsList { get; set; }

		public bool IsNewVersionAvailable { get; set; }
    }
}
