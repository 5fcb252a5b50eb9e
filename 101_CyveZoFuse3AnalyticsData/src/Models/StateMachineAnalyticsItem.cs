using Newtonsoft.Json;

namespace CyveZo.Fuse3.Analytics.Data.Models
{
    /// <summary>
    /// Represents a StateMachine analytics item.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class StateMachineAnalyticsItem
    {
        /// <summary>
        /// Gets or sets the previous state.
        /// </summary>
        /// <value>The previous state.</value>
        [JsonProperty("previousState")] 
        public string PreviousState { get; set; }

        /// <summary>
        /// Gets or sets the next state.
        /// </summary>
        /// <value>The next state.</value>
        [JsonProperty("nextState")]
        public string NextState { get; set; }

        /// <summary>
        /// Returns a <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </summary>
        /// <returns>A <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.</returns>
        public override string ToString()
        {
            // With "Idle" and "Fitting" this gives "Idle - Transitioning to Fitting". A null state
            // becomes empty text around the fixed words.
            return $"{PreviousState} - Transitioning to {NextState}";
        }
    }
}
