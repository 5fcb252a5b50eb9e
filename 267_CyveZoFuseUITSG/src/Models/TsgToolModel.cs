/*
 * Owns the right and left SideTsgModel, which share one ITsgFeatureService. It also implements
 * linking and copying of values between the ears. The constructor creates the service, routes the
 * service's ApplyE2E callback to the static SideTsgModel.IsApplyingE2E flag, builds both sides and
 * initializes them. Only then does it subscribe to AllDirty, which later reinitializes the side
 * that was reported and raises AllFeatureDirty. Sync wraps all copying in one recording
 * transaction and tells both sides when it has finished. Dispose detaches the handler and the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.UI.Support.Models;
using CyveZo.Fuse.DomainServices;

namespace CyveZo.Fuse.UI.Tsg.Models
{
    public class TsgToolModel : IDisposable, IFeatureSynchronizer
    {
        /// <summary>
        /// The only features SyncValue copies between ears. Any other id passed to it is ignored.
        /// </summary>
        private static readonly string[] _SyncableFeatures = new[]
                                                             {
                                                                 "TSG.MaxVolDecrease",
                                                                 "TSG.MaxVolIncrease",
                                                                 "TSG.ModulationLevel",
                                                                 "TSG.ModulationSpeed",
                                                                 "TSG.Steering",
                                                             };

        private readonly ArgumentValidator _Validator = new ArgumentValidator();
        private readonly EarSide[] _BothSides = new[] { EarSide.LEFT_EAR, EarSide.RIGHT_EAR };
        /// <summary>
        /// Guard for SyncValue: a SyncValue call made while a copy is already running returns
        /// without doing anything.
        /// </summary>
        private bool _IsSynchronizing;
        private bool _IsDisposed;
        private ISession _Session;
        private IConfigMan _ConfigMan;

        private readonly ITsgFeatureService _FeatureService;
        private readonly SideTsgModel _RightSideTsgModel;
        private readonly SideTsgModel _LeftSideTsgModel;

        public TsgToolModel(ISession session, IConfigMan configMan)
        {
            _Validator.VerifyParamsNonNull(session, configMan);

            _ConfigMan = configMan;
            _Session = session;

            IServiceFactory serviceFactory = new DomainServices.Assembly.ServiceFactoryBasicImpl(_Session, (IConfigMan)null);
            // The "as" cast yields null if the service is not an ITsgFeatureService, and the check
            // on the next line rejects that.
            _FeatureService = serviceFactory.GetFeatureService(true, null) as ITsgFeatureService;
            _Validator.VerifyNonNull(_FeatureService);
            _FeatureService.ApplyE2E = ApplyE2E;

            _RightSideTsgModel = new SideTsgModel(_Session, _FeatureService, this, EarSide.RIGHT_EAR);
            _LeftSideTsgModel = new SideTsgModel(_Session, _FeatureService, this, EarSide.LEFT_EAR);

            Initialize(EarSide.BOTH_EARS);

            // Removing the handler before adding it keeps exactly one subscription.
            _FeatureService.AllDirty -= OnFeatureServiceAllDirty;
            _FeatureService.AllDirty += OnFeatureServiceAllDirty;
        }

        public SideTsgModel RightSideModel { get { return _RightSideTsgModel; } }
        public SideTsgModel LeftSideModel { get { return _LeftSideTsgModel; } }

        public bool IsLinked
        {
            get { return _FeatureService.IsTsgLinked; }
            set
            {
                // LinkTsg is called only when the requested state differs from the service's
                // current state.
                if (IsLinked != value)
                {
                    _FeatureService.LinkTsg(value);
                }
            }
        }

        public bool IsLinkable
        {
            // Linking needs an existing link in the service, and both E2E.IsMSPBEnabled and
            // TSG.Enabled on each side, read without a program index.
            get { return _FeatureService.DoesTsgLinkExist && RightSideModel.GetFeatureValue<bool>("E2E.IsMSPBEnabled") && RightSideModel.GetFeatureValue<bool>("TSG.Enabled") && LeftSideModel.GetFeatureValue<bool>("E2E.IsMSPBEnabled") && LeftSideModel.GetFeatureValue<bool>("TSG.Enabled"); }
        }

        /// <summary>
        /// Syncing is offered only when linking is possible and the service reports that the
        /// linkable features differ.
        /// </summary>
        public bool CanSync { get { return IsLinkable && !_FeatureService.AreLinkableFeaturesIdentical(); } }

        public bool IsSyncSupported { get { return _FeatureService.IsFeatureAvailable("E2E.IsMSPBEnabled", _BothSides); } }

        public bool CanSyncProgram(int? programIndex)
        {
            return IsLinkable && !_FeatureService.AreLinkableFeaturesIdentical(programIndex);
        }

        public void SyncValue(EarSide side, string featureId)
        {
            if (!_IsSynchronizing && _SyncableFeatures.Contains(featureId))
            {
                _IsSynchronizing = true;

                // The given side is the source and its opposite is the target. If the target side
                // is disabled, nothing is copied.
                var sourceModel = side == EarSide.RIGHT_EAR ? RightSideModel : LeftSideModel;
                var targetModel = side.GetOppositeSide() == EarSide.RIGHT_EAR ? RightSideModel : LeftSideModel;
                if (targetModel.IsEnabled)
                {
                    switch (featureId)
                    {
                        case "TSG.MaxVolIncrease":
                        case "TSG.MaxVolDecrease":
                            SyncValue<int>(sourceModel, targetModel, featureId);
                            break;
                        case "TSG.ModulationLevel":
                        case "TSG.ModulationSpeed":
                        case "TSG.Steering":
                            SyncEnumValue(sourceModel, targetModel, featureId);
                            break;
                    }
                }

                _IsSynchronizing = false;
            }
        }

        /// <summary>
        /// The value the target's SetFeatureValue returns is compared with the source value. When
        /// they differ, for example 70 back for 80, the returned value is written to the source as
        /// well, so both sides end up with the same value.
        /// </summary>
        private void SyncValue<T>(SideTsgModel source, SideTsgModel target, string featureId)
        {
            var sourceValue = source.GetFeatureValue<T>(featureId);
            var targetValue = target.SetFeatureValue(featureId, sourceValue);
            if (!EqualityComparer<T>.Default.Equals(targetValue, sourceValue))
            {
                source.SetFeatureValue(featureId, targetValue);
            }
        }

        private void SyncEnumValue(SideTsgModel source, SideTsgModel target, string featureId)
        {
            var sourceValue = source.GetFeatureValue<IFeatureValue>(featureId);
            target.SelectFeatureValue(featureId, sourceValue.FeatureValueId);
            var targetValue = target.GetFeatureValue<IFeatureValue>(featureId);
            // This compares object references, because IFeatureValue is an interface. If the
            // target selected some other value, that value's id is selected on the source too.
            if (sourceValue != targetValue)
            {
                source.SelectFeatureValue(featureId, targetValue.FeatureValueId);
            }
        }

        public void Sync(EarSide side)
        {
            _FeatureService.StartRecordingTransaction();
            try
            {
                // Linking happens first, and the copies made after it are recorded in the same
                // transaction.
                _FeatureService.LinkTsg(true);

                foreach (var featureId in _SyncableFeatures)
                {
                    SyncValue(side, featureId);
                }
            }
            finally
            {
                // Runs even when copying throws, so the transaction is always closed and both
                // sides are told that sync has ended.
                _FeatureService.EndRecordingTransaction();

                _RightSideTsgModel.OnSyncCompleted();
                _LeftSideTsgModel.OnSyncCompleted();
            }
        }

        private void Initialize(EarSide side)
        {
            // BOTH_EARS initializes the left side first and then the right.
            if (side == EarSide.LEFT_EAR || side == EarSide.BOTH_EARS)
            {
                _LeftSideTsgModel.Initialize();
            }
            if (side == EarSide.RIGHT_EAR || side == EarSide.BOTH_EARS)
            {
                _RightSideTsgModel.Initialize();
            }
        }

        private void OnFeatureServiceAllDirty(EarSide side)
        {
            // The side is reinitialized before listeners are told, so handlers of AllFeatureDirty
            // see the refreshed rules.
            Initialize(side);
            var handler = AllFeatureDirty;
            if (handler != null)
            {
                handler(side);
            }
        }

        public event Action<EarSide> AllFeatureDirty;

        private void ApplyE2E(bool bStarted)
        {
            // The flag is static, so it is shared by every SideTsgModel instance, not only the two
            // held here.
            SideTsgModel.IsApplyingE2E = bStarted;       
        }

        public void Dispose()
        {
            // A second call does nothing. Detaching the callback stops later service events from
            // reaching this instance.
            if (!_IsDisposed)
            {
                _FeatureService.AllDirty -= OnFeatureServiceAllDirty;
                _FeatureService.ApplyE2E = null;
                
                _IsDisposed = true;
            }
        }
    }
}
