/*
 * Answers per-ear questions about the fitted hearing instrument and forwards control toggles to
 * it. Each query checks that the side is a single ear, fetches that ear's active product from the
 * repository and runs a predicate on it through EvaluateActiveProduct. A missing product makes a
 * query return false. ExistsBinaurally asks the same question of both ears and needs both to pass.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainServices.Repositories;

namespace CyveZo.Fuse.DomainServices.ActiveProductServicesImpl
{
    internal class DeviceOptionsService : IDeviceOptionsService
    {
        private readonly IDomainRepository<IActiveProduct> _Repository;
        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        /// Internal constructor.  External access is only through the factory
        /// </summary>
        /// <param name="activeProductRepository">The repository used to retrieve active product information</param>
        internal DeviceOptionsService(IDomainRepository<IActiveProduct> activeProductRepository)
        {
            _Validator.VerifyNonNull(activeProductRepository);
            _Repository = activeProductRepository;
        }

        public virtual bool Exists(EarSide side, DeviceOptions option)
        {
            _Validator.VerifySingleEarSide(side);
            return this.EvaluateActiveProduct(side, ap => ap.HasDeviceOption(option));
        }

        public virtual bool ExistsBinaurally(DeviceOptions option)
        {
            // For PushButton these presence results are overwritten below, so a button present on
            // both ears but disabled on the left gives false.
            var rightResult = this.Exists(EarSide.RIGHT_EAR, option);
            var leftResult = this.Exists(EarSide.LEFT_EAR, option);

            if (option == DeviceOptions.PushButton)
            {
                rightResult = this.EvaluateActiveProduct(EarSide.RIGHT_EAR, ap => ap.IsPushButtonEnabled());
                leftResult = this.EvaluateActiveProduct(EarSide.LEFT_EAR, ap => ap.IsPushButtonEnabled());
            }

            return rightResult && leftResult;
        }

        public bool IsWireless(EarSide side)
        {
            _Validator.VerifySingleEarSide(side);
            return this.EvaluateActiveProduct(side, ap => ap.IsWireless);
        }

        public void EnableOrDisableHearingInstrumentControls(EarSide side, PediatricHIFeatures hiFeatureType, bool enableOrDisable)
        {
            _Validator.VerifySingleEarSide(side);
            var ap = _Repository.Fetch(side);
            // A missing product makes this call do nothing rather than fail.
            if (ap != null)
            {
                ap.EnableOrDisableHearingInstrumentControls(hiFeatureType, enableOrDisable, true);
            }
        }

        public bool IsWLSPBTE(EarSide side)
        {
            _Validator.VerifySingleEarSide(side);

            // True only for a wireless product that also has the feature JALLERIX.CompressionMode.
            bool hasJALLERIXFeature = this.EvaluateActiveProduct(side, ap => ap.HasFeature("JALLERIX.CompressionMode"));
            // The && short-circuits, so the second fetch and wireless check run only when the
            // feature was found.
            return hasJALLERIXFeature && this.EvaluateActiveProduct(side, ap => ap.IsWireless);
        }

        private bool EvaluateActiveProduct(EarSide side, System.Predicate<IActiveProduct> criteria)
        {
            var ap = _Repository.Fetch(side);
            // A null product or a null predicate yields false; the predicate runs only when both
            // are present.
            return ap != null && criteria != null && criteria(ap);
        }
    }
}
