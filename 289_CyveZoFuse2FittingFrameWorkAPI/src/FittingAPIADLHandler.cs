using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.ADL;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Exposes the per-ear daily-life listening (ADL) state kept by the session: reading it,
    /// recalculating observations and setting programs from it.
    /// </summary>
    internal class FittingAPIADLHandler : FittingAPIBase, IFittingAPIADLHandler
    {
        IDevicePrograms DevicePrograms { get; set; }

        internal FittingAPIADLHandler(FittingFrameWorkAPI fittingFrameworkAPI)
            : base(fittingFrameworkAPI)
        {
            // The device-programs service is resolved once, when the handler is built, not on each
            // call.
            DevicePrograms = DeviceManager.Get<IDevicePrograms>();
        }

        /// <summary>
        /// Gets the ADL for the specified side.
        /// </summary>
        public IADL GetADL(EarSide side)
        {
            switch (side)
            {
                case EarSide.Right:
                    return Session.RightADL;
                case EarSide.Left:
                    return Session.LeftADL;
                default:
                    // Only Right and Left have an ADL; Bilateral, None or any other value gives
                    // null, so callers must handle a null result.
                    return null;
            }
        }

        /// <summary>
        /// Gets a list of observations per rule ID
        /// </summary>
        /// <returns>A dictionary where the key is the rule ID, and the value is the observation <see cref="IObservation"/></returns>
        public Dictionary<long, IObservation> GetObservations()
        {
            return Session.GetObservations();
        }

        /// <summary>
        /// Calculates the ADL observations. Call this prior to get observations
        /// </summary>
        /// <param name="leftProperties">The ADL properties for the left side. Can be null</param>
        /// <param name="rightProperties">The ADL properties for the right side. Can be null</param>
        /// <returns>A dictionary where the key is the rule ID, and the value is the observation <see cref="IObservation"/></returns>
        public Dictionary<long, IObservation> CalculateObservations(ADLPropertiesBase leftProperties, ADLPropertiesBase rightProperties)
        {
            // Both sides always get a new ADL instance, even when their properties are null, so
            // the session always receives two ADLs.
            IADL leftADL = CreateADL(leftProperties, EarSide.Left);
            IADL rightADL = CreateADL(rightProperties, EarSide.Right);

            // The session computes the observations from these two new instances, not from the
            // ADLs it already holds.
            return Session.CalculateObservations(leftADL, rightADL);
        }

        /// <summary>
        /// Sets programs for the specified ADL side based on the ADL properties
        /// </summary>
        /// <param name="side">The ADL side that will be updated</param>
        public void SetPrograms(EarSide side)
        {
            Session.SetProgramsForADL(side);
        }

        /// <summary>
        /// Creates an ADL using the specified properties and the ear side
        /// </summary>
        /// <param name="adlProperties">The ADL properties to configure the ADL instance</param>
        /// <param name="side">The ear side for this ADL</param>
        /// <returns>An ADL instance</returns>
        internal IADL CreateADL(ADLPropertiesBase adlProperties, EarSide side)
        {
            IADL adl = new ADL(side)
            {
                Properties = adlProperties
            };
            // The reset date comes from the ADL the session currently holds for this side. Without
            // this copy, each recalculation would build an ADL with whatever reset date the
            // constructor gives it.
            IADL oldADL = GetADL(side);
            // If the side has no current ADL, the new instance keeps its constructor's reset date.
            if (oldADL != null)
                adl.ResetDate = oldADL.ResetDate;

            return adl;
        }

        /// <summary>
        /// Definitions for logging events
        /// </summary>
        private class ADLIds
        {
            public const string ResetDataInRam = "DataLogging.ResetDataInRam";
            public const string ReloadData = "DataLogging.ReloadData";
            public const string ResetPropertyInRam = "DataLogging.ResetProperty";
        }
    }
}
