/*
 * Builds a popup view model that lets the user rename the remote-control programs of the session's
 * active hearing product and write those names back to its program slots. The constructor creates
 * commands, then fills four lists of name entries: regular programs, streamers, Bluetooth and
 * phone. It uses sample data in design mode and the product's slots at run time, and keeps cloned
 * snapshots of the loaded lists. Each name edit runs ExecuteDisplayNameChanged, which joins every
 * current name into one semicolon-separated string and copies it onto every entry. Save is enabled
 * only when some list differs from its snapshot and no entry has a blocking validation error.
 * Saving rebuilds each slot's display name from the lists and closes the popup with OK.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using Cyvezo.Fuse.UI.Popups.Models.DisplayName;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using static CyveZo.Fuse3.Shared.Common.ListExtentions;
using System.Windows;
using CyveZo.Fuse.UI.GainGrid.Common;
using Cyvezo.Fuse.UI.Popups.Common;

namespace Cyvezo.Fuse.UI.Popups.ViewModels
{
    /// <summary>
    /// Popup view model for program names; string lookup, closing and design-mode detection come
    /// from PopupBaseViewModel.
    /// </summary>
    public class ManageProgramNamesViewModel : PopupBaseViewModel
    {
        #region Static Members

        #region Run Time Cached Strings IDs
        /// <summary>
        /// String IDs registered with AddStrings at run time and removed again in Dispose. Several
        /// of these IDs are also written as literals in GetProgramTitlePrefix,
        /// GetAccessoryTitlePrefix and CreateDisplayNameFromAccessoryType, so a change here must be
        /// matched there.
        /// </summary>
        internal class RunTimeStringIDs
        {
            public const string WindowTitle = "8334";
            public const string Program1RemoteTitle = "8335";
            public const string Program12RemoteTitle = "8336";
            public const string Program13RemoteTitle = "8337";
            public const string Program14RemoteTitle = "8338";
            public const string StreamingPhoneTitle = "8339";
            public const string P1 = "1813";
            public const string P2 = "1818";
            public const string P3 = "1820";
            public const string P4 = "1821";
            public const string PhoneNow = "8351";
            public const string Streamer1 = "8348";
            public const string Streamer2 = "8349";
            public const string Streamer3 = "8350";
            public const string PhoneClip = "7001";
            public const string BluetoothDevice = "8340";
            public const string BluetoothSmartDevice = "8237";
            public const string IPhone = "8341";
            public const string Save = "2184";
            public const string Cancel = "2190";
            public const string None = "232";
            public const string MinimumErrorText = "8342";
            public const string MaximumErrorText = "8343";
            public const string DuplicateErrorText = "8344";
        }
        #endregion

        #region Design Time Cached Strings IDs
        /// <summary>
        /// Design-mode pairs of key and fixed ObjectName (id -1); InitializeDesignFields uses Item2
        /// directly instead of a lookup.
        /// </summary>
        internal class DesignTimeStringIDs
        {
            public static readonly Tuple<String, ObjectName>
            WindowTitle = new Tuple<String, ObjectName>("WindowTitle", new ObjectName(-1, "Manage Program Names - Remote Control Programs")),
            Program1RemoteTitle = new Tuple<String, ObjectName>("Program1Remote", new ObjectName(-1, "Program 1: Remote Control Program Names")),
            Program12RemoteTitle = new Tuple<String, ObjectName>("Program12Remote", new ObjectName(-1, "Program 1-2: Remote Control Program Names")),
            Program13RemoteTitle = new Tuple<String, ObjectName>("Program13Remote", new ObjectName(-1, "Program 1-3: Remote Control Program Names")),
            Program14RemoteTitle = new Tuple<String, ObjectName>("Program14Remote", new ObjectName(-1, "Program 1-4: Remote Control Program Names")),
            StreamingPhoneTitle = new Tuple<String, ObjectName>("StreamingPhoneTitle", new ObjectName(-1, "Streaming & Phone: Remote Control Program Names")),
            P1 = new Tuple<String, ObjectName>("P1", new ObjectName(-1, "P1")),
            P2 = new Tuple<String, ObjectName>("P2", new ObjectName(-1, "P2")),
            P3 = new Tuple<String, ObjectName>("P3", new ObjectName(-1, "P3")),
            P4 = new Tuple<String, ObjectName>("P4", new ObjectName(-1, "P4")),
            PhoneNow = new Tuple<String, ObjectName>("PhoneNow", new ObjectName(-1, "Phone Now")),
            Streamer1 = new Tuple<String, ObjectName>("Streamer1", new ObjectName(-1, "Streamer 1")),
            Streamer2 = new Tuple<String, ObjectName>("Streamer2", new ObjectName(-1, "Streamer 2")),
            Streamer3 = new Tuple<String, ObjectName>("Streamer3", new ObjectName(-1, "Streamer 3")),
            PhoneClip = new Tuple<String, ObjectName>("PhoneClip", new ObjectName(-1, "Phone Clip")),
            BluetoothDevice = new Tuple<String, ObjectName>("BluetoothDevice", new ObjectName(-1, "Bluetooth Device")),
            BluetoothSmartDevice = new Tuple<String, ObjectName>("BluetoothSmartDevice", new ObjectName(-1, "Bluetooth Smart Device")),
            IPhone = new Tuple<String, ObjectName>("IPhone", new ObjectName(-1, "iPhone")),
            Save = new Tuple<String, ObjectName>("Save", new ObjectName(-1, "Save")),
            Cancel = new Tuple<String, ObjectName>("Cancel", new ObjectName(-1, "Cancel")),
            None = new Tuple<String, ObjectName>("None", new ObjectName(-1, "None")),
            MinimumErrorText = new Tuple<String, ObjectName>("MinimumErrorText", new ObjectName(-1, "Program name does not meet minimum length")),
            MaximumErrorText = new Tuple<String, ObjectName>("MaximumErrorText", new ObjectName(-1, "Program names over 10 characters may be truncated")),
            DuplicateErrorText = new Tuple<String, ObjectName>("DuplicateErrorText", new ObjectName(-1, "Program names cannot be repeated"));
        }
        #endregion

        #region DependencyProperties
        /// <summary>
        /// Dependency property that backs WindowTitle; the other bindable properties notify through
        /// PropertyChanged instead.
        /// </summary>
        public static readonly DependencyProperty WindowTitleProperty =
                DependencyProperty.Register("WindowTitle", typeof(ObjectName), typeof(ManageProgramNamesViewModel));
        #endregion

        #endregion

        #region Inherited Members

        /// <summary>
        /// Raised by the INotify helper in every list, command and ProgramTitle setter below.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #region Properties
        public ObjectName WindowTitle
        {
            get { return  (ObjectName)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }
        #endregion

        #region Commands
        #endregion

        #region Methods

        #region Constructor

        /// <summary>
        /// Chains with a null session, string service and close command; only the design-mode
        /// branch avoids touching _Session.
        /// </summary>
        public ManageProgramNamesViewModel(): this(null, null, null)
        {
        }

        public ManageProgramNamesViewModel(ISession session, IStringServiceManager stringService, DelegateCommand closeCommand) : base(stringService, closeCommand)
        {
            // The command must exist before either initializer runs, because every NameEntry
            // created there receives it.
            _Session = session;
            _DisplayNameChangedCommand = new DelegateCommand<DisplayNameChangedValues>((c) => ExecuteDisplayNameChanged(c));

            // SaveCommand evaluates CanSave, which reads the lists and snapshots filled below.
            InitializeCommands();

            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }

            // _IsInitialized is set only now, so ExecuteDisplayNameChanged ignores calls made
            // while the lists are being filled. The explicit call then clears the AllNameEntries
            // built during loading and rebuilds it from the final lists.
            _IsInitialized = true;
            ExecuteDisplayNameChanged(null);
        }
        #endregion

        #region Private Methods

        #region Initialization
        /// <summary>
        /// Fills the four lists from one product's slots, in AllSlots order, then removes empty
        /// lists, snapshots them and picks the program header.
        /// </summary>
        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));

            WindowTitle = GetString(RunTimeStringIDs.WindowTitle);

            // Runs before the slots are read below, so the entries reflect the session state after
            // this step.
            ValidateProgramNames();

            // A binaural product is preferred, then the right-side product, then the left-side one.
            ActiveProduct product = _Session.GetActiveProduct(EarSide.BOTH_EARS);

            if (product == null)
            {
                product = _Session.GetActiveProduct(EarSide.RIGHT_EAR) ?? _Session.GetActiveProduct(EarSide.LEFT_EAR);
            }

            ProgramNames = new ObservableCollection<NameEntry>();
            StreamerNames = new ObservableCollection<NameEntry>();
            BluetoothNames = new ObservableCollection<NameEntry>();
            PhoneNames = new ObservableCollection<NameEntry>();

            // Non-auto slots go to ProgramNames. Active SAS or BTP auto slots are split into one
            // entry per accessory. Every other auto slot, including inactive SAS or BTP ones,
            // becomes a single PhoneNames entry.
            foreach (ProgramSlot slot in product.AllSlots)
            {
                if(slot.IsAutoProgram)
                {
                    bool isStreamingSlot = slot.AutoProgramType.Equals("SAS"), isMFIBluetoothStreamingSlot = slot.AutoProgramType.Equals("BTP");
                    if ((isStreamingSlot || isMFIBluetoothStreamingSlot) && slot.IsActive)
                    {
                        // A multi-accessory slot stores its names as one semicolon-separated
                        // string, so "A;B;C" yields three candidate names.
                        string[] displayNames = slot.Program.DisplayName.Split(';');
                        int entriesCount = displayNames.Length;

                        if(isMFIBluetoothStreamingSlot)
                        {
                            // BTP names are kept in reverse order, and
                            // CreateDisplayNameFromAccessoryType prepends them on save. Stored
                            // "X;Y" loads as [Y, X] and is saved back as "X;Y".
                            displayNames = displayNames.Reverse().ToArray();
                            entriesCount = _Session.Accessories.Where((accessory) => accessory.Type == FuseAccessoryType.BTB).Count();
                           if (product.IsMFISupported)
                            {
                                entriesCount += 1; //iPhone
                            }
                        }
                        else
                        {
                            entriesCount = _Session.Accessories.Where((accessory) => accessory.Type == FuseAccessoryType.BLE || accessory.Type == FuseAccessoryType.SAS).Count();
                        }

                        for (int i = 0; i < entriesCount; i++)
                        {
                            // The iPhone entry is only index 1, and only when the stored BTP
                            // string split into exactly two names.
                            bool isIPhone = isMFIBluetoothStreamingSlot && product.IsMFISupported && i == 1 && displayNames.Length == 2;
                            // The index picks the accessory prefix: SAS 0, 1 and 2 or more map to
                            // the three streamer IDs; BTP 0 maps to the phone-clip ID and any
                            // later index to the Bluetooth-smart ID.
                            NameEntry entry = CreateNameEntry(slot, (product.IsMFISupported || product.IsBLEDevice), i);

                            // Replaces whatever CreateNameEntry put in DisplayName, which was the
                            // whole joined string or a prefix fallback, with this entry's own
                            // part.
                            entry.DisplayName = i < displayNames.Length ? displayNames[i] : string.Empty;
                            entry.IsReadOnly = isIPhone && product.IsMFISupported;
                            // All streamer entries are shown; a BTP list shows only its first
                            // entry and the iPhone entry.
                            entry.IsVisible = isStreamingSlot || isIPhone || i == 0;

                            if (isStreamingSlot)
                            {
                                StreamerNames.Add(entry);
                            }
                            else if(isMFIBluetoothStreamingSlot)
                            {
                                BluetoothNames.Add(entry);
                            }

                            // Appends to AllNameEntries; the constructor later rebuilds this
                            // string from scratch.
                            CacheAllNames(entry.DisplayName);
                        }
                    }
                    else
                    {
                        NameEntry entry = CreateNameEntry(slot, (product.IsMFISupported || product.IsBLEDevice));

                        PhoneNames.Add(entry);
                        CacheAllNames(entry.DisplayName);
                    }
                }
                else
                {
                    // The current count numbers regular programs 0, 1, 2, 3 in slot order.
                    // GetProgramTitlePrefix gives every index from 3 upward the same prefix.
                    NameEntry entry = CreateNameEntry(slot, (product.IsMFISupported || product.IsBLEDevice), ProgramNames.Count);

                    ProgramNames.Add(entry);
                    CacheAllNames(entry.DisplayName);
                }
            }

            // Runs before CacheNames so an empty list and its snapshot are both null, which
            // AreListEquals treats as equal because CanSave passes true.
            NullOutEmptyLists();
            CacheNames();
            SetRunTimeProgramTitle();
       }

        /// <summary>
        /// Snapshots are clones, so edits to the live entries leave them unchanged; CanSave then
        /// compares live against snapshot with NameEntry.Equals.
        /// </summary>
        private void CacheNames()
        {
            _CachedProgramNames = ProgramNames != null ? new ReadOnlyCollection<NameEntry>(CreateClonedList(ProgramNames)) : null;
            _CachedStreamerNames = StreamerNames != null ? new ReadOnlyCollection<NameEntry>(CreateClonedList(StreamerNames)) : null;
            _CachedBluetoothNames = BluetoothNames != null ? new ReadOnlyCollection<NameEntry>(CreateClonedList(BluetoothNames)) : null;
            _CachedPhoneNames = PhoneNames != null ? new ReadOnlyCollection<NameEntry>(CreateClonedList(PhoneNames)) : null;
        }

        /// <summary>
        /// Runs RCProgramNamesValidation only when the left or right active product supports MFi or
        /// is a BLE device.
        /// </summary>
        private void ValidateProgramNames()
        {
            if((_Session.ActiveProductLeft != null && (_Session.ActiveProductLeft.IsMFISupported || _Session.ActiveProductLeft.IsBLEDevice)) ||
                _Session.ActiveProductRight != null && (_Session.ActiveProductRight.IsMFISupported || _Session.ActiveProductRight.IsBLEDevice))
            {
                RCProgramNamesValidation validation = new RCProgramNamesValidation(_Session);

                validation.ValidateProgramNames();
            }
        }

        /// <summary>
        /// Sample data for the designer. Null items stand in for empty rows and are skipped by the
        /// helpers that count, join or update entries.
        /// </summary>
        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));

            WindowTitle = DesignTimeStringIDs.WindowTitle.Item2;

            //Program Names
            ProgramNames = new ObservableCollection<NameEntry>();

            NameEntry entry = new NameEntry(DesignTimeStringIDs.P1.Item2, _DisplayNameChangedCommand, true) { DisplayName = "All Around" };
            ProgramNames.Add(entry);

            entry = new NameEntry(DesignTimeStringIDs.P2.Item2, _DisplayNameChangedCommand, true) { DisplayName = "Resturant" };
            ProgramNames.Add(entry);

            entry = new NameEntry(DesignTimeStringIDs.P3.Item2, _DisplayNameChangedCommand, true) { DisplayName = "Phone" };
            ProgramNames.Add(entry);

            ProgramNames.Add(null); //Add empty item


            //Streamer Program Names
            StreamerNames = new ObservableCollection<NameEntry>();
            StreamerNames.Add(null);

            entry = new NameEntry(DesignTimeStringIDs.Streamer1.Item2, _DisplayNameChangedCommand, true) { DisplayName = "MiniMic/TV A" };
            StreamerNames.Add(entry);

            entry = new NameEntry(DesignTimeStringIDs.Streamer2.Item2, _DisplayNameChangedCommand, true) { DisplayName = "MiniMic/TV B" };
            StreamerNames.Add(entry);

            entry = new NameEntry(DesignTimeStringIDs.Streamer3.Item2, _DisplayNameChangedCommand, true) { DisplayName = "MiniMic/TV C" };
            StreamerNames.Add(entry);

            entry = new NameEntry(DesignTimeStringIDs.PhoneClip.Item2, _DisplayNameChangedCommand, true) { DisplayName = "Phone Clip" };
            StreamerNames.Add(entry);


            //Bluetooth Program Names
            BluetoothNames = new ObservableCollection<NameEntry>();

            //PhoneNow Program Names
            PhoneNames = new ObservableCollection<NameEntry>();


            // Unlike CacheNames, these snapshots hold the same entry objects, not clones.
            _CachedProgramNames = new ReadOnlyCollection<NameEntry>(ProgramNames.ToList());
            _CachedStreamerNames = new ReadOnlyCollection<NameEntry>(StreamerNames.ToList());
            _CachedBluetoothNames = new ReadOnlyCollection<NameEntry>(BluetoothNames.ToList());
            _CachedPhoneNames = new ReadOnlyCollection<NameEntry>(PhoneNames.ToList());

            // Three non-null program entries here select the Program 1-3 header.
            SetDesignTimeProgramTitle();
        }

        private void InitializeCommands()
        {
            // Save is enabled only while CanSave returns true.
            SaveCommand = new DelegateCommand((c) => ExecuteSave(), (c) => CanSave());
            CancelCommand = new DelegateCommand((c) => ExecuteCancel());
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Rebuilds AllNameEntries from all four lists and copies it onto every entry.
        /// _IsInValidationError makes calls that arrive while it is running return at once, and
        /// _IsInitialized makes calls during construction do nothing.
        /// </summary>
        private void ExecuteDisplayNameChanged(DisplayNameChangedValues values)
        {
            if (!_IsInValidationError && _IsInitialized)
            {
                _IsInValidationError = true;

                // Example: ProgramNames ["A","B"], StreamerNames null and PhoneNames ["C"] give
                // "A;B;C".
                AllNameEntries = string.Empty;

                CacheAllNames(ProgramNames);
                CacheAllNames(StreamerNames);
                CacheAllNames(BluetoothNames);
                CacheAllNames(PhoneNames);

                UpdateAllNamesInLists();

                _IsInValidationError = false;
            }
        }
        #endregion

        #region Command Handlers
        /// <summary>
        /// True when at least one list differs from its snapshot and no entry has an error other
        /// than None or Maximum. A Maximum error therefore does not block saving.
        /// </summary>
        private bool CanSave()
        {
            return (!AreListEquals(ProgramNames, _CachedProgramNames, true) || !AreListEquals(StreamerNames, _CachedStreamerNames, true) || !AreListEquals(BluetoothNames, _CachedBluetoothNames, true) || !AreListEquals(PhoneNames, _CachedPhoneNames, true)) &&
                   !AreAnyValidationErrorsInLists();
        }

        private void ExecuteSave()
        {
            // Both products are written (the left one when there is no right one, as loaded), and
            // a null product is skipped inside. ProgramNames is reused for each.
            SaveProductDisplayNames(_Session.GetActiveProduct(EarSide.BOTH_EARS));
            SaveProductDisplayNames(_Session.GetActiveProduct(EarSide.RIGHT_EAR) ?? _Session.GetActiveProduct(EarSide.LEFT_EAR));

            // The dialog result is OK only after both writes have finished.
            CloseWindow(PopUpDialogResults.OK);
        }

        private void ExecuteCancel()
        {
            CloseWindow(PopUpDialogResults.Cancel);
        }
        #endregion

        /// <summary>
        /// Walks the slots in AllSlots order. A slot without a Program is skipped and does not
        /// advance index; every other non-auto slot takes the next ProgramNames entry; auto slots
        /// are rebuilt from their type.
        /// </summary>
        private void SaveProductDisplayNames(ActiveProduct product)
        {
            if (product != null)
            {
                int index = 0;

                foreach (ProgramSlot slot in product.AllSlots)
                {
                    if (slot.Program != null)
                    {
                        if (slot.IsAutoProgram)
                        {
                            // The name depends only on AutoProgramType. Types other than SAS, BTP
                            // and Magnet get an empty string.
                            slot.Program.DisplayName = CreateDisplayNameFromAccessoryType(slot.AutoProgramType);
                        }
                        else
                        {
                            if (ProgramNames.IsValidIndex(index))
                            {
                                slot.Program.DisplayName = ProgramNames[index].DisplayName;
                            }

                            index++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds a slot's stored string from the edited lists. SAS joins the streamer-titled
        /// entries in list order, so ["TV A","TV B"] gives "TV A;TV B". A blank leading name is
        /// dropped instead of kept as an empty part: ["", "B"] gives "B".
        /// </summary>
        private string CreateDisplayNameFromAccessoryType(string type)
        {
            string displayName = string.Empty;

            if (!string.IsNullOrWhiteSpace(type))
            {
                if (type.Equals("SAS")) //Streaming
                {
                    if (StreamerNames != null)
                    {
                        foreach (NameEntry entry in StreamerNames)
                        {
                            // Titles begin with the accessory prefix, so Contains on the prefix
                            // text selects the entries built for streamer 1 to 3.
                            if (entry.Title.StringValue.Contains(GetPhysicalString("8348")) || entry.Title.StringValue.Contains(GetPhysicalString("8349")) || entry.Title.StringValue.Contains(GetPhysicalString("8350")))
                            {
                                displayName = !string.IsNullOrWhiteSpace(displayName) ? displayName + ";" + entry.DisplayName : entry.DisplayName;
                            }
                        }
                    }
                }
                else if (type.Equals("BTP")) //MFi Bluetooth Streaming
                {
                    if (BluetoothNames != null)
                    {
                        foreach (NameEntry entry in BluetoothNames)
                        {
                            if (entry.Title.StringValue.Contains(GetPhysicalString("7001")) || entry.Title.StringValue.Contains(GetPhysicalString("8237")))
                            {
                                // Prepending reverses the order that was reversed at load,
                                // restoring the stored order.
                                displayName = !string.IsNullOrWhiteSpace(displayName) ? entry.DisplayName + ";" + displayName : entry.DisplayName;
                            }
                        }
                    }
                }
                else if (type.Equals("Magnet")) //Phone
                {
                    if (PhoneNames != null)
                    {
                        foreach (NameEntry entry in PhoneNames)
                        {
                            // Only the first PhoneNames entry is used, so every Magnet slot
                            // receives the same name.
                            displayName = entry.DisplayName;
                            break;
                        }
                    }
                }
            }

            return displayName;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Builds an entry's title from a prefix plus an environment name, falling back to the
        /// string with ID 232. The entry's name comes from the program, or else from the title's
        /// prefix.
        /// </summary>
        private NameEntry CreateNameEntry(ProgramSlot slot, bool isMFISupported = false, int index = 0)
        {
            bool isValidEnvironmentName = IsValidSlotProgramEnvironmentName(slot);
            ObjectName title;

            if (slot.IsAutoProgram)
            {
                ObjectName typePrefix = GetAccessoryTitlePrefix(slot.AutoProgramType, index);

                if (slot.AutoProgramType == "BTP" && index == 0 )
                {
                    // BTP index 0 shows the slot's CurrentEnvironment name. The validity check,
                    // however, tests Program.Environment.Name.
                    title = new ObjectName(-1, typePrefix != null ? typePrefix + ": " + (isValidEnvironmentName && slot.CurrentEnvironment != null && slot.CurrentEnvironment.Name != null ? slot.CurrentEnvironment.Name.StringValue : GetPhysicalString("232")) : GetPhysicalString("232"));
                }
                else
                {
                    // With a prefix and a valid environment the title is the prefix followed by ":
                    // " and nothing more. Otherwise it is the CurrentEnvironment name, or the ID
                    // 232 string.
                    title = new ObjectName(-1, typePrefix != null && isValidEnvironmentName ? typePrefix + ": " + (isValidEnvironmentName ? string.Empty :GetPhysicalString("232")) : slot.CurrentEnvironment != null && slot.CurrentEnvironment.Name != null ? slot.CurrentEnvironment.Name.StringValue : GetPhysicalString("232"));
                }
            }
            else
            {
                // Regular programs read as "<P prefix>: <environment name>", or use the ID 232
                // string when the environment name is missing.
                title = new ObjectName(-1, GetProgramTitlePrefix(index) + ": " + (isValidEnvironmentName ? slot.Program.Environment.Name.StringValue : GetPhysicalString("232")));
            }

            NameEntry entry = new NameEntry(title, _DisplayNameChangedCommand, isMFISupported);

            if (isValidEnvironmentName)
            {
                entry.DisplayName = slot.Program.DisplayName;
            }

            // Fallback when no name was found: the title text before the first ':' becomes the
            // name. "X: Y" gives "X". If the title contains the ID 232 string anywhere, or ':' is
            // absent or at position 0, the name stays blank.
            if (string.IsNullOrWhiteSpace(entry.DisplayName) && !string.IsNullOrEmpty(title.StringValue))
            {
                string streamingTypePrefix = null;
                string none = GetPhysicalString("232");
                int index1 = title.StringValue.IndexOf(none);

                if(index1 < 0)
                {
                    index1 = title.StringValue.IndexOf(':');

                    if(index1 > 0)
                    {
                        streamingTypePrefix = title.StringValue.Substring(0, index1);
                    }
                }

                if (streamingTypePrefix != null)
                {
                    entry.DisplayName = streamingTypePrefix;
                }
            }

            return entry;
        }

        /// <summary>
        /// True only when the slot, its program, that program's environment and the environment's
        /// name are all non-null.
        /// </summary>
        private bool IsValidSlotProgramEnvironmentName(ProgramSlot slot)
        {
            return slot != null && slot.Program != null && slot.Program.Environment != null && slot.Program.Environment.Name != null;
        }

        #region List Methods
        /// <summary>
        /// Returns null for a null list and keeps null items as null, so the snapshot lines up
        /// index for index with the live list.
        /// </summary>
        private List<NameEntry> CreateClonedList(IEnumerable<NameEntry> list)
        {
            List<NameEntry> clonedList = null;

            if (list != null)
            {
                clonedList = new List<NameEntry>();

                foreach (NameEntry entry in list)
                {
                    clonedList.Add(entry?.Clone() as NameEntry);
                }
            }

            return clonedList;
        }

        /// <summary>
        /// Order-sensitive: [a,b] against [b,a] is unequal. A null item matches only a null item,
        /// and other items are compared with Equals.
        /// </summary>
        private bool AreListEquals<T>(IList<T> listOne, IList<T> listTwo, bool areNullListsEqual)
        {
            if (listOne == null && listTwo == null)
            {
                return areNullListsEqual;
            }
            else if (listOne.Count != listTwo.Count)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < listOne.Count; i++)
                {
                    if ((listOne[i] == null && listTwo[i] != null) || (listOne[i] != null && listTwo[i] == null) || (listOne[i] != null && listTwo[i] != null && !listOne[i].Equals(listTwo[i])))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool AreAnyValidationErrorsInLists()
        {
            return AreAnyValidationErrorsInList(ProgramNames) || AreAnyValidationErrorsInList(StreamerNames) || AreAnyValidationErrorsInList(BluetoothNames) || AreAnyValidationErrorsInList(PhoneNames);
        }

        /// <summary>
        /// A null list counts as error-free. Entries whose error is None or Maximum do not count as
        /// errors.
        /// </summary>
        private bool AreAnyValidationErrorsInList(IList<NameEntry> entries)
        {
            if (entries == null)
            {
                return false;
            }

            return entries.FirstOrDefault(f => f.ValidationError != ValidationErrors.None && f.ValidationError != ValidationErrors.Maximum) != null;
        }

        /// <summary>
        /// Returns 0 for a null list; null items are not counted.
        /// </summary>
        private int GetNonNullTotalInList<T>(IList<T> list)
        {
            return list != null ? list.Where(f => f != null).Count() : 0;
        }

        /// <summary>
        /// Empty lists become null, so later code checks for null rather than for a count of zero.
        /// </summary>
        private void NullOutEmptyLists()
        {
            if (ShouldNullOutEmptyList(ProgramNames))
            {
                ProgramNames = null;
            }

            if (ShouldNullOutEmptyList(StreamerNames))
            {
                StreamerNames = null;
            }

            if (ShouldNullOutEmptyList(BluetoothNames))
            {
                BluetoothNames = null;
            }

            if (ShouldNullOutEmptyList(PhoneNames))
            {
                PhoneNames = null;
            }
        }

        private bool ShouldNullOutEmptyList<T>(IList<T> list)
        {
            return list != null && list.Count == 0;
        }

        /// <summary>
        /// Picks the header from the number of non-null program entries. A count of 0 cannot occur
        /// after NullOutEmptyLists, and a count of 5 or more leaves ProgramTitle unchanged.
        /// </summary>
        private void SetRunTimeProgramTitle()
        {
            if (ProgramNames != null)
            {
                int nonNullTotal = GetNonNullTotalInList(ProgramNames);

                if (nonNullTotal == 1)
                {
                    ProgramTitle = GetString(RunTimeStringIDs.Program1RemoteTitle);
                }
                else if (nonNullTotal == 2)
                {
                    ProgramTitle = GetString(RunTimeStringIDs.Program12RemoteTitle);
                }
                else if (nonNullTotal == 3)
                {
                    ProgramTitle = GetString(RunTimeStringIDs.Program13RemoteTitle);
                }
                else if (nonNullTotal == 4)
                {
                    ProgramTitle = GetString(RunTimeStringIDs.Program14RemoteTitle);
                }
            }
        }

        private void SetDesignTimeProgramTitle()
        {
            if (ProgramNames != null)
            {
                int nonNullTotal = GetNonNullTotalInList(ProgramNames);

                if (nonNullTotal == 1)
                {
                    ProgramTitle = DesignTimeStringIDs.Program1RemoteTitle.Item2;
                }
                else if (nonNullTotal == 2)
                {
                    ProgramTitle = DesignTimeStringIDs.Program12RemoteTitle.Item2;
                }
                else if (nonNullTotal == 3)
                {
                    ProgramTitle = DesignTimeStringIDs.Program13RemoteTitle.Item2;
                }
                else if (nonNullTotal == 4)
                {
                    ProgramTitle = DesignTimeStringIDs.Program14RemoteTitle.Item2;
                }
            }
        }

        /// <summary>
        /// Appends each non-null entry's name in list order.
        /// </summary>
        private void CacheAllNames(IList<NameEntry> list)
        {
            if (list != null)
            {
                foreach (NameEntry entry in list)
                {
                    if (entry != null)
                    {
                        CacheAllNames(entry.DisplayName);
                    }
                }
            }
        }

        /// <summary>
        /// Joins with ';', but while the string is still blank the new name replaces it. "" then
        /// "B" gives "B", and "A" then null gives "A;".
        /// </summary>
        private void CacheAllNames(string displayName)
        {
            AllNameEntries = (!string.IsNullOrWhiteSpace(AllNameEntries)) ? AllNameEntries + ";" + (displayName != null ? displayName : string.Empty) : displayName;
        }

        private void UpdateAllNamesInLists()
        {
            UpdateAllNamesInList(ProgramNames);
            UpdateAllNamesInList(StreamerNames);
            UpdateAllNamesInList(BluetoothNames);
            UpdateAllNamesInList(PhoneNames);
        }

        /// <summary>
        /// Every non-null entry receives the same combined string.
        /// </summary>
        private void UpdateAllNamesInList(IList<NameEntry> list)
        {
            if (list != null)
            {
                foreach (NameEntry entry in list)
                {
                    if (entry != null)
                    {
                        entry.AllNameEntries = AllNameEntries;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Index 0, 1 and 2 map to the first three P IDs; any other index, including 3 and above,
        /// maps to the fourth.
        /// </summary>
        private ObjectName GetProgramTitlePrefix(int index)
        {
            if(index == 0)
            {
                return GetString("1813");
            }
            else if(index == 1)
            {
                return GetString("1818");
            }
            else if(index == 2)
            {
                return GetString("1820");
            }
            else
            {
                return GetString("1821");
            }
        }
        /// <summary>
        /// Returns null for Magnet and for any unknown type, which sends CreateNameEntry to its
        /// environment-name fallback.
        /// </summary>
        private ObjectName GetAccessoryTitlePrefix(string slotType, int index = 0)
        {
            switch (slotType)
            {
                case "Magnet":
                    return null;
                case "SAS":
                    return index == 0 ? GetString("8348") : index == 1 ? GetString("8349") : GetString("8350");
                case "BTP":
                    return index == 0 ? GetString("7001") : GetString("8237");
            }

            return null;
        }

        public override void RevertChanges()
        {
        }
        #endregion

        #endregion // Methods

        #region Dispose

        #region Public Methods
        /// <summary>
        /// Drops the commands, disposes the entry lists, and unregisters the run-time string IDs
        /// added in InitializeRunTimeFields.
        /// </summary>
        public override void Dispose()
        {
            DisposeCommands();
            DisposeLists();

            RemoveStrings(typeof(RunTimeStringIDs));
        }
        #endregion

        #region Private Methods
        private void DisposeLists()
        {
            ProgramNames.DisposeList();
            StreamerNames.DisposeList();
            BluetoothNames.DisposeList();
            PhoneNames.DisposeList();
        }

        private void DisposeCommands()
        {
            SaveCommand = null;
            CancelCommand = null;
        }
        #endregion

        #endregion

        #endregion

        #region Class Members

        #region Fields
        /// <summary>
        /// Source of the active products, accessories and left or right products used during
        /// loading and saving.
        /// </summary>
        private readonly ISession _Session;
        /// <summary>
        /// One command shared by every NameEntry; it routes to ExecuteDisplayNameChanged.
        /// </summary>
        private readonly DelegateCommand<DisplayNameChangedValues> _DisplayNameChangedCommand;
        /// <summary>
        /// Load-time snapshots, assigned only during construction and compared against the live
        /// lists by CanSave.
        /// </summary>
        private ReadOnlyCollection<NameEntry> _CachedProgramNames, _CachedStreamerNames, _CachedBluetoothNames, _CachedPhoneNames;
        /// <summary>
        /// _IsInValidationError guards ExecuteDisplayNameChanged against nested calls;
        /// _IsInitialized stays false until both initializers have finished.
        /// </summary>
        private bool _IsInValidationError, _IsInitialized;
        #endregion

        #region Properties
        /// <summary>
        /// Semicolon-joined names from all four lists, rebuilt on every name change and copied onto
        /// each entry.
        /// </summary>
        public string AllNameEntries { get; private set; }

        private ObservableCollection<NameEntry> _ProgramNames;
        /// <summary>
        /// Replaced wholesale at load and may become null through NullOutEmptyLists; the setter
        /// raises PropertyChanged through the INotify helper.
        /// </summary>
        public ObservableCollection<NameEntry> ProgramNames
        {
            get { return _ProgramNames; }
            set { INotify.ChangeAndNotifyPropertyChanged(PropertyChanged, ref _ProgramNames, value, () => ProgramNames); }
        }

        private ObservableCollection<NameEntry> _StreamerNames;
        public ObservableCollection<NameEntry> StreamerNames
        {
            get { return _StreamerNames; }
            set { INotify.ChangeAndNotifyPropertyChanged(PropertyChanged, ref _StreamerNames, value, () => StreamerNames); }
        }

        private ObservableCollection<NameEntry> _BluetoothNames;
        public ObservableCollection<NameEntry> BluetoothNames
        {
            get { return _BluetoothNames; }
            set { INotify.ChangeAndNotifyPropertyChanged(PropertyChanged, ref _BluetoothNames, value, () => BluetoothNames); }
        }

        private ObservableCollection<NameEntry> _PhoneNames;
        public ObservableCollection<NameEntry> PhoneNames
        {
            get { return _PhoneNames; }
            set { INotify.ChangeAndNotifyPropertyChanged(PropertyChanged, ref _PhoneNames, value, () => PhoneNames); }
        }

        private DelegateCommand _SaveCommand;
        public DelegateCommand SaveCommand
        {
            get { return _SaveCommand; }
            set { INotify.ChangeAndNotifyPropertyChanged(PropertyChanged, ref _SaveCommand, value, () => SaveCommand); }
        }

        private DelegateCommand _CancelCommand;
        public DelegateCommand CancelCommand
        {
            get { return _CancelCommand; }
            set { INotify.ChangeAndNotifyPropertyChanged(PropertyChanged, ref _CancelCommand, value, () => CancelCommand); }
        }

        private ObjectName _ProgramTitle;
        /// <summary>
        /// Set only by SetRunTimeProgramTitle or SetDesignTimeProgramTitle; stays null when the
        /// program count is outside 1 to 4.
        /// </summary>
        public ObjectName ProgramTitle
        {
            get { return _ProgramTitle; }
            set { INotify.ChangeAndNotifyPropertyChanged(PropertyChanged, ref _ProgramTitle, value, () => ProgramTitle); }
        }
        #endregion

        #endregion
    }
}
