/*
 * Base for user tokens: it holds identity fields and an expiration time, reports expiry against
 * the UTC clock five minutes early, and compares tokens by value across all of its own fields.
 */
using System;

namespace CyveZo.XPlatform.CloudCommonData
{
    public abstract class BaseToken
    {
        public DateTimeOffset ExpirationDate { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }

        public string PartnerStoreID { get; set; }
        public string UserID { get; set; }
        public string PartnerUserID { get; set; }
        public bool IsPartnerUserActivated { get; set; }

        /// <summary>
        /// Example: with ExpirationDate at 12:00 UTC, IsTokenExpired returns true from any moment
        /// after 11:55 UTC.
        /// </summary>
        public bool IsExpired { get { return IsTokenExpired(DateTime.UtcNow); } }

        // Keep 5 minutes buffer
        public bool IsTokenExpired(DateTime utcDatetime) { return utcDatetime > ExpirationDate.AddMinutes(-5).UtcDateTime; }

        public override bool Equals(object obj)
        {
            if (this == obj) return true;

            var bt = obj as BaseToken;

            if (bt == null) return false;

            // DateTimeOffset equality compares UTC instants, so equal moments with different
            // offsets match. Strings compare ordinally and case-sensitively, and two nulls count
            // as equal.
            return this.ExpirationDate.Equals(bt.ExpirationDate)
                && string.Equals(this.FirstName, bt.FirstName, StringComparison.Ordinal)
                && string.Equals(this.LastName, bt.LastName, StringComparison.Ordinal)
                && string.Equals(this.Email, bt.Email, StringComparison.Ordinal)
                && string.Equals(this.PartnerStoreID, bt.PartnerStoreID, StringComparison.Ordinal)
                && string.Equals(this.UserID, bt.UserID, StringComparison.Ordinal)
                && string.Equals(this.PartnerUserID, bt.PartnerUserID, StringComparison.Ordinal)
                && this.IsPartnerUserActivated == bt.IsPartnerUserActivated;
        }
    }
}
