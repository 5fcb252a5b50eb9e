/*
 * Event data that pairs a curve with a DataReady record. Both are set once at construction and are
 * read-only afterwards.
 */
using Privevex.IMC2.DataDefinitions;
using CyveZo.XPlatform.Curves;
using System;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public class RemOperationEventArgs : EventArgs
    {
        private readonly IDomainCurve _Curve;
        private readonly DataReady _DataReady;

        #region Properties
        public IDomainCurve Curve
        {
            get
            {
                return this._Curve;
            }
        }

        public DataReady DataReady
        {
            get
            {
                return this._DataReady;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Neither argument is checked for null.
        /// </summary>
        public RemOperationEventArgs(IDomainCurve curve, DataReady dataReady)
        {
            this._Curve = curve;
            this._DataReady = dataReady;
        }

        #endregion
    }
}
