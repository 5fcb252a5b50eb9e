/*
 * Gives access to one hearing instrument's property dictionary: it looks up a property by ID and
 * wraps it in a new RatatoskProperty, or it reports whether an ID exists. It also keeps a Muted
 * flag in memory.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    public class RatatoskInstrumentProperties
    {
        #region Member Variables

        private CyveZo.Ratatosk.Product.HearingInstrument _HearingInstrument;

        #endregion

        #region CTOR

        /// <summary>
        /// Hidden so that callers have to supply an instrument.
        /// </summary>
        private RatatoskInstrumentProperties()
        {
        }

        public RatatoskInstrumentProperties(CyveZo.Ratatosk.Product.HearingInstrument hearingInstrument)
        {
            _HearingInstrument = hearingInstrument;
        }

        #endregion

        #region Properties in memory only

        public bool Muted { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Creates a new wrapper on each call. Returns null when the ID is absent, and also when
        /// the lookup throws, after the exception has been handled.
        /// </summary>
        public IRatatoskProperty GetPropertyObject(string propertyID)
        {
            try
            {
                if (_HearingInstrument.HearingInstrumentProperties.ContainsKey(propertyID))
                {
                    return new RatatoskProperty(_HearingInstrument.HearingInstrumentProperties[propertyID]);
                }
            }
            catch (Exception)
            {
                ExceptionHandler.HandleException(ExceptionFactory.DFuseException("Unable to create feature property '" + propertyID + "'.  HI property not valid for this product.", 
                    ExceptionSeverity.Intermediate, 0));

                return null;
            }

            return null;
        }

        /// <summary>
        /// Unlike GetPropertyObject, this has no exception handling, so lookup errors reach the
        /// caller.
        /// </summary>
        public bool DoesPropertyExistOnHI(string propertyID)
        {
            return _HearingInstrument.HearingInstrumentProperties.ContainsKey(propertyID);
        }

        #endregion
    }
}
