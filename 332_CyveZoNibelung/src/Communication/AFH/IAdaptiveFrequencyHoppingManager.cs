using System;

namespace CyveZo.Nibelung.Communication.AFH
{
    /// <summary>
    /// Manager for adaptive frequency hopping.
    /// </summary>
    public interface IAdaptiveFrequencyHoppingManager
    {
        /// <summary>
        /// Occurs when [on AFH notify].
        /// </summary>
        event EventHandler<AfhNotifyEventArgs> OnAfhNotify;

        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops this instance.
        /// </summary>
        void Stop();
    }
}
