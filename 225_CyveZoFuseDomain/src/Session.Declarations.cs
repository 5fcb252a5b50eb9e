/*
 * Declares the shared constants and static members of the sealed partial Session. These are
 * digit-string codes for product progress steps and ear sides, property-name keys for change
 * notification, and an eagerly created single instance with an object beside it. It also holds two
 * delegate types and one cached PropertyChangedEventArgs per notified property. The key constants
 * and the cached argument objects each repeat the same literal names rather than referring to one
 * another, so renaming a notified property means editing both places. Static fields here are
 * initialised in the order they appear.
 */
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Session
    /// </summary>
    public sealed partial class Session : DomainBase, ISession
    {
        /// <summary>
        /// Private constants, visible only inside Session, holding codes for product progress steps
        /// and the two ear sides; the values are digit strings, not readable text themselves.
        /// </summary>
        private class LocalStrings
        {
            public const string CreatingProduct = "4197";
            public const string LoadingProduct = "3956";
            public const string InitializingProduct = "4198";
            public const string ProductActivated = "4199";
            public const string PerformingInitialFit = "6001";
            public const string Left = "329";
            public const string Right = "330";
        }

        /// <summary>
        /// A set of keys that represents all property names in this class that need to present it self in
        /// NotifyPropertyChanged.
        /// Further we have introduced this property to control the flow of the notify events and make them
        /// easier to trace.
        /// </summary>
        public static class PropertyNameKeys
        {
            /// <summary>
            /// The four product keys come first; each has a cached argument field at the end of the
            /// class carrying the same string.
            /// </summary>
            public const string ActiveProductLeft = "ActiveProductLeft";
            public const string ActiveProductRight = "ActiveProductRight";
            public const string RightProductActivated = "RightProductActivated";
            public const string LeftProductActivated = "LeftProductActivated";

            public const string CanConnect = "CanConnect";
            public const string ClientFittingMode = "ClientFittingMode";
            public const string CouplerType = "CouplerType";
            public const string DoNotBootFlagSet = "DoNotBootFlagSet";
            public const string IsDFSLogEnabled = "IsDFSLogEnabled";
            public const string IsJALLERIXClosing = "IsJALLERIXClosing";
            public const string IsNordicMarket = "IsNordicMarket";
            public const string IsProgramHandlingSuspended = "IsProgramHandlingSuspended";
            public const string IsTranslationModeEnabled = "IsTranslationModeEnabled";
            public const string IsUILinked = "IsUILinked";
            public const string IsUILinkSuspended = "IsUILinkSuspended";
            public const string Language = "Language";
            /// <summary>
            /// The constant name and its value differ here: MeasuredIn holds "AudiogramMeasuredIn",
            /// so a listener comparing names must use the value, not the constant's name;
            /// Transducer below follows the same pattern with "AudiogramTransducer".
            /// </summary>
            public const string MeasuredIn = "AudiogramMeasuredIn";
            public const string Mode = "Mode";
            public const string NotesContent = "NotesContent";
            public const string NotesSubject = "NotesSubject";
            public const string Patient = "Patient";
            public const string Preferences = "Preferences";
            public const string ShowInputLevel65 = "ShowInputLevel65";
            public const string ShowWirelessDisabledNotification = "ShowWirelessDisabledNotification";
            public const string StimulusType = "StimulusType";
            public const string TargetRule = "TargetRule";
            public const string Transducer = "AudiogramTransducer";
            public const string UseBoneConduction = "UseBoneConduction";

            public const string UseGainClamping = "UseGainClamping";

            public const string UseUCL = "UseUCL";

            public const string IsPediatricFittingEnabled = "IsPediatricFittingEnabled";
            public const string CurrentFitPageViewMode = "CurrentFitPageViewMode";
            public const string ApplyVentCorrections = "ApplyVentCorrections";

            public const string IsOneSideConnectedOneSideDisconnected = "IsOneSideConnectedOneSideDisconnected";

            /// <summary>
            /// nameof yields the literal "TargetPercentageValue", so this entry keeps matching its
            /// own name when renamed, unlike the hand-typed literals above.
            /// </summary>
            public const string TargetPercentageValue = nameof(TargetPercentageValue);
        }

        /// <summary>
        /// Static field initialisers run in textual order, so this Session is constructed before
        /// padlock and the cached PropertyChangedEventArgs fields below are assigned; anything the
        /// constructor reads from those statics is still null at that point.
        /// </summary>
        private static Session instance = new Session();

        static readonly object padlock = new object();

        /// <summary>
        /// A delegate method used to approve a result before it is loaded into the data model
        /// from either file or device
        /// </summary>
        public delegate bool ConfirmProcessHandler(LoadOverrideType type, EarSide side, object olddata);

        /// <summary>
        /// A delegate for a method that takes no arguments and return nothing.
        /// </summary>
        public delegate void WebEventHandler();

        /// <summary>
        /// Each argument object is built once at type initialisation and carries only a property
        /// name, so one instance per name can be reused for every notification; each literal must
        /// stay equal to the matching PropertyNameKeys value, for example _MeasuredInChangeArgs
        /// uses "AudiogramMeasuredIn" just like MeasuredIn.
        /// </summary>
        private static readonly PropertyChangedEventArgs _CouplerTypeArgs = new PropertyChangedEventArgs("CouplerType");
        private static readonly PropertyChangedEventArgs _DoNotBootFlagSetArgs = new PropertyChangedEventArgs("DoNotBootFlagSet");
        private static readonly PropertyChangedEventArgs _IsJALLERIXClosingArgs = new PropertyChangedEventArgs("IsJALLERIXClosing");
        private static readonly PropertyChangedEventArgs _IsNordicMarketArgs = new PropertyChangedEventArgs("IsNordicMarket");
        private static readonly PropertyChangedEventArgs _IsProgramHandlingSuspendedArgs = new PropertyChangedEventArgs("IsProgramHandlingSuspended");
        private static readonly PropertyChangedEventArgs _IsTranslationModeEnabledArgs = new PropertyChangedEventArgs("IsTranslationModeEnabled");
        private static readonly PropertyChangedEventArgs _IsDFSLogEnabledArgs = new PropertyChangedEventArgs("IsDFSLogEnabled");
        private static readonly PropertyChangedEventArgs _IsUILinkedArgs = new PropertyChangedEventArgs("IsUILinked");
        private static readonly PropertyChangedEventArgs _IsUILinkSuspendedArgs = new PropertyChangedEventArgs("IsUILinkSuspended");
        private static readonly PropertyChangedEventArgs _LanguageArgs = new PropertyChangedEventArgs("Language");
        private static readonly PropertyChangedEventArgs _ShowWirelessDisabledNotificationArgs = new PropertyChangedEventArgs("ShowWirelessDisabledNotification");
        private static readonly PropertyChangedEventArgs _ModeArgs = new PropertyChangedEventArgs("Mode");
        /// <summary>
        /// The field name says CanConnectNotification, but the property name it carries is
        /// "CanConnect", the same as PropertyNameKeys.CanConnect.
        /// </summary>
        private static readonly PropertyChangedEventArgs _CanConnectNotificationArgs = new PropertyChangedEventArgs("CanConnect");
        private static readonly PropertyChangedEventArgs _ApplyVentCorrectionsArgs = new PropertyChangedEventArgs("ApplyVentCorrections");
        private static readonly PropertyChangedEventArgs _NotesContentArgs = new PropertyChangedEventArgs("NotesContent");
        private static readonly PropertyChangedEventArgs _NotesSubjectArgs = new PropertyChangedEventArgs("NotesSubject");
        private static readonly PropertyChangedEventArgs _PatientArgs = new PropertyChangedEventArgs("Patient");
        private static readonly PropertyChangedEventArgs _TargetRuleArgs = new PropertyChangedEventArgs("TargetRule");
        private static readonly PropertyChangedEventArgs _StimulusTypeArgs = new PropertyChangedEventArgs("StimulusType");
        private static readonly PropertyChangedEventArgs _MeasuredInChangeArgs = new PropertyChangedEventArgs("AudiogramMeasuredIn");
        private static readonly PropertyChangedEventArgs _TransducerChangeArgs = new PropertyChangedEventArgs("AudiogramTransducer");
        private static readonly PropertyChangedEventArgs _ClientFittingModeArgs = new PropertyChangedEventArgs("ClientFittingMode");
        private static readonly PropertyChangedEventArgs _UseBoneConductionArgs = new PropertyChangedEventArgs("UseBoneConduction");

        private static readonly PropertyChangedEventArgs _UseGainClampingArgs = new PropertyChangedEventArgs("UseGainClamping");

        private static readonly PropertyChangedEventArgs _UseUCLArgs = new PropertyChangedEventArgs("UseUCL");
        private static readonly PropertyChangedEventArgs _IsOneSideConnectedOneSideDisconnectedNotificationArgs = new PropertyChangedEventArgs("IsOneSideConnectedOneSideDisconnected");

        private static readonly PropertyChangedEventArgs _ActiveProductLeftArgs = new PropertyChangedEventArgs("ActiveProductLeft");
        private static readonly PropertyChangedEventArgs _ActiveProductRightArgs = new PropertyChangedEventArgs("ActiveProductRight");
        /// <summary>
        /// These two fields lack the Args suffix used by the others but are the same kind of cached
        /// event argument.
        /// </summary>
        private static readonly PropertyChangedEventArgs _RightProductActivated = new PropertyChangedEventArgs("RightProductActivated");
        private static readonly PropertyChangedEventArgs _LeftProductActivated = new PropertyChangedEventArgs("LeftProductActivated");
    }
}
