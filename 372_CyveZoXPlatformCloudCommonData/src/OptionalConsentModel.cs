/*
 * Holds one optional consent entry: its name, chosen value, active flag and last status change
 * time.
 */
using System;

namespace CyveZo.XPlatform.CloudCommonData
{
	public class OptionalConsentModel
	{
        public string OptionalName { get; set; }
        public bool OptionalValue { get; set; }
        public bool IsActive { get; set; }
        public DateTimeOffset StatusChangedDate { get; set; }
    }

}
