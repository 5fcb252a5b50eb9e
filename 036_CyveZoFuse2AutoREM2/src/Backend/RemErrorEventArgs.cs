/*
 * Carries the ear side and ErrorInfo of a REM error to event handlers. Both are set once in the
 * constructor and exposed read-only.
 */
using Privevex.IMC2.DataDefinitions;
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public class RemErrorEventArgs : EventArgs
    {
        private readonly EarSide _EarSide;
        private readonly ErrorInfo _Info;

        #region Properties
        public EarSide EarSide
        {
            get
            {
                return this._EarSide;
            }
        }
        public ErrorInfo Info
        {
            get
            {
                return this._Info;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Neither argument is checked, so a null info reaches handlers as is.
        /// </summary>
        public RemErrorEventArgs(EarSide side, ErrorInfo info)
        {
            this._EarSide = side;
            this._Info = info;
        }
        #endregion

    }
}
