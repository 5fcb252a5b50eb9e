using System;

namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// Runs an action against a controller only while the connection reports being connected.
    /// </summary>
    static class ConnectionExtensions
    {
        /// <summary>
        /// Safe connection getter.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="connection"></param>
        /// <param name="action"></param>
        public static void SafeWithController<T>(this IConnection connection, Action<T> action) where T : class, IController
        {
            try
            {
                // A null or disconnected connection is a silent no-op, and the action is not
                // invoked.
                if (connection == null || !connection.IsConnected)
                {
                    return;
                }

                // Any exception, including one thrown by the action itself, is swallowed by the
                // catch below.
                action(connection.GetController<T>());
            }
            catch
            {
                //If someone holds an expired reference anyway, we just silently ignore it
            }
        }
    }
}
