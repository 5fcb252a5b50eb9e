/*
 * Event data telling which ear, which curve type and what kind of collection change (add, remove
 * or refresh) an audiogram change concerns.
 */
using System;
using System.ComponentModel;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainSupport
{
    public class AudiogramChangeEventArgs : EventArgs
    {
        public AudiogramChangeEventArgs(EarSide side, CollectionChangeAction action, CurveTypes curveType)
        {
            Side = side;
            Action = action;
            CurveType = curveType;
        }

        /// <summary>
        /// The private setters mean these values are fixed once the constructor has run, so
        /// handlers cannot alter them.
        /// </summary>
        public EarSide Side { get; private set; }
        public CollectionChangeAction Action { get; private set; }
        public CurveTypes CurveType { get; private set; }
    }
}
