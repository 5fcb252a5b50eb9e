/*
 * Acts as the parent view model for the beeps child view models. It sends increase, decrease and
 * copy commands to every BeepsBaseViewModel child. It exposes the "MelodyPlayer.Themes" feature as
 * an enum model, and each edit to that model writes the chosen theme to both ears. TakeSnapshot
 * records the toggle-button feature values for each ear, the theme, and every snapshot-capable
 * child; Cancel replays these records through RevertToSnapshot. An AllDirty event from the
 * retrieval service drops the cached theme model so it is rebuilt from fresh features.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Reflection;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using CyveZo.Fuse.UI.Support.ViewModelSupport.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.Commands;
using CyveZo.Fuse.UI.Support.Models;
using CyveZo.Fuse.UI.Support.Interfaces;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels
{
    using DomainFeatureCollection = IEnumerable<IFeature>;
    using BeepsViewModelCollection = IEnumerable<ViewModelBase>;
    public class BeepsViewModel : ViewModelBase, ITakeSnapshots
    {
        /// <summary>
        /// Holds the snapshot of toggle-button feature values for each side, keyed by feature ID.
        /// Both sides are created up front, so indexing by left or right never misses a key.
        /// </summary>
        private readonly Dictionary<EarSide, Dictionary<string, object>> _MultibuttonValues = new Dictionary<EarSide, Dictionary<string, object>>
        {
            {EarSide.LEFT_EAR, new Dictionary<string, object>() },
            {EarSide.RIGHT_EAR, new Dictionary<string, object>() },
        };
        private readonly IDeviceOptionsService _DeviceOptionsService;
        private readonly IFeatureRetrievalService _RetrievalService;
        /// <summary>
        /// Holds the theme value captured by TakeSnapshot and written back by RevertToSnapshot; it
        /// is null if no snapshot has been taken.
        /// </summary>
        private IFeatureValue _BeepFrequencySnapshotValue;
        private EnumFeatureModel _BeepFrequencyModel;
        private readonly IFeatureService _FeatureService;
        private NameResolver _Resolver = new NameResolver();

        public EnumFeatureModel BeepFrequencyModel
        {
            get
            {
                // The model is built lazily, again after HandleAllDirty clears it. Its
                // PropertyChanged subscription is what makes theme edits reach the devices.
                if (_BeepFrequencyModel == null)
                {
                    _BeepFrequencyModel = new EnumFeatureModel(GetFeature("MelodyPlayer.Themes"));
                    _BeepFrequencyModel.PropertyChanged += HandleBeepsModelValueChanged;
                }

                return _BeepFrequencyModel;
            }
        }

        #region Button and Control visibility

        /// <summary>
        /// True when either ear has the option; the side-specific properties below check each ear
        /// through the device options service.
        /// </summary>
        public bool HasManualVolumeControl => HasManualVolumeControlOnLeft || HasManualVolumeControlOnRight;
        public bool HasPushButton => HasPushButtonOnLeft || HasPushButtonOnRight;

        public bool IsRightWireless => _DeviceOptionsService.IsWireless(EarSide.RIGHT_EAR);
        public bool IsLeftWireless => _DeviceOptionsService.IsWireless(EarSide.LEFT_EAR);

        public bool HasManualVolumeControlOnRight => HasOption(EarSide.RIGHT_EAR, DeviceOptions.VC);
        public bool HasManualVolumeControlOnLeft => HasOption(EarSide.LEFT_EAR, DeviceOptions.VC);

        public bool HasPushButtonOnRight => HasOption(EarSide.RIGHT_EAR, DeviceOptions.PushButton);
        public bool HasPushButtonOnLeft => HasOption(EarSide.LEFT_EAR, DeviceOptions.PushButton);

        #endregion

        /// <summary>
        /// Constructs the parent view model from the factory, which supplies the string, device
        /// options, retrieval and feature services.
        /// </summary>
        public BeepsViewModel(IServiceFactory factory) : base(factory.GetStringService())
        {
            Validator.VerifyParamsNonNull(factory);

            _DeviceOptionsService = factory.GetDeviceOptionsService();
            _RetrievalService = factory.GetFeatureRetrievalService();
            _FeatureService = factory.GetFeatureService();

            // This subscription is removed in Dispose.
            _RetrievalService.AllDirty += HandleAllDirty;

            // Cancel closes with RevertToSnapshot as its callback, which undoes every edit since
            // the last snapshot; Ok closes with a command that is given no revert callback.
            AddCommand(_Resolver.GetName(() => LocalStringIDs.Cancel), new CloseCommand(RevertToSnapshot));
            AddCommand(_Resolver.GetName(() => LocalStringIDs.Ok), new BypassRevertCloseCommand());
            AddStrings(typeof(LocalStringIDs));
            // The command parameter is a side name. The "-" or "+" symbol is passed on to each
            // child, which applies it to that side.
            AddCommand("DecreaseAllBeeps", new DelegateCommand(p =>
                                                       {
                                                           OnIncreaseOrDecreaseBeeps("-", p);
                                                       }, p => CanRunCommand(p)));
            AddCommand("IncreaseAllBeeps", new DelegateCommand(p =>
                                                       {
                                                           OnIncreaseOrDecreaseBeeps("+", p);
                                                       }, p => CanRunCommand(p)));

            // The command name gives the direction, but the argument is the target side: copying
            // right to left targets LEFT_EAR.
            AddCommand("CopyRightToLeft", new DelegateCommand(p =>
                                                      {
                                                          OnBeepsCopyToSide(EarSide.LEFT_EAR);
                                                      }, p => CanRunCommand(p)));
            AddCommand("CopyLeftToRight", new DelegateCommand(p =>
                                                      {
                                                          OnBeepsCopyToSide(EarSide.RIGHT_EAR);
                                                      }, p => CanRunCommand(p)));
        }

        /// <summary>
        /// The parameter must parse as an EarSide name such as "RIGHT_EAR"; null or text that does
        /// not parse gives false. The loop stops at the first BeepsBaseViewModel child reporting
        /// IsSimulated for that side, and children of other types are skipped.
        /// </summary>
        private bool CanRunCommand(object parameter)
        {
            bool isEnabled = false;
            EarSide side;

            if (parameter == null || !Enum.TryParse(parameter.ToString(), out side))
                return isEnabled;

            foreach (var viewmodel in ChildViewModels)
            {
                var childViewModel = viewmodel as BeepsBaseViewModel;

                if (childViewModel != null) isEnabled |= childViewModel.IsSimulated(side);

                if (isEnabled)
                    break;
            }

            return isEnabled;
        }

        private bool HasOption(EarSide side, DeviceOptions option)
        {
            return _DeviceOptionsService.Exists(side, option);
        }

        private void OnIncreaseOrDecreaseBeeps(string command, object parameter)
        {
            EarSide side;

            // The parse result is not checked here; the same parameter goes through CanRunCommand,
            // which rejects values that do not parse.
            Enum.TryParse(parameter.ToString(), out side);

            foreach (var viewmodel in ChildViewModels)
            {
                var beepsBasedViewModel = viewmodel as BeepsBaseViewModel;
                if (beepsBasedViewModel != null)
                    beepsBasedViewModel.UpdateChildViewModel(command, side);
            }
        }

        private void OnBeepsCopyToSide(EarSide targerSide)
        {
            foreach (var viewmodel in ChildViewModels)
            {
                var beepsBasedViewModel = viewmodel as BeepsBaseViewModel;
                if (beepsBasedViewModel != null)
                    beepsBasedViewModel.CopyToSide(targerSide);
            }
        }

        public override void AddChildViewModel(string key, ViewModelBase viewModel)
        {
            base.AddChildViewModel(key, viewModel);
            // Every child gets the parent's string IDs as well, so it can resolve shared strings
            // such as LeftEar and RightEar.
            ChildViewModels[key].AddStrings(typeof(LocalStringIDs));
        }

        /// <summary>
        /// Restores the toggle-button features for both ears first, then the theme, then each
        /// snapshot-capable child.
        /// </summary>
        public void RevertToSnapshot()
        {
            RevertMultibuttonFeatures(EarSide.LEFT_EAR);
            RevertMultibuttonFeatures(EarSide.RIGHT_EAR);

            BeepFrequencyModel.Value = _BeepFrequencySnapshotValue;
            PerformSnapshotActionOnChildren(snapshottable => { snapshottable.RevertToSnapshot(); });
        }

        public void TakeSnapshot()
        {
            CacheMultibuttonFeatures(EarSide.LEFT_EAR);
            CacheMultibuttonFeatures(EarSide.RIGHT_EAR);

            // The theme is stored as null if the model's value is not an IFeatureValue, and such a
            // null is later ignored by SetTheme.
            _BeepFrequencySnapshotValue = BeepFrequencyModel.Value as IFeatureValue;

            PerformSnapshotActionOnChildren(snapshottable => { snapshottable.TakeSnapshot(); });
        }
        private void HandleAllDirty(EarSide side)
        {
            // Clearing the cache makes the next BeepFrequencyModel read rebuild the model from the
            // current features. The change notification prompts bindings to make that read.
            _BeepFrequencyModel = null;
            RaisePropertyChanged(() => BeepFrequencyModel);
        }

        private void HandleBeepsModelValueChanged(object sender, PropertyChangedEventArgs e)
        {
            var senderAsModel = sender as EnumFeatureModel;
            // Only changes to the model's Value property apply a theme; any other property change
            // is ignored.
            if (IsSenderModelWithValuePropertyChanged(senderAsModel, e))
            {
                // The theme is applied to both ears whichever side the feature came from.
                SetTheme(senderAsModel.Value as IFeatureValue, EarSide.LEFT_EAR, EarSide.RIGHT_EAR);
            }
        }

        private bool IsSenderModelWithValuePropertyChanged(EnumFeatureModel senderAsModel, PropertyChangedEventArgs e)
        {
            return e != null && senderAsModel != null
                   && _Resolver.GetName(() => senderAsModel.Value) == e.PropertyName;
        }

        private void SetTheme(IFeatureValue value, params EarSide[] sides)
        {
            // A null value writes nothing, and a null side array is treated as empty.
            if (value != null)
                foreach (var side in sides ?? Enumerable.Empty<EarSide>())
                {
                    _FeatureService.SetFeatureToOneOfItsValues("MelodyPlayer.Themes", side, value.FeatureValueId);
                }
        }

        public void CacheMultibuttonFeatures(EarSide side)
        {
            // Clearing first means a feature that has disappeared since the previous snapshot is
            // not restored from old data.
            _MultibuttonValues[side].Clear();
            foreach(var f in GetValidMultibuttonFeatures(side))
            {
                _MultibuttonValues[side][f.ID] = f.Value;
            }
        }

        private void RevertMultibuttonFeatures(EarSide side)
        {
            foreach(var f in GetValidMultibuttonFeatures(side))
            {
                // Features with no cached value, for example ones that appeared after the
                // snapshot, are left unchanged.
                if (_MultibuttonValues[side].ContainsKey(f.ID))
                {
                    f.Value = _MultibuttonValues[side][f.ID];
                }
            }
        }

        private DomainFeatureCollection GetValidMultibuttonFeatures(EarSide side)
        {
            // Selects features whose UICategory is "ToggleButton". A null result from the
            // retrieval service becomes an empty sequence, and null features or null IDs are
            // dropped, because the ID is used as a dictionary key.
            return _RetrievalService.Get(side, fea => fea.UICategory == "ToggleButton")?.Where(fea => fea != null && fea.ID != null) ?? Enumerable.Empty<IFeature>();
        }

        private void PerformSnapshotActionOnChildren(Action<ITakeSnapshots> snapshotAction)
        {
            // Only children that implement ITakeSnapshots take part; the others are skipped.
            BeepsViewModelCollection viewModels = ChildViewModels.Where(cvm => cvm is ITakeSnapshots);

            foreach (var viewmodel in viewModels)
            {
                var snapshottableViewModel = viewmodel as ITakeSnapshots;
                snapshotAction.Invoke(snapshottableViewModel);
            }
        }

        private IFeature GetFeature(string featureId)
        {
            IFeature feature = _RetrievalService.GetById(EarSide.LEFT_EAR, featureId);

            // The left ear is tried first. The right ear is used when the left result is null or
            // an EmptyFeature, and a new EmptyFeature is returned when the right result is null
            // too.
            return feature != null && !(feature is EmptyFeature) ? feature : _RetrievalService.GetById(EarSide.RIGHT_EAR, featureId) ?? new EmptyFeature();
        }
        /// <summary>
        /// The finally block unsubscribes from AllDirty and disposes the base even if disposing a
        /// child throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                foreach (ViewModelBase vm in ChildViewModels)
                {
                    vm.Dispose();
                }
            }
            finally
            {
                _RetrievalService.AllDirty -= HandleAllDirty;
                base.Dispose();
            }
        }

        #region LocalStringIDs

        /// <summary>
        /// Holds the string IDs that the parent and, through AddChildViewModel, each child can
        /// resolve with the string service.
        /// </summary>
        public static class LocalStringIDs
        {
            public static readonly string LeftEar = "2914";
            public static readonly string RightEar = "2913";
            public static readonly string StandardBeeps = "4041";
            public static readonly string WirelessBeeps = "4042";
            public static readonly string VolumeControl = "4043";
            public static readonly string Copy = "2915";

            public static readonly string ManualVolumeControl = "314";

            public static readonly string Cancel = "2190";
            public static readonly string Ok = "2197";
            public static readonly string MultiButtonMessage = "5741";
            public static readonly string ManualControls = "7835";
            public static readonly string VisualIndicationLed = "6807";
            public static readonly string SliderUnits = "1889";
            public static readonly string BeepFrequency = "1789";
            public static readonly string BeepsSelectHeader = "2990";
            public static readonly string BeepsTitle = "2989";
            public static readonly string DbSpl = "3802";
            public static readonly string AdjustAllBeeps = "7531";
        }

        #endregion
    }
}
