/*
 * Holds a feature id and the ear it belongs to, and reports whether that pair is usable.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using System;

namespace CyveZo.Fuse.DomainServices.Common
{
    public class FeatureRecord : ISelfValidating
    {
        private readonly string _FeatureId;

        public string FeatureId
        {
            get
            {
                return this._FeatureId;
            }
        }

        private readonly EarSide _Side;
        public EarSide Side
        {
            get
            {
                return this._Side;
            }
        }

        public FeatureRecord(string featureId, EarSide side)
        {
            // A null id is stored as empty, so FeatureId never returns null, and such a record
            // fails IsValid.
            this._FeatureId = featureId ?? String.Empty;
            this._Side = side;
        }

        public bool IsValid
        {
            get
            {
                // A record needs a non-empty id and exactly one ear, so BOTH_EARS or NO_EARS makes
                // it invalid.
                return (!this.IsNullObject) && 
                    (!String.IsNullOrEmpty(this._FeatureId)) &&
                    (this._Side == EarSide.LEFT_EAR || this._Side == EarSide.RIGHT_EAR);
            }
        }

        /// <summary>
        /// The only settable member; setting it true forces IsValid to false.
        /// </summary>
        public bool IsNullObject { get; set; }
    }
}
