using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces
{
    /// <summary>
    /// Interface API handling preparation for in-situ.
    /// </summary>
    public interface IFittingAPIInSituPreparationHandler
    {
        /// <summary>
        /// Event to let the world know that the measuring is in progress.
        /// </summary>
        event EventHandler<int> EvaluationProgressChanged;

        /// <summary>
        /// Event to let the world know that the measuring is done.
        /// </summary>
        event EventHandler<CyveZo.Fuse3.Shared.Common.EnvironmentalNoiseLevels> EvaluationProgressCompleted;

        /// <summary>
        /// Checks that the connection state allows in-situ testing before any in-situ step begins.
        /// </summary>
        bool IsConnectionStateValidForInSitu();
        /// <summary>
        /// Checks that the given product supports in-situ testing before dome lists or tones are
        /// requested.
        /// </summary>
        bool IsInSituAvailable(IProduct product);

        /// <summary>
        /// Gets the insitu dome display list.
        /// </summary>
        /// <param name="side">The side.</param>
        List<InsituDomeDisplay> GetInsituDomeDisplayList(EarSide side, IProduct product);

        /// <summary>
        /// Gets the build up warning status.
        /// </summary>
        Fuse3.Shared.Common.BuildUpWarningStates GetBuildUpWarningStatus();

        /// <summary>
        /// Runs the ambient noise level evaluation.
        /// </summary>
        void RunAmbientNoiseLevelEvaluation();
    }
}
