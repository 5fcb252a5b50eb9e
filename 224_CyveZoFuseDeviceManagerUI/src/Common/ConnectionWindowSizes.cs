/*
 * Holds a window size for each connection view state and hands back the size for whichever state
 * is requested. The constructor fills a table of base sizes, each shifted by one shared
 * adjustment. Callers can change entries afterwards through AddWindowSize. GetWindowSize reads
 * from the table and remembers the last state it found. A later request for a state with no entry
 * gets that remembered state's size instead.
 */
using System.Collections.Generic;
using System.Windows;

namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    public class ConnectionWindowSizes
    {
        /// <summary>
        /// Last state that GetWindowSize found in the table, used as the fallback key. It starts as
        /// CommunicationInterface, which the constructor always adds, and entries are never
        /// removed, so the fallback lookup always has a key.
        /// </summary>
        private ConnectionViewModelStates _PreviousConnectionViewModelStateParameter;

        /// <summary>
        /// One size per state. AddWindowSize keeps keys unique by overwriting rather than throwing
        /// on duplicates.
        /// </summary>
        private readonly Dictionary<ConnectionViewModelStates, Size> _WindowSizes;

        /// <summary>
        /// A default Size is 0 by 0, so every state keeps its base size unchanged.
        /// </summary>
        public ConnectionWindowSizes() : this(new Size())
        {
            
        }

        /// <summary>
        /// Every base size is shifted by the same adjustment. For example, an adjustment of 20 by
        /// 40 turns CommunicationInterface's 600 by 370 into 620 by 410. A negative adjustment
        /// shrinks windows, but a sum below zero makes the WPF Size constructor throw
        /// ArgumentException.
        /// </summary>
        public ConnectionWindowSizes(Size adjustment)
        {
            _WindowSizes = new Dictionary<ConnectionViewModelStates, Size>();

            AddWindowSize(ConnectionViewModelStates.CommunicationInterface, GetAdjustedSize(new Size(600, 370), adjustment));
            AddWindowSize(ConnectionViewModelStates.DetectWireless, GetAdjustedSize(new Size(900, 605), adjustment));
            AddWindowSize(ConnectionViewModelStates.Connect, GetAdjustedSize(new Size(600, 620), adjustment));
            AddWindowSize(ConnectionViewModelStates.ValidatePinCode, GetAdjustedSize(new Size(600, 480), adjustment));
            AddWindowSize(ConnectionViewModelStates.InvalidPinWarning, GetAdjustedSize(new Size(600, 480), adjustment));
            AddWindowSize(ConnectionViewModelStates.DFS, GetAdjustedSize(new Size(600, 550), adjustment));
            AddWindowSize(ConnectionViewModelStates.CompressionSelection, GetAdjustedSize(new Size(600, 520), adjustment));
            AddWindowSize(ConnectionViewModelStates.Progress, GetAdjustedSize(new Size(600, 100), adjustment));
            AddWindowSize(ConnectionViewModelStates.Disconnect, GetAdjustedSize(new Size(600, 425), adjustment));
            AddWindowSize(ConnectionViewModelStates.Save, GetAdjustedSize(new Size(600, 300), adjustment));
            AddWindowSize(ConnectionViewModelStates.AutoREM, GetAdjustedSize(new Size(900, 465), adjustment));
            AddWindowSize(ConnectionViewModelStates.Warning, GetAdjustedSize(new Size(600, 500), adjustment));
            AddWindowSize(ConnectionViewModelStates.TDStart, GetAdjustedSize(new Size(700, 300), adjustment));
            AddWindowSize(ConnectionViewModelStates.TDSelection, GetAdjustedSize(new Size(700, 400), adjustment));
            AddWindowSize(ConnectionViewModelStates.TDBackupTransfer, GetAdjustedSize(new Size(700, 415), adjustment));
            AddWindowSize(ConnectionViewModelStates.TDTransfering, GetAdjustedSize(new Size(700, 400), adjustment));
            AddWindowSize(ConnectionViewModelStates.TDTest, GetAdjustedSize(new Size(700, 415), adjustment));
            AddWindowSize(ConnectionViewModelStates.TDRestore, GetAdjustedSize(new Size(700, 415), adjustment));
            AddWindowSize(ConnectionViewModelStates.TDRestoring, GetAdjustedSize(new Size(700, 400), adjustment));
            AddWindowSize(ConnectionViewModelStates.TDWarning, GetAdjustedSize(new Size(700, 300), adjustment));
            AddWindowSize(ConnectionViewModelStates.TDConnectionLost, GetAdjustedSize(new Size(700, 415), adjustment));
            AddWindowSize(ConnectionViewModelStates.ExitFittingSoftware, GetAdjustedSize(new Size(480, 200), adjustment));
            AddWindowSize(ConnectionViewModelStates.AutoRelate, GetAdjustedSize(new Size(600, 250), adjustment));
            AddWindowSize(ConnectionViewModelStates.ResetInstrumentPinCode, GetAdjustedSize(new Size(600, 250), adjustment));
            AddWindowSize(ConnectionViewModelStates.FactoryReset, GetAdjustedSize(new Size(600, 370), adjustment));
            AddWindowSize(ConnectionViewModelStates.ResetInstrumentCommDevice, GetAdjustedSize(new Size(600, 295), adjustment));
            AddWindowSize(ConnectionViewModelStates.FirmwareInfo, GetAdjustedSize(new Size(660, 565), adjustment));
            AddWindowSize(ConnectionViewModelStates.ExplicitRead, GetAdjustedSize(new Size(600, 550), adjustment));

            
            // Set after the table is filled, so the fallback key exists before any lookup.
            _PreviousConnectionViewModelStateParameter = ConnectionViewModelStates.CommunicationInterface;            
        }

        private Size GetAdjustedSize(Size size, Size adjustment)
        {
            // Adds width to width and height to height. Nothing else is scaled or clamped.
            return new Size(size.Width + adjustment.Width, size.Height + adjustment.Height);
        }

        /// <summary>
        /// Sizes added here are stored as given, without the constructor's adjustment. Replacing
        /// the CommunicationInterface entry also changes the size returned as the initial fallback.
        /// </summary>
        public void AddWindowSize(ConnectionViewModelStates connectionState, Size windowSize)
        {
            if (_WindowSizes.ContainsKey(connectionState))
            {
                _WindowSizes[connectionState] = windowSize;
            }
            else
            {
                _WindowSizes.Add(connectionState, windowSize);
            }
        }

        public Size GetWindowSize(ConnectionViewModelStates connectionState)
        {
            Size windowSizeTobeReturned;

            if(_WindowSizes.ContainsKey(connectionState))
            {
                windowSizeTobeReturned = _WindowSizes[connectionState];

                // A found state becomes the new fallback, so later unregistered states get the
                // most recently shown known size.
                _PreviousConnectionViewModelStateParameter = connectionState;
            }
            else
            {
                // For example, after GetWindowSize(Connect), a state with no entry returns
                // Connect's 600 by 620 plus the adjustment. The fallback stays Connect because
                // this branch does not update it.
                windowSizeTobeReturned = _WindowSizes[_PreviousConnectionViewModelStateParameter];
            }

            return windowSizeTobeReturned;
        }
    }
}
