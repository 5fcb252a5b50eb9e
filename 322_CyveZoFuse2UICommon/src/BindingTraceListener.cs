/*
 * Forwards WPF data-binding trace output to an injected logger, with a category taken from the
 * trace event type. StartListening sets the DataBindingSource switch level and registers one
 * shared listener, and StopListening turns the switch off and unregisters it. The base
 * TraceListener writes an event header through Write and then the message through WriteLine. So
 * Write buffers text, and WriteLine completes it, adds the prefix, logs it and clears the buffer.
 */
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Diagnostics;

namespace CyveZo.Fuse2.UICommon
{
    public class BindingTraceListener : TraceListener
    {
        private static ICyveZoLogger _Logger = null;

        private static BindingTraceListener _Listener = null;

        /// <summary>
        /// Holds header text from Write until the matching WriteLine. It starts as null, which
        /// string concatenation treats as empty.
        /// </summary>
        private string _CachedWrite = null;

        public static void StartListening(ICyveZoLogger logger, SourceLevels sourceLevels = SourceLevels.All)
        {
            // While a listener is registered, calls are ignored, including their logger and level.
            // With SourceLevels.Off the level is still set but no listener is added, so a later
            // call can still register one.
            if (null == _Listener)
            {
                _Logger = logger;
                PresentationTraceSources.DataBindingSource.Switch.Level = sourceLevels;
                if (sourceLevels != SourceLevels.Off)
                {
                    _Listener = new BindingTraceListener();
                    PresentationTraceSources.DataBindingSource.Listeners.Add(_Listener);
                }
            }
        }

        public static void StopListening()

        {
            if (null != _Listener)
            {
                PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Off;
                PresentationTraceSources.DataBindingSource.Listeners.Remove(_Listener);
                _Listener = null;
            }
        }

        public override void Write(string message)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                this._CachedWrite = (this._CachedWrite + " " + message).Trim();
            }
        }

        public override void WriteLine(string message)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                this._CachedWrite = (this._CachedWrite + " " + message).Trim();
                this._CachedWrite = "[Binding]::" + this._CachedWrite;
                Category category = this.GetCategory(this._CachedWrite);
                _Logger?.Log(this._CachedWrite, category);
                this._CachedWrite = string.Empty;
            }
        }

        #region Private Methods

        private Category GetCategory(string cachedWrite)
        {
            Category rc = Category.Log;
            // Example: "[Binding]::System.Windows.Data Error: 40 : ..." splits into "[Binding]",
            // "", "System.Windows.Data Error", and so on, so element 2 yields Error. The prefix's
            // two colons are what put the event type at that index.
            string[] eventDetails = cachedWrite.Split(':', StringSplitOptions.None);
            if (eventDetails.Length > 2)
            {
                switch (eventDetails[2].Replace("System.Windows.Data ", string.Empty))
                {
                    case "Error":
                        rc = Category.Exception;
                        break;

                    case "Warning":
                        rc = Category.Warn;
                        break;

                    case "Information":
                        rc = Category.Info;
                        break;

                    default:
                        rc = Category.Log;
                        break;
                }
            }

            return rc;
        }

        #endregion Private Methods
    }
}
