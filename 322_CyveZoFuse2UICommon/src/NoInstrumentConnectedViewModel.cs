/*
 * Loads a fixed set of texts by string ID into bindable properties during Initialize. Each
 * property stores its value through the base class's SetProperty, and the IsInitialized flag keeps
 * Initialize and Dispose from repeating their work until the other has run.
 */
using System;

using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon
{
    public class NoInstrumentConnectedViewModel : BaseViewModel
    {
        /// <summary>
        /// String IDs passed by type to AddStrings, which runs before the GetString calls that read
        /// them.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string NoRightInstrument = "9531";
            public const string NoLeftInstrument = "9532";
            public const string NotSupported = "7650";
            public const string CrosInstrument = "10974";
            public const string BiModalInstrument = "11410";
        }

        /// <summary>
        /// The text fields are typed object and are filled from GetString results; EarSide and
        /// IsUIDedicatedBimodal are not set by Initialize and keep their defaults until a caller
        /// assigns them.
        /// </summary>
        private object _RightText;
        private object _LeftText;
        private object _NotSupportedText;
        private EarSide _EarSide;
        private object _BiModalText;
        private bool _IsUIDedicatedBimodal;

        public object RightText
        {
            get
            {
                return _RightText;
            }

            set
            {
                SetProperty(ref this._RightText, value);
            }
        }

        public object LeftText
        {
            get
            {
                return _LeftText;
            }

            set
            {
                SetProperty(ref this._LeftText, value);
            }
        }

        public object NotSupportedText
        {
            get
            {
                return _NotSupportedText;
            }

            set
            {
                SetProperty(ref this._NotSupportedText, value);
            }
        }

        public EarSide EarSide
        {
            get
            {
                return _EarSide;
            }

            set
            {
                SetProperty(ref this._EarSide, value);
            }
        }


        public object BiModalText
        {
            get
            {
                return _BiModalText;
            }

            set
            {
                SetProperty(ref this._BiModalText, value);
            }
        }

        public bool IsUIDedicatedBimodal
        {
            get
            {
                return _IsUIDedicatedBimodal;
            }

            set
            {
                SetProperty(ref this._IsUIDedicatedBimodal, value);
            }
        }


        /// <summary>
        /// Passes null as the base constructor's second argument; no text is loaded until
        /// Initialize runs.
        /// </summary>
        public NoInstrumentConnectedViewModel(IStringServiceManager stringServiceManager) : base(stringServiceManager, null)
        {
            
        }


        /// <summary>
        /// base.Initialize runs first, and AddStrings must come before the GetString lookups. After
        /// Dispose clears IsInitialized, a later call loads the strings again.
        /// </summary>
        public override void Initialize()
        {
            if(IsInitialized == false)
            {
                base.Initialize();
                AddStrings(typeof(RunTimeStringIDs));
                RightText = GetString(RunTimeStringIDs.NoRightInstrument);
                LeftText = GetString(RunTimeStringIDs.NoLeftInstrument);
                NotSupportedText = GetString(RunTimeStringIDs.NotSupported);
                BiModalText = GetString(RunTimeStringIDs.BiModalInstrument);

                IsInitialized = true;
            }
        }

        /// <summary>
        /// Returns without work unless initialized, so a second Dispose call does nothing; the flag
        /// is cleared before base.Dispose runs.
        /// </summary>
        public override void Dispose()
        {
            if(IsInitialized == true)
            {
                IsInitialized = false;
                base.Dispose();
                GC.SuppressFinalize(this);
            }
        }
    }
}
