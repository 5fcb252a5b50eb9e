/*
 * Gives the delegate and event arguments for dirty-state changes. The arguments carry only the
 * RemDataType, fixed when they are constructed, so handlers learn which measurement kind changed
 * but not which ear.
 */
using System;

using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Pediatrics.Support
{
    public delegate void IsDirtyChangedEventHandler(object sender, IsDirtyChangedEventArgs e);

    public class IsDirtyChangedEventArgs : EventArgs
    {
        #region Properties

        public RemDataType RemDataType { get; private set; }

        #endregion

        #region Constructors

        public IsDirtyChangedEventArgs(RemDataType remDataType)
        {
            RemDataType = remDataType;
        }

        #endregion
    }
}
