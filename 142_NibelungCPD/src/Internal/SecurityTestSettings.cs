/*
 * Holds overridable security pairing settings with a TestMode flag: key sizes, bonding, the MITM
 * request, IO capabilities, OOB flags, start-encryption, descriptor enabling and an optional
 * AutoResetEvent. Every setter stores its value and then writes an Info log line, so each override
 * shows up in the log. The constructor sets defaults: 16-byte keys, NoInputNoOutput and
 * DisplayOnly capabilities, bonding and start-encryption on, and OOB authentication data not
 * present. Only the key-size setters validate; they keep both sizes within 7–16 and the minimum no
 * greater than the maximum.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using NLog;
using CyveZo.Nibelung.Communication.Base.SMP;

namespace Nibelung.CPD.Internal
{
    public class SecurityTestSettings
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private bool _testMode;
        private int _minKeySize;
        private int _maxKeySize;
        /// <summary>
        /// Nullable and null by default, unlike the other settings, which always hold a concrete
        /// value.
        /// </summary>
        private bool? _requestMITMOverride;
        private bool _requestBonding;
        private bool _doStartEncryption;
        private IoCapabilities _defaultCapabilities;
        private IoCapabilities _withPasscodeCapabilities;
        private OobDataFlags _oobDataFlags;
        /// <summary>
        /// Starts as null; it is set only from outside through AfterRequestBeforeConfirmEvent.
        /// </summary>
        private AutoResetEvent _afterRequestBeforeConfirmEvent;
        private bool _enableAllDescriptors;

        /// <summary>
        /// Indicate whether we are in a TestMode (which allows the following settings to override the standard settings).
        /// </summary>
        public bool TestMode
        {
            get { return _testMode; }
            set
            {
                _testMode = value;
                Logger.Info("*** Override: TestMode has been changed to {0} ***", _testMode);
            }
        }

        /// <summary>
        /// Minimal encryption key size.
        /// </summary>
        public int MinKeySize
        {
            get { return _minKeySize; }
            set
            {
                // Key size is in the range of [7-16]
                if (value < 7 || value > 16)
                {
                    // The range check runs before the ordering check, so a value outside 7–16 gets
                    // ArgumentOutOfRangeException even if it also breaks the ordering.
                    throw new ArgumentOutOfRangeException("value", "Must be between 7 and 16");
                }

                // MinKeySize less or equal to MaxKeySize
                if (value > _maxKeySize)
                {
                    throw new ArgumentException("MinKeySize must be less or equal to MaxKeySize");
                }

                _minKeySize = value;
                Logger.Info("*** Override: Encryption Min Key Size has been changed to {0} ***", _minKeySize);
            }
        }

        /// <summary>
        /// Maximal encryption key size.
        /// </summary>
        public int MaxKeySize
        {
            get { return _maxKeySize; }
            set
            {

                // Key size is in the range of [7-16]
                if (value < 7 || value > 16)
                {
                    throw new ArgumentOutOfRangeException("value", "Must be between 7 and 16");
                }

                // MinKeySize less or equal to MaxKeySize
                if (_minKeySize > value)
                {
                    throw new ArgumentException("MinKeySize must be less or equal to MaxKeySize");
                }

                _maxKeySize = value;
                Logger.Info("*** Override: Encryption Max Key Size has been changed to {0} ***", _maxKeySize);
            }
        }

        public bool RequestBonding
        {
            get { return _requestBonding; }
            set
            {
                _requestBonding = value;
                Logger.Info("*** Override: Request Bonding Flags has been changed to {0} ***", _requestBonding);
            }
        }

        public bool? RequestMITMOverride
        {
            get { return _requestMITMOverride; }
            set
            {
                _requestMITMOverride = value;
                Logger.Info("*** Override: Request MITM Override has been changed to {0} ***", _requestMITMOverride);
            }
        }

        public IoCapabilities DefaultCapabilities
        {
            get { return _defaultCapabilities; }
            set
            {
                _defaultCapabilities = value;
                Logger.Info("*** Override: DefaultCapabilities has been changed to {0} ***", _defaultCapabilities);
            }
        }

        public IoCapabilities WithPasscodeCapabilities
        {
            get { return _withPasscodeCapabilities; }
            set
            {
                _withPasscodeCapabilities = value;
                Logger.Info("*** Override: WithPasscodeCapabilities has been changed to {0} ***", _withPasscodeCapabilities);
            }
        }

        /// <summary>
        /// OOB Data Flags.
        /// </summary>
        public OobDataFlags OobDataFlags
        {
            get { return _oobDataFlags; }
            set
            {
                _oobDataFlags = value;
                Logger.Info("*** Override: OobDataFlags has been changed to {0} ***", _oobDataFlags);
            }
        }

        public bool EnableAllDescriptors
        {
            get { return _enableAllDescriptors; }
            set { 
                _enableAllDescriptors = value;
                Logger.Info("*** Override: EnableAllDescriptors has been changed to {0} ***", _enableAllDescriptors);
            }
        }

        public AutoResetEvent AfterRequestBeforeConfirmEvent
        {
            get { return _afterRequestBeforeConfirmEvent; }
            set { 
                _afterRequestBeforeConfirmEvent = value;
                // Logs only whether an event is set, not the event object itself.
                Logger.Info("*** Override: AfterRequestBeforeConfirmEvent has been changed to {0} ***", _afterRequestBeforeConfirmEvent == null ? "<not set>" : "<set>");
            }
        }

        /// <summary>
        /// Toggle whether we should do start-encryption after authentication or not.
        /// </summary>
        public bool DoStartEncryption
        {
            get { return _doStartEncryption; }
            set
            {
                _doStartEncryption = value;
                Logger.Info("*** Override: DoStartEncryption has been changed to {0} ***", _doStartEncryption);
            }
        }

        public SecurityTestSettings()
        {
            // Both sizes start equal at 16, so the setters' ordering rule holds from the start.
            _minKeySize = 16;
            _maxKeySize = 16;
            _defaultCapabilities = IoCapabilities.NoInputNoOutput;
            _withPasscodeCapabilities = IoCapabilities.DisplayOnly;
			_requestBonding = true;
            _oobDataFlags = OobDataFlags.OobAuthNotPresent;
            _requestMITMOverride = null;
            _enableAllDescriptors = false;
            _doStartEncryption = true;
        }

		[ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // Reads through the property getters, which have no side effects. The event is
            // reported only as Yes or No.
            return string.Format(
                "TestMode: {0}, MinKeySize: {1}, MaxKeySize: {2}, RequestBonding: {3}, DefaultCapabilities: {4}, WithPasscodeCapabilities: {5}, OobDataFlags: {6}, Using AfterRequestBeforeConfirmEvent: {7}, DoStartEncryption: {8}",
                TestMode, MinKeySize, MaxKeySize, RequestBonding, DefaultCapabilities, WithPasscodeCapabilities, OobDataFlags, AfterRequestBeforeConfirmEvent != null ? "Yes" : "No", DoStartEncryption);
        }
    }
}
