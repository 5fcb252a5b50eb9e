[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CyveZo.OperatingSystem.Dooku3.Controls")]

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    using global::CyveZo.Ratatosk;

    /// <summary>
    /// OsEventHandlerExt
    /// </summary>
    internal static class OsEventHandlerExt
    {
        /// <summary>
        /// Extension method for the method OsEventHandler.ExecuteEventWithParameter.
        /// </summary>
        /// <param name="blackboardCommand">Dictionary of commands - use Blackboard.Commands.</param>
        /// <param name="channel">
        /// The first parameter of the method 'ExecuteEventWithParameter'.
        /// </param>
        /// <param name="events">
        /// The second parameter of the method 'ExecuteEventWithParameter'.
        /// </param>
        /// <param name="value">
        /// The third parameter of the method 'ExecuteEventWithParameter'.
        /// </param>
        /// <param name="timeOut">
        /// The fourth parameter of the method 'ExecuteEventWithParameter'.
        /// </param>
        internal static void ExecuteEventWithParameter(this ReadOnlyDictionary<string, CyveZo.Ratatosk.Product.BlackboardCommand> blackboardCommand, Channel channel, Dooku2.Controls.OsEventHandler.Events events, short value, short timeOut)
        {
            // Invoked by name through the blackboard command table so the shared-command dispatch
            // is used; the key must match the class and method name, and the event is passed as
            // short.
            blackboardCommand["OsEventHandler.ExecuteEventWithParameter"].Invoke(channel, new object[] {
                    (short)events,
                    value,
                    timeOut});
        }
    }
}
