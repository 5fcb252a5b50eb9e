/*
 * Event data for a finished REM operation: the right and left curves plus an optional flag saying
 * whether the insertion gain curve matched. All three are fixed at construction and can only be
 * read afterwards.
 */
using CyveZo.XPlatform.Curves;
using System;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public class RemFinishedOperationEventsArgs : EventArgs
    {
        private readonly IDomainCurve _RightCurve;
        private readonly IDomainCurve _LeftCurve;
        /// <summary>
        /// Null means no match result was given, which is distinct from true or false.
        /// </summary>
        private readonly bool? _InsertionGainCurveMatched;

        #region Properties
        public IDomainCurve RightCurve
        {
            get
            {
                return this._RightCurve;
            }
        }
        public IDomainCurve LeftCurve
        {
            get
            {
                return this._LeftCurve;
            }
        }
        public bool? InsertionGainCurveMatched
        {
            get
            {
                return this._InsertionGainCurveMatched;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Right comes before left here, and the flag defaults to null when omitted.
        /// </summary>
        public RemFinishedOperationEventsArgs(IDomainCurve rightCurve, IDomainCurve leftCurve, bool? insertionGainCurveMatched = null)
        {
            this._RightCurve = rightCurve;
            this._LeftCurve = leftCurve;
            this._InsertionGainCurveMatched = insertionGainCurveMatched;
        }
        #endregion

    }
}
