using Prism.Events;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.Fitting.Support
{
    /// <summary>
    /// Used to send the RulePrefValue to all fitting rule parameters when user is defining a new fitting rule.
    /// </summary>
    public class NewFittingRuleEvent : PubSubEvent<RulePrefValue>
    {
    }

    /// <summary>
    /// Notifies fitting rule parameters that a fitting rule has been deleted.
    /// </summary>
    public class DeleteFittingRuleEvent : PubSubEvent<string>
    {
    }
}
