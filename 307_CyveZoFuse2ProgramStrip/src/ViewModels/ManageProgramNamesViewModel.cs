/*
 * Loads the active product's program slots into three editable lists of name entries (regular
 * programs, Bluetooth bridge, phone) and writes the edited names back per ear side on save.
 * InitializeAsync clears all lists and may first reset program names to environment names after a
 * switch to a wireless product. It then reads the slots of the right side, or the left for a
 * left-only fitting, and turns each slot's stored name into one or more entries; a Bluetooth
 * bridge name holds several parts joined by ';'. Every created entry also goes into
 * AllNameEntries, which drives repeat numbering, validation and whether Save can run. Saving
 * re-reads the slots for each fitted side and consumes ProgramNames in slot order, so both passes
 * depend on the same order; any connection status change cancels the dialog.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public class ManageProgramNamesViewModel : BaseViewModel
    {
        /// <summary>
        /// Joins the several names stored in one Bluetooth bridge slot's display name;
        /// CreateEntryCollection splits on it and SaveProductDisplayNames rejoins with it, so
        /// entries A and B are saved as "A;B".
        /// </summary>
        private const string ITEM_SEPARATOR = ";";

        /// <summary>
        /// Marks where the title prefix ends inside an entry name built as prefix + ": " +
        /// environment; CreateNameEntry cuts the default title before it.
        /// </summary>
        private const string INDEX_SEPARATOR = ":";

        /// <summary>
        /// Supplies the left and right active products, the binaural flag, the active side and the
        /// remote control name validation.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _Session;

        /// <summary>
        /// Reads program slots per side and receives the saved display names.
        /// </summary>
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;

        /// <summary>
        /// Subscribed to in Initialize and unsubscribed from in Dispose, so the two calls must stay
        /// paired.
        /// </summary>
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// Provides the previous session's product per side, which is compared with the active
        /// product to detect a switch to wireless.
        /// </summary>
        private readonly IFittingAPIHostHandler _HostHandler;

        #region Variables

        /// <summary>
        /// Holds every entry created for the lists, in creation order; repeat numbering, Validate,
        /// IsModified and IsError all search it.
        /// </summary>
        private List<NameEntryViewModel> _AllNameEntries;
        private ObservableCollection<NameEntryViewModel> _ProgramNames;
        private ObservableCollection<NameEntryViewModel> _BluetoothNames;
        private ObservableCollection<NameEntryViewModel> _PhoneNames;

        #endregion Variables

        #region Commands

        public ICommand SaveCommand { get; set; }

        #endregion Commands

        #region Properties

        /// <summary>
        /// Created lazily so these collections are never null; InitializeAsync and cancel clear
        /// them rather than replace them, keeping the same instances.
        /// </summary>
        private List<NameEntryViewModel> AllNameEntries => _AllNameEntries ?? (_AllNameEntries = new List<NameEntryViewModel>());

        public ObservableCollection<NameEntryViewModel> ProgramNames => _ProgramNames ?? (_ProgramNames = new ObservableCollection<NameEntryViewModel>());

        public ObservableCollection<NameEntryViewModel> BluetoothNames => _BluetoothNames ?? (_BluetoothNames = new ObservableCollection<NameEntryViewModel>());

        public ObservableCollection<NameEntryViewModel> PhoneNames => _PhoneNames ?? (_PhoneNames = new ObservableCollection<NameEntryViewModel>());

        public ICommand CancelCommand { get; private set; }
        
        /// <summary>
        /// Computed by GetHasNoPhoneNowAndStreamersPrograms on each InitializeAsync from the slots
        /// just read.
        /// </summary>
        public bool HasNoPhoneNowAndStreamersPrograms { get; private set; }

        #endregion Properties

        public ManageProgramNamesViewModel(IFittingAPISessionPropertiesHandler session, IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
            IFittingAPIProgramsHandler programsHandler, IFittingAPIHostHandler hostHandler,
            IEventAggregator eventAggregator)
            : base(stringService, cyvezoDialogService)
        {
            _Session = session;
            _ProgramsHandler = programsHandler;
            _HostHandler = hostHandler;
            _EventAggregator = eventAggregator;
            // Commands are built in the constructor, so CancelCommand already exists when
            // OnConnectionStatusChanged invokes it.
            CreateCommands();
        }

        public override void Initialize()
        {
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChanged);
            AddStrings(typeof(RunTimeStringIDs));
            RaisePropertyChanged("Strings");
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Clearing first lets InitializeAsync run again without doubling entries; stale
            // entries left in AllNameEntries would make every reloaded name count as a repeat.
            AllNameEntries.Clear();
            ProgramNames.Clear();
            BluetoothNames.Clear();
            PhoneNames.Clear();

            // Load the active product which can be either binaural or monaural
            IActiveProduct activeProduct = _Session.RightActiveProduct ?? _Session.LeftActiveProduct;
            List<DomainEnvironment> environments = activeProduct?.SupportedEnvironments;
            List<IUIProgramSlot> slots = new List<IUIProgramSlot>();
            // index walks programSlots alongside the loop; CreateEntryCollection reads the stored
            // name at this position rather than from the current slot, and advances it.
            int index = 0;

            // When switching from a non-wireless to a wireless product, transfer the names to the wireless product programs
            CheckTransferSettingsFromNonWirelessToWireless(environments, _Session.IsBinaural ? EarSide.Both : activeProduct.EarSide);
            _Session.ValidateRemoteControlDisplayNames(activeProduct);

            // Binaural fittings read only the right side's slots, so both ears are edited through
            // one set of lists; if no side matches, slots stays empty and so do all lists.
            if (_Session.IsBinaural || _Session.GetActiveProductSide() == EarSide.Right)
            {
                slots = await _ProgramsHandler.GetProgramSlots(EarSide.Right);
            }
            else if (_Session.GetActiveProductSide() == EarSide.Left)
            {
                slots = await _ProgramsHandler.GetProgramSlots(EarSide.Left);
            }

            HasNoPhoneNowAndStreamersPrograms = GetHasNoPhoneNowAndStreamersPrograms(slots);

            foreach (IUIProgramSlot slot in slots)
            {
                bool isPhoneNowEntry = false;
                
                // Get only actual programs and the fixed program slots programs. The removed programs have EnvironmentId == 0
                if (slot.EnvironmentId < 1)
                {
                    // A removed Bluetooth bridge slot is kept when the product store reports MFI
                    // support and becomes a fixed phone-now entry; unlike other removed slots,
                    // index is not advanced here.
                    if (slot.SlotType == UIProgramSlotType.BlueToothBridge && activeProduct.ProductStore.IsMFISupported)
                    {
                        isPhoneNowEntry = true;
                    }
                    else
                    {
                        // Keeps index aligned with the slot being skipped.
                        index++;
                        continue;
                    }
                }

                List<NameEntryViewModel> nameEntries = !isPhoneNowEntry ? CreateEntryCollection(slot, slots, environments, ref index, activeProduct.ProductStore.IsMFISupported) : new List<NameEntryViewModel>();

                // A slot whose name yields no entries, for example an empty stored name with an
                // empty remote control app name, adds nothing.
                if ((nameEntries?.Count ?? 0) == 0 && !isPhoneNowEntry)
                {
                    continue;
                }

                // Slot types other than these three still put their entries into AllNameEntries
                // but into none of the lists.
                switch (slot.SlotType)
                {
                    case UIProgramSlotType.Regular:
                        nameEntries.ForEach(e => ProgramNames.Add(e));
                        break;
                    case UIProgramSlotType.BlueToothBridge:
                        if (!isPhoneNowEntry)
                        {
                            nameEntries.ForEach(e => BluetoothNames.Add(e));
                        }
                        else
                        {
                            // The phone-now entry has a fixed title and name and is never added to
                            // AllNameEntries, so it takes no part in repeat checks or IsModified,
                            // yet it is saved as part of the bridge name because
                            // SaveProductDisplayNames joins all BluetoothNames.
                            var displayName = GetString(RunTimeStringIDs.IPHONE).StringValue;
                            NameEntryViewModel entryModel = new NameEntryViewModel(GetString(RunTimeStringIDs.BLUETOOTH_SMART_DEVICE).StringValue + ": ", displayName, ItemDisplayNameChanged, StringService);
                            BluetoothNames.Add(entryModel);
                        }

                        break;
                    case UIProgramSlotType.Phone:
                        nameEntries.ForEach(e => PhoneNames.Add(e));
                        break;
                }
            }
        }
        /// <summary>
        /// Runs per ear: EarSide.None does nothing and a binaural side recurses into Left then
        /// Right. A single side resets names only when its previous product reports IsWireless
        /// false and its active product is wireless; a missing previous product yields null rather
        /// than false, so no reset happens.
        /// </summary>
        private void CheckTransferSettingsFromNonWirelessToWireless(List<DomainEnvironment> environments, EarSide side = EarSide.Both)
        {
            if (side == EarSide.None)
            {
                return;
            }

            if (side.IsBinaural())
            {
                // The binaural product does not contain program names, hence
                // the method is called recursively with left and right.
                CheckTransferSettingsFromNonWirelessToWireless(environments, EarSide.Left);
                CheckTransferSettingsFromNonWirelessToWireless(environments, EarSide.Right);
                return;
            }

            IExistingSessionInformation existingSessionInformation = side == EarSide.Left ? _HostHandler.LeftSessionInformation : _HostHandler.RightSessionInformation;
            IActiveProduct wirelessProduct = side == EarSide.Left ? _Session.LeftActiveProduct : _Session.RightActiveProduct;

            // Check if we switched from a non-wireless to a wireless product 
            if (existingSessionInformation?.Product?.IsWireless == false && wirelessProduct != null && wirelessProduct.IsWireless)
            {
                UpdateProgramDisplayNames(wirelessProduct.AllPrograms, environments);
            }
        }

        /// <summary>
        /// Sets each program's DisplayName to its environment's name, or to an empty string when no
        /// environment matches its EnvironmentId; names that already match are not reassigned.
        /// </summary>
        private void UpdateProgramDisplayNames(List<IProgram> allPrograms, List<DomainEnvironment> environments)
        {
            foreach (var program in allPrograms)
            {
                string environmentName = environments.Find(e => e.EnvironmentID == program.EnvironmentId)?.EnvironmentName.StringValue ?? string.Empty;

                if (program.DisplayName.CompareTo(environmentName) != 0)
                {
                    program.DisplayName = environmentName;
                }
            }
        }
        
        /// <summary>
        /// Returns true when neither side's product store reports mix-in streaming as unsupported,
        /// a missing product or store counting as supported. If either side reports it unsupported,
        /// the result is true only when the slots hold both a removed Phone slot and a removed
        /// StreamingAccessory slot (EnvironmentId below 1).
        /// </summary>
        private bool GetHasNoPhoneNowAndStreamersPrograms(List<IUIProgramSlot> programSlots)
        {
            if (!(_Session.RightActiveProduct?.ProductStore?.IsMixInStreamingSupported ?? true) || !(_Session.LeftActiveProduct?.ProductStore?.IsMixInStreamingSupported ?? true))
            {
                return programSlots?.FirstOrDefault(s => s.SlotType == UIProgramSlotType.Phone && s.EnvironmentId < 1) != null && programSlots?.FirstOrDefault(s => s.SlotType == UIProgramSlotType.StreamingAccessory && s.EnvironmentId < 1) != null;
            }

            return true;
        }

        public override void Dispose()
        {
            base.Dispose();
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChanged);
        }

        /// <summary>
        /// A status change on any side closes the dialog through the cancel path, discarding
        /// unsaved edits.
        /// </summary>
        private void OnConnectionStatusChanged(EarSide obj)
        {
            CancelCommand?.Execute(null);
        }

        /// <summary>
        /// Passed to every entry as its change callback; re-validates each entry in all three lists
        /// against the full AllNameEntries set.
        /// </summary>
        private void ItemDisplayNameChanged()
        {
            UpdateAllNamesInList(ProgramNames);
            UpdateAllNamesInList(BluetoothNames);
            UpdateAllNamesInList(PhoneNames);
        }

        /// <summary>
        /// Builds the entries for one slot from the stored name of the slot at index, falling back
        /// to the environment's RemoteControlAppName. Regular and Phone names become one entry; a
        /// bridge name is split on ';', so "A;B" gives row 0 "A" and row 1 "B". Afterwards index
        /// moves on by one only if the slot at index has the same EnvironmentId as the current
        /// slot.
        /// </summary>
        private List<NameEntryViewModel> CreateEntryCollection(IUIProgramSlot slot, List<IUIProgramSlot> programSlots, List<DomainEnvironment> environments, ref int index, bool isMFI)
        {
            // Copy of index for the lambda below, since a ref parameter cannot be captured.
            int localIndex = index;

            // Without a stored display name, fall back to the remote control app name of the environment
            string productDisplayName = programSlots[index].ProgramDisplayName;

            if (string.IsNullOrEmpty(productDisplayName))
            {
                productDisplayName = environments.Find(e => e.EnvironmentID == programSlots[localIndex].EnvironmentId).RemoteControlAppName;
            }

            // A name already used, ignoring case, gets the earlier entry's current Index appended
            // and that Index incremented; entries start at Index 1, so a second "Quiet" becomes
            // "Quiet(1)" and a third "Quiet(2)".
            var displayName = AllNameEntries.FirstOrDefault(i => i.DisplayName.Equals(productDisplayName, StringComparison.OrdinalIgnoreCase));

            if (displayName != null)
            {
                productDisplayName = string.Format("{0}({1})", displayName.DisplayName, displayName.Index++);
            }

            List<NameEntryViewModel> nameEntries = new List<NameEntryViewModel>();
            // -1 keeps Regular and Phone names whole even if they contain ';'.
            int separator = slot.SlotType == UIProgramSlotType.Regular || slot.SlotType == UIProgramSlotType.Phone ? -1 : productDisplayName.IndexOf(ITEM_SEPARATOR);
            // Without MFI support, a bridge name with no ';' starts at row 1, so its single entry
            // takes the PHONE_CLIP title and is enabled; otherwise the first part is row 0 with
            // the BLUETOOTH_SMART_DEVICE title.
            int row = (!isMFI && separator < 0 && slot.SlotType == UIProgramSlotType.BlueToothBridge) ? 1 : 0;

            // Each AddEntry call consumes one part and shortens productDisplayName, ending the
            // loop once it is empty.
            while (productDisplayName.Length > 0)
            {
                AddEntry(slot, environments, ref productDisplayName, nameEntries, ref separator, row);
                row++;
            }

            index = programSlots[index].EnvironmentId != slot.EnvironmentId ? index : index + 1;
            return nameEntries;
        }

        /// <summary>
        /// Takes the text before separator as one entry, or the whole remainder when separator is
        /// not positive, then cuts that part and its ';' off and finds the next separator. A ';' at
        /// position 0 is not a split, so that remainder, ';' included, becomes one entry.
        /// </summary>
        private void AddEntry(IUIProgramSlot slot, List<DomainEnvironment> environments, ref string productDisplayName, List<NameEntryViewModel> nameEntries, ref int separator, int accessoryIndex)
        {
            string displayName = separator > 0 ? productDisplayName.Substring(0, separator) : productDisplayName;

            // Regular slots are titled by ProgramIndex - 1, so ProgramIndex 1 maps to P1, other
            // slots by the row; a slot with no environment shows the NONE string, and only bridge
            // entries pass isEnabled as false.
            NameEntryViewModel entryModel = CreateNameEntry(slot.SlotType != UIProgramSlotType.Regular, slot.SlotType,
                    slot.SlotType == UIProgramSlotType.Regular ? slot.ProgramIndex - 1 : accessoryIndex,
                    slot.EnvironmentId > 0 ? environments.Find(e => e.EnvironmentID == slot.EnvironmentId)?.EnvironmentName.ToString() : GetString(RunTimeStringIDs.NONE).StringValue,
                    displayName, slot.SlotType != UIProgramSlotType.BlueToothBridge);

            nameEntries.Add(entryModel);
            // Added to AllNameEntries at once so later parts of the same name are checked for
            // repeats against this one.
            AllNameEntries.Add(entryModel);

            if (separator > 0)
            {
                productDisplayName = productDisplayName.Substring((separator + 1));
                separator = productDisplayName.IndexOf(ITEM_SEPARATOR);
            }
            else
            {
                productDisplayName = string.Empty;
            }
        }

        private NameEntryViewModel CreateNameEntry(bool isAutoProgram, UIProgramSlotType autoProgramType, int autoProgramIndex, string environment, string displayName, bool isEnabled)
        {
            var none = GetString(RunTimeStringIDs.NONE).StringValue;
            string entryName;

            if (isAutoProgram)
            {
                var prefix = GetAccessoryTitlePrefix(autoProgramType, autoProgramIndex);
                // Only bridge slots have a prefix, which gives a title ending in ": "; other
                // non-regular slots such as Phone take the environment name as title, or NONE when
                // that is null.
                entryName = prefix != null ? prefix + ": " + string.Empty : environment ?? none;
            }
            else
            {
                // The regular title is the program prefix, ": " and the environment, which is the
                // form the default-title step below parses.
                entryName = GetProgramTitlePrefix(autoProgramIndex) + ": " + environment;
            }

            // Two program names may not be the same, so a repeated name gets (2), (3) and so on appended.

            var displayNameObject = AllNameEntries.FirstOrDefault(i => i.DisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase));

            if (displayNameObject != null)
            {
                // Same numbering as in CreateEntryCollection, applied here to each single part, so
                // a split bridge part can be numbered too.
                displayName = string.Format("{0}({1})", displayNameObject.DisplayName, displayNameObject.Index++);
            }

            NameEntryViewModel nameEntryModel = new NameEntryViewModel(entryName, displayName, ItemDisplayNameChanged, StringService);
            // Reduces to isEnabled || autoProgramIndex > 0: Regular and Phone entries are enabled,
            // bridge entries only from row 1 on.
            nameEntryModel.IsEnabled = isEnabled || (!isEnabled && autoProgramIndex > 0);
            // Each new entry starts its repeat counter at 1, so the next repeat of its name takes
            // (1).
            nameEntryModel.Index = 1;

            // Initialize program name like "Auto Program 3", "Program 2" etc.
            if (string.IsNullOrWhiteSpace(nameEntryModel.DisplayName) && !string.IsNullOrEmpty(entryName))
            {
                string defaultTitle = null;
                // A title containing the NONE string gets no default name; otherwise the text
                // before the first ':' becomes it, so a title "T: Env" gives "T", while a title
                // starting with ':' gives none.
                int index = entryName.IndexOf(none);

                // Classic program (e.g. Program 1: Noise cancelation 1) has no `none` title in it, need to locate the title
                if (index < 0)
                {
                    index = entryName.IndexOf(INDEX_SEPARATOR);

                    if (index > 0)
                    {
                        defaultTitle = entryName.Substring(0, index);
                    }
                }

                if (defaultTitle != null)
                {
                    nameEntryModel.InitializeDisplayName(defaultTitle);
                }
            }

            return nameEntryModel;
        }

        private void CreateCommands()
        {
            // Save stays disabled until some entry is modified and none reports an error.
            SaveCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand(() => OnSaveCommandExecuted().Await(), CanExecuteSave));
            CancelCommand = new DelegateCommand(() => OnCancelCommandExecuted().Await());
        }

        private void UpdateAllNamesInList(ObservableCollection<NameEntryViewModel> list)
        {
            // ToList supplies List.ForEach; each entry validates against all entries, not only
            // those in its own list.
            list?.ToList().ForEach(e => e.Validate(AllNameEntries));
        }

        /// <summary>
        /// Maps a zero-based program position to its title: 0, 1 and 2 give P1, P2 and P3, and any
        /// other value, negative ones included, gives P4.
        /// </summary>
        private ObjectName GetProgramTitlePrefix(int index)
        {
            switch (index)
            {
                case 1:
                    return GetString(RunTimeStringIDs.P2);
                case 2:
                    return GetString(RunTimeStringIDs.P3);
                case 0:
                    return GetString(RunTimeStringIDs.P1);
                default:
                    return GetString(RunTimeStringIDs.P4);
            }
        }

        /// <summary>
        /// Only Bluetooth bridge slots get a title, row 0 the BLUETOOTH_SMART_DEVICE string and any
        /// other row PHONE_CLIP; every other slot type returns null, which makes CreateNameEntry
        /// fall back to the environment.
        /// </summary>
        private ObjectName GetAccessoryTitlePrefix(UIProgramSlotType slotType, int index)
        {
            ObjectName prefix = null;
            switch (slotType)
            {
                case UIProgramSlotType.BlueToothBridge:
                    prefix = GetString(index == 0 ? RunTimeStringIDs.BLUETOOTH_SMART_DEVICE : RunTimeStringIDs.PHONE_CLIP);
                    break;
            }

            return prefix;
        }

        /// <summary>
        /// Both checks look only at AllNameEntries, so the phone-now entry affects neither.
        /// </summary>
        private bool IsModified()
        {
            return AllNameEntries.Any(e => e.IsModified);
        }

        private bool IsError()
        {
            return AllNameEntries.Any(e => e.IsError);
        }

        private bool CanExecuteSave()
        {
            return IsModified() && !IsError();
        }

        /// <summary>
        /// Each side's slots are read again rather than reused from InitializeAsync; in a binaural
        /// fitting the same lists are written to both the left and the right product, then the
        /// dialog closes.
        /// </summary>
        private async Task OnSaveCommandExecuted()
        {
            // Save all the program setting in Display Names

            // Binaural
            if (_Session.IsBinaural)
            {
                // Left
                IActiveProduct left = _Session.LeftActiveProduct;
                var leftSlots = await _ProgramsHandler.GetProgramSlots(EarSide.Left);
                SaveProductDisplayNames(left, leftSlots, EarSide.Left);

                // Right
                IActiveProduct right = _Session.RightActiveProduct;
                var rightSlots = await _ProgramsHandler.GetProgramSlots(EarSide.Right);
                SaveProductDisplayNames(right, rightSlots, EarSide.Right);
            }
            else if (_Session.GetActiveProductSide() == EarSide.Right)
            {
                // Right
                IActiveProduct right = _Session.RightActiveProduct;
                var rightSlots = await _ProgramsHandler.GetProgramSlots(EarSide.Right);
                SaveProductDisplayNames(right, rightSlots, EarSide.Right);
            }
            else if (_Session.GetActiveProductSide() == EarSide.Left)
            {
                IActiveProduct left = _Session.LeftActiveProduct;
                var leftSlots = await _ProgramsHandler.GetProgramSlots(EarSide.Left);
                SaveProductDisplayNames(left, leftSlots, EarSide.Left);
            }

            await RaiseRequestClose(null);
        }

        /// <summary>
        /// Walks the slots in order and writes names by slot type, skipping null slots and slots
        /// whose EnvironmentId matches no program of the product. Regular slots take ProgramNames
        /// entries one after another, so this walk must meet them in the order InitializeAsync
        /// created them. The product's remote control names are validated at the end.
        /// </summary>
        private void SaveProductDisplayNames(IActiveProduct product, List<IUIProgramSlot> programSlots, EarSide side)
        {
            var index = 0;
            var displayName = string.Empty;
            var displayNamePart = string.Empty;
            NameEntryViewModel nameEntry = null;

            // Save all the program setting in Display Names
            if (programSlots != null)
            {
                foreach (IUIProgramSlot slot in programSlots)
                {
                    if (slot == null || product.AllPrograms.Find(p => p.EnvironmentId == slot.EnvironmentId) == null)
                    {
                        continue;
                    }

                    switch (slot.SlotType)
                    {
                        case UIProgramSlotType.Regular:
                            nameEntry = ProgramNames[index];
                            displayName = ValidateProgramNameForTrailingWhiteSpace(nameEntry);
                            _ProgramsHandler.SetProgramDisplayName(side, slot.ProgramIndex, displayName);
                            index++;
                            break;
                        case UIProgramSlotType.BlueToothBridge:
                            displayName = string.Empty;
                            for (int i = 0; i < BluetoothNames.Count; i++)
                            {
                                nameEntry = BluetoothNames[i];
                                displayNamePart = ValidateProgramNameForTrailingWhiteSpace(nameEntry);
                                // All BluetoothNames are joined into the one bridge slot name, the
                                // phone-now entry included when present.
                                displayName += String.Format("{0}{1}", displayNamePart, ITEM_SEPARATOR);
                            }

                            // Removes every trailing ';', so "A;B;" becomes "A;B" and empty final
                            // parts go too, as "A;;" becomes "A".
                            displayName = displayName.TrimEnd(ITEM_SEPARATOR.ToArray());
                            _ProgramsHandler.SetProgramDisplayName(side, slot.ProgramIndex, displayName);
                            break;
                        case UIProgramSlotType.Phone:
                            // A Phone slot's name is never split, so the first phone entry carries
                            // it.
                            nameEntry = PhoneNames[0];
                            displayNamePart = ValidateProgramNameForTrailingWhiteSpace(nameEntry);
                            _ProgramsHandler.SetProgramDisplayName(side, slot.ProgramIndex, displayNamePart);
                            break;
                    }
                }
            }

            _Session.ValidateRemoteControlDisplayNames(product);
        }
        /// <summary>
        /// Returns an empty string for a missing entry or name and removes only trailing
        /// whitespace; leading spaces are kept.
        /// </summary>
        private string ValidateProgramNameForTrailingWhiteSpace(NameEntryViewModel programName)
        {
            var displayName = programName?.DisplayName ?? string.Empty;

            if (!string.IsNullOrEmpty(displayName) && char.IsWhiteSpace(displayName[displayName.Length - 1]))
            {
                // DisplayName "xyz " becomes "xyz"
                displayName = displayName.TrimEnd();
            }

            return displayName;
        }

        /// <summary>
        /// Discards all entries and closes without writing anything to the products.
        /// </summary>
        private Task OnCancelCommandExecuted()
        {
            AllNameEntries.Clear();
            ProgramNames.Clear();
            BluetoothNames.Clear();
            PhoneNames.Clear();
            return RaiseRequestClose(null);
        }
        /// <summary>
        /// String keys looked up through GetString and handed to AddStrings in Initialize.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string NONE = "232";

            public const string P1 = "1813";

            public const string P2 = "1818";

            public const string P3 = "1820";

            public const string P4 = "1821";

            public const string CANCEL = "2190";

            public const string SAVE = "2184";

            public const string BLUETOOTH_BRIDGE = "3859";

            public const string PHONE_CLIP = "7001";

            public const string BLUETOOTH_SMART_DEVICE = "8237";

            public const string PROGRAM_1_TO_4 = "8338";

            public const string BLUETOOTH_DEVICE = "8340";

            public const string IPHONE = "8341";

            public const string PROGRAM_MINIUM_LENGTH = "8342";

            public const string PROGRAM_MAXIMUM_LENGTH = "9614";

            public const string PROGRAMS_OVER_10_CHARS = "8343";

            public const string PROGRAM_NAME_CANNOT_REPEAT = "8344";

            public const string AUTO_PHONE = "3446";

            public const string PHONE_NOW = "8351";

            public const string STREAMERS_NOT_AVAILABLE = "10990";

            public const string PHONE_NOW_NOT_AVAILABLE = "10991";
        }
    }
}
