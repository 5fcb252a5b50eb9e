/*
 * Keeps one curve collection for every TRV_CurveType value and serializes all access through a
 * single lock. The constructor fills the dictionary up front, so a lookup by any defined enum
 * value finds a collection. The indexer setter and AddCurve store the result of Clone rather than
 * the caller's object, while the getter hands back the stored collection itself.
 */
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Domain
{
    public class TRVProperties
    {
        #region Fields

        /// <summary>
        /// Keyed by curve type; the setter can replace an entry, but nothing removes one.
        /// </summary>
        private Dictionary<TRV_CurveType, CurveCollection> _CurveCollections;
        private object _LockObject;

        #endregion Fields

        #region Constructor

        public TRVProperties()
        {
            _CurveCollections = new Dictionary<TRV_CurveType, CurveCollection>();
            _LockObject = new object();

            foreach (TRV_CurveType item in Enum.GetValues(typeof(TRV_CurveType)))
            {
                _CurveCollections.Add(item, new CurveCollection());
            }
        }

        #endregion Constructor

        #region Public Methods

        public CurveCollection this[TRV_CurveType curveType]
        {
            get
            {
                CurveCollection curveCollection = null;
                lock (_LockObject)
                {
                    // TryGetValue leaves null for a value outside the enum, such as a cast
                    // integer.
                    _CurveCollections.TryGetValue(curveType, out curveCollection);
                }
                return curveCollection;
            }
            set
            {
                lock (_LockObject)
                {
                    // A null assignment is ignored, so the existing collection stays in place.
                    if (value != null)
                    {
                        _CurveCollections[curveType] = value.Clone() as CurveCollection;
                    }
                }
            }
        }

        public void Clear(TRV_CurveType curveType)
        {
            CurveCollection curveCollection = null;
            lock (_LockObject)
            {
                _CurveCollections.TryGetValue(curveType, out curveCollection);
                if (curveCollection != null)
                {
                    curveCollection.Clear();
                }
            }
        }

        public void AddCurve(TRV_CurveType curveType, DomainCurve curve)
        {
            lock (_LockObject)
            {
                CurveCollection curveCollection = null;
                _CurveCollections.TryGetValue(curveType, out curveCollection);
                // An unknown type or a null curve is dropped without error.
                if (curveCollection != null && curve != null)
                {
                    curveCollection.Add(curve.Clone() as DomainCurve);
                }
            }
        }

        #endregion Public Methods
    }
}
