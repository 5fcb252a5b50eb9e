/*
 * Builds a two-level header for delayed activation: a slider for the activation level with a combo
 * child for the activation length. When the length child exists, each side's length feature is
 * watched, the child is enabled per side from the level's enabled state, and the level's demo
 * melody command is picked from the chosen length. Any length change recomputes the command on
 * both sides. Toggling the level writes the matching boolean feature and re-syncs the child. The
 * length subscriptions are removed in ReleaseManagedResources.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Support.Models;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels
{
    public class SmartStartViewModel : BeepsBaseViewModel
    {
        public SmartStartViewModel(IServiceFactory factory, Dictionary<EarSide, IMelodyPlayingService> melodyServices) : base(factory, melodyServices)
        {
        }

        protected override CombinedModel MakeHeader(object parameter)
        {
            // The level feature becomes the header, and the length feature becomes its child,
            // shown as a combo.
            CombinedModel header = GetCombinedFeatureFromService("MelodyPlayer.DelayedActivationLevel", MelodyUIPresenter.SliderType);
            header.Child = GetCombinedFeatureFromService("MelodyPlayer.DelayedActivationLength", MelodyUIPresenter.ComboType);
            // Without a length feature there is nothing to subscribe to and no length to build a
            // command from, so the header is returned as the level alone.
            if (header.Child != null)
            {
                // Both sides are subscribed so that a length change on either ear retargets the
                // demo melody.
                RegisterToLengthChange(EarSide.RIGHT_EAR);
                RegisterToLengthChange(EarSide.LEFT_EAR);

                SetChildFeatureEnabled(header, EarSide.RIGHT_EAR);
                SetChildFeatureEnabled(header, EarSide.LEFT_EAR);
                SetCommandForDelayedActivationDemo(EarSide.RIGHT_EAR);
                SetCommandForDelayedActivationDemo(EarSide.LEFT_EAR);
            }
            return header;
        }

        private void SetCommandForDelayedActivationDemo(EarSide side)
        {
            // The level feature is looked up per side, and only melody features carry a Command to
            // set.
            IFeature melodyFeature = Factory.GetFeatureRetrievalService().GetById(side, "MelodyPlayer.DelayedActivationLevel");
            if (melodyFeature != null && melodyFeature is IMelodyFeature)
            {
                IMelodyFeature delayedActivationMelodyFeature = melodyFeature as IMelodyFeature;
                IFeature lengthFeature = GetLengthFeature(side);
                if (lengthFeature != null)
                {
                    // A demo that is already playing is stopped before its command changes, so a
                    // melody started under the old command does not keep running.
                    StopIfItIsplaying(side);
                    SetCommandForMelodyFeature(delayedActivationMelodyFeature, lengthFeature);
                }
            }
        }

        private void StopIfItIsplaying(EarSide side)
        {
            if (MelodyServices.ContainsKey(side) && MelodyServices[side] != null && MelodyServices[side].IsPlaying())
            {
                MelodyServices[side].Stop();
            }
        }

        private void SetCommandForMelodyFeature(IMelodyFeature melodyFeature, IFeature lengthFeature)
        {
            // The length value's id selects the command: for example, "Seconds10" gives
            // "DelayedActivation10". A null id becomes an empty string and, like any unlisted id,
            // falls to the plain "DelayedActivation".
            switch ((lengthFeature.Value as IFeatureValue).FeatureValueId ?? string.Empty)
            {
                case "Seconds5":
                    melodyFeature.Command = "DelayedActivation5";
                    break;
                case "Seconds10":
                    melodyFeature.Command = "DelayedActivation10";
                    break;
                case "Seconds20":
                    melodyFeature.Command = "DelayedActivation20";
                    break;
                case "Seconds30":
                    melodyFeature.Command = "DelayedActivation30";
                    break;
                default:
                    melodyFeature.Command = "DelayedActivation";
                    break;
            }
        }

        private void RegisterToLengthChange(EarSide side)
        {
            IFeature lengthFeature = GetLengthFeature(side);
            if (lengthFeature != null)
            {
                // Removing the handler before adding it keeps a single subscription when
                // MakeHeader runs again; in C#, removing a handler that was never added does
                // nothing.
                lengthFeature.PropertyChanged -= OnLengthPropertyChanged;
                lengthFeature.PropertyChanged += OnLengthPropertyChanged;
            }
        }

        private void UnregisterFromLengthChange(EarSide side)
        {
            IFeature lengthFeature = GetLengthFeature(side);
            if (lengthFeature != null)
            {
                lengthFeature.PropertyChanged -= OnLengthPropertyChanged;
            }
        }

        /// <summary>
        /// Returns null when the factory gives no retrieval service or the side has no length
        /// feature; every caller checks for that.
        /// </summary>
        private IFeature GetLengthFeature(EarSide side)
        {
            IFeature lengthFeature = null;
            IFeatureRetrievalService service = Factory.GetFeatureRetrievalService();
            if (service != null)
            {
                lengthFeature = service.GetById(side, "MelodyPlayer.DelayedActivationLength");
            }

            return lengthFeature;
        }

        /// <summary>
        /// The child's enabled state copies the level feature on the same side, and a missing level
        /// feature counts as disabled. A side other than left or right leaves the child disabled.
        /// </summary>
        private void SetChildFeatureEnabled(CombinedModel model, EarSide side)
        {
            if (model != null && model.HasChildren)
            {
                FeatureModel childFeatureModel = model.Child.GetFeatureOnSide(side);
                if (childFeatureModel != null)
                {
                    bool childStatus = false;
                    if (side == EarSide.LEFT_EAR)
                    {
                        childStatus = model.LeftFeature != null && model.LeftFeature.IsEnabled;
                    }
                    else if (side == EarSide.RIGHT_EAR)
                    {
                        childStatus = model.RightFeature != null && model.RightFeature.IsEnabled;
                    }

                    childFeatureModel.IsEnabled = childStatus;
                }
            }
        }

        /// <summary>
        /// Sender and property name are ignored, so any property change on either length feature
        /// refreshes the commands for both sides.
        /// </summary>
        private void OnLengthPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetCommandForDelayedActivationDemo(EarSide.RIGHT_EAR);
            SetCommandForDelayedActivationDemo(EarSide.LEFT_EAR);
        }

        /// <summary>
        /// The base handling runs first. Then, for the level feature only, its enabled state is
        /// written to the "MelodyPlayer.DelayedActivation" boolean on that side, and the child is
        /// enabled or disabled to match.
        /// </summary>
        protected override void HandleFeatureEnabledChanged(FeatureModel model)
        {
            if (model != null)
            {
                base.HandleFeatureEnabledChanged(model);
                if (model.Id == "MelodyPlayer.DelayedActivationLevel")
                {
                    FeatureService.SetFeatureValue<bool>("MelodyPlayer.DelayedActivation", model.Side, model.IsEnabled);
                    SetChildFeatureEnabled(Header, model.Side);
                }
            }
        }

        public override void CopyToSide(EarSide side)
        {
            // Only the header's combined feature (level plus child) is copied to the other side.
            CopySingleCombinedFeature(Header, side);
        }

        protected override void IncreaseDecrease(int step, EarSide side)
        {
            // The step is applied to the header's feature on that side, and nothing happens before
            // a header exists.
            if (Header != null)
            {
                FeatureModel model = Header.GetFeatureOnSide(side);
                UpdateFeatureValue(step, model);
            }
        }

        protected override void ReleaseManagedResources()
        {
            // The length handlers are detached before the base release, so the length features no
            // longer call back into this view model.
            UnregisterFromLengthChange(EarSide.RIGHT_EAR);
            UnregisterFromLengthChange(EarSide.LEFT_EAR);
            base.ReleaseManagedResources();
        }
    }
}
