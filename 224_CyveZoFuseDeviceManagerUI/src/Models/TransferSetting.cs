using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Library.StringService;
using System;

namespace CyveZo.Fuse.DeviceManager.UI.Models
{
    /// <summary>
    /// One row of the transfer comparison: a named setting with its value on the source and target
    /// device. An empty value reads back as the localized "not supported" text.
    /// </summary>
    public class TransferSetting
    {
        // Fields
        protected IStringServiceManager _StringSvcManager;
        private string _NotSupported = string.Empty;
        private string _SourceValue;
        private string _TargetValue;
        private TransferSettingStates _State;

        // Constructors
        public TransferSetting(IStringServiceManager stringSvcManager, string name, SettingOrigin settingOrigin, string value = "", string details = null) : this(stringSvcManager, name, "", "", details)
        {
            // Only one side gets the value; the other stays empty and so reads as "not supported".
            if (settingOrigin == SettingOrigin.Source)
            {
                SourceValue = value;
            }
            else
            {
                TargetValue = value;
            }
        }

        public TransferSetting(IStringServiceManager stringSvcManager, string name, string sourceValue = "", string targetValue = "", string details = null)
        {
            _StringSvcManager = stringSvcManager;
            // Resolved once per instance; State compares both values against this exact text.
            _NotSupported = _StringSvcManager.GetStringValueByID(RunTimeStringIDs.NotSupported);
            Name = name;
            SourceValue = sourceValue;
            TargetValue = targetValue;
            Details = details;
        }

        // Properties
        public string Name { get; set; }

        public string SourceValue
        {
            get
            {
                // Null and empty are both replaced and stored, so after the first read the field
                // never holds an empty value.
                if (String.IsNullOrEmpty(_SourceValue))
                {
                    _SourceValue = _NotSupported;
                }
                return _SourceValue;
            }
            set { _SourceValue = value; }
        }

        public string TargetValue
        {
            get
            {
                if (String.IsNullOrEmpty(_TargetValue))
                {
                    _TargetValue = _NotSupported;
                }
                return _TargetValue;
            }
            set { _TargetValue = value; }
        }

        internal static class RunTimeStringIDs
        {
            public const string NotSupported = "7650";
            public const string Tsg = "5765";
            public const string StandardTSG = "8611";
            public const string NaturalSounds = "8612";
        }

        public TransferSettingStates State
        {
            get
            {
                // State is recomputed on every read from the current values.
                _State = TransferSettingStates.Waiting;
                if (SourceValue == _NotSupported)
                {
                    _State = TransferSettingStates.Mismatch;
                }

                // Checked after the source test, so when both sides are unsupported the result is
                // TargetNotSupported, unless the equal-values rule below overrides it.
                if (TargetValue == _NotSupported)
                {
                    _State = TransferSettingStates.UnSupported;
                }

                // With both sides present the values are compared directly: equal gives
                // Valid, different gives Conflicted.
                if (_State ==  TransferSettingStates.Waiting)
                {
                    if (TargetValue == SourceValue)
                    {
                        _State = TransferSettingStates.Match;
                    }
                    else
                    {
                        _State = TransferSettingStates.Mismatch;
                    }
                }
                else
                {
                    // Equal values always win, so two "not supported" sides compare as Valid.
                    if (TargetValue == SourceValue)
                    {
                        _State = TransferSettingStates.Match;
                    }
                }

                return _State;
            }
        }

        public string Details { get; set; }
    }
}
