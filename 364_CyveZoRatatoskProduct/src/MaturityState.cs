namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// Describes what states of maturity a file or resource may be in.
    /// </summary>
    [Serializable]
    public enum MaturityState
    {
        /// <summary>
        /// NotReady file or resource is not ready for fitting
        /// </summary>
        NotReady,  

        /// <summary>
        /// ReadyForTesting file or resource is ready for testing and notes purposes only
        /// </summary>
        ReadyForTesting, 

        /// <summary>
        /// ReadyForProduction file or resource is ready for fitting and production purposes
        /// </summary>
        ReadyForProduction,

        /// <summary>
        /// Released file or resource is marked as released, this maturity state requires higher permissions. 
        /// </summary>
        Released,

        /// <summary>
        /// Obsolete file or resource is marked as no longer of use 
        /// </summary>
        Obsolete
    }
}
