/*
 * Shows a set of features for both ears as a list of combined left/right models. The models are
 * built lazily from per-ear feature models, and each enabled or value change is written back to
 * the feature service. Everything is rebuilt when that service raises AllDirty. CombinedFeatures
 * stays null until FeatureFilter is set, and Header stays null until the session has active
 * products. Parent commands step values or copy one ear onto the other. TakeSnapshot must run
 * before RevertToSnapshot, or there is nothing to restore.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.CustomControls.Model;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.Commands;
using CyveZo.Fuse.UI.Support.Interfaces;
using CyveZo.Fuse.UI.Support.Models;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels
{
    public class BeepsBaseViewModel : ViewModelBase, ITakeSnapshots
    {
        internal static readonly string ProgramChange = "Program Change";
        /// <summary>
        /// Cache behind CombinedFeatures. It is filled on the first read once FeatureFilter is set,
        /// and HandleAllDirty sets it back to null.
        /// </summary>
        private ObservableCollection<CombinedModel> _CombinedModels;
        internal static readonly long ProgramChangeID = (long)0x12F;

        public virtual IServiceFactory Factory { get; set; }

        public Dictionary<EarSide, IMelodyPlayingService> MelodyServices { get; set; }

        public Func<IFeature, bool> FeatureFilter { get; set; }

        public MelodyUIPresenter MelodyMode { get; set; }

        public IFeatureService FeatureService
        {
            get { return _FeatureService; }
        }

        public BeepsBaseViewModel(IServiceFactory factory, Dictionary<EarSide, IMelodyPlayingService> melodyServices)
            : base()
        {
            MelodyServices = melodyServices;

            Factory = factory;
            // The AllDirty subscription below is removed in ReleaseManagedResources. Without that
            // removal the feature service would keep holding a reference to this view model
            // through the handler.
            _FeatureService = factory.GetFeatureService();
            StringService = factory.GetStringService();
            _Session = factory.GetSession();
            _FeatureService.AllDirty += HandleAllDirty;
        }

        public CombinedModel Header
        {
            get { return LazyLoadHeader(); }
        }

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                _IsExpanded = value;
                this.RaisePropertyChanged("IsExpanded");
            }
        }

        public ObservableCollection<CombinedModel> CombinedFeatures
        {
            get { return LazyLoadCombined(); }
        }

        #region Load Child Model

        /// <summary>
        /// While FeatureFilter is null this returns null and caches nothing, so a filter set later
        /// still takes effect on the next read. Once the list is built, a changed filter or
        /// MelodyMode is ignored until HandleAllDirty clears the cache.
        /// </summary>
        private ObservableCollection<CombinedModel> LazyLoadCombined()
        {
            if (_CombinedModels == null && FeatureFilter != null)
            {
                _CombinedModels = GetCombinedFeaturesFromService(FeatureFilter, MelodyMode);
            }
            return _CombinedModels;
        }

        /// <summary>
        /// The snapshot fields hold separate models fetched fresh from the service by TakeSnapshot.
        /// Later edits to the live models therefore leave them unchanged.
        /// </summary>
        private CombinedModel _HeaderSnapshot;
        private readonly ISession _Session;
        private readonly IFeatureService _FeatureService;
        private CombinedModel _Header;
        private bool _IsExpanded;
        private ObservableCollection<CombinedModel> _CombinedModelsSnapshot;

        private CombinedModel LazyLoadHeader()
        {
            // With no session, or no active products, nothing is cached and the check runs again
            // on every read.
            if (_Header == null && _Session != null && !_Session.HasNoActiveProducts())
            {
                _Header = MakeHeader();
            }
            return _Header;
        }

        /// <summary>
        /// With no parameter the result is an empty placeholder, so Header is non-null whenever
        /// products are active, even with no features. A string parameter is treated as a feature
        /// ID, and the result is null if no feature matches it.
        /// </summary>
        protected virtual CombinedModel MakeHeader(object parameter = null)
        {
            var header = new CombinedModel(new ObjectName());
            if (parameter != null)
            {
                header = GetCombinedFeatureFromService(parameter as string, MelodyUIPresenter.DefaultType);
            }
            return header;
        }

        protected virtual CombinedModel GetCombinedFeatureFromService(string featureID, MelodyUIPresenter melodyMode)
        {
            // Builds the full combined list for that single ID and keeps the first entry, or null
            // when nothing matches.
            return GetCombinedFeaturesFromService(f => f.ID == featureID, melodyMode).FirstOrDefault();
        }

        /// <summary>
        /// Left and right models are fetched separately and then merged by name. For example, left
        /// {A, B} and right {B, C} give the names [A, B, C]. That produces three combined models,
        /// and C has no left model.
        /// </summary>
        protected virtual ObservableCollection<CombinedModel> GetCombinedFeaturesFromService(Func<IFeature, bool> filter, MelodyUIPresenter melodyMode)
        {
            var combinedFeatures = new ObservableCollection<CombinedModel>();
            var featureNames = new List<ObjectName>();

            var leftModels = GetModels(EarSide.LEFT_EAR, filter);
            var rightModels = GetModels(EarSide.RIGHT_EAR, filter);

            AddNames(featureNames,leftModels);
            AddNames(featureNames,rightModels);
            return FillCombinedList(featureNames, leftModels, rightModels, melodyMode);
        }

        private IEnumerable<FeatureModel> GetModels(EarSide side, Func<IFeature, bool> myFilter)
        {
            // The MelodyServices indexer throws KeyNotFoundException if the dictionary has no
            // entry for this side.
            var featureModelService = new FeatureModelFactory(Factory.GetFeatureRetrievalService(), MelodyServices[side]);
            return featureModelService.GetModels(side, myFilter);
        }

        /// <summary>
        /// Creates one combined model per name, in name order. A side with no model of that name is
        /// paired as null.
        /// </summary>
        protected virtual ObservableCollection<CombinedModel> FillCombinedList(List<ObjectName> featureNames,
            IEnumerable<FeatureModel> leftModels, IEnumerable<FeatureModel> rightModels, MelodyUIPresenter melodyMode)
        {
            var combinedFeatures = new ObservableCollection<CombinedModel>();
            foreach (var name in featureNames)
            {
                var right = GetFeatureModel(rightModels, name, melodyMode, EarSide.RIGHT_EAR); ;
                var left = GetFeatureModel(leftModels, name, melodyMode, EarSide.LEFT_EAR); ;
                var combinedFeature = new CombinedModel(left, right);
                combinedFeatures.Add(combinedFeature);
            }
            return combinedFeatures;
        }

        protected virtual FeatureModel GetFeatureModel(IEnumerable<FeatureModel> models, ObjectName featureName, MelodyUIPresenter melodyMode, EarSide side = EarSide.NO_EARS)
        {
            // Takes the first model whose Name equals the given name. The side argument is not
            // used here.
            var model = models.FirstOrDefault(m => m.Name == featureName);

            if (model != null)
            {
                // The handlers and melody mode are set again each time the model is looked up.
                AssignHandlers(model);
                model.MelodyMode = melodyMode;

            }
            return model;
        }

        protected virtual void AddNames(List<ObjectName> feartureNames, IEnumerable<FeatureModel> models)
        {


            // Null models are skipped. The Contains check keeps each name once, and names are kept
            // in order of first appearance.
            foreach (var model in models.Where(model => model != null))
            {
                if (!feartureNames.Contains(model.Name))
                {
                    feartureNames.Add(model.Name);
                }
            }
        }

        protected virtual void AssignHandlers(FeatureModel model)
        {
            // Removing before adding keeps exactly one subscription per handler, even if the same
            // model passes through here more than once.
            model.EnabledChanged -= HandleFeatureEnabledChanged;
            model.EnabledChanged += HandleFeatureEnabledChanged;
            model.ValueChanged -= HandleFeatureValueChanged;
            model.ValueChanged += HandleFeatureValueChanged;
        }

        protected virtual void HandleFeatureEnabledChanged(FeatureModel model)
        {
            if (model != null)
            {
                // Each change made in the UI is pushed to the feature service straight away, under
                // the model's own ID and side.
                _FeatureService.SetFeatureIsEnabled(model.Id, model.Side, model.IsEnabled);
            }
        }

        protected virtual void HandleFeatureValueChanged(FeatureModel model)
        {
            if (model != null)
            {
                _FeatureService.SetFeatureValue(model.Id, model.Side, model.Value);
            }
        }
        #endregion
        #region Does this vc have this side

        /// <summary>
        /// Combines the base result with this view model's own features. The header is only checked
        /// when the combined list is null.
        /// </summary>
        protected override bool HasFeaturesOnSide(EarSide side)
        {
            var hasChild = base.HasFeaturesOnSide(side);
            if (CombinedFeatures != null)
            {
                hasChild |= CombinedFeatures.Any(f => f.GetFeatureOnSide(side) != null);
            }
            else if (Header != null)
            {
                hasChild |= Header.GetFeatureOnSide(side) != null;
            }
            return hasChild;
        }
        #endregion
        #region Is Simulated
        public virtual bool IsSimulated(EarSide side)
        {
            // True when any feature on this side has IsUIEnabled. When only a header exists, its
            // own side model decides.
            var simulated = false;
            if (CombinedFeatures != null)
            {
                var values = from cf in CombinedFeatures
                             let f = cf.GetFeatureOnSide(side)
                             where f != null && f.IsUIEnabled
                             select cf;
                simulated = values.Any();
            }
            else if (Header != null)
            {
                var feature = Header.GetFeatureOnSide(side);
                if (feature != null)
                {
                    simulated = feature.IsUIEnabled;
                }
            }
            return simulated;
        }
        #endregion
        #region udpdate when getting command from parent
        public virtual void UpdateChildViewModel(string command, EarSide side)
        {
            Validator.VerifySingleEarSide(side);
            // Only "+" and "-" change anything. Any other command is ignored after the side check.
            switch (command)
            {
                case "+":
                    IncreaseDecrease(1, side);
                    break;
                case "-":
                    IncreaseDecrease(-1, side);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies the same step to every combined feature's model on the given side. Sides without
        /// a model, and disabled models, are left alone.
        /// </summary>
        protected virtual void IncreaseDecrease(int step, EarSide side)
        {
            if (CombinedFeatures == null)
            {
                return;
            }
            foreach (var cfItem in CombinedFeatures)
            {
                var featureModel = cfItem.GetFeatureOnSide(side);
                UpdateFeatureValue(step, featureModel);
            }
        }

        protected static void UpdateFeatureValue(int step, FeatureModel featureModel)
        {
            if (featureModel == null || !featureModel.IsEnabled)
            {
                return;
            }
            var currentFeatureValue = (int)featureModel.Value;
            // The stepping stops at the edges. A value of 50 with step -1, or 103 with step +1, is
            // left unchanged. A value of 70 with "+" becomes 71.
            if ((currentFeatureValue == 50 && step == -1) ||
                (currentFeatureValue == 103 && step == 1))
            {
                return;
            }
            currentFeatureValue += step;
            featureModel.Value = currentFeatureValue;
        }
        #endregion
        #region  when getting copyToSide

        /// <summary>
        /// Side names the ear being copied to. Right copies each left setting onto the right, and
        /// Left copies right onto left. Any other side is stopped by the validator.
        /// </summary>
        public virtual void CopyToSide(EarSide side)
        {
            Validator.VerifySingleEarSide(side);
            if (CombinedFeatures == null)
            {
                return;
            }
            foreach (var cf in CombinedFeatures)
            {
                // These placeholders are replaced for either ear. They are only copied between
                // themselves when the side is neither ear.
                var targetSideModel = new FeatureModel(new EmptyFeature()); ;
                var sourceSideModel = new FeatureModel(new EmptyFeature()); ;
                if (side == EarSide.RIGHT_EAR)
                {
                    targetSideModel = cf.LeftFeature;
                    sourceSideModel = cf.RightFeature;

                }
                else if (side == EarSide.LEFT_EAR)
                {
                    targetSideModel = cf.RightFeature;
                    sourceSideModel = cf.LeftFeature;

                }
                // CopySideToSide takes the source first. So for RIGHT_EAR the left model (held in
                // targetSideModel) is read and the right one is written, and the reverse for
                // LEFT_EAR.
                CopySideToSide(targetSideModel, sourceSideModel);
            }
        }

        /// <summary>
        /// The enabled flag is always copied. The value is copied only from an enabled source, so a
        /// target that gets disabled keeps its old value.
        /// </summary>
        protected virtual void CopySideToSide(FeatureModel sourceSide, FeatureModel targetSide)
        {
            if (targetSide == null || sourceSide == null)
            {
                return;
            }
            targetSide.IsEnabled = sourceSide.IsEnabled;
            if (sourceSide.IsEnabled)
            {
                targetSide.Value = sourceSide.Value;
            }
        }


        /// <summary>
        /// Copies left to right when targetSide is RIGHT_EAR, and right to left for any other side.
        /// It then recurses down the Child chain, so a nested header is copied the same way.
        /// </summary>
        protected virtual void CopySingleCombinedFeature(CombinedModel combinedFeature, EarSide targetSide)
        {
            if (combinedFeature == null)
            {
                return;
            }
            var sourceSideModel = targetSide == EarSide.RIGHT_EAR ? combinedFeature.LeftFeature : combinedFeature.RightFeature;
            var targetSideModel = targetSide == EarSide.RIGHT_EAR ? combinedFeature.RightFeature : combinedFeature.LeftFeature;
            CopySideToSide(sourceSideModel, targetSideModel);

            if (combinedFeature.Child != null)
            {
                CopySingleCombinedFeature(combinedFeature.Child, targetSide);
            }
        }
        #endregion
        #region Rasie for domain change
        /// <summary>
        /// Drops both caches and raises change notifications for every property. Bindings then read
        /// Header and CombinedFeatures again, and that rebuilds them from the service. Snapshots
        /// are kept.
        /// </summary>
        protected virtual void HandleAllDirty(EarSide side)
        {
            _CombinedModels = null;
            _Header = null;
            RaiseAllPropertiesChanged();
        }

        protected override void ReleaseManagedResources()
        {
            _FeatureService.AllDirty -= HandleAllDirty;
            base.ReleaseManagedResources();
        }

        #endregion

        /// <summary>
        /// Reading Header and CombinedFeatures here also triggers their lazy load. The combined
        /// snapshot is built with the current filter and mode.
        /// </summary>
        public virtual void TakeSnapshot()
        {
            if (Header != null)
            {
                TakeHeaderSnapshot();
            }
            if (CombinedFeatures != null)
            {
                _CombinedModelsSnapshot = GetCombinedFeaturesFromService(FeatureFilter, MelodyMode);
            }
        }

        protected virtual void TakeHeaderSnapshot()
        {
            // If the header has no model on either side, the previous header snapshot is left as
            // it was, which is null on the first call.
            if (Header.LeftFeature != null || Header.RightFeature != null)
            {
                var featureModel = Header.LeftFeature ?? Header.RightFeature;
                // The snapshot is looked up by the ID of the left model, or the right one when
                // there is no left model, using the default melody mode.
                _HeaderSnapshot = GetCombinedFeatureFromService(featureModel.Id, MelodyUIPresenter.DefaultType);
                var child = Header.Child;
                if (child != null)
                {
                    featureModel = child.LeftFeature ?? child.RightFeature;
                    _HeaderSnapshot.Child = GetCombinedFeatureFromService(featureModel.Id, MelodyUIPresenter.DefaultType);
                }
            }
        }

        public virtual void RevertToSnapshot()
        {
            if (_HeaderSnapshot != null)
            {
                RevertHeader();
            }
            if (CombinedFeatures != null)
            {
                RevertCombineFeatures();
            }
        }

        /// <summary>
        /// Restores the header, and its child when the snapshot has one, side by side. This relies
        /// on the live Header still having the same shape as when the snapshot was taken.
        /// </summary>
        private void RevertHeader()
        {
            RevertSingleCombineModel(_HeaderSnapshot, Header);

            if (_HeaderSnapshot.Child != null)
            {
                RevertSingleCombineModel(_HeaderSnapshot.Child, Header.Child);
            }
        }

        private void RevertSingleCombineModel(CombinedModel snapshotModel, CombinedModel model)
        {
            ResetFeature(snapshotModel.LeftFeature, model.LeftFeature);
            ResetFeature(snapshotModel.RightFeature, model.RightFeature);
        }

        private void RevertCombineFeatures()
        {
            Validator.VerifyNonNull(CombinedFeatures);
            // Snapshot entries are matched to live ones by Title, and the first match is used.
            // Entries with no live counterpart are skipped, and so is everything when no snapshot
            // exists.
            foreach (var CombinedModelSanpshot in _CombinedModelsSnapshot ?? Enumerable.Empty<CombinedModel>())
            {
                var combinedModel = CombinedFeatures.FirstOrDefault(model => model.Title == CombinedModelSanpshot.Title);
                if (combinedModel != null)
                {
                    ResetFeature(CombinedModelSanpshot.LeftFeature, combinedModel.LeftFeature);
                    ResetFeature(CombinedModelSanpshot.RightFeature, combinedModel.RightFeature);
                }
            }
        }


        private void ResetFeature(FeatureModel sideModelSanpshot, FeatureModel sideModelActual)
        {
            if (sideModelActual != null)
            {
                // When the enabled state differs and the snapshot was disabled, the value is
                // restored while the model is still enabled, and the flag is set afterwards. When
                // the snapshot was enabled, the value check below restores the value after
                // enabling.
                if (sideModelActual.IsEnabled != sideModelSanpshot.IsEnabled)
                {
                    if (!sideModelSanpshot.IsEnabled)
                    {
                        sideModelActual.Value = sideModelSanpshot.Value;
                    }
                    sideModelActual.IsEnabled = sideModelSanpshot.IsEnabled;
                }
                if (sideModelActual.Value != sideModelSanpshot.Value)
                {
                    sideModelActual.Value = sideModelSanpshot.Value;
                }
            }
        }
    }
}
