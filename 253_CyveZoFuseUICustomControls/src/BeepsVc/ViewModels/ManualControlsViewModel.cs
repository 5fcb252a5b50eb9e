/*
 * Builds the manual-controls screen for both ears by creating one MultiButtonViewModel child per
 * side and keeping the two in step. The constructor wires each child's events, and side-specific
 * feature and device-option queries decide which control kinds show. Copy requests and
 * volume-range changes go through CopyAction, which picks the source child as the one opposite the
 * target. Child events and the retrieval service's AllDirty event are subscribed at construction
 * and detached in ReleaseManagedResources. Snapshot and revert calls are passed on to every child
 * that supports snapshots.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.Interfaces;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels
{
    internal class ManualControlsViewModel : BeepsBaseViewModel
    {
        public static class LocalStringIDs
        {
            public static readonly string Copy = "2915";
            public static readonly string ManualControls = "7835";
            public static readonly string SinglePushButtonMessage = "8739";
        }

        /// <summary>
        /// Key for the copy command; the command's parameter names the target ear, which CopyAction
        /// parses.
        /// </summary>
        public static class CommandKeys
        {
            public const string Copy = "Copy";
        }

        /// <summary>
        /// UI category that marks a feature as a multibutton function; both multibutton checks
        /// count features with this category.
        /// </summary>
        private const string MultiButtonUICategory = "ToggleButton";
        private const string ProgramShiftFeatureValueId = "ProgramShift";

        private readonly IFeatureRetrievalService _RetrievalService;
        private readonly IDeviceOptionsService _DeviceOptionsService;
        /// <summary>
        /// Backing field only; the setter below raises a change notification on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        private Visibility _SinglePushButtonVisibility;

        public ManualControlsViewModel(IServiceFactory factory, Dictionary<EarSide, IMelodyPlayingService> melodyServices)
            : base(factory, melodyServices)
        {
            _RetrievalService = factory.GetFeatureRetrievalService();
            _DeviceOptionsService = factory.GetDeviceOptionsService();

            _RetrievalService.AllDirty += HandleAllDirty;
            AddStrings(typeof(LocalStringIDs));
            AddCommand(CommandKeys.Copy, new DelegateCommand(p => CopyTo(p)));

            // Starts collapsed; each AssingChild call below recalculates it from the session's
            // products.
            SinglePushButtonVisibility = Visibility.Collapsed;

            // Children are stored under the side's ToString() text, which is the key CopyAction
            // and OnSinglePushButtonChanged later look up.
            AssingChild(factory, melodyServices, EarSide.RIGHT_EAR);
            AssingChild(factory, melodyServices, EarSide.LEFT_EAR);
        }

        public bool HasManualControl
        {
            get
            {
                return HasManualControlOnLeft || HasManualControlOnRight;
            }
        }

        public bool HasManualControlOnLeft
        {
            get
            {
                return CheckManualControlOptions(EarSide.LEFT_EAR);
            }
        }

        public bool HasManualControlOnRight
        {
            get
            {
                return CheckManualControlOptions(EarSide.RIGHT_EAR);
            }
        }

        public bool IsMultibuttonAvailable
        {
            get
            {
                return IsLeftMultibuttonAvailable || IsRightMultibuttonAvailable;
            }
        }

        public bool IsLeftMultibuttonAvailable
        {
            get
            {
                return HasMultibuttonFeatures(EarSide.LEFT_EAR);
            }
        }

        public bool IsRightMultibuttonAvailable
        {
            get
            {
                return HasMultibuttonFeatures(EarSide.RIGHT_EAR);
            }
        }

        public bool IsLeftLongPushDownButtonAvailable
        {
            get
            {
                return HasLongPushDownButtonFeature(EarSide.LEFT_EAR);
            }
        }

        public bool IsRightLongPushDownButtonAvailable
        {
            get
            {
                return HasLongPushDownButtonFeature(EarSide.RIGHT_EAR);
            }
        }

        public bool IsCopyAvailable
        {
            get
            {
                return DoBothSidesHaveSameOption();
            }
        }

        public Visibility SinglePushButtonVisibility
        {
            get
            {
                return this._SinglePushButtonVisibility;
            }
            set
            {
                this._SinglePushButtonVisibility = value;
                this.RaisePropertyChanged(() => this.SinglePushButtonVisibility);
            }
        }

        /// <summary>
        /// Each child runs ValidateProgramChangedMissedInformationIcon right after being added, so
        /// the visibility is recomputed once per side during construction.
        /// </summary>
        private void AssingChild(IServiceFactory factory, Dictionary<EarSide, IMelodyPlayingService> melodyServices, EarSide side)
        {
            MultiButtonViewModel multiButtonViewModel = new MultiButtonViewModel(factory, melodyServices, side);
            multiButtonViewModel.VolumeRangeChanged += OnVolumeRangeChanged;
            multiButtonViewModel.SinglePushButtonChanged += OnSinglePushButtonChanged;
            multiButtonViewModel.ButtonFunctionChanged += OnButtonFunctionChanged;
            ChildViewModels.Add(side.ToString(), multiButtonViewModel);
            ValidateProgramChangedMissedInformationIcon();
        }

        /// <summary>
        /// Detaches the handlers added in AssingChild and the constructor so the children and the
        /// retrieval service do not keep this instance alive.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            // Only MultiButtonViewModel children had handlers attached; other children are
            // skipped.
            foreach (ViewModelBase viewModelBase in ChildViewModels)
            {
                MultiButtonViewModel multiButtonViewModel = viewModelBase as MultiButtonViewModel;
                if (multiButtonViewModel != null)
                {
                    multiButtonViewModel.VolumeRangeChanged -= OnVolumeRangeChanged;
                    multiButtonViewModel.SinglePushButtonChanged -= OnSinglePushButtonChanged;
                    multiButtonViewModel.ButtonFunctionChanged -= OnButtonFunctionChanged;
                }
            }
            _RetrievalService.AllDirty -= HandleAllDirty;
            base.ReleaseManagedResources();
        }

        /// <summary>
        /// Returns true when both ears offer the same control kind, checked in order: multibutton,
        /// then long push-down button, then generic manual control. Manual control is false on any
        /// side with multibutton, so the third check only matters when neither side has multibutton
        /// features.
        /// </summary>
        private bool DoBothSidesHaveSameOption()
        {
            bool result = false;
            if (IsRightMultibuttonAvailable && IsLeftMultibuttonAvailable)
            {
                result = true;
            }
            else if (IsRightLongPushDownButtonAvailable && IsLeftLongPushDownButtonAvailable)
            {
                result = true;
            }
            else if (HasManualControlOnRight && HasManualControlOnLeft)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Manual controls are reported only for a side without multibutton features; such a side
        /// qualifies if it is wireless or has the BTE or Reciever device option.
        /// </summary>
        private bool CheckManualControlOptions(EarSide side)
        {
            bool result = false;
            bool flag = (side == EarSide.RIGHT_EAR) ? IsRightMultibuttonAvailable : IsLeftMultibuttonAvailable;
            if (!flag)
            {
                result = (_DeviceOptionsService.IsWireless(side) || HasOption(side, DeviceOptions.BTE) || HasOption(side, DeviceOptions.Reciever));
            }
            return result;
        }

        /// <summary>
        /// The has option.
        /// </summary>
        /// <param name="side">
        /// The side.
        /// </param>
        /// <param name="option">
        /// The option.
        /// </param>
        /// <returns>
        /// The has option.
        /// </returns>
        private bool HasOption(EarSide side, DeviceOptions option)
        {
            return _DeviceOptionsService.Exists(side, option);
        }

        private bool HasMultibuttonFeatures(EarSide side)
        {
            // A null result from the retrieval service counts as no features, so the side reports
            // no multibutton.
            return (_RetrievalService.Get(side, fea => fea.UICategory == MultiButtonUICategory) ?? Enumerable.Empty<IFeature>()).Count<IFeature>() > 0;
        }

        private bool HasLongPushDownButtonFeature(EarSide side)
        {
            // Needs the IsWLSPBTE device check and exactly one ToggleButton feature; with two or
            // more such features this returns false even though multibutton is available.
            return _DeviceOptionsService.IsWLSPBTE(side) && (_RetrievalService.Get(side, fea => fea.UICategory == MultiButtonUICategory) ?? Enumerable.Empty<IFeature>()).Count<IFeature>() == 1;
        }

        /// <summary>
        /// The copy to.
        /// </summary>
        /// <param name="targetSide">
        /// The target side.
        /// </param>
        public void CopyTo(object targetSide)
        {
            // The E2E volume-sync child is looked up by its fixed key; the as-cast yields null if
            // that entry is not this type.
            CyveZo.Fuse.UI.CustomControls.EarToEar.E2EVolumeSyncViewModel e2EVolumeSyncViewModel = ChildViewModels["E2EVolumeSyncViewModel"] as CyveZo.Fuse.UI.CustomControls.EarToEar.E2EVolumeSyncViewModel;
            // While sync is on, OnVolumeRangeChanged copies ranges to the other ear. Detaching it
            // during the copy keeps range changes made by CopyFrom from triggering a second copy
            // back. It is re-attached afterwards.
            UnRegisterVCSyncEvent(e2EVolumeSyncViewModel);
            CopyAction(targetSide, delegate(MultiButtonViewModel src, MultiButtonViewModel target)
            {
                target.CopyFrom(src);
            });
            RegisterVCSyncEvent(e2EVolumeSyncViewModel);
        }

        private void RegisterVCSyncEvent(CyveZo.Fuse.UI.CustomControls.EarToEar.E2EVolumeSyncViewModel vm)
        {
            // Mirrors UnRegisterVCSyncEvent: handlers are re-added only under the same non-null,
            // sync-on condition that caused their removal.
            if (vm != null && vm.IsVolumeSyncOn)
            {
                foreach (ViewModelBase viewModelBase in ChildViewModels)
                {
                    MultiButtonViewModel multiButtonViewModel = viewModelBase as MultiButtonViewModel;
                    if (multiButtonViewModel != null)
                    {
                        multiButtonViewModel.VolumeRangeChanged += OnVolumeRangeChanged;
                    }
                }
            }
        }

        private void UnRegisterVCSyncEvent(CyveZo.Fuse.UI.CustomControls.EarToEar.E2EVolumeSyncViewModel vm)
        {
            if (vm != null && vm.IsVolumeSyncOn)
            {
                foreach (ViewModelBase viewModelBase in ChildViewModels)
                {
                    MultiButtonViewModel multiButtonViewModel = viewModelBase as MultiButtonViewModel;
                    if (multiButtonViewModel != null)
                    {
                        multiButtonViewModel.VolumeRangeChanged -= OnVolumeRangeChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Called by a child after its volume range changes; mirrors the ranges onto the opposite
        /// ear only when volume sync is on.
        /// </summary>
        private void OnVolumeRangeChanged(EarSide sourceSide)
        {
            CyveZo.Fuse.UI.CustomControls.EarToEar.E2EVolumeSyncViewModel e2EVolumeSyncViewModel = ChildViewModels["E2EVolumeSyncViewModel"] as CyveZo.Fuse.UI.CustomControls.EarToEar.E2EVolumeSyncViewModel;
            if (e2EVolumeSyncViewModel != null)
            {
                if (e2EVolumeSyncViewModel.IsVolumeSyncOn)
                {
                    // Converts the source side into the target side, since CopyAction expects the
                    // target. For example, a change on RIGHT_EAR gives target LEFT_EAR, and
                    // CopyAction then uses the right child as source.
                    EarSide sss = (sourceSide == EarSide.RIGHT_EAR) ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;
                    CopyAction(sss, delegate(MultiButtonViewModel src, MultiButtonViewModel target)
                    {
                        target.CopyVolumeRanges(src);
                    });
                }
            }
        }

        /// <summary>
        /// Takes the target as an object because the copy command passes its parameter through
        /// unchanged. Its text is parsed as an EarSide, and the source is the other ear's child.
        /// </summary>
        private void CopyAction(object targetSide, Action<MultiButtonViewModel, MultiButtonViewModel> action)
        {
            string text = targetSide.ToString();
            EarSide earSide = EarSide.NO_EARS;
            Enum.TryParse<EarSide>(text, out earSide);
            // Source is the left child when the target is RIGHT_EAR and the right child otherwise.
            // For example, "LEFT_EAR" parses to LEFT_EAR, so the key is "RIGHT_EAR" and the copy
            // runs right to left.
            string key = (earSide == EarSide.RIGHT_EAR) ? EarSide.LEFT_EAR.ToString() : EarSide.RIGHT_EAR.ToString();
            MultiButtonViewModel src = ChildViewModels[key] as MultiButtonViewModel;
            MultiButtonViewModel target = ChildViewModels[earSide.ToString()] as MultiButtonViewModel;
            action.Invoke(src, target);
        }

        /// <summary>
        /// Forwards a single-push-button change from one ear to the opposite ear's child so that it
        /// can validate its own setting against the new type and feature value.
        /// </summary>
        private void OnSinglePushButtonChanged(EarSide side, SinglePushButtonTypes singlePushButtonTypes, string featureValueId)
        {
            MultiButtonViewModel multiButtonViewModel = ChildViewModels[side.GetOppositeSide().ToString()] as MultiButtonViewModel;
            if (multiButtonViewModel != null)
            {
                multiButtonViewModel.ValidateSinglePushButton(singlePushButtonTypes, featureValueId);
            }
        }

        private void OnButtonFunctionChanged()
        {
            ValidateProgramChangedMissedInformationIcon();
        }

        /// <summary>
        /// Shows the single-push-button message when program changing cannot be done. For a
        /// binaural session without an E2E fitting in progress, either side missing it is enough;
        /// otherwise both sides must miss it. Without a session, the visibility is left as it was.
        /// </summary>
        private void ValidateProgramChangedMissedInformationIcon()
        {
            ISession session = Factory.GetSession();
            if (!(session == null))
            {
                bool isProgramChangeRightFunctionMissed = IsProgramChangeFunctionMissed(session, session.GetActiveProduct(EarSide.RIGHT_EAR));
                bool isProgramChangeLeftFunctionMissed = IsProgramChangeFunctionMissed(session, session.GetActiveProduct(EarSide.LEFT_EAR));
                bool flag = session.IsBinaural && !session.IsE2EEnabledFittingInProgress();
                if (flag)
                {
                    SinglePushButtonVisibility = ((isProgramChangeRightFunctionMissed || isProgramChangeLeftFunctionMissed) ? Visibility.Visible : Visibility.Collapsed);
                }
                else
                {
                    // A side with no active product counts as missing, so in a one-ear fitting the
                    // fitted side decides. For example, if left is null and right has three
                    // programs but no way to change them, the message becomes visible.
                    SinglePushButtonVisibility = ((isProgramChangeRightFunctionMissed && isProgramChangeLeftFunctionMissed) ? Visibility.Visible : Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// Treats a missing product as missed. A product with one or zero active programs never
        /// misses, since there is nothing to switch between.
        /// </summary>
        private static bool IsProgramChangeFunctionMissed(ISession session, ActiveProduct product)
        {
            bool result = true;
            if (product != null)
            {
                result = (product != null && (product.AvailablePrograms.ActiveCount > 1 && !product.HasAtLeastOnWayToChangeProgram()));
            }
            return result;
        }

        /// <summary>
        /// True only when the feature's current value is a feature value whose ID is the
        /// program-shift value.
        /// </summary>
        private bool IsProgramChangeSelected(IMultiButtonFeature multiButtonFeature)
        {
            bool result = false;
            if (multiButtonFeature != null && multiButtonFeature.Value is IFeatureValue)
            {
                IFeatureValue featureValue = (IFeatureValue)multiButtonFeature.Value;
                result = (featureValue.FeatureValueId == ProgramShiftFeatureValueId);
            }
            return result;
        }

        /// <summary>
        /// Reverts to the snapshot state created with TakeSnapshot.
        /// </summary>
        public override void RevertToSnapshot()
        {
            PerformSnapshotActionOnChildren(delegate(ITakeSnapshots snapshottable)
            {
                snapshottable.RevertToSnapshot();
            });
        }

        /// <summary>
        /// Captures each child's state; RevertToSnapshot later restores the children from these
        /// snapshots.
        /// </summary>
        public override void TakeSnapshot()
        {
            PerformSnapshotActionOnChildren(delegate(ITakeSnapshots snapshottable)
            {
                snapshottable.TakeSnapshot();
            });
        }

        private void PerformSnapshotActionOnChildren(Action<ITakeSnapshots> snapshotAction)
        {
            // Acts on every child that supports snapshots, not only the per-side multibutton
            // children.
            foreach (ViewModelBase viewModelBase in ChildViewModels.Where((ViewModelBase cvm) => cvm is ITakeSnapshots))
            {
                ITakeSnapshots takeSnapshots = viewModelBase as ITakeSnapshots;
                if (takeSnapshots != null)
                {
                    snapshotAction.Invoke(takeSnapshots);
                }
            }
        }
    }
}
