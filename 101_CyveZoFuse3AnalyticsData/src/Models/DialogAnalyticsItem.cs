using Newtonsoft.Json;

namespace CyveZo.Fuse3.Analytics.Data.Models
{
    /// <summary>
    /// Represents a dialog analytics item.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class DialogAnalyticsItem : IdAnalyticsItem
    {
        /// <summary>
        /// Gets or sets whether the dialog was opened or closed.
        /// </summary>
        /// <value><c>true</c> if dialog opened (Open value when true); otherwise, <c>false</c>(Closed value when false).</value>
        [JsonProperty("isOpened")]
        public bool? IsOpened { get; set; }

        /// <summary>
        /// Gets or sets the dialog result.
        /// </summary>
        /// <value>The dialog result.</value>
        [JsonProperty("dialogResult")]
        public object DialogResult { get; set; }

        /// <summary>
        /// Returns a <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </summary>
        /// <returns>A <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.</returns>
        public override string ToString()
        {
            // Both null and false read as "Closed"; only an explicit true reads as "Opened", so a
            // dialog whose state was never set is shown as closed.
            var baseValue = IsOpened == null || IsOpened == false ? "Closed" : "Opened";
             
            // With Id "Settings" and IsOpened true this gives "Settings Opened". A null Id leaves
            // a leading space. DialogResult is never part of the text.
            return $"{Id} {baseValue}";
        }
    }
}
