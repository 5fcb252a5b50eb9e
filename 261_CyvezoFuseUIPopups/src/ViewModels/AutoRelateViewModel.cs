/*
 * Drives a popup that copies selected fitting settings from one source program to chosen
 * destination programs on the right ear, the left ear or both. The constructor creates the two
 * commands and loads localized strings. It also uses the session's active products to decide which
 * option checkboxes are enabled, and builds one AutoRelateProgram entry for each slot that is
 * active on either ear. FromCommand moves the source flag to the entry with the given DisplayIndex
 * and recomputes whether compression limit mode may be chosen, while CanAutoRelate decides when
 * AutoRelateCommand may run. On execution the chosen options are written to the AutoRelateManager
 * singleton, and source and destination entries become positions in each product's AllPrograms
 * list. The manager then applies the change, and afterwards the window closes or the completion
 * event fires.
 */
using System;
using static CyveZo.Fuse3.Shared.Common.ListExtentions;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using Cyvezo.Fuse.UI.Popups.Models.AutoRelate;
using CyveZo.Fuse.UI.Support;
using Cyvezo.Fuse.UI.Popups.ViewModels;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.Popups.ViewModels
{
    /// <summary>
    /// State lives in dependency properties so the view can bind to it; IsGainsIncluded and
    /// IsMPOIncluded start true, and every other option flag registered here starts false.
    /// </summary>
    public class AutoRelateViewModel : PopupBaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// May be null: CanAutoRelate then returns false, and InitializeDesignFields skips
        /// InitializeProperties.
        /// </summary>
        private readonly ISession _Session;

        /// <summary>
        /// When true and AutoRelateActionCompleted has a subscriber, ExecuteAutoRelate raises that
        /// event instead of closing the window.
        /// </summary>
        private bool _IsExitingFittingSoftware;

        #endregion

        #region Properties

        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register("WindowTitle", typeof(ObjectName), typeof(AutoRelateViewModel));
        public ObjectName WindowTitle
        {
            get { return (ObjectName)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }

        /// <summary>
        /// Defaults to true; its change callback can clear IsMPOIncluded, so MPO cannot stay
        /// included once gains are excluded.
        /// </summary>
        public static DependencyProperty IsGainsIncludedProperty = DependencyProperty.Register("IsGainsIncluded", typeof(bool), typeof(AutoRelateViewModel), new PropertyMetadata(true, OnIsGainsIncludedChanged));
        public bool IsGainsIncluded
        {
            get { return (bool)GetValue(IsGainsIncludedProperty); }
            set { SetValue(IsGainsIncludedProperty, value); }
        }

        /// <summary>
        /// Runs on every change of IsGainsIncluded, including changes from the view's binding; the
        /// type check guards the cast of the sender.
        /// </summary>
        private static void OnIsGainsIncludedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is AutoRelateViewModel)
            {
                ((AutoRelateViewModel) d).UpdateIsMPOIncludedBasedOnIsGainsIncluded();
            }
        }

        /// <summary>
        /// Defaults to true. It is copied to the manager but is not among the options CanAutoRelate
        /// counts, so MPO alone does not enable the command.
        /// </summary>
        public static DependencyProperty IsMPOIncludedProperty = DependencyProperty.Register("IsMPOIncluded", typeof(bool), typeof(AutoRelateViewModel), new PropertyMetadata(true));
        public bool IsMPOIncluded
        {
            get { return (bool)GetValue(IsMPOIncludedProperty); }
            set { SetValue(IsMPOIncludedProperty, value); }
        }

        /// <summary>
        /// Set by InitializeProperties and again by ExecuteFrom whenever the source program
        /// changes; it is separate from IsCompressionLimitModeIncluded, which holds the user's
        /// choice.
        /// </summary>
        public static readonly DependencyProperty IsCompressionLimitModeEnabledProperty = DependencyProperty.Register("IsCompressionLimitModeEnabled", typeof(bool), typeof(AutoRelateViewModel));
        public bool IsCompressionLimitModeEnabled
        {
            get { return (bool)GetValue(IsCompressionLimitModeEnabledProperty); }
            set { SetValue(IsCompressionLimitModeEnabledProperty, value); }
        }

        public static DependencyProperty IsCompressionLimitModeIncludedProperty = DependencyProperty.Register("IsCompressionLimitModeIncluded", typeof(bool), typeof(AutoRelateViewModel));
        public bool IsCompressionLimitModeIncluded
        {
            get { return (bool)GetValue(IsCompressionLimitModeIncludedProperty); }
            set { SetValue(IsCompressionLimitModeIncludedProperty, value); }
        }

        /// <summary>
        /// True when either product lists the compression mode feature and reports multiple
        /// compression modes; IsCompressionLimitModeEnabled depends on it.
        /// </summary>
        public static readonly DependencyProperty IsCompressionModeEnabledProperty = DependencyProperty.Register("IsCompressionModeVisibleEnabled", typeof(bool), typeof(AutoRelateViewModel));
        public bool IsCompressionModeEnabled
        {
            get { return (bool)GetValue(IsCompressionModeEnabledProperty); }
            set { SetValue(IsCompressionModeEnabledProperty, value); }
        }

        public static DependencyProperty IsCompressionModeIncludedProperty = DependencyProperty.Register("IsCompressionModeIncluded", typeof(bool), typeof(AutoRelateViewModel));
        public bool IsCompressionModeIncluded
        {
            get { return (bool)GetValue(IsCompressionModeIncludedProperty); }
            set { SetValue(IsCompressionModeIncludedProperty, value); }
        }

        /// <summary>
        /// True when either product's AllFeatures contains the frequency lowering level key.
        /// </summary>
        public static readonly DependencyProperty IsFrequencyLoweringEnabledProperty = DependencyProperty.Register("IsFrequencyLoweringEnabled", typeof(bool), typeof(AutoRelateViewModel));
        public bool IsFrequencyLoweringEnabled
        {
            get { return (bool) GetValue(IsFrequencyLoweringEnabledProperty); }
            set { SetValue(IsFrequencyLoweringEnabledProperty, value); }
        }

        public static DependencyProperty IsFrequencyLoweringIncludedProperty = DependencyProperty.Register("IsFrequencyLoweringIncluded", typeof(bool), typeof(AutoRelateViewModel));
        public bool IsFrequencyLoweringIncluded
        {
            get { return (bool)GetValue(IsFrequencyLoweringIncludedProperty); }
            set { SetValue(IsFrequencyLoweringIncludedProperty, value); }
        }

        /// <summary>
        /// One entry for each slot that is active on at least one ear, in slot order;
        /// CreateProgramsList fills it.
        /// </summary>
        public static DependencyProperty AutoRelateProgramsProperty = DependencyProperty.Register("AutoRelatePrograms", typeof(ObservableCollection<AutoRelateProgram>), typeof(AutoRelateViewModel));
        public ObservableCollection<AutoRelateProgram> AutoRelatePrograms
        {
            get { return (ObservableCollection<AutoRelateProgram>)GetValue(AutoRelateProgramsProperty); }
            set { SetValue(AutoRelateProgramsProperty, value); }
        }

        /// <summary>
        /// The parameter is the ear side to apply to; EarSide.NO_EARS is allowed whenever a session
        /// exists and applies nothing.
        /// </summary>
        public static DependencyProperty AutoRelateCommandProperty = DependencyProperty.Register("AutoRelateCommand", typeof(DelegateCommand<EarSide>), typeof(AutoRelateViewModel));
        public DelegateCommand<EarSide> AutoRelateCommand
        {
            get { return (DelegateCommand<EarSide>)GetValue(AutoRelateCommandProperty); }
            set { SetValue(AutoRelateCommandProperty, value); }
        }

        /// <summary>
        /// The parameter is an entry's DisplayIndex, the loop counter from CreateProgramsList, not
        /// its position in AutoRelatePrograms.
        /// </summary>
        public static DependencyProperty FromCommandProperty = DependencyProperty.Register("FromCommand", typeof(DelegateCommand<int>), typeof(AutoRelateViewModel));
        public DelegateCommand<int> FromCommand
        {
            get { return (DelegateCommand<int>)GetValue(FromCommandProperty); }
            set { SetValue(FromCommandProperty, value); }
        }

        #endregion

        #region Strings

        /// <summary>
        /// Identifiers looked up through the string service; AddStrings registers this class at run
        /// time and Dispose removes it again.
        /// </summary>
        internal class RunTimeStringIDs
        {
            public const string AutorelateDescriptionFrom = "2902";
            public const string AutorelateDescriptionTo = "5254";
            public const string AutorelateGainOption = "8028";
            public const string AutorelateMPOOption = "2903";
            public const string AutorelateFrequencyLoweringOption = "8029";
            public const string BothEars = "2904";
            public const string RightOnly = "2905";
            public const string LeftOnly = "2906";
            public const string AutorelatePrograms = "3376";
            public const string Cancel = "2190";
            public const string Title = "5093";
            public const string TSG = "5765";
            public const string Skip = "8875";
            public const string AutorelateCompressionLimitModeOption = "8908";
            public const string AutorelateCompressionModeOption = "8942";
        }

        /// <summary>
        /// Each pair holds a key and an ObjectName with id -1 and fixed English text, so design
        /// views show readable text without a string service.
        /// </summary>
        internal class DesignTimeStringIDs
        {
            public static readonly Tuple<string,ObjectName> AutorelateDescriptionFrom = new Tuple<string, ObjectName>("AutorelateDescriptionFrom", new ObjectName(-1, "Apply gain changes from:"));
            public static readonly Tuple<string,ObjectName> AutorelateDescriptionTo = new Tuple<string, ObjectName>("AutorelateDescriptionTo", new ObjectName(-1, "To the following programs:"));
            public static readonly Tuple<string,ObjectName> AutorelateGainOption = new Tuple<string, ObjectName>("AutorelateGainOption", new ObjectName(-1, "Include Gain settings"));
            public static readonly Tuple<string,ObjectName> AutorelateMPOOption = new Tuple<string, ObjectName>("AutorelateMPOOption", new ObjectName(-1, "Include MPO settings"));
            public static readonly Tuple<string,ObjectName> AutorelateFrequencyLoweringOption = new Tuple<string, ObjectName>("AutorelateFrequencyLoweringOption", new ObjectName(-1, "Include Frequency Lowering settings"));
            public static readonly Tuple<string,ObjectName> AutorelateCompressionModeOption = new Tuple<string, ObjectName>("AutorelateCompressionModeOption", new ObjectName(-1, "Compression Mode"));
            public static readonly Tuple<string,ObjectName> AutorelateCompressionLimitModeOption = new Tuple<string, ObjectName>("AutorelateCompressionLimitModeOption", new ObjectName(-1, "Include Compression Limit Mode settings"));
            public static readonly Tuple<string,ObjectName> BothEars = new Tuple<string, ObjectName>("BothEars", new ObjectName(-1, "Both Ears"));
            public static readonly Tuple<string,ObjectName> RightOnly = new Tuple<string, ObjectName>("RightOnly", new ObjectName(-1, "Right Only"));
            public static readonly Tuple<string,ObjectName> LeftOnly = new Tuple<string, ObjectName>("LeftOnly", new ObjectName(-1, "Left Only"));
            public static readonly Tuple<string,ObjectName> AutorelatePrograms = new Tuple<string, ObjectName>("AutorelatePrograms", new ObjectName(-1, "Autorelate Programs"));
            public static readonly Tuple<string,ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1, "Cancel"));
            public static readonly Tuple<string,ObjectName> Title = new Tuple<string, ObjectName>("Title", new ObjectName(-1, "Autorelate"));
            public static readonly Tuple<string,ObjectName> TSG = new Tuple<string, ObjectName>("TSG", new ObjectName(-1, "TSG"));
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Passes null for all three arguments, which selects the closeCommand overload because
        /// null cannot convert to bool.
        /// </summary>
        public AutoRelateViewModel() : this(null, null, null)
        {
        }

        /// <summary>
        /// Raised only from ExecuteAutoRelate when the view model was built with the exiting flag;
        /// Dispose drops all subscribers.
        /// </summary>
        public event Action AutoRelateActionCompleted;

        /// <summary>
        /// Chains to the main constructor with no close command, so full initialization runs before
        /// the exit flag is stored; the flag is read only when a command executes.
        /// </summary>
        public AutoRelateViewModel(ISession session, IStringServiceManager stringService, bool isExitingFittingSoftware) : this(session, stringService, null)
        {
            _IsExitingFittingSoftware = isExitingFittingSoftware;
        }

        /// <summary>
        /// InitializeCommands runs first, so both commands exist before AutoRelatePrograms is
        /// filled.
        /// </summary>
        public AutoRelateViewModel(ISession session, IStringServiceManager stringService, DelegateCommand closeCommand) : base(stringService, closeCommand)
        {
            _Session = session;

            InitializeCommands();

            // Design mode uses fixed English strings and an empty program list. It reads
            // _Session in InitializeProperties only when a session is given.
            if (IsInDesignMode)
                InitializeDesignFields();
            else
                InitializeRunTimeFields();
        }

        /// <summary>
        /// Decides which options the view may offer, from the features of the two active products
        /// and their current programs. Needs a non-null session; either product may be null.
        /// </summary>
        private void InitializeProperties()
        {// initialize the properties
            // && binds tighter than ||, so each side is checked on its own and either one is
            // enough.
            IsFrequencyLoweringEnabled = _Session.ActiveProductLeft != null && (_Session.ActiveProductLeft.AllFeatures.ContainsKey("FreqLow.Level")) || _Session.ActiveProductRight != null && (_Session.ActiveProductRight.AllFeatures.ContainsKey("FreqLow.Level"));
            IsCompressionModeEnabled = IsCompressionModeAvailable();
            // Compression limit mode requires three things: compression mode must be offered,
            // either product must have the limit feature, and either product's current program
            // must be in Linear mode. For example, a Linear left current program with the limit
            // feature only on the right still enables it.
            IsCompressionLimitModeEnabled = IsCompressionModeEnabled && IsCompressionLimitModeAvailable() && IsCurrentProgramCompressionLinear();
        }

        /// <summary>
        /// Strings are registered before GetString reads the title and before CreateProgramsList
        /// asks for the TSG string. At run time the session must be set, because
        /// InitializeProperties reads it without a check.
        /// </summary>
        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
            InitializeProperties();

            WindowTitle = GetString(RunTimeStringIDs.Title);

            CreateProgramsList();
        }

        /// <summary>
        /// Leaves the program list empty, so design views show no programs.
        /// </summary>
        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
            if (_Session != null)
                InitializeProperties();

            WindowTitle = DesignTimeStringIDs.Title.Item2;

            AutoRelatePrograms = new ObservableCollection<AutoRelateProgram>();
        }

        private void InitializeCommands()
        {
            AutoRelateCommand = new DelegateCommand<EarSide>((c) => ExecuteAutoRelate(c), (c) => CanAutoRelate(c));
            FromCommand = new DelegateCommand<int>((c) => ExecuteFrom(c));
        }

        /// <summary>
        /// Rebuilds AutoRelatePrograms in place when it already exists, so a bound view keeps the
        /// same collection object. Slot indices are walked for both ears together: the first
        /// maxAvailablePrograms indices map to regular programs and the rest to accessory programs.
        /// </summary>
        private void CreateProgramsList()
        {
            if (AutoRelatePrograms == null)
            {
                AutoRelatePrograms = new ObservableCollection<AutoRelateProgram>();
            }
            else
            {
                AutoRelatePrograms.Clear();
            }

            var rightProduct = _Session.ActiveProductRight;
            var leftProduct = _Session.ActiveProductLeft;

            var maxPrograms = 0;
            var maxAvailablePrograms = 0;
            var maxAccessoryPrograms = 0;
            // With both products present each count is the larger of the two; with one product its
            // own counts are used; with none all stay zero and the list stays empty.
            GetMaxPrograms(rightProduct, leftProduct, ref maxPrograms, ref maxAvailablePrograms, ref maxAccessoryPrograms);

            for (var i = 0; i < maxPrograms; i++)
            {
                // A 1-based position within its own list; for accessory slots it is shifted below
                // so the first accessory slot becomes 1.
                var slotLocation = i + 1;
                var isProgram = false;
                var isActive = false;

                var rightSlot = GetProgramSlot(rightProduct, i, maxAvailablePrograms);
                var leftSlot = GetProgramSlot(leftProduct, i, maxAvailablePrograms);

                // The accessory check looks at the right slot first and falls back to the left
                // only when the right one is not an accessory program.
                if(rightSlot != null)
                    isProgram = rightProduct.AccessoryPrograms.Contains(rightSlot);

                if (!isProgram && leftSlot != null)
                    isProgram = leftProduct.AccessoryPrograms.Contains(leftSlot);

                // Example: with maxAvailablePrograms 4, index 4 gives slotLocation 5, and an
                // accessory slot there becomes 5 - 4 = 1, which GetProgramLocation maps back to
                // AccessoryPrograms[0].
                if(isProgram)
                    slotLocation -= maxAvailablePrograms;

                // Slots inactive on both ears produce no entry, so DisplayIndex can skip values
                // while list positions stay contiguous.
                if (IsSlotActive(rightSlot) || IsSlotActive(leftSlot))
                {
                    // An entry is a source when its slot holds the current program on either ear;
                    // if the two ears' current programs sit in different slots, both entries start
                    // as sources.
                    isActive = IsCurrentProgram(rightProduct, rightSlot) || IsCurrentProgram(leftProduct, leftSlot);
                    // IsProgram is the inverse of the accessory check: true for a regular program,
                    // false for an accessory program. GetProgramLocation relies on this.
                    var program = new AutoRelateProgram
                                      {
                                          SlotLocation = slotLocation,
                                          IsSourceProgram = isActive,
                                          IsDestinationProgram =  !isActive,
                                          IsProgram = !isProgram,
                                          DisplayIndex = i,
                                          HasRightProgram = IsSlotActive(rightSlot),
                                          HasLeftProgram = IsSlotActive(leftSlot)
                                      };

                    // The name is built from both slots and from which ears have a product, with
                    // the localized TSG string passed along.
                    program.SetProgramName(StringService, rightSlot, leftSlot, _Session.ActiveProductRight != null, _Session.ActiveProductLeft != null, GetString(RunTimeStringIDs.TSG));

                    AutoRelatePrograms.Add(program);
                }
            }

            // Runs after the loop so it can see whether any entry was marked as a source.
            SetSourceProgram(rightProduct, leftProduct);
        }

        /// <summary>
        /// Gets the slot on the product that is the desired index, accounting for accessory programs.
        /// </summary>
        /// <param name="product">The product containing the slots.</param>
        /// <param name="index">The desired index to retrieve the slot for.</param>
        /// <param name="maxAvailablePrograms">The index to start retrieving accessory programs.</param>
        /// <returns></returns>
        private ProgramSlot GetProgramSlot(ActiveProduct product, int index, int maxAvailablePrograms)
        {
            // A product with fewer regular programs than maxAvailablePrograms yields null for the
            // gap indices, because the accessory lookup starts only at maxAvailablePrograms.
            // Example: 3 regular programs against a maximum of 4 give null at index 3.
            var slot = product != null && product.AvailablePrograms.Count > index ? product.AvailablePrograms[index] : null;

            if (slot == null && index - maxAvailablePrograms >= 0)
            {
                slot = product != null && product.AccessoryPrograms.Count > index - maxAvailablePrograms ? product.AccessoryPrograms[index - maxAvailablePrograms] : null;
            }

            return slot;
        }

        /// <summary>
        /// Gets the max available programs, accessory programs, and programs.
        /// </summary>
        /// <param name="rightProduct">The right ear product.</param>
        /// <param name="leftProduct">The left ear product.</param>
        /// <param name="maxPrograms">Total Max programs for both ears.</param>
        /// <param name="maxAvailablePrograms">Max available programs (excluding accessory programs).</param>
        /// <param name="maxAccessoryPrograms">Max accessory programs.</param>
        private void GetMaxPrograms(ActiveProduct rightProduct, ActiveProduct leftProduct, ref int maxPrograms, ref int maxAvailablePrograms, ref int maxAccessoryPrograms)
        {
            if (rightProduct != null && leftProduct != null)
            {
                //set the max to be the larger of the available program count between the two products
                maxAvailablePrograms = Math.Max(rightProduct.AvailablePrograms.Count, leftProduct.AvailablePrograms.Count);
                maxAccessoryPrograms = Math.Max(rightProduct.AccessoryPrograms.Count, leftProduct.AccessoryPrograms.Count);
            }
            else
            {
                // Only one of these two branches can run, since the case with both products was
                // handled above.
                if(leftProduct != null)
                {
                   maxAvailablePrograms = leftProduct.AvailablePrograms.Count;
                   maxAccessoryPrograms = leftProduct.AccessoryPrograms.Count;
                }

                if(rightProduct != null)
                {
                    maxAvailablePrograms = rightProduct.AvailablePrograms.Count;
                    maxAccessoryPrograms = rightProduct.AccessoryPrograms.Count;
                }
            }

            // Example: right with 4 regular and 2 accessory programs, left with 3 and 1, gives 4 +
            // 2 = 6 indices to walk.
            maxPrograms = maxAvailablePrograms + maxAccessoryPrograms;
        }

        private void SetSourceProgram(ActiveProduct rightProduct, ActiveProduct leftProduct)
        {
            //we need to set the first active virtual program as IsSource
            if (AutoRelatePrograms != null)
            {
                var sourceProgram = AutoRelatePrograms.FirstOrDefault(p => p.IsSourceProgram);
                if (sourceProgram == null)
                {
                    // Falls back to the first virtual program of the right product, then the left,
                    // turning its 1-based Location into a 0-based index into AutoRelatePrograms;
                    // with no virtual program the index stays 0.
                    int slotNumber = 0;
                    if (rightProduct != null && rightProduct.VirtualPrograms != null && rightProduct.VirtualPrograms.Count > 0 && rightProduct.VirtualPrograms[0].Program != null)
                        slotNumber = rightProduct.VirtualPrograms[0].Program.Location - 1;
                    else if (leftProduct != null && leftProduct.VirtualPrograms != null && leftProduct.VirtualPrograms.Count > 0 && leftProduct.VirtualPrograms[0].Program != null)
                        slotNumber = leftProduct.VirtualPrograms[0].Program.Location - 1;

                    // Example: Location 3 gives index 2; if the list holds only two entries, the
                    // first entry becomes the source instead. An empty list gets no source.
                    if (slotNumber < AutoRelatePrograms.Count)
                    {
                        AutoRelatePrograms[slotNumber].IsSourceProgram = true;
                    }
                    else if (AutoRelatePrograms.Count > 0)
                    {
                        AutoRelatePrograms[0].IsSourceProgram = true;
                    }
                }
            }
        }
        #endregion
        #region General
        /// <summary>
        /// Either ear qualifies on its own; HasMutipleCompressionMode is read only after
        /// DoesProductSupportFeature has confirmed the product exists and has the feature.
        /// </summary>
        private bool IsCompressionModeAvailable()
        {
            return DoesProductSupportFeature(_Session.ActiveProductLeft, "JALLERIX.CompressionMode") && _Session.ActiveProductLeft.HasMutipleCompressionMode ||
                   DoesProductSupportFeature(_Session.ActiveProductRight, "JALLERIX.CompressionMode") && _Session.ActiveProductRight.HasMutipleCompressionMode;
        }
        private bool IsCompressionLimitModeAvailable()
        {
            return DoesProductSupportFeature(_Session.ActiveProductRight, "CompressionLimitMode") 
                   || DoesProductSupportFeature(_Session.ActiveProductLeft, "CompressionLimitMode");
        }
        /// <summary>
        /// A null product or a null feature map counts as unsupported.
        /// </summary>
        private bool DoesProductSupportFeature(ActiveProduct activeProduct, string featureId)
        {
            return activeProduct.IsNotNull() && activeProduct.AllFeatures.IsNotNull() && activeProduct.AllFeatures.ContainsKey(featureId);
        }
        private bool IsCurrentProgramCompressionLinear()
        {
            return IsCurrentProgramCompressionLinearForProduct(_Session.ActiveProductLeft) || IsCurrentProgramCompressionLinearForProduct(_Session.ActiveProductRight);
        }
        /// <summary>
        /// Reads the current program's compression mode only after DoesCurrentProgramContainFeature
        /// confirms the product, current program, environment and feature map are present and
        /// contain the key.
        /// </summary>
        private bool IsCurrentProgramCompressionLinearForProduct(ActiveProduct activeProduct)
        {
            return DoesCurrentProgramContainFeature(activeProduct, "JALLERIX.CompressionMode")
                && activeProduct.CurrentProgram.CurrentCompressionMode.ToString() == "Linear";
        }
        private bool DoesCurrentProgramContainFeature(ActiveProduct activeProduct, string featureId)
        {
            return activeProduct.IsNotNull() && activeProduct.CurrentProgram.IsNotNull() && activeProduct.CurrentProgram.Environment.IsNotNull()
                && activeProduct.CurrentProgram.Environment.Features.IsNotNull() && activeProduct.CurrentProgram.Environment.Features.ContainsKey(featureId);
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Requires a product and an active slot before comparing the slot's program with the
        /// product's current program.
        /// </summary>
        private bool IsCurrentProgram(ActiveProduct product, ProgramSlot slot)
        {
            return product != null && IsSlotActive(slot) && slot.Program == product.CurrentProgram;
        }

        private bool IsSlotActive(ProgramSlot slot)
        {
            return slot != null && slot.IsActive;
        }

        #endregion

        #region ExecuteActions

        /// <summary>
        /// Moves the source flag to the entry whose DisplayIndex equals index and clears it on all
        /// others; every entry, the new source included, ends up marked as a destination. If no
        /// entry has that DisplayIndex, no source remains and the compression limit flag is left as
        /// it was.
        /// </summary>
        private void ExecuteFrom(int index)
        {
            foreach (var program in AutoRelatePrograms)
            {
                if(program.IsSourceProgram && index != program.DisplayIndex)
                    program.IsSourceProgram = false;

                if (!program.IsSourceProgram && index == program.DisplayIndex)
                    program.IsSourceProgram = true;

                // Determine whether CompressionLimitMode should be disabled
                if(program.IsSourceProgram)
                {
                    // The limit option stays available only while the new source program is in
                    // Linear compression on at least one ear that has it; otherwise it is turned
                    // off.
                    if(IsSourceProgramNotNoneAndLinearOnSide(EarSide.LEFT_EAR, program)
                        || IsSourceProgramNotNoneAndLinearOnSide(EarSide.RIGHT_EAR, program))
                    {
                        IsCompressionLimitModeEnabled = IsCompressionModeEnabled && IsCompressionLimitModeAvailable();
                    }
                    else
                    {
                        IsCompressionLimitModeEnabled = false;
                    }
                }
                program.IsDestinationProgram = true;
            }
        }

        /// <summary>
        /// Checks only the requested side, and only if the entry has a program there and that
        /// product and its AllPrograms list exist; the program's position comes from
        /// GetProgramLocation. Returns false in every other case.
        /// </summary>
        private bool IsSourceProgramNotNoneAndLinearOnSide(EarSide side, AutoRelateProgram program)
        {
            var value = false;
            if(program.IsNotNull() && side == EarSide.LEFT_EAR
                && program.HasLeftProgram && _Session.ActiveProductLeft.IsNotNull() && _Session.ActiveProductLeft.AllPrograms.IsNotNull())
            {
                var index = GetProgramLocation(_Session.ActiveProductLeft, program);
                value = _Session.ActiveProductLeft.AllPrograms[index].CurrentCompressionMode.ToString() == "Linear";
            }
            else if(program.IsNotNull() && side == EarSide.RIGHT_EAR
                && program.HasRightProgram && _Session.ActiveProductRight.IsNotNull() && _Session.ActiveProductRight.AllPrograms.IsNotNull())
            {
                var index = GetProgramLocation(_Session.ActiveProductRight, program);
                value = _Session.ActiveProductRight.AllPrograms[index].CurrentCompressionMode.ToString() == "Linear";
            }
            return value;
        }

        /// <summary>
        /// Returns false without a session, even for NO_EARS.
        /// </summary>
        private bool CanAutoRelate(EarSide side)
        {
            if (_Session == null) return false;

            switch (side)
            {
                // Both ears need every per-side condition met on each product.
                case EarSide.BOTH_EARS:
                    return CanAutoRelate(_Session.ActiveProductRight, EarSide.RIGHT_EAR)
                           && CanAutoRelate(_Session.ActiveProductLeft, EarSide.LEFT_EAR);
                case EarSide.RIGHT_EAR:
                    return CanAutoRelate(_Session.ActiveProductRight, side);
                case EarSide.LEFT_EAR:
                    return CanAutoRelate(_Session.ActiveProductLeft, side);
                // Executable once a session exists, whatever the options or program list.
                case EarSide.NO_EARS:
                    return true;
            }

            // Reached only for an EarSide value not listed above.
            return false;
        }

        /// <summary>
        /// A side is ready when four things hold: its product exists and is not in the None state,
        /// and at least one of gains, frequency lowering, compression limit mode or compression
        /// mode is included. The list must also exist and hold both a source entry and a
        /// destination entry with a program on that side. After ExecuteFrom every entry is a
        /// destination, so one source entry can satisfy both checks.
        /// </summary>
        private bool CanAutoRelate(ActiveProduct product, EarSide side)
        {
            return product != null && (product != null && product.State != ActiveProductState.None) &&
                   (IsGainsIncluded || IsFrequencyLoweringIncluded || IsCompressionLimitModeIncluded || IsCompressionModeIncluded) && AutoRelatePrograms != null &&
                   (side == EarSide.LEFT_EAR && AutoRelatePrograms.FirstOrDefault(p => p.HasLeftProgram && p.IsDestinationProgram) != null &&
                   AutoRelatePrograms.FirstOrDefault(p => p.HasLeftProgram && p.IsSourceProgram) != null ||
                   side == EarSide.RIGHT_EAR && AutoRelatePrograms.FirstOrDefault(p => p.HasRightProgram && p.IsDestinationProgram) != null &&
                   AutoRelatePrograms.FirstOrDefault(p => p.HasRightProgram && p.IsSourceProgram) != null);
        }

        /// <summary>
        /// Copies the chosen options into the shared AutoRelateManager, then applies them from the
        /// source program to every destination program. With EarSide.NO_EARS, no transfer happens and
        /// the dialog only closes or reports completion. The options are written to the manager
        /// before the side check, so they are set even when nothing is applied.
        /// </summary>
        private void ExecuteAutoRelate(EarSide side)
        {
            AutoRelateManager.Instance.Side = side;
            AutoRelateManager.Instance.IsGainIncluded = IsGainsIncluded;
            AutoRelateManager.Instance.IsMPOIncluded = IsMPOIncluded;
            AutoRelateManager.Instance.IsFrequencyLoweringIncluded = IsFrequencyLoweringIncluded;
            AutoRelateManager.Instance.IsCompressionModeIncluded = IsCompressionModeIncluded;
            AutoRelateManager.Instance.IsCompressionLimitModeIncluded = IsCompressionLimitModeIncluded;
                    
            //execute from this program, to the other program on the selected side
            if (AutoRelatePrograms != null && side != EarSide.NO_EARS)
            {
                // The wait cursor covers the transfer and is set back to the arrow after the
                // completion notice.
                Mouse.SetCursor(Cursors.Wait);

                var rightProduct = _Session.ActiveProductRight;
                var leftProduct = _Session.ActiveProductLeft;

                // A side with no source entry keeps location 0, which is passed on as that side's
                // source.
                var location = 0;
                var sourceProgramRightLocation = 0;
                var sourceProgramLeftLocation = 0;
                var destProgramLeftLocation = new List<int>();
                var destProgramRightLocation = new List<int>();

                // For each program, get the locations of the programs on the right product and on the left product based on whether or not the program
                // is the Source Program or Destination Programs
                foreach (var entry in AutoRelatePrograms)
                {
                    // After ExecuteFrom an entry can be both destination and source, so both
                    // blocks run for it.
                    if (entry.IsDestinationProgram)
                    {
                        if (entry.HasRightProgram)
                        {
                            location = GetProgramLocation(rightProduct, entry);
                            // Negative positions are dropped so they never reach the manager as
                            // destinations.
                            if (location >= 0)
                            {
                                destProgramRightLocation.Add(location);
                            }
                        }
                        if (entry.HasLeftProgram)
                        {
                            location = GetProgramLocation(leftProduct, entry);
                            if (location >= 0)
                            {
                                destProgramLeftLocation.Add(location);
                            }
                        }
                    }
                    // If several entries are sources, the last one in list order wins for each
                    // side.
                    if (entry.IsSourceProgram)
                    {
                        if (entry.HasRightProgram)
                        {
                            sourceProgramRightLocation = GetProgramLocation(rightProduct, entry);
                        }

                        if (entry.HasLeftProgram)
                        {
                            sourceProgramLeftLocation = GetProgramLocation(leftProduct, entry);
                        }
                    }
                }

                // The destination arrays hold positions in each product's AllPrograms list, not
                // slot numbers.
                AutoRelateManager.Instance.ApplyRelativeChange(sourceProgramLeftLocation, sourceProgramRightLocation, destProgramLeftLocation.ToArray(), destProgramRightLocation.ToArray());

                // Completion is reported through the static Session.Instance rather than the
                // injected _Session.
                Session.Instance.SendAutorelateCompleted();

                Mouse.SetCursor(Cursors.Arrow);
            }

            // Returning here skips CloseWindow and leaves closing to whoever handles
            // AutoRelateActionCompleted.
            if (_IsExitingFittingSoftware && AutoRelateActionCompleted != null)
            {
                AutoRelateActionCompleted();
                return;
            }
            
            CloseWindow(null);
        }

        /// <summary>
        /// Turns an entry back into a position in the product's AllPrograms list. SlotLocation - 1
        /// indexes AccessoryPrograms when IsProgram is false and AvailablePrograms otherwise.
        /// Example: an accessory entry with SlotLocation 1 looks up AccessoryPrograms[0].Program.
        /// </summary>
        private int GetProgramLocation(ActiveProduct product, AutoRelateProgram program)
        {
            if (!program.IsProgram)
            {
                return product.AllPrograms.IndexOf(product.AccessoryPrograms[program.SlotLocation - 1].Program);
            }
            return product.AllPrograms.IndexOf(product.AvailablePrograms[program.SlotLocation - 1].Program);
        }

        /// <summary>
        /// Only clears: turning gains back on leaves IsMPOIncluded false until the user sets it
        /// again.
        /// </summary>
        private void UpdateIsMPOIncludedBasedOnIsGainsIncluded()
        {
            if (!IsGainsIncluded)
            {
                IsMPOIncluded = false;
            }
        }
        /// <summary>
        /// Nothing is written outside this view model until ExecuteAutoRelate runs, so there is
        /// nothing here to undo.
        /// </summary>
        public override void RevertChanges() { }

        #endregion

        #region IDisposable Methods

        /// <summary>
        /// Clears the commands, disposes the program list, unregisters the run-time strings and
        /// drops event subscribers.
        /// </summary>
        public override void Dispose()
        {
            DisposeCommands();
            DisposeLists();
            RemoveStrings(typeof(RunTimeStringIDs));

            AutoRelateActionCompleted = null;
        }

        private void DisposeLists()
        {
            // Expects AutoRelatePrograms to be set, which both initialization paths do.
            AutoRelatePrograms.DisposeList();
        }

        private void DisposeCommands()
        {
            // Setting the dependency properties to null removes the commands from any binding.
            AutoRelateCommand = null;
            FromCommand = null;
        }

        #endregion

    }
}
