/*
 * Carries a telekey status, a registration flag, account and data source identifiers, and a
 * Reasons map that stays null unless assigned.
 */
using CyveZo.XPlatform.CloudCommonData;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudAgentDesktop.Models
{
    public class TeleKey
    {
        public TelekeyStatus TelekeyStatus { get; set; }
        public bool IsPatientRegistered { get; set; }
        public string ParentAccountNumber { get; set; }
        public int DataSourceID { get; set; }
        public Dictionary<string, string> Reasons { get; set; }
    }
}
