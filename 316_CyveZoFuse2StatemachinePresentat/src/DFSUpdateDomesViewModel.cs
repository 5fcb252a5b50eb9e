/*
 * Edits the dome, tube and dome size physical properties of the connected ear sides in an
 * update-domes dialog. It compares two sets of values from the base class: selected values
 * (GetPhysicalProperties) and current values (GetCurrentPhysicalProperties). When the dialog
 * context asks for it, a static table of original values is cleared and refilled, and that table
 * is shared by every instance. The Apply button is enabled only while the selected and current
 * values differ. Apply writes the selected values, publishes DomeUpdatedEvent, records in the
 * context whether the domes differ from the originals, and closes the dialog. Cancel writes the
 * current values back if anything differs, marks the context as canceled and closes.
 */
namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using CyveZo.Fuse3.Component.Interfaces;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using Prism.Events;
    using CyveZo.XPlatform.Common;
    using CyveZo.Fuse3.Material;
    using CyveZo.Fuse2.StringService.Interfaces;
    using Prism.Commands;
    using CyveZo.Fuse3.Dialogs.Interfaces;
    using System;
    using CyveZo.Fuse2.UICommon;
    using Prism.Services.Dialogs;
    using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
    using CyveZo.Fuse3.Logging;
    using CyveZo.XPlatform.Logging.Interfaces;
    using CyveZo.Fuse3.DomainSupport.Interfaces;
    using CyveZo.Fuse3.Domain.Interfaces;
    using DRANOZA.Fitting.Preferences;
    using CyveZo.Fuse3.Component;
    using CyveZo.Fuse2.Domain;
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.Fuse3.Controls.Extended.Interfaces;
    using CyveZo.Fuse3.Bindable.Interfaces;

    public class DFSUpdateDomesViewModel : PhysicalPropertiesBaseViewModel, IDFSUpdateDomesViewModel
    {
        /// <summary>
        /// Because this field is static, originals recorded by one instance stay available to later
        /// instances until a context with the initialize flag clears them.
        /// </summary>
        private static IDictionary<EarSide, PhysicalProperties> _OriginalPhysicalProperties;

        /// <summary>
        /// AddStrings registers this whole class by type; this class looks up only Apply and Cancel
        /// itself, for the footer buttons.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string Copy = "2915";
            public const string Apply = "7780";//Apply
            public const string Cancel = "2190";//Cancel
            public const string RightInstrument = "3760";//Right
            public const string LeftInstrument = "3761";//Left
            public const string RightCopyToolTip = "9658";// _CopyToRightToolTip
            public const string LeftCopyToolTip = "9659";// _CopyToLeftToolTip
        }
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly IStateMachineScreenLayout _ScreenLayout;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

        private static IDictionary<EarSide, PhysicalProperties> OriginalPhysicalProperties
        {
            get
            {
                // Created on first use, so callers never see a null table.
                if (_OriginalPhysicalProperties == null)
                {
                    _OriginalPhysicalProperties = new Dictionary<EarSide, PhysicalProperties>();
                }
                return _OriginalPhysicalProperties;
            }
        }

        public override bool IncludeHeader =>
            false;

        protected bool IsDirty
        {
            get
            {
                // Dirty means at least one concerned side has selected values that differ from its
                // current values.
                return !ComparePhysicalProperties2CurrentValues();
            }
        }

        protected bool MatchingSidesPhysicalProperties
        {
            get
            {
                // True only when both sides are concerned and their selected values compare equal,
                // so it is always false for a single-sided fitting.
                return this.CompareSidesPhysicalProperties();
            }
        }

        public DFSUpdateDomesViewModel(IStringServiceManager stringService,
                                       ICyveZoDialogService cyvezoDialogService,
                                       IStateMachineScreenLayout screenLayout,
                                       IEventAggregator eventAggregator,
                                       IAudiogramChartAndInstrumentContentProvider sideContentProvider,
                                       IFittingAPIPhysicalPropertiesHandler physicalPropertiesHandler,
                                       IFittingAPIConnectionHandler connectionHandler,
                                       IStatemachinePresentationFactory presentationFactory,
                                       IBindableFactory bindableFactory,
                                       IControlsExtendedFactory controlsExtendedFactory,
                                       IFittingAPISessionPropertiesHandler sessionProperties,
                                       IFittingAPIReconfigurationHandler reconfigurationHandler,
                                       IFittingAPICrosBiCrosHandler crosBiCrosHandler,
                                       ILogger logger)
                                       : base(stringService,
                                              cyvezoDialogService,
                                              screenLayout,
                                              eventAggregator,
                                              sideContentProvider,
                                              physicalPropertiesHandler,
                                              presentationFactory,
                                              bindableFactory,
                                              controlsExtendedFactory,
                                              sessionProperties,
                                              reconfigurationHandler,
                                              crosBiCrosHandler,
                                              logger)
        {
            // Registers the string ids for later GetString calls, such as the footer labels.
            this.AddStrings(typeof(RunTimeStringIDs));

            this._ConnectionHandler = connectionHandler;
            this._EventAggregator = eventAggregator;
            this._ScreenLayout = screenLayout;
            this._SessionProperties = sessionProperties;
            // The footer shows buttons, and the footer and both content layouts take their break
            // points from their parent.
            this._ScreenLayout.FooterViewModel.IsBreakPointBasedOnParent = true;
            this._ScreenLayout.FooterViewModel.FooterType = FooterType.Button;

            screenLayout.UpperContentLayout.IsBreakPointBasedOnParent = true;
            screenLayout.LowerContentLayout.IsBreakPointBasedOnParent = true;
        }

        public override async Task InitializeAsync()
        {
            // The guard makes the body run once per instance, even if InitializeAsync is called
            // again.
            if (!this.IsInitializedAsync)
            {
                UpdateDomesDialogContext context = this.DialogContext as UpdateDomesDialogContext;
                await base.InitializeAsync();
                // A missing context or a false flag keeps whatever originals were recorded
                // earlier; otherwise the table is emptied and refilled from the current values of
                // the concerned sides.
                if (context?.InitializeOriginalPhysicalProperies ?? false)
                {
                    OriginalPhysicalProperties.Clear();
                    this.InitializeOriginalPhysicalProperties(this.ConcernedSide);
                }

                // When one side is connected and the other is simulated, the lower sections tagged
                // with the simulated side or with Both are disabled. For example, with Left
                // simulated, sections tagged "Left" and "Both" are disabled and "Right" stays
                // editable.
                if (this._ScreenLayout.LowerContentLayout?.Sections != null && this._SessionProperties.IsOneSideConnectedOneSideSimulated())
                {
                    string lStr = this._SessionProperties.GetSimulatedSide().ToString();
                    string bStr = EarSide.Both.ToString();
                    foreach (ISectionItem item in this._ScreenLayout.LowerContentLayout.Sections)
                    {
                        // Tags are matched by their string text against the EarSide names, so a
                        // tag whose text is not exactly one of these names never matches.
                        if (lStr.CompareTo(item.Tag.ToString()) == 0 || bStr.CompareTo(item.Tag.ToString()) == 0)
                        {
                            if (item.Content is IObjectItemsViewModel objectItemViewModel)
                            {
                                objectItemViewModel.Items.IsEnabled = false;
                            }
                        }
                    }
                }
            }
        }

        protected override void SetConcernedSide()
        {
            // ConcernedSide follows the side reported as connected, which may be a single side or
            // Both; every later per-side check filters on it.
            this.ConcernedSide = this._ConnectionHandler.ConnectedSide;
        }

        protected override Task InitializeParametersAsync()
        {
            this.SetConcernedSide();
            UpdateDomesDialogContext context = this.DialogContext as UpdateDomesDialogContext;
            // Each side's product data is taken from the context only when the context supplies a
            // product for that side. The four members are copied one by one into the existing
            // information objects, and a side without a product keeps its base values.
            if (context?.LeftProductInformation?.Product != null)
            {
                LeftProductInformation.Product = context.LeftProductInformation.Product;
                LeftProductInformation.DeviceInformation = context.LeftProductInformation.DeviceInformation;
                LeftProductInformation.DeviceCalibration = context.LeftProductInformation.DeviceCalibration;
                LeftProductInformation.PhysicalProperties = context.LeftProductInformation.PhysicalProperties;
            }
            if (context?.RightProductInformation?.Product != null)
            {
                RightProductInformation.Product = context.RightProductInformation.Product;
                RightProductInformation.DeviceInformation = context.RightProductInformation.DeviceInformation;
                RightProductInformation.DeviceCalibration = context.RightProductInformation.DeviceCalibration;
                RightProductInformation.PhysicalProperties = context.RightProductInformation.PhysicalProperties;
            }
            return Task.CompletedTask;
        }

        protected override IList<IBindableUIElementViewModel> GetFooterItems()
        {
            DelegateCommand cancelCommand = new DelegateCommand(() => { this.Cancel().Await(); });
            // IsDirty is computed rather than stored, so ObservesProperty re-enables Apply only
            // because NotifyPhysicalPropertiesChanged raises "IsDirty" by name.
            DelegateCommand saveCommand = new DelegateCommand(() => { this.Save().Await(); }, () => this.IsDirty)
                                            .ObservesProperty(() => this.IsDirty);
            IList<IBindableUIElementViewModel> fottersItems = new List<IBindableUIElementViewModel>();
            fottersItems.Add(this.PresentationFactory.CreateFooterItem(saveCommand, this.GetString(RunTimeStringIDs.Apply), null, null, "", FooterButtonType.Normal));
            fottersItems.Add(this.PresentationFactory.CreateFooterItem(cancelCommand, this.GetString(RunTimeStringIDs.Cancel), null, null, "", FooterButtonType.Normal));
            return fottersItems;
        }

        protected override IList<IBindableUIElementViewModel> GeSecondaryItems()
        {
            // This dialog has no secondary items, so the list is returned empty.
            IList<IBindableUIElementViewModel> secondaryItems = new List<IBindableUIElementViewModel>();

            return secondaryItems;
        }

        /// <summary>
        /// With the default Both, the method checks Left and Right and is true only if both match.
        /// A monaural side that is not concerned counts as unchanged. A side also counts as
        /// unchanged when its selected values are null or its current values have no dome. For
        /// example, with only Right connected, the Left check returns true without comparing, so
        /// the result equals the Right comparison.
        /// </summary>
        private bool ComparePhysicalProperties2CurrentValues(EarSide side = EarSide.Both)
        {
            bool result = true;

            if (side.IsBinaural())
            {
                result = this.ComparePhysicalProperties2CurrentValues(EarSide.Left) && this.ComparePhysicalProperties2CurrentValues(EarSide.Right);
            }
            else if (side.IsMonaural() && this.ConcernedSide.ContainsSide(side))
            {
                PhysicalProperties selectedPhysdicalProperties = this.GetPhysicalProperties(side);
                PhysicalProperties currentPhysicalProperties = this.GetCurrentPhysicalProperties(side);
                if (selectedPhysdicalProperties != null)
                {
                    if (currentPhysicalProperties?.Dome != null)
                    {
                        result = PhysicalProperties.Compare(selectedPhysdicalProperties, currentPhysicalProperties);
                    }
                }

                // Logged only for monaural sides that were actually checked.
                CyveZoLogger.Instance.Log($"PhysicalProperties:: SelectedPhysicalProperties={selectedPhysdicalProperties} CurrentPhysicalProperties={currentPhysicalProperties} are equal={result}", Category.Debug);
            }

            return result;
        }

        private bool CompareSidesPhysicalProperties()
        {
            bool result = false;
            // On a single-sided fitting there is no other side to match, so the result stays
            // false.
            if (this.ConcernedSide.IsBinaural())
            {
                result = PhysicalProperties.Compare(this.GetPhysicalProperties(EarSide.Left), this.GetPhysicalProperties(EarSide.Right));
            }

            return result;
        }

        protected void CopyPhysicalPropertiesToOtherSide(EarSide? side)
        {
            // Copies only from one named side to the other, and only when both sides are concerned
            // and the sender has a dome id. The dome id is selected on the receiving side as a
            // Vent feature. Tube and dome size follow only if the returned value is an
            // IVentFeatureValue that supports them. For example, copying from Left selects on
            // Right, and a vent without tube support leaves Right's tube unchanged.
            if (side != null && side.Value.IsMonaural() && this.ConcernedSide.IsBinaural())
            {
                PhysicalProperties senderSidePhysical = this.GetPhysicalProperties(side.Value);
                var domeValueID = senderSidePhysical.Dome?.FeatureValueId;
                if (!string.IsNullOrEmpty(domeValueID))
                {
                    EarSide resiverSide = side.Value.ReturnOppositeSide();
                    IVentFeatureValue ventType = this.SelectOnCopyFeature(resiverSide, PhysicalPropertyTypes.Vent, domeValueID, senderSidePhysical.Dome?.FeatureValueStringId) as IVentFeatureValue;
                    if (ventType != null && ventType.CanSupportTubeSizes)
                    {
                        this.SelectOnCopyFeature(resiverSide, PhysicalPropertyTypes.Tube, senderSidePhysical.Tube?.FeatureValueId, senderSidePhysical.Tube?.FeatureValueStringId);
                    }

                    if (ventType != null && ventType.CanSupportDomes)
                    {
                        this.SelectOnCopyFeature(resiverSide, PhysicalPropertyTypes.DomeSize, senderSidePhysical.DomeSize?.FeatureValueId, senderSidePhysical.DomeSize?.FeatureValueStringId);
                    }
                }

            }
        }

        private void InitializeOriginalPhysicalProperties(EarSide side)
        {
            // Both is split into Left and Right. A side that is not concerned gets no entry, and
            // the indexer overwrites an existing entry for a side.
            if (side.IsBinaural())
            {
                this.InitializeOriginalPhysicalProperties(EarSide.Left);
                this.InitializeOriginalPhysicalProperties(EarSide.Right);
            }
            else if (this.ConcernedSide.ContainsSide(side))
            {
                PhysicalProperties selectedPhysicalProperties = this.GetCurrentPhysicalProperties(side);
                // The stored entry is a new PhysicalProperties built from the current Dome, Tube
                // and DomeSize, so it is a separate object from the current one.
                OriginalPhysicalProperties[side] = new PhysicalProperties(selectedPhysicalProperties.Dome, selectedPhysicalProperties.Tube, selectedPhysicalProperties.DomeSize);
            }
        }

        protected override void NotifyPhysicalPropertiesChanged()
        {
            // Both values are computed, so bindings and the Apply command learn of changes only
            // through these named notifications.
            this.RaisePropertyChanged("IsDirty");
            this.RaisePropertyChanged("MatchingSidesPhysicalProperties");
        }

        private Task RestorePhysicalProperties(EarSide side)
        {
            // Applies the side's selected values through the same call that Save uses.
            PhysicalProperties selectedPhysicalProperties = this.GetPhysicalProperties(side);
            return this.ApplySelectedPhysicalPropertiesForSide(side, selectedPhysicalProperties, true);
        }

        private async Task Cancel()
        {
            // Current values are re-applied to the right side first and then the left, each only
            // if concerned; DomeUpdatedEvent is not published and DomesChanged is left untouched.
            if (this.IsDirty)
            {
                // User has dirty changes on the screen that were noy saved yet, restore original physical properties when user click on cancel button
                if (this.ConcernedSide.ContainsSide(EarSide.Right))
                {
                    await this.ApplySelectedPhysicalPropertiesForSide(EarSide.Right, this.GetCurrentPhysicalProperties(EarSide.Right), true);
                }
                if (this.ConcernedSide.ContainsSide(EarSide.Left))
                {
                    await this.ApplySelectedPhysicalPropertiesForSide(EarSide.Left, this.GetCurrentPhysicalProperties(EarSide.Left), true);
                }
            }
            await this.Canceled();
        }

        private Task Canceled()
        {
            // The dialog closes with a null result even without a context; the Canceled flag is
            // set only when a context exists.
            UpdateDomesDialogContext context = this.DialogContext as UpdateDomesDialogContext;
            if (context != null)
            {
                context.Canceled = true;
            }
            return this.RaiseRequestClose(null);
        }

        private async Task Save()
        {
            // Both sides are written before the single DomeUpdatedEvent is published.
            if (this.IsDirty)
            {
                if (this.ConcernedSide.ContainsSide(EarSide.Right))
                {
                    await this.ApplySelectedPhysicalPropertiesForSide(EarSide.Right, this.GetPhysicalProperties(EarSide.Right), true);
                }
                if (this.ConcernedSide.ContainsSide(EarSide.Left))
                {
                    await this.ApplySelectedPhysicalPropertiesForSide(EarSide.Left, this.GetPhysicalProperties(EarSide.Left), true);
                }
                this._EventAggregator?.GetEvent<DomeUpdatedEvent>().Publish(EventArgs.Empty);
            }
            // Runs even when nothing is dirty, so DomesChanged is always recomputed and the dialog
            // always closes after Apply.
            await this.VerifyDomesChanged(true);
        }
        private bool VerifyDomesChangedForSide(EarSide side, bool compareNewValues)
        {
            bool result = false;

            // Both, or a side that is not concerned, yields false. A side with no recorded
            // original is compared against null.
            if (side.IsMonaural() && this.ConcernedSide.ContainsSide(side))
            {
                if (!OriginalPhysicalProperties.TryGetValue(side, out PhysicalProperties originalPhysicalProperties))
                {
                    originalPhysicalProperties = null;
                }
                // compareNewValues picks the selected values that are about to be applied over the
                // values currently in effect.
                PhysicalProperties selectedPhysicalProperties = compareNewValues ? this.GetPhysicalProperties(side) : this.GetCurrentPhysicalProperties(side);
                result = PhysicalProperties.Compare(originalPhysicalProperties, selectedPhysicalProperties) == false;
            }

            return result;
        }

        private Task VerifyDomesChanged(bool compareNewValues)
        {
            UpdateDomesDialogContext context = this.DialogContext as UpdateDomesDialogContext;
            if (context != null)
            {
                // DomesChanged becomes true if either side differs from its original; Save passes
                // true, so the new selected values are compared.
                context.DomesChanged = this.VerifyDomesChangedForSide(EarSide.Left, compareNewValues) || this.VerifyDomesChangedForSide(EarSide.Right, compareNewValues);
            }

            return this.RaiseRequestClose(null);
        }
    }
}
