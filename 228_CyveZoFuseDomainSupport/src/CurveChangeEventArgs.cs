/*
 * Event data naming the curve type that changed and whether it was added, removed or refreshed.
 */
using System;
using System.ComponentModel;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainSupport
{
    public class CurveChangeEventArgs : EventArgs
    {
        public CurveChangeEventArgs(CurveTypes curveType, CollectionChangeAction action)
        {
            CurveType = curveType;
            Action = action;
        }

        /// <summary>
        /// Both values are set only by the constructor.
        /// </summary>
        public CurveTypes CurveType { get; private set; }
        public CollectionChangeAction Action { get; private set; }
    }
}
