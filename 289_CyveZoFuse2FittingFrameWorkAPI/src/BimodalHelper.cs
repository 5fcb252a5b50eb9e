/*
 * Checks whether hearing-aid products may be used in a bimodal or binaural fitting.
 * InitBimodalIfNeeded fills in an unset bimodal-pairing flag from the product store. The two
 * validators stop a binaural fit that involves a bimodal-dedicated product, through one shared
 * helper that logs the problem and then throws.
 */
using System;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal class BimodalHelper
    {
        internal BimodalHelper()
        {
        }

        /// <summary>
        /// Does nothing for a null product, so callers may pass an unset side.
        /// </summary>
        internal void InitBimodalIfNeeded(ActiveProduct ap)
        {
            if (ap is null)
            {
                return;
            }
            // Only fills the flag when it is still null, so a value set earlier is kept; without a
            // product store it defaults to false.
            if (!(ap.BimodalPairingEnabled is not null))
            {
                ap.BimodalPairingEnabled = ap.ProductStore?.IsBimodalPairingSupported ?? false;
            }
        }

        /// <summary>
        /// Validate if bimodal is allowed.
        /// If requested fit is binaural fit and if either product is bimodal dedicated then we need to throw exception.
        /// </summary>
        /// <param name="ap">Left Active Product</param>
        /// <param name="isBinaural">Is Requested fit a binaural fit</param>
        internal void ValidateBimodalAllowed(ActiveProduct ap, bool isBinaural)
        {
            // A monaural request, or a product with no store, passes without a check.
            if (ap?.ProductStore is null || !isBinaural)
            {
                return;
            }

            if (ap.ProductStore.IsBimodalDedicatedProduct())
            {
                ThrowInvalidOperationExceptionForDedicatedBimodal();
            }
        }

        /// <summary>
        /// The check is skipped unless both sides are present, so a one-sided fit never throws
        /// here.
        /// </summary>
        internal void ValidateIfNoDedicatedBimodalInProducts(IProduct leftProduct, IProduct rightProduct)
        {
            if (leftProduct is null || rightProduct is null)
            {
                return;
            }

            if (leftProduct.IsBimodalDedicatedProduct() || rightProduct.IsBimodalDedicatedProduct())
            {
                ThrowInvalidOperationExceptionForDedicatedBimodal();
            }
        }

        /// <summary>
        /// Logs at error level before throwing, so the failure is recorded even if a caller catches
        /// the exception.
        /// </summary>
        private void ThrowInvalidOperationExceptionForDedicatedBimodal()
        {
            CyveZoLogger.Instance.Log("DedicatedBimodal:: Dedicated Bimodal Device fitted in Binaural Session.", Category.Error);
            throw new InvalidOperationException("Dedicated Bimodal Device cannot be fitted in Binaural Session.");
        }
    }
}
