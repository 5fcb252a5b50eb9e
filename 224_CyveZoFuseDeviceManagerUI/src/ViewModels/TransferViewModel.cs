/*
 * Builds the data for a settings-transfer dialog that sets the values of a source product beside
 * those of a target product, row by row, in four sections: programs, accessories, beeps and other.
 * Each section has a Get method that fills one dictionary by calling a Set method first for the
 * source and then for the target. Both calls use the same key scheme, so a setting present on both
 * sides becomes a single row that holds both values. InitializeRunTimeFields copies each
 * dictionary's values into the bound collections and adds program children and accessory re-pair
 * hints. In design mode, fixed sample rows fill the collections instead, and the OK command just
 * closes the window it is given.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.Models;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    /// <summary>
    /// View model for the transfer details window; one instance describes one source-to-target
    /// transfer and is fully populated in its constructor.
    /// </summary>
    public class TransferViewModel : ConnectionBaseViewModel
    {
        #region Fields

        #region Public

        /// <summary>
        /// Bound to the OK button with the owning window as the command parameter; created in
        /// InitializeCommands before any field initialization runs.
        /// </summary>
        public DelegateCommand<Window> OkCommand { get; private set; }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Dependency property backing ShowOnlyWarnings, defaulting to false; the registered name
        /// must match the CLR property so WPF bindings resolve it.
        /// </summary>
        public static readonly DependencyProperty ShowOnlyWarningsProperty =
            DependencyProperty.Register("ShowOnlyWarnings", typeof(bool), typeof(TransferViewModel), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Display names of the two products, written once from each product's name and form factor
        /// while the runtime fields are initialized.
        /// </summary>
        public static readonly DependencyProperty SourceInstrumentNameProperty =
            DependencyProperty.Register("SourceInstrumentName", typeof(string), typeof(TransferViewModel));

        public static readonly DependencyProperty TargetInstrumentNameProperty =
            DependencyProperty.Register("TargetInstrumentName", typeof(string), typeof(TransferViewModel));

        #endregion

        #region Private

        /// <summary>
        /// Shared validator used for the target ear-side check and for the non-null check on each
        /// product whose Satisfy state is read.
        /// </summary>
        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        /// Set from AreAccessoriesSupported during initialization; when false, the accessories
        /// collection stays empty.
        /// </summary>
        private bool _AccessoriesSupported;
        /// <summary>
        /// Row collections for the four sections, filled from the Get dictionaries; each is cleared
        /// before filling, so repeated initialization does not duplicate rows.
        /// </summary>
        private ObservableCollection<TransferSettingProgram> _TransferSettingPrograms = new ObservableCollection<TransferSettingProgram>();
        private ObservableCollection<TransferSetting> _TransferSettingAccessories = new ObservableCollection<TransferSetting>();
        private ObservableCollection<TransferSetting> _TransferSettingBeeps = new ObservableCollection<TransferSetting>();
        private ObservableCollection<TransferSetting> _TransferSettingOther = new ObservableCollection<TransferSetting>();

        #endregion

        #endregion

        #region Properties

        #region Public

        /// <summary>
        /// Plain property; the setter raises no change notification of its own, so the value is
        /// meant to be in place before the view binds.
        /// </summary>
        public bool AccessoriesSupported
        {
            get { return _AccessoriesSupported; }
            set { _AccessoriesSupported = value; }
        }

        /// <summary>
        /// Program rows; each TransferSettingProgram can also carry child feature rows loaded by
        /// LoadChildren.
        /// </summary>
        public ObservableCollection<TransferSettingProgram> TransferSettingPrograms
        {
            get { return _TransferSettingPrograms; }
            set { _TransferSettingPrograms = value; }
        }

        public ObservableCollection<TransferSetting> TransferSettingAccessories
        {
            get { return _TransferSettingAccessories; }
            set { _TransferSettingAccessories = value; }
        }

        public ObservableCollection<TransferSetting> TransferSettingBeeps
        {
            get { return _TransferSettingBeeps; }
            set { _TransferSettingBeeps = value; }
        }

        public ObservableCollection<TransferSetting> TransferSettingOther
        {
            get { return _TransferSettingOther; }
            set { _TransferSettingOther = value; }
        }

        /// <summary>
        /// Dependency-property wrapper; GetValue and SetValue go through the WPF property system
        /// rather than a backing field.
        /// </summary>
        public bool ShowOnlyWarnings
        {
            get { return (bool)GetValue(ShowOnlyWarningsProperty); }
            set { SetValue(ShowOnlyWarningsProperty, value); }
        }

        public string SourceInstrumentName
        {
            get { return (string)GetValue(SourceInstrumentNameProperty); }
            set { SetValue(SourceInstrumentNameProperty, value); }
        }

        public string TargetInstrumentName
        {
            get { return (string)GetValue(TargetInstrumentNameProperty); }
            set { SetValue(TargetInstrumentNameProperty, value); }
        }

        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Parameterless constructor for the designer; it passes nulls, which only the design-mode
        /// branch below tolerates.
        /// </summary>
        public TransferViewModel()
            : this(null, null, null)
        {
        }

        /// <summary>
        /// Commands are created first so the OK command exists in both design and runtime mode,
        /// then exactly one of the two initializers fills the collections.
        /// </summary>
        public TransferViewModel(IStringServiceManager stringServiceManager, ActiveProduct source, ActiveProduct target)
            : base(stringServiceManager)
        {
            // Must run before the branch so OkCommand is never null when the view binds to it.
            InitializeCommands();

            // IsInDesignMode selects sample data so the designer renders without real products.
            if (IsInDesignMode)
                InitializeDesignFields();
            else
                InitializeRunTimeFields(source, target);
        }

        #endregion

        #region Commands
        private void InitializeCommands()
        {
            // CanOk gates the command on a non-null window, so ExecuteOk can call Close without
            // checking again.
            OkCommand = new DelegateCommand<Window>(c => ExecuteOk(c), c => CanOk(c));
        }
        #endregion

        #region Programs

        /// <summary>
        /// Returns the program behind a row, or null when it cannot be found. Auto-phone rows
        /// always read AccessoryPrograms[0] and ignore index, while other rows read
        /// AvailablePrograms[index] only when index is within Count and the slot is non-null.
        /// </summary>
        private Program GetProgram(int index, ActiveProduct product, bool isAutoPhone)
        {
            if (isAutoPhone)
            {
                // Both the list and its first entry must be present before Program is read;
                // otherwise the row gets no program.
                if (product.AccessoryPrograms != null && product.AccessoryPrograms[0] != null)
                {
                    return product.AccessoryPrograms[0].Program;
                }

                return null;
            }

            // An index equal to or past Count, such as the slots.Count returned by GetSlotIndex
            // when no row matches, yields null.
            if (product.AvailablePrograms != null && product.AvailablePrograms.Count > index && product.AvailablePrograms[index] != null)
            {
                return product.AvailablePrograms[index].Program;
            }
            return null;
        }

        /// <summary>
        /// Maps a row position to the product's slot index, skipping the auto slots that
        /// SetAvailablePrograms drops.
        /// </summary>
        private int GetSlotIndex(ActiveProduct product, int rowIndex)
        {
            // With no slot list there is nothing to skip, so the row position is used directly as
            // the slot index.
            var slots = product.AvailablePrograms;
            if (slots == null)
                return rowIndex;

            var shown = 0;
            // Counts only shown slots. For example, with slots [normal, auto non-Magnet, normal]
            // and rowIndex 1, slot 0 raises shown to 1, slot 1 is skipped, and slot 2 matches, so
            // the method returns 2.
            for (var i = 0; i < slots.Count; i++)
            {
                var ps = slots[i];
                // Uses the same test as SetAvailablePrograms so that skipped slots do not shift
                // the row-to-slot mapping.
                if (!IsShownAsRow(ps))
                    continue;
                if (shown == rowIndex)
                    return i;
                shown++;
            }
            // Past the last shown slot, returns Count, which GetProgram treats as out of range and
            // answers with null.
            return slots.Count;
        }

        /// <summary>
        /// Whether SetAvailablePrograms gives the slot a row: every normal slot, and an auto slot
        /// only when it is an available Magnet program.
        /// </summary>
        private static bool IsShownAsRow(ProgramSlot ps) => !ps.IsAutoProgram || (ps.IsAvailable && ps.AutoProgramType == "Magnet");

        /// <summary>
        /// A program's children are shown only when both sides hold a real program name, that is,
        /// when neither value equals the localized None or NotSupported string.
        /// </summary>
        private bool ShowProgramChildren(TransferSettingProgram tsp)
        {
            var showChildren = false;

            if (tsp != null)
            {
                // The comparisons are against localized strings from StringService, so they rely
                // on SetAvailablePrograms having produced its values with the same lookups.
                if (tsp.SourceValue != StringService.GetStringValueByID(RunTimeStringIDs.None) && tsp.SourceValue != StringService.GetStringValueByID(RunTimeStringIDs.NotSupported) &&
                    tsp.TargetValue != StringService.GetStringValueByID(RunTimeStringIDs.None) && tsp.TargetValue != StringService.GetStringValueByID(RunTimeStringIDs.NotSupported))
                {
                    showChildren = true;
                }
            }
            return showChildren;
        }
        #endregion

        /// <summary>
        /// Fills all four sections from the two products. The program dictionary must be enumerated
        /// in the order it was built, because programIndex is used both as a row position and as an
        /// index into Keys.
        /// </summary>
        private void InitializeRunTimeFields(ActiveProduct source, ActiveProduct target)
        {
            // Registers the runtime string IDs with the string service before any
            // GetStringValueByID lookup below.
            AddStrings(typeof(RunTimeStringIDs));

            // Requires the target product's ear side to pass the validator's single-ear-side check
            // before any rows are built.
            _Validator.VerifySingleEarSide(target.EarSide);

            // Each name is written as "{product name} {form factor}" and only when that product
            // and its ProductStore are present.
            if (source != null && source.ProductStore != null)
                SourceInstrumentName = String.Format("{0} {1}", source.ProductStore.ProductName, source.ProductStore.FormFactorType.StringValue);

            if (target != null && target.ProductStore != null)
                TargetInstrumentName = String.Format("{0} {1}", target.ProductStore.ProductName, target.ProductStore.FormFactorType.StringValue);

            // Programs.
            TransferSettingPrograms.Clear();
            // Returns rows keyed P1, P2 and so on for normal slots and A followed by the counter
            // for auto slots, with source values set first and target values merged in.
            var dicPrograms = GetPrograms(source, target);
            var programIndex = 0;

            // Rows are added in dictionary order, and programIndex advances for every row, whether
            // or not children are loaded.
            foreach (TransferSettingProgram tsp in dicPrograms.Values)
            {
                TransferSettingPrograms.Add(tsp);

                // Rows where either side is None or NotSupported get no child feature rows.
                if (ShowProgramChildren(tsp))
                {
                    // programIndex is the row's position in dicPrograms and is mapped to the slot
                    // index on each product. This assumes the dictionary enumerates in insertion order and
                    // that rows line up with the shown AvailablePrograms slots. Keys starting with "A"
                    // mark the auto program, which is read from AccessoryPrograms[0] instead of by
                    // index.
                    Program sProgram = GetProgram(GetSlotIndex(source, programIndex), source, dicPrograms.Keys.ElementAt(programIndex).StartsWith("A"));
                    Program tProgram = GetProgram(GetSlotIndex(target, programIndex), target, dicPrograms.Keys.ElementAt(programIndex).StartsWith("A"));
                    tsp.LoadChildren(sProgram, tProgram);
                }

                programIndex++;
            }

            // Accessories.
            TransferSettingAccessories.Clear();
            // True if either side supports accessories, so a section appears even when only one
            // product is wireless.
            AccessoriesSupported = AreAccessoriesSupported(source, target);

            if (AccessoriesSupported)
            {
                // Rows keyed A1, A2 and so on by accessory position, merged across both sides.
                var dicAccessories = GetAccessories(source, target);
                foreach (TransferSetting ts in dicAccessories.Values)
                {
                    // A source value containing '-' comes from the "{Paired} - {serial}" form,
                    // meaning the source was paired. If the target at the same position is valid
                    // but unpaired, its value is replaced with the NeedToRePair text.
                    if (ts.SourceValue.Contains('-') && ts.TargetValue == StringService.GetStringValueByID(RunTimeStringIDs.NotPaired))
                    {
                        ts.TargetValue = StringService.GetStringValueByID(RunTimeStringIDs.NeedToRePair);
                    }

                    TransferSettingAccessories.Add(ts);
                }
            }

            // Beeps.
            TransferSettingBeeps.Clear();
            // Beep rows come out in the fixed order from GetOrderedBeepsList, with source entries
            // first and any target-only entries after them.
            var dicBeeps = GetBeeps(source, target);
            foreach (TransferSetting ts in dicBeeps.Values)
            {
                TransferSettingBeeps.Add(ts);
            }

            // Other.
            TransferSettingOther.Clear();
            // Holds the single Satisfy row built by GetOther.
            var dicOther = GetOther(source, target);
            foreach (TransferSetting ts in dicOther.Values)
            {
                TransferSettingOther.Add(ts);
            }
        }

        #region Accessories

        /// <summary>
        /// Uses a logical OR, so the second product is checked only when the first is not
        /// supported.
        /// </summary>
        private bool AreAccessoriesSupported(ActiveProduct source, ActiveProduct target)
        {
            return AreAccessoriesSupported(source) || AreAccessoriesSupported(target);
        }

        /// <summary>
        /// Requires a non-null, wireless product whose store lists supported accessories, and then
        /// needs at least one of them to be valid.
        /// </summary>
        private bool AreAccessoriesSupported(ActiveProduct ap)
        {
            bool supported = false;

            if (ap != null && ap.IsWireless && ap.ProductStore != null && ap.ProductStore.SupportedAccessories != null)
            {
                // List.Exists stops at the first valid accessory; an empty list gives false.
                supported = ap.ProductStore.SupportedAccessories.Exists(a => a.IsValid);
            }

            return supported;
        }

        /// <summary>
        /// Adds one program row per shown slot or fills in the opposite side of an existing row. It
        /// is called four times by GetPrograms, for the available and accessory lists of each side.
        /// </summary>
        private void SetAvailablePrograms(ProgramSlots availablePrograms, SettingOrigin settingOrigin, Dictionary<string, TransferSettingProgram> dicPrograms)
        {
            if (availablePrograms == null)
                return;

            // The counter advances only for slots that get a row, because skipped auto slots
            // continue before counter++. Slots [normal, auto non-Magnet, normal] therefore give
            // keys P1 and P2.
            var counter = 1;
            foreach (ProgramSlot ps in availablePrograms)
            {
                // The key is only the prefix and the row position, so the same position on source
                // and target maps to the same row.
                var pKey = String.Concat("P", counter);
                var dKey = pKey;
                // Auto slots get an "A" key, which InitializeRunTimeFields uses to route the
                // program lookup to AccessoryPrograms[0], and their label comes from a fixed
                // string ID.
                if (ps.IsAutoProgram)
                {
                    // Auto slots that are not an available Magnet program are left out, which
                    // GetSlotIndex mirrors.
                    if (!IsShownAsRow(ps))
                        continue;
                    pKey = String.Concat("A", counter);
                    dKey = StringService.GetStringValueByID("6968");
                }

                // A slot with no current environment shows the None text, which also suppresses
                // children in ShowProgramChildren.
                var strPrograVal = StringService.GetStringValueByID(RunTimeStringIDs.None);

                if (ps.CurrentEnvironment != null)
                {
                    // When the TSG feature is on, the value starts with the TSG label, followed by
                    // the environment name only if the microphone feature is also on.
                    var isTsgEnabled = ps.GetEnvironmentFeatureById("TSG.Enabled");

                    // A missing feature counts as off; a present feature's Value is cast directly
                    // to bool.
                    if (isTsgEnabled != null && (bool)isTsgEnabled.Value)
                    {
                        var isTsgMicEnabled = ps.GetEnvironmentFeatureById("TSG.MicEnabled");

                        if (isTsgMicEnabled != null && (bool)isTsgMicEnabled.Value)
                        {
                            // Produces "{TSG} + {environment name}" when both TSG and its
                            // microphone are enabled.
                            strPrograVal = string.Format("{0} + {1}", StringService.GetStringValueByID(RunTimeStringIDs.Tsg), ps.CurrentEnvironment.Name.StringValue);
                        }
                        else
                        {
                            strPrograVal = StringService.GetStringValueByID(RunTimeStringIDs.Tsg);
                        }
                    }
                    else
                    {
                        strPrograVal = ps.CurrentEnvironment.Name.StringValue;
                    }
                }

                // An existing row only gets the value for this call's side. The label (dKey) is
                // kept from whichever call created the row, which is the source when both sides
                // have that position.
                if (dicPrograms.ContainsKey(pKey))
                {
                    if (settingOrigin == SettingOrigin.Source)
                    {
                        dicPrograms[pKey].SourceValue = strPrograVal;
                    }
                    else
                    {
                        dicPrograms[pKey].TargetValue = strPrograVal;
                    }
                }
                else
                {
                    // A new row records its origin side and this side's value; the value for the
                    // other side is left to the constructor.
                    dicPrograms.Add(pKey, new TransferSettingProgram(StringService, dKey, settingOrigin, strPrograVal, null));
                }

                counter++;
            }
        }

        /// <summary>
        /// The order of the four calls matters: source entries are created first, so their keys
        /// come first in enumeration, and target calls mostly fill in existing rows. A null product
        /// contributes nothing.
        /// </summary>
        private Dictionary<string, TransferSettingProgram> GetPrograms(ActiveProduct sourceActiveProduct, ActiveProduct targetActiveProduct)
        {
            var dicPrograms = new Dictionary<string, TransferSettingProgram>();

            // Source Available
            var availablePrograms = sourceActiveProduct == null ? null : sourceActiveProduct.AvailablePrograms;
            // Source slots create the rows, and the target call that follows fills in the target
            // side of matching keys.
            SetAvailablePrograms(availablePrograms, SettingOrigin.Source, dicPrograms);

            // Target Available
            availablePrograms = targetActiveProduct == null ? null : targetActiveProduct.AvailablePrograms;
            SetAvailablePrograms(availablePrograms, SettingOrigin.Target, dicPrograms);

            // Source Accesories
            var accessoryPrograms = sourceActiveProduct == null ? null : sourceActiveProduct.AccessoryPrograms;
            // Accessory program lists restart their counter at 1, so they use the same key space
            // as the available programs.
            SetAvailablePrograms(accessoryPrograms, SettingOrigin.Source, dicPrograms);

            // Target Accesories
            accessoryPrograms = targetActiveProduct == null ? null : targetActiveProduct.AccessoryPrograms;
            SetAvailablePrograms(accessoryPrograms, SettingOrigin.Target, dicPrograms);

            return dicPrograms;
        }

        /// <summary>
        /// Adds one row per accessory by list position, or sets this side's value on an existing
        /// row at that position.
        /// </summary>
        private void SetAvailableAccessories(FuseAccessories accessories, SettingOrigin settingOrigin, Dictionary<string, TransferSetting> dicAccessories)
        {
            if (accessories == null)
                return;

            // index builds the row key, while streamerIndex and bleIndex number the display labels
            // separately for each type.
            int index = 1, streamerIndex = 1, bleIndex = 1;
            foreach (FuseAccessory fa in accessories)
            {
                // Position is the only key, so the first accessory of each side shares one row
                // even when the two types differ.
                var nKey = String.Concat("A", index);
                var dKey = nKey;
                if (fa.Type == FuseAccessoryType.RemoteControl)
                {
                    dKey = StringService.GetStringValueByID(RunTimeStringIDs.RemoteControl);
                }
                else if (fa.Type == FuseAccessoryType.BTB)
                {
                    dKey = StringService.GetStringValueByID(RunTimeStringIDs.PhoneClip);
                }
                else if (fa.Type == FuseAccessoryType.SpouseMicrophone || fa.Type == FuseAccessoryType.SAS)
                {
                    // Spouse microphones and SAS share one numbering. For example, [SAS, BLE,
                    // SpouseMicrophone] gives labels Streamer 1, BLE 1 and Streamer 2 under keys
                    // A1, A2 and A3.
                    dKey = String.Format("{0} {1}", StringService.GetStringValueByID(RunTimeStringIDs.Streamer), streamerIndex);
                    streamerIndex++;
                }
                else if (fa.Type == FuseAccessoryType.BLE)
                {
                    // BLE accessories are numbered on their own, independently of streamers.
                    dKey = String.Format("{0} {1}", StringService.GetStringValueByID(RunTimeStringIDs.BLE), bleIndex);
                    bleIndex++;
                }
                else
                {
                    // Any other accessory type gets the unknown-accessory label.
                    dKey = StringService.GetStringValueByID(RunTimeStringIDs.UnknowAccessory);
                }

                // An invalid accessory keeps an empty value, which is neither the paired form nor
                // NotPaired, so it never triggers the re-pair hint.
                var strPaired = string.Empty;

                // A valid, paired accessory shows "{Paired} - {serial}"; the " - " separator is
                // what the re-pair check detects.
                if (fa.IsValid && fa.IsPaired)
                {
                    strPaired = string.Format("{0} - {1}", StringService.GetStringValueByID(RunTimeStringIDs.Paired), fa.SerialNumber);
                }
                else if (fa.IsValid)
                {
                    strPaired = StringService.GetStringValueByID(RunTimeStringIDs.NotPaired);
                }

                // Same merge rule as the program rows: the first side to reach a key creates the
                // row and fixes its label.
                if (dicAccessories.ContainsKey(nKey))
                {
                    if (settingOrigin == SettingOrigin.Source)
                    {
                        dicAccessories[nKey].SourceValue = strPaired;
                    }
                    else
                    {
                        dicAccessories[nKey].TargetValue = strPaired;
                    }
                }
                else
                {
                    // The row's label comes from the creating side's accessory type.
                    dicAccessories.Add(nKey, new TransferSetting(StringService, dKey, settingOrigin, strPaired, null));
                }

                index++;
            }
        }

        /// <summary>
        /// Source accessories are added before target accessories, so source rows lead and a null
        /// product adds none.
        /// </summary>
        private Dictionary<string, TransferSetting> GetAccessories(ActiveProduct source, ActiveProduct target)
        {
            var dicAccessories = new Dictionary<string, TransferSetting>();

            // Source
            var accessories = source == null ? null : source.Accessories;
            // Each call reads the Accessories list of a non-null product, or passes null, which
            // SetAvailableAccessories ignores.
            SetAvailableAccessories(accessories, SettingOrigin.Source, dicAccessories);

            // Target
            accessories = target == null ? null : target.Accessories;
            SetAvailableAccessories(accessories, SettingOrigin.Target, dicAccessories);

            return dicAccessories;
        }

        #endregion Accessories

        #region Beeps

        /// <summary>
        /// Adds a feature to the ordered list only when the product has that feature ID, so absent
        /// features leave no gap.
        /// </summary>
        private static void AddBeepsListItem(Dictionary<string, Feature> hiFeatures, string featureID, IList<Feature> orderedList)
        {
            if (hiFeatures.ContainsKey(featureID))
            {
                orderedList.Add(hiFeatures[featureID]);
            }
        }

        /// <summary>
        /// Returns the product's beep features in a fixed display order, followed by the manual VC
        /// and multi-function button features when they are non-null.
        /// </summary>
        private static IList<Feature> GetOrderedBeepsList(Dictionary<string, Feature> hiFeatures, Feature manualVC, Feature MultiFunctionButton)
        {
            IList<Feature> orderedList = new List<Feature>();

            // This list fixes both which HI features appear in the section and their order; IDs
            // not listed here are never shown.
            AddBeepsListItem(hiFeatures, "MelodyPlayer.Themes", orderedList);
            AddBeepsListItem(hiFeatures, "MelodyPlayer.DelayedActivation", orderedList);
            AddBeepsListItem(hiFeatures, "MelodyPlayer.Preset1Level", orderedList);
            AddBeepsListItem(hiFeatures, "MelodyPlayer.LowBatWarningLevel", orderedList);
            AddBeepsListItem(hiFeatures, "MelodyPlayer.BTBStreamingLevel", orderedList);
            AddBeepsListItem(hiFeatures, "MelodyPlayer.ExternalStreamingEnabledLevel", orderedList);
            AddBeepsListItem(hiFeatures, "MelodyPlayer.WirelessPairingLevel", orderedList);
            AddBeepsListItem(hiFeatures, "MelodyPlayer.DelayedActivationFlightModeLevel", orderedList);
            AddBeepsListItem(hiFeatures, "MelodyPlayer.WirelessExitLevel", orderedList);
            AddBeepsListItem(hiFeatures, "MelodyPlayer.DAILevel", orderedList);
            AddBeepsListItem(hiFeatures, "MelodyPlayer.AutoPhoneLevel", orderedList);
            AddBeepsListItem(hiFeatures, "MaxVolDecreaseHI", orderedList);
            AddBeepsListItem(hiFeatures, "MaxVolIncreaseHI", orderedList);
            AddBeepsListItem(hiFeatures, "MelodyPlayer.VolumeChangeLevel", orderedList);
            AddBeepsListItem(hiFeatures, "MelodyPlayer.VolumeLimitLevel", orderedList);

            // These two extra features are appended after all listed IDs.
            if (manualVC != null)
                orderedList.Add(manualVC);

            if (MultiFunctionButton != null)
                orderedList.Add(MultiFunctionButton);

            return orderedList;
        }

        /// <summary>
        /// Turns ordered features into beep rows keyed by ID plus name, setting this side's value
        /// on matching rows from the other side.
        /// </summary>
        private void SetAvailableBeeps(Dictionary<String, Feature> hiFeatures, SettingOrigin settingOrigin, Feature manualVC, Feature MultiFunctionButton, Dictionary<string, TransferSetting> dicBeeps)
        {
            // With no feature dictionary, nothing is added, including the multi-function button
            // row.
            if (hiFeatures == null || hiFeatures.Values == null)
                return;

            // Wanted order of display is not alpha so it is defined here instead
            IList<Feature> orderedList = GetOrderedBeepsList(hiFeatures, manualVC, MultiFunctionButton);

            int index = 1;
            foreach (Feature hi in orderedList)
            {
                // The key joins the feature ID and its localized name, so a row is shared only
                // when both match on the two products.
                var nKey = hi.ID + hi.Name.StringValue;
                // The label is the trimmed name with any trailing colons removed, so a name
                // written with a trailing colon displays without it.
                var dKey = hi.Name.StringValue.Trim().TrimEnd(':');
                // The default value is the feature's DisplayValue as text, which is replaced below
                // in two cases.
                var strVal = hi.DisplayValue.ToString();

                // For this one ID, the bool Value is shown as the localized On or Off text instead
                // of its DisplayValue.
                if (hi.ID == "MelodyPlayer.DelayedActivation")
                {
                    strVal = (bool)hi.Value ? StringService.GetStringValueByID(RunTimeStringIDs.On) : StringService.GetStringValueByID(RunTimeStringIDs.Off);
                }

                // Any ID containing "Level" gets the dB SPL suffix, so MaxVolDecreaseHI and
                // MaxVolIncreaseHI keep their plain values.
                if (hi.ID.Contains("Level"))
                {
                    // A displayed 0 is replaced with the melody feature's DBMin. For example,
                    // DisplayValue "0" with DBMin 40 shows as "40" followed by the dbSPL text.
                    if (strVal == "0")
                    {
                        var melody = hi as IMelodyFeature;
                        if (melody != null)
                        {
                            strVal = melody.DBMin.ToString();
                        }
                    }
                    // The suffix is appended directly, with no separator between the number and
                    // the unit text.
                    strVal += StringService.GetStringValueByID(RunTimeStringIDs.dbSPL);
                }

                // Same merge rule as the other sections: an existing row only receives this side's
                // value.
                if (dicBeeps.ContainsKey(nKey))
                {
                    if (settingOrigin == SettingOrigin.Source)
                    {
                        dicBeeps[nKey].SourceValue = strVal;
                    }
                    else
                    {
                        dicBeeps[nKey].TargetValue = strVal;
                    }
                }
                else
                {
                    dicBeeps.Add(nKey, new TransferSetting(StringService, dKey, settingOrigin, strVal, null));
                }

                index++;
            }
        }

        /// <summary>
        /// Gets the manual volume control for the specified active product.
        /// </summary>
        /// <param name="activeProduct"></param>
        /// <returns></returns>
        private Feature GetManualVC(ActiveProduct activeProduct)
        {
            return null;
        }

        /// <summary>
        /// Gets the multi function button for the specified active product.
        /// </summary>
        /// <param name="activeProduct"></param>
        /// <returns></returns>
        private Feature GetMultiFunctionButton(ActiveProduct activeProduct)
        {
            // Returns null when the product lacks multi-button support, so no row is added for it.
            Feature mfb = null;

            // The product is used without a null check here, and GetBeeps passes source and target
            // straight in.
            if (activeProduct.HasMultiButtonSupport())
            {
                mfb = new Feature();
                // A fixed ID makes the key the same for both products, so the source and target
                // multi-button entries share one row.
                mfb.ID = "FakeMultiButtonId";
                mfb.Name = StringService.GetString(RunTimeStringIDs.MultiButton);
                mfb.IsVisible = true;
                mfb.Value = StringService.GetString(RunTimeStringIDs.Supported);
            }

            return mfb;
        }

        /// <summary>
        /// The extra features are rebuilt for each side before that side's features are merged.
        /// </summary>
        private Dictionary<string, TransferSetting> GetBeeps(ActiveProduct source, ActiveProduct target)
        {
            var dicBeeps = new Dictionary<string, TransferSetting>();

            // These features belong to the source and are passed only with the source features.
            Feature manualVC = GetManualVC(source);
            Feature multiFunctionButton = GetMultiFunctionButton(source);

            // Source
            var hiFeatures = source == null ? null : source.HIFeatures;
            // Source rows are created first; the target call below then fills target values or
            // adds target-only rows.
            SetAvailableBeeps(hiFeatures, SettingOrigin.Source, manualVC, multiFunctionButton, dicBeeps);

            // Target
            manualVC = GetManualVC(target);
            multiFunctionButton = GetMultiFunctionButton(target);

            hiFeatures = target == null ? null : target.HIFeatures;
            // The target's own manual VC and multi-button features are merged under the same keys.
            SetAvailableBeeps(hiFeatures, SettingOrigin.Target, manualVC, multiFunctionButton, dicBeeps);

            return dicBeeps;
        }

        #endregion Beeps

        #region Others

        /// <summary>
        /// Builds a single row, keyed "o1", that holds the Satisfy state of both products side by
        /// side.
        /// </summary>
        private Dictionary<string, TransferSetting> GetOther(ActiveProduct source, ActiveProduct target)
        {
            var dicOther = new Dictionary<string, TransferSetting>();

            // Source
            var strSourceFeedback = GetSatisfyState(source);

            // Target
            var strTargetFeedback = GetSatisfyState(target);

            // Unlike the other sections, this row is built in one step with both values through a
            // different TransferSetting constructor.
            dicOther.Add("o1", new TransferSetting(StringService, StringService.GetString(RunTimeStringIDs.Satisfy).StringValue, strSourceFeedback, strTargetFeedback, null));

            return dicOther;
        }

        /// <summary>
        /// Returns an empty string when Satisfy is unavailable, and otherwise the localized On or
        /// Off text depending on whether it is enabled.
        /// </summary>
        private string GetSatisfyState(ActiveProduct ap)
        {
            _Validator.VerifyNonNull(ap);

            var strSatisfy = string.Empty;

            // Enabled is checked only when Satisfy is available, so an unavailable feature shows
            // empty rather than Off.
            if (ap.IsSatisfyAvailable)
            {
                if (ap.IsSatisfyEnabled)
                {
                    strSatisfy = StringService.GetString(RunTimeStringIDs.On).StringValue;
                }
                else
                {
                    strSatisfy = StringService.GetString(RunTimeStringIDs.Off).StringValue;
                }
            }

            return strSatisfy;
        }

        #endregion Others

        #region Design Fields

        /// <summary>
        /// Design-time sample rows used only by the designer; the Other section is left empty.
        /// </summary>
        private void InitializeDesignFields()
        {
            // Registers the design-time string tuples so text lookups resolve without runtime
            // data.
            AddStrings(typeof(DesignTimeStringIDs));

            TransferSettingPrograms.Clear();

            // The first program row carries child features to preview the expanded layout; the
            // rest show single rows and empty target values.
            var tsp1 = new TransferSettingProgram(StringService, "P1", "Binaural Directionality", "Basic + SoftSwitching", null);
            tsp1.Features.Add(new TransferSetting(StringService, "Directionality", "Automatic", "SoftSwitching", null));
            tsp1.Features.Add(new TransferSetting(StringService, "Directional Mix", "Very Low", "", null));
            tsp1.Features.Add(new TransferSetting(StringService, "DFS Ultra II", "Off", "Need to Re-Calibrate", null));
            tsp1.Features.Add(new TransferSetting(StringService, "Auto DFS", "On", "On", null));
            tsp1.Features.Add(new TransferSetting(StringService, "Expansion", "Off", "Off", null));
            tsp1.Features.Add(new TransferSetting(StringService, "NoiseTracker II", "Per Environment", "Per Environment", null));
            tsp1.Features.Add(new TransferSetting(StringService, "WindGuard", "Off", "Off", null));
            tsp1.Features.Add(new TransferSetting(StringService, "Remote Control Name", "P1", "P1", null));
            TransferSettingPrograms.Add(tsp1);

            TransferSettingPrograms.Add(new TransferSettingProgram(StringService, "P2", "Restaurant", "Restaurant", null));
            TransferSettingPrograms.Add(new TransferSettingProgram(StringService, "P3", "Telecoil Phone", "Accoustic Phone", null));
            TransferSettingPrograms.Add(new TransferSettingProgram(StringService, "P4", "Outdoor", "", null));
            TransferSettingPrograms.Add(new TransferSettingProgram(StringService, "PhoneNow", "Telecoil Phone", "Accoustic Phone", null));

            TransferSettingAccessories.Clear();
            TransferSettingAccessories.Add(new TransferSetting(StringService, "Remote Control", "Paired - 4325325355", "Need to Re-Pair", null));
            TransferSettingAccessories.Add(new TransferSetting(StringService, "Phone Clip", "Not Paired", "Not Paired", null));
            TransferSettingAccessories.Add(new TransferSetting(StringService, "Streamer 1", "Not Paired", "Not Paired", null));
            TransferSettingAccessories.Add(new TransferSetting(StringService, "Streamer 2", "Not Paired", "Not Paired", null));
            TransferSettingAccessories.Add(new TransferSetting(StringService, "Streamer 3", "Not Paired", "Not Paired", null));

            TransferSettingBeeps.Clear();
            TransferSettingBeeps.Add(new TransferSetting(StringService, "Beep Frequency", "Low Frequency", "Low Frequency", null));
            TransferSettingBeeps.Add(new TransferSetting(StringService, "Smart Start", "70db SPL", "70db SPL", null));
            TransferSettingBeeps.Add(new TransferSetting(StringService, "Program Change", "77db SPL", "77db SPL", null));
            TransferSettingBeeps.Add(new TransferSetting(StringService, "Low Battery Warning", "70db SPL", "70db SPL", null));
            TransferSettingBeeps.Add(new TransferSetting(StringService, "DAI Level", "70db SPL", "70db SPL", null));
        }

        #endregion

        #region Command Execution

        /// <summary>
        /// The button is enabled only when the view passes its window as the parameter.
        /// </summary>
        private bool CanOk(Window window)
        {
            return window != null;
        }
        /// <summary>
        /// Closes the window passed in; CanOk has already ensured it is non-null.
        /// </summary>
        private void ExecuteOk(Window window)
        {
            window.Close();
        }
        #endregion

        /// <summary>
        /// Hides the base Dispose with new and only forwards to it, so it runs only when called
        /// through a TransferViewModel reference.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }

        #region Strings

        /// <summary>
        /// String IDs looked up through StringService at runtime; AddStrings registers this class
        /// during runtime initialization.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            #region Run Time StringIDs

            public static readonly string None = "2861";
            public static readonly string Tsg = "5765";
            public static readonly string RemoteControl = "3858";
            public static readonly string PhoneClip = "3868";
            public static readonly string Streamer = "3860";
            public static readonly string dbSPL = "3802";
            public static readonly string MultiButton = "5766";

            public static readonly string NotSupported = "7650";
            public static readonly string Supported = "7651";
            public static readonly string TitleRight = "7652";
            public static readonly string TitleLeft = "7653";
            public static readonly string Paired = "7654";
            public static readonly string NotPaired = "7655";
            public static readonly string NeedToRePair = "7656";
            public static readonly string UnknowAccessory = "7657";
            public static readonly string MainDescription = "7658";
            public static readonly string ShowOnlyWarnings = "7659";

            public static readonly string Setting = "7667";
            public static readonly string OkText = "7668";
            public static readonly string Previously = "7669";
            public static readonly string Updated = "7670";
            public static readonly string Programs = "7671";
            public static readonly string Accessories = "7672";
            public static readonly string BeepsVC = "7673";
            public static readonly string Other = "7674";
            
            public static readonly string On = "2883";
            public static readonly string Off = "2882";
            public static readonly string Satisfy = "7917";
            public static readonly string BLE = "8237";
            #endregion
        }

        /// <summary>
        /// Tuples pairing a key with an ObjectName of ID and default text for design mode; their
        /// IDs match the matching entries in RunTimeStringIDs.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            #region Design Time String IDs

            /// <summary>
            /// The key string matches the RunTimeStringIDs field name, and the number matches that
            /// field's ID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> TitleRight = new Tuple<string, ObjectName>("TitleRight",
                new ObjectName(7652, "Transfer Settings Details - Right Ear"));
            public static readonly Tuple<string, ObjectName> TitleLeft = new Tuple<string, ObjectName>("TitleLeft",
                new ObjectName(7653, "Transfer Settings Details - Left Ear"));
            public static readonly Tuple<string, ObjectName> MainDescription = new Tuple<string, ObjectName>("MainDescription",
                new ObjectName(7658, "Settings from the session will be transfered to the newly selected instrument. New settings will match ones from the previous instrument or use defaults when unavailable. Note that Data Logging, DFS, tubes, domes, and accessory pairing data will not be transferred."));
            public static readonly Tuple<string, ObjectName> ShowOnlyWarnings = new Tuple<string, ObjectName>("ShowOnlyWarnings",
                new ObjectName(7659, "Show Only Warnings"));

            public static readonly Tuple<string, ObjectName> Setting = new Tuple<string, ObjectName>("Setting",
                new ObjectName(7667, "Setting"));
            public static readonly Tuple<string, ObjectName> OkText = new Tuple<string, ObjectName>("OkText",
                new ObjectName(7668, "OK"));
            public static readonly Tuple<string, ObjectName> Previously = new Tuple<string, ObjectName>("Previously",
                new ObjectName(7669, "Previously in session"));
            public static readonly Tuple<string, ObjectName> Updated = new Tuple<string, ObjectName>("Updated",
                new ObjectName(7670, "Updated session after setting transfer"));
            public static readonly Tuple<string, ObjectName> Programs = new Tuple<string, ObjectName>("Programs",
                new ObjectName(7671, "Programs"));
            public static readonly Tuple<string, ObjectName> Accessories = new Tuple<string, ObjectName>("Accessories",
                new ObjectName(7672, "Accessories"));
            public static readonly Tuple<string, ObjectName> BeepsVC = new Tuple<string, ObjectName>("BeepsVC",
                new ObjectName(7673, "Beeps & Volume Control"));
            public static readonly Tuple<string, ObjectName> Other = new Tuple<string, ObjectName>("Other",
                new ObjectName(7674, "Other"));
            public static readonly Tuple<string, ObjectName> On = new Tuple<string, ObjectName>("On",
                new ObjectName(2883, "On"));
            public static readonly Tuple<string, ObjectName> Off = new Tuple<string, ObjectName>("Off",
                new ObjectName(2882, "Off"));
            #endregion
        }
        #endregion Strings
    }
}
