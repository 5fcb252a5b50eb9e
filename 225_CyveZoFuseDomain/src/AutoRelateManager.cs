/*
 * Copies settings from a reference program to other programs of the left and/or right active
 * product, and tracks whether those programs still match it. Gains travel as a delta: the
 * reference's current gains minus its initial gains, added to each target's initial gains, with
 * the curves remapped when exactly one side uses Linear compression. MPO, frequency lowering and
 * the compression features are copied as values. Initialize subscribes to product activation, slot
 * program swaps and program Gains/MPO notifications. A manual Gains or MPO change clears
 * IsAutorelated and drops those subscriptions until Initialize runs again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Library.UndoRedo;

namespace CyveZo.Fuse.Domain
{
    public class AutoRelateManager
    {
        #region Members
        private readonly ISession _Session;
        /// <summary>
        /// Boxed int that stays null until ReferenceProgramIndex is first assigned; reading the
        /// property before then fails on the unboxing cast.
        /// </summary>
        private object _ReferenceProgramIndex; // null or int
        #endregion

        #region Properties
        /// <summary>
        /// Selects which products ApplyRelativeChange touches; NO_EARS, or any value outside the
        /// three handled cases, changes no program, though the transaction end and mode reset still
        /// run.
        /// </summary>
        public EarSide Side { get; set; }
        /// <summary>
        /// Each Is...Included flag enables one kind of change per target program;
        /// IsFrequencyLoweringIncluded also decides whether ApplyRelativeChange opens an undo
        /// transaction.
        /// </summary>
        public bool IsGainIncluded { get; set; }
        public bool IsMPOIncluded { get; set; }
        public bool IsFrequencyLoweringIncluded { get; set; }
        public bool IsCompressionModeIncluded { get; set; }
        public bool IsCompressionLimitModeIncluded { get; set; }

        /// <summary>
        /// Looked up from the session on every access, so it follows whichever product is active at
        /// the time and may be null.
        /// </summary>
        private IActiveProduct LeftProduct
        {
            get
            {
                return _Session.GetActiveProduct(EarSide.LEFT_EAR);
            }
        }

        private IActiveProduct RightProduct
        {
            get
            {
                return _Session.GetActiveProduct(EarSide.RIGHT_EAR);
            }
        }

        public int ReferenceProgramIndex
        {
            get
            {
                return (int)_ReferenceProgramIndex;
            }

            set
            {
                if (_ReferenceProgramIndex == null || (int)_ReferenceProgramIndex != value)
                {
                    _ReferenceProgramIndex = value;
                }
            }
        }
        #endregion

        #region Constructor
        private AutoRelateManager()
            : this(null)
        {
        }

        private AutoRelateManager(ISession session)
        {
            _Session = Session.Instance;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Can be called more than once: every subscription here and in the private overload is
        /// removed before it is added, so handlers do not stack.
        /// </summary>
        public void Initialize()
        {
            Initialize(LeftProduct);
            Initialize(RightProduct);

            _Session.PropertyChanged -= OnSessionPropertyChanged;
            _Session.PropertyChanged += OnSessionPropertyChanged;
        }

        /// <summary>
        /// Stores the index for later IsAutorelated checks, then reports whether either product has
        /// more than one program and at least one of them not flagged IsAutorelated; the right
        /// product is skipped when the left already returns true.
        /// </summary>
        public bool DoPromptForAutoRelate(int referenceProgramIndex)
        {
            ReferenceProgramIndex = referenceProgramIndex;
            return DoPromptForAutoRelate(LeftProduct, referenceProgramIndex) || DoPromptForAutoRelate(RightProduct, referenceProgramIndex);
        }

        /// <summary>
        /// For a single ear, requires an active product with a current program, at least two
        /// programs and no active virtual programs; BOTH_EARS is true when either ear qualifies,
        /// and NO_EARS is always false.
        /// </summary>
        public bool CanAutoRelate(EarSide side = EarSide.BOTH_EARS)
        {
            if (side == EarSide.NO_EARS)
            {
                return false;
            }
            else if (side == EarSide.BOTH_EARS)
            {
                return CanAutoRelate(EarSide.LEFT_EAR) || CanAutoRelate(EarSide.RIGHT_EAR);
            }
            else
            {
                var product = _Session.GetActiveProduct(side);
                if (product == null ||
                    product.CurrentProgram == null ||
                    System.Linq.Enumerable.Count(product.AllPrograms) < 2 ||
                    product.VirtualPrograms.ActiveCount > 0)
                {
                    return false;
                }
            }

            return true;
        }

        public void ApplyRelativeChange(
            int referenceProgramIndexLeft,
            int referenceProgramIndexRight,
            int[] programIndecesLeft,
            int[] programIndecesRight)
        {
            // A transaction is opened only for frequency-lowering runs with a real side and none
            // already open; its result is passed to EndTransaction, so false is passed when this
            // call opened none, and the mode is reset to Create at the end in every case.
            var startTransaction = false;

            // start a transaction only if no transaction was started already and no transaction is in progress 
            if (this.Side != EarSide.NO_EARS && 
                this.IsFrequencyLoweringIncluded && 
                !UndoRedo.HasCurrentTransaction)
            {
                startTransaction = UndoRedo.StartTransaction("Changes from AutoRelate");
                UndoRedo.Instance.Mode = UndoRedo.TransactionModes.Append;
            }
            
            // For BOTH_EARS the right product is applied before the left. Initialize follows each
            // apply to restore the program subscriptions that OnGainsChanged drops if the applied
            // gains or MPO raise change notifications.
            switch (Side)
            {
                case EarSide.BOTH_EARS:
                    ApplyRelativeChange(RightProduct, referenceProgramIndexRight, programIndecesRight);
                    ApplyRelativeChange(LeftProduct, referenceProgramIndexLeft, programIndecesLeft);
                    Initialize(RightProduct);
                    Initialize(LeftProduct);
                    break;

                case EarSide.RIGHT_EAR:
                    ApplyRelativeChange(RightProduct, referenceProgramIndexRight, programIndecesRight);
                    Initialize(RightProduct);
                    break;

                case EarSide.LEFT_EAR:
                    ApplyRelativeChange(LeftProduct, referenceProgramIndexLeft, programIndecesLeft);
                    Initialize(LeftProduct);
                    break;
            }

            UndoRedo.EndTransaction(startTransaction);
            UndoRedo.Instance.Mode = UndoRedo.TransactionModes.Create;
        }

        /// <summary>
        /// Rebuilds what the program's gains, and its Satisfy start gains when Satisfy is on, would
        /// be if auto-related now from the stored reference, and compares them with its actual
        /// values. Returns true when the reference index is not below the program count. Reads
        /// ReferenceProgramIndex, so DoPromptForAutoRelate or the setter must have run first.
        /// </summary>
        public bool IsAutorelated(IActiveProduct product, Program program)
        {
            if (ReferenceProgramIndex < product.AllPrograms.Count)
            {
                var referenceProgram = product.AllPrograms[ReferenceProgramIndex];
                var delta = CalculateDelta(referenceProgram, product.IsSatisfyEnabled);
                var p = program.Clone() as Program;
                if (product.IsSatisfyEnabled)
                {
                    p.SatisfyStartGains = CalculateAutorelatedSatisfyGains(program, delta);
                }
                p.Gains = CalculateAutorelatedGains(program, delta, referenceProgram.CurrentCompressionMode);

                // With Satisfy on, both the Satisfy start gains and the gains must match; otherwise
                // only the gains are compared.
                return
                    (!product.IsSatisfyEnabled || program.SatisfyStartGains.Equals(p.SatisfyStartGains)) &&
                    program.Gains.Equals(p.Gains);
            }

            return true;
        }

        /// <summary>
        /// Covers both available and accessory slots: every non-null slot gets the program-swap
        /// handler, but only active slots have their current program watched for Gains and MPO
        /// changes.
        /// </summary>
        private void Initialize(IActiveProduct product)
        {
            if (product != null)
            {
                var programSlots = new List<ProgramSlot>();

                programSlots.AddRange(product.AvailablePrograms);
                programSlots.AddRange(product.AccessoryPrograms);

                foreach (var programSlot in programSlots)
                {
                    if (programSlot != null)
                    {
                        if (programSlot.IsActive)
                        {
                            // remove the event handler first to prevent more than one subscription
                            programSlot.Program.PropertyChanged -= OnGainsChanged;
                            programSlot.Program.PropertyChanged += OnGainsChanged;
                        }

                        // prevent more than one subscription to the same event
                        programSlot.ProgramChangedEvent -= OnSlotProgramChanged;
                        programSlot.ProgramChangedEvent += OnSlotProgramChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for a null product or a reference index not below the program count. The
        /// delta is computed once from the reference and used for every target; the reference
        /// itself and indices at or past the count are skipped. Gains are rebuilt from each
        /// target's InitialGains plus the delta, so a repeated index yields the same gains.
        /// </summary>
        private void ApplyRelativeChange(IActiveProduct product, int referenceProgramIndex, int[] programIndeces)
        {
            if (product != null && referenceProgramIndex < product.AllPrograms.Count)
            {
                var referenceProgram = product.AllPrograms[referenceProgramIndex];
                var delta = CalculateDelta(referenceProgram, product.IsSatisfyEnabled);

                foreach (var i in programIndeces)
                {
                    if (i != referenceProgramIndex && i < product.AllPrograms.Count)
                    {
                        var program = product.AllPrograms[i];
                        if (IsGainIncluded)
                        {
                            ApplyGainChange(program, delta, product.IsSatisfyEnabled, referenceProgram.CurrentCompressionMode);
                        }

                        if (IsMPOIncluded)
                        {
                            ApplyMPOChange(program, delta);
                        }

                        if (IsFrequencyLoweringIncluded)
                        {
                            this.ApplyFrequencyLoweringChange(program, delta);
                        }

                        if (this.IsCompressionModeIncluded)
                        {
                            this.ApplyCompressionModeChange(program, delta);
                        }   

                        if (this.IsCompressionLimitModeIncluded)
                        {
                            this.ApplyCompressionLimitModeChange(program, delta);
                        }

                        // Set after the changes so that if they raise Gains or MPO notifications
                        // and OnGainsChanged clears the flags, this target still ends marked.
                        program.IsAutorelated = true;
                    }
                }

                // The reference is marked even when programIndeces is empty or every index was
                // skipped.
                referenceProgram.IsAutorelated = true;
            }
        }

        /// <summary>
        /// Satisfy start gains are recomputed only when Satisfy is enabled on the product; main
        /// gains are always recomputed from the target's InitialGains.
        /// </summary>
        private void ApplyGainChange(Program program, AutoRelateProperties delta, bool isSatisfyEnabled, CurveCompressionMode referenceCompMode)
        {
            if (program != null)
            {
                if (isSatisfyEnabled)
                {
                    program.SatisfyStartGains = CalculateAutorelatedSatisfyGains(program, delta);
                }

                program.Gains = CalculateAutorelatedGains(program, delta, referenceCompMode);
            }
        }

        /// <summary>
        /// Takes the reference's MPO curves as they are rather than as an offset, so the target
        /// ends with the reference's MPO.
        /// </summary>
        private void ApplyMPOChange(Program program, AutoRelateProperties delta)
        {
            if (program != null && delta != null)
            {
                program.MPO = delta.MPO;
            }
        }

        /// <summary>
        /// Records the feature's Value for undo only inside an open transaction, then hands the
        /// reference's mode to CompressionModeManager.
        /// </summary>
        private void ApplyCompressionModeChange(Program program, AutoRelateProperties delta)
        {
            if (DoesEnvironmentContainFeature(program, "JALLERIX.CompressionMode") && delta != null)
            {
                var feature = program.Environment.Features["JALLERIX.CompressionMode"];

                if (UndoRedo.HasCurrentTransaction)
                {
                    UndoRedo.Record(feature, "Value");
                }

                this.SetCompressionAndRelatedFeatures(program, delta);
            }
        }

        private void ApplyCompressionLimitModeChange(Program program, AutoRelateProperties delta)
        {
            if (DoesEnvironmentContainFeature(program, "CompressionLimitMode") && delta != null)
            {
                var feature = program.Environment.Features["CompressionLimitMode"];

                if (UndoRedo.HasCurrentTransaction)
                {
                    UndoRedo.Record(feature, "Value");
                }

                IFeatureValue compressionLimitModeValue = delta.CompressionLimitModeValue as IFeatureValue;
                IFeatureValue compressionMode = program.Environment.Features["JALLERIX.CompressionMode"].Value as IFeatureValue;

                // Both values are required; a program without JALLERIX.CompressionMode fails on the
                // indexer above before reaching this check.
                if (compressionLimitModeValue == null || compressionMode == null)
                {
                    throw new NullReferenceException(string.Format("Error: One or both of the FeatureValue is null! {0}, {1} ", 
                        compressionLimitModeValue, 
                        compressionMode));
                }

                // Only a target whose JALLERIX.CompressionMode is Linear takes the reference's
                // limit mode and compression mode; any other mode leaves things as they were after
                // the undo record. In ApplyRelativeChange the compression-mode step runs before
                // this one when both flags are set.
                if (compressionMode.FeatureValueId == "Linear")
                {
                    feature.Value = delta.CompressionLimitModeValue;
                    this.SetCompressionAndRelatedFeatures(program, delta);
                }
            }
        }

        private void SetCompressionAndRelatedFeatures(Program program, AutoRelateProperties delta)
        {
            var compMgr = new CompressionModeManager(program, _Session);

            // Linear and SemiLinear are passed through by id and any other id becomes WDRC; a null
            // CompressionModeValue fails here when FeatureValueId is read.
            switch ((delta.CompressionModeValue as IFeatureValue).FeatureValueId)
            {
                case "Linear":
                    compMgr.SetCompressionMode(CurveCompressionMode.Linear, false);
                    break;

                case "SemiLinear":
                    compMgr.SetCompressionMode(CurveCompressionMode.SemiLinear, false);
                    break;

                default:
                    compMgr.SetCompressionMode(CurveCompressionMode.WDRC, false);
                    break;
            }
        }

        private void ApplyFrequencyLoweringChange(Program program, AutoRelateProperties delta)
        {
            if (DoesEnvironmentContainFeature(program, "FreqLow.Level") && delta != null)
            {
                // True when the reference's value turns frequency lowering on; only then are the
                // restrictions reprocessed for the target after the value is copied.
                var isChanged = this.IsFrequencyLoweringOn(delta.FrequencyLoweringValue);
                var feature = program.Environment.Features["FreqLow.Level"];

                if (UndoRedo.HasCurrentTransaction)
                {
                    UndoRedo.Record(feature, "Value");
                }

                feature.Value = delta.FrequencyLoweringValue;

                if (isChanged)
                {
                    WNRAndTSGManager.ProcessRestrictionsInFrequencyLowering(_Session, program);
                }
            }
        }

        /// <summary>
        /// A null value, an empty id and LevelOff all count as off; for example an id of LevelOff
        /// gives false and any other non-empty id gives true.
        /// </summary>
        private bool IsFrequencyLoweringOn(object value)
        {
            var result = false;

            if (value != null)
            {
                var featureValue = value as IFeatureValue;
                if (!string.IsNullOrEmpty(featureValue.FeatureValueId) &&
                    !featureValue.FeatureValueId.Equals("LevelOff"))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// The delta holds the reference's current curves minus its initial curves, matched by
        /// sound input level. For example, a gain raised from an initial 20 to 25 gives a delta of
        /// 5. Curves with no match in the initial set keep their current values. For a Linear
        /// reference the low curve is then copied to mid and high. MPO and the feature values in
        /// the result stay absolute.
        /// </summary>
        private AutoRelateProperties CalculateDelta(Program program, bool isSatisfyEnabled)
        {
            var a = new AutoRelateProperties(program);
            CurveCollection g;

            if (isSatisfyEnabled)
            {
                g = Utils.Clone(program.SatisfyInitialStartGains) as CurveCollection;
                SubtractCurve(a.SatisfyGains, g);
            }

            g = Utils.Clone(program.InitialGains) as CurveCollection;
            SubtractCurve(a.Gains, g);

            if (program.CurrentCompressionMode == CurveCompressionMode.Linear)
            {
                CurveExtension.CopyCurvesFromLowToMidAndHigh(a.Gains);
            }

            return a;
        }

        /// <summary>
        /// Starts from the target's InitialGains. The remapping branch runs only when exactly one
        /// of reference and target is Linear. For a Linear target, the delta is added first and the
        /// mid curve is then copied to low and high. For a Linear reference, the delta's mid curve
        /// is copied to low and high first and then added. Otherwise the delta is added curve by
        /// curve.
        /// </summary>
        private CurveCollection CalculateAutorelatedGains(Program program, AutoRelateProperties delta, CurveCompressionMode referenceComp)
        {
            var g = Utils.Clone(program.InitialGains) as CurveCollection;
            if (referenceComp != program.CurrentCompressionMode
                &&
                (referenceComp == CurveCompressionMode.Linear) ^ (program.CurrentCompressionMode == CurveCompressionMode.Linear))
            {
                if (program.CurrentCompressionMode == CurveCompressionMode.Linear)
                {
                    AddCurve(g, delta.Gains);
                    CurveExtension.CopyCurvesFromMidToLowAndHigh(g);
                }

                if (referenceComp == CurveCompressionMode.Linear)
                {
                    CurveExtension.CopyCurvesFromMidToLowAndHigh(delta.Gains);
                    AddCurve(g, delta.Gains);
                }
            }
            else
            {
                AddCurve(g, delta.Gains);
            }

            return g;
        }

        /// <summary>
        /// Only valid when Satisfy is enabled, because CalculateDelta reduces the delta's
        /// SatisfyGains by the initial Satisfy start gains only in that case.
        /// </summary>
        private CurveCollection CalculateAutorelatedSatisfyGains(Program program, AutoRelateProperties delta)
        {
            var g = Utils.Clone(program.SatisfyInitialStartGains) as CurveCollection;
            AddCurve(g, delta.SatisfyGains);
            return g;
        }

        /// <summary>
        /// A product with fewer than two programs never asks for a prompt; otherwise any non-null
        /// program not flagged IsAutorelated does.
        /// </summary>
        private bool DoPromptForAutoRelate(IActiveProduct product, int referenceProgramIndex)
        {
            bool result = false;

            if (product != null && product.AllPrograms.Count > 1)
            {
                foreach (var program in product.AllPrograms)
                {
                    if (program != null && !program.IsAutorelated)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Pairs curves by SoundInputLevel and calls Subtract on each minuend curve; a level
        /// missing from the subtrahend leaves that curve unchanged.
        /// </summary>
        private void SubtractCurve(CurveCollection minuend, CurveCollection subtrahend)
        {
            foreach (var c in minuend)
            {
                var minus = subtrahend.GetCurveByInputLevel(c.SoundInputLevel);
                if (minus != null)
                {
                    c.Subtract(minus);
                }
            }
        }

        /// <summary>
        /// Same level pairing as SubtractCurve, calling Add on each basis curve; levels missing
        /// from the addend stay unchanged.
        /// </summary>
        private void AddCurve(CurveCollection basis, CurveCollection addend)
        {
            foreach (var c in basis)
            {
                var plus = addend.GetCurveByInputLevel(c.SoundInputLevel);
                if (plus != null)
                {
                    c.Add(plus);
                }
            }
        }

        #region Helpers...
        private bool DoesEnvironmentContainFeature(Program program, string featureID)
        {
            return program != null && program.Environment != null && program.Environment.ContainsFeatureWithId(featureID);
        }
        #endregion
        #endregion

        #region Events handling
        /// <summary>
        /// A newly activated product gets its slots and programs subscribed, since earlier
        /// Initialize calls only covered the products active at that time.
        /// </summary>
        private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LeftProductActivated")
            {
                Initialize(LeftProduct);
            }

            if (e.PropertyName == "RightProductActivated")
            {
                Initialize(RightProduct);
            }
        }

        /// <summary>
        /// Moves the Gains/MPO subscription from the slot's old program to its new one; if the slot
        /// is inactive, neither program stays watched.
        /// </summary>
        private void OnSlotProgramChanged(object sender, CyveZo.Fuse.Common.EventArgs<Program, Program> e)
        {
            var programSlot = sender as ProgramSlot;

            if (e.OldValue != null)
            {
                e.OldValue.PropertyChanged -= OnGainsChanged;
            }

            if (programSlot.IsActive)
            {
                programSlot.Program.PropertyChanged -= OnGainsChanged;
                programSlot.Program.PropertyChanged += OnGainsChanged;
            }
        }

        /// <summary>
        /// Reacts to Gains changes, and to MPO changes only when the
        /// AllowMPOChangesToAffectAutoRelateStatus preference holds a true bool. A missing or
        /// non-bool preference, or an exception while reading it, counts as false. Reloading
        /// programs and disabled accessory programs are ignored. Otherwise every program of the
        /// product loses IsAutorelated and is unsubscribed, so later changes go unseen until
        /// Initialize runs again.
        /// </summary>
        private void OnGainsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Gains" && e.PropertyName != "MPO")
            {
                return;
            }

            if (e.PropertyName == "MPO")
            {
                bool allowMPO = false;

                try
                {
                    var allowMpo = _Session.Preferences.Find((p) => { return p.ID == "AllowMPOChangesToAffectAutoRelateStatus"; });
                    if (allowMpo != null && allowMpo.Value != null && allowMpo.Value is bool)
                    {
                        allowMPO = (bool)allowMpo.Value;
                    }
                }
                catch (Exception exception)
                {
                    ExceptionHandler.HandleException(exception);
                }
                
                if (!allowMPO)
                {
                    return;
                }
            }

            var program = sender as Program;

            if (program == null || program.IsReloading || program.IsDisabledAccessoryProgram)
            {
                return;
            }
            var product = program.GetActiveProduct();

            if (product != null)
            {
                foreach (var p in product.AllPrograms)
                {
                    p.PropertyChanged -= OnGainsChanged;
                    p.IsAutorelated = false;
                }
            }
        }
        #endregion

        #region Instance
        /// <summary>
        /// Built during type initialization through the private constructor; it is the only
        /// instance this class creates, so its flags and reference index are shared by every
        /// caller.
        /// </summary>
        public static readonly AutoRelateManager Instance = new AutoRelateManager(Session.Instance);
        #endregion
    }
}
