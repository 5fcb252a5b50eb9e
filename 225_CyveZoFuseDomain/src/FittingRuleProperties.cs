/*
 * Holds the fitting rule settings. They are seeded once in the constructor from the session's enum
 * preferences and the patient's age, and are then exposed as properties that call NotifyChange
 * with the property name only when the value actually changes. Channels and AgeInMonth start at -1
 * and stay there if no preference or patient is found, and their setters ignore 0.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using System;

namespace CyveZo.Fuse.Domain
{
    public class FittingRuleProperties : DomainBase
    {
        /// <summary>
        /// Used only during construction; nothing in this class reads preferences again later.
        /// </summary>
        private readonly ISession _Session;
        private FittingDepth _Depth;
        private NAL_NL2_Gender _Gender;
        private AidQuantities _Fitting;
        private Limits _Limits;
        private Orientations _Orientation;
        private MicPositions _MicDirection;
        private AdultChild _ClientType;
        private NL2Language _LanguageOption;
        /// <summary>
        /// -1 marks that no Channels preference was found; -1 is likewise AgeInMonth's value when
        /// the session has no patient.
        /// </summary>
        private short _Channels = -1;
        private short _AgeInMonth = -1;

        /// <summary>
        /// Initialize runs immediately, so the values reflect the preferences at construction time.
        /// Session must not be null, because Initialize dereferences it.
        /// </summary>
        public FittingRuleProperties(ISession Session)
        {
            _Session = Session;
            Initialize();
        }

        /// <summary>
        /// Each preference is looked up by name and used only if it is a PreferenceEnum; otherwise
        /// its field keeps its default, which is the enum's zero value. Enum.Parse is
        /// case-sensitive and throws ArgumentException if the ID names no member. Fields are
        /// assigned directly, so no change notifications fire here.
        /// </summary>
        private void Initialize()
        {
            PreferenceEnum preferenceDepth = _Session.FindPreference("Depth") as PreferenceEnum;
            if (preferenceDepth != null)
                _Depth = (FittingDepth)Enum.Parse(typeof(FittingDepth), preferenceDepth.Value.ID);

            PreferenceEnum preferenceGender = _Session.FindPreference("Gender") as PreferenceEnum;
            if (preferenceGender != null)
                _Gender = (NAL_NL2_Gender)Enum.Parse(typeof(NAL_NL2_Gender), preferenceGender.Value.ID);

            PreferenceEnum preferenceFitting = _Session.FindPreference("AidQuantities") as PreferenceEnum;
            if (preferenceFitting != null)
                _Fitting = (AidQuantities)Enum.Parse(typeof(AidQuantities), preferenceFitting.Value.ID);

            PreferenceEnum preferenceLimiting = _Session.FindPreference("Limiting") as PreferenceEnum;
            if (preferenceLimiting != null)
                _Limits = (Limits)Enum.Parse(typeof(Limits), preferenceLimiting.Value.ID);

            PreferenceEnum preferenceOrientation = _Session.FindPreference("Orientation") as PreferenceEnum;
            if (preferenceOrientation != null)
                _Orientation = (Orientations)Enum.Parse(typeof(Orientations), preferenceOrientation.Value.ID);

            PreferenceEnum preferenceMicPosition = _Session.FindPreference("MicPosition") as PreferenceEnum;
            if (preferenceMicPosition != null)
                _MicDirection = (MicPositions)Enum.Parse(typeof(MicPositions), preferenceMicPosition.Value.ID);

            PreferenceEnum preferenceClientType = _Session.FindPreference("ClientType") as PreferenceEnum;
            if (preferenceClientType != null)
                _ClientType = (AdultChild)Enum.Parse(typeof(AdultChild), preferenceClientType.Value.ID);

            PreferenceEnum preferenceNL2Language = _Session.FindPreference("NL2Language") as PreferenceEnum;
            if (preferenceNL2Language != null)
                _LanguageOption = (NL2Language)Enum.Parse(typeof(NL2Language), preferenceNL2Language.Value.ID);

            PreferenceEnum preferenceChannels = _Session.FindPreference("Channels") as PreferenceEnum;
            // The ID is parsed as a number. For example, "16" gives 16, a non-numeric ID throws
            // FormatException, and a value outside -32768..32767 throws OverflowException.
            if (preferenceChannels != null)
                _Channels = short.Parse(preferenceChannels.Value.ID);

            if (_Session.Patient != null)
                _AgeInMonth = _Session.Patient.AgeInMonths;

        }

        #region Properties

        public FittingDepth Depth
        {
            get { return _Depth; }
            set
            {
                // The equality guard keeps repeated assignments of the same value from raising
                // NotifyChange. The other setters follow the same pattern.
                if (_Depth != value)
                {
                    _Depth = value;
                    NotifyChange("Depth");
                }
            }
        }

        public NAL_NL2_Gender Gender
        {
            get { return _Gender; }
            set
            {
                if (_Gender != value)
                {
                    _Gender = value;
                    NotifyChange("Gender");
                }
            }
        }

        public AidQuantities Fitting
        {
            get { return _Fitting; }
            set
            {
                if (_Fitting != value)
                {
                    _Fitting = value;
                    NotifyChange("Fitting");
                }
            }
        }

        public Limits Limits
        {
            get { return _Limits; }
            set
            {
                if (_Limits != value)
                {
                    _Limits = value;
                    NotifyChange("Limits");
                }
            }
        }

        public Orientations Orientation
        {
            get { return _Orientation; }
            set
            {
                if (_Orientation != value)
                {
                    _Orientation = value;
                    NotifyChange("Orientation");
                }
            }
        }

        public MicPositions MicDirection
        {
            get { return _MicDirection; }
            set
            {
                if (_MicDirection != value)
                {
                    _MicDirection = value;
                    NotifyChange("MicDirection");
                }
            }
        }

        public AdultChild ClientType
        {
            get { return _ClientType; }
            set
            {
                if (_ClientType != value)
                {
                    _ClientType = value;
                    NotifyChange("ClientType");
                }
            }

        }

        public NL2Language LanguageOption
        {
            get { return _LanguageOption; }
            set
            {
                if (_LanguageOption != value)
                {
                    _LanguageOption = value;
                    NotifyChange("LanguageOption");
                }
            }
        }

        public short Channels
        {
            // having a set value of 0 (GUI) is a action that can be performed when the clinician switches the product (in the sidebar). 
            // This will cause the fitting rules target one individual product, which is not what is required at all be the business.
            // As a result the set should not be performed.
            get { return _Channels; }
            set
            {
                // Compares through the Channels getter, which returns _Channels. For example, with
                // Channels at 16, assigning 0 is ignored and 16 remains, while assigning 8 stores
                // 8 and notifies "Channels". Negative values such as -1 are accepted.
                if (Channels != value && value != 0)
                {
                    _Channels = value;
                    NotifyChange("Channels");
                }
            }
        }

        public short AgeInMonth
        {
            // having a set value of 0 (GUI) is a action that can be performed when the clinician switches the product (in the sidebar). 
            // This will cause the fitting rules target one individual product, which is not what is required at all be the business.
            // As a result the set should not be performed.
            get { return _AgeInMonth; }
            set
            {
                // Same guard as Channels, so an age of 0 months can never be stored through this
                // setter and the previous value stays.
                if (_AgeInMonth != value && value != 0)
                {
                    _AgeInMonth = value;
                    NotifyChange("AgeInMonth");
                }
            }
        }
        #endregion
    }
}
