/*
 * Carries a real-ear measurement operation's state, result and ear side to event handlers, along
 * with sweep progress counts.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement
{
    public class RemOperationEventArgs : EventArgs
    {
        #region Public Properties

        public RemOperationResult RemResult { get; set; }

        public RemBridge.RemState RemOperation { get; set; }

        public EarSide EarSide { get; set; }

        public int SweepCount { get; set; }

        public int MaxSweepCount { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Only the operation, result and side are set here; SweepCount and MaxSweepCount stay zero
        /// until a caller assigns them.
        /// </summary>
        public RemOperationEventArgs(RemBridge.RemState operation, RemOperationResult result, EarSide side)
        {
            this.RemResult = result;
            this.RemOperation = operation;
            this.EarSide = side;
        }

        #endregion
    }
}
