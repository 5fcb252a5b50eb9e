using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Domain.Interfaces
{
    /// <summary>
    /// Class ReMProgram - Represents a REM domain object
    /// </summary>
    public interface IRemProgram
    {
        /// <summary>
        /// Raised when Mute changes. The event args carry the new muted state.
        /// </summary>
        event EventHandler<MuteEventArgs> MuteChanged;

        /// <summary>
        /// Gets or sets the Mute Toggle
        /// </summary>
        bool Mute { get; set; }

        /// <summary>
        /// Gets the on which side the probe tube test should be performed on
        /// </summary>
        EarSide EarSide { get; }

        /// <summary>
        /// This is the inputlevel the test will be performed with - will be either soft, average or loud
        /// </summary>
        InputLevel TestInputLevel { get; }

        /// <summary>
        /// Gets the Target that should be used RIC.
        /// </summary>
        DomainCurve DisplayTarget { get; }

        /// <summary>
        /// Target type in use. SetTargetType is also available for setting it.
        /// </summary>
        TargetTypes TargetType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this device is an open fitting device.
        /// </summary>
        bool IsOpenFitting { get; set; }

        /// <summary>
        /// Determines if Response is in tolerance for THIS program for this user.
        /// </summary>
        /// <remarks>This applies Open Fit Tolerance and Standard Tolerance</remarks>
        /// <param name="response">Response to be tested</param>
        /// <param name="inputLevel">inputlevel that the response is occuring at</param>
        /// <returns>True if response is in range; otherwise false</returns>
        bool IsResponseInRange(DomainCurve response, InputLevel inputLevel);

        /// <summary>
        /// Calculates offsets to apply, calls ResponsesAppliedLogic if event has been registered with object
        /// </summary>
        /// <returns>The calculated offsets</returns>
        CurveCollection ResponseToApply(DomainCurve response, CurveCollection gains, CurveCollection baseGains, InputLevel inputLevel, double minimumGainLimit);

        /// <summary>
        /// Restores the program to its initial gains. Pass true to also clear the REM offsets
        /// applied so far, false to keep them.
        /// </summary>
        CurveCollection ResetToInitialGains(bool clearRemOffsets);

        /// <summary>
        /// Geat offsets that have been applied to listener
        /// </summary>
        /// <returns>offsets applied</returns>
        CurveCollection GetRemOffsets();

        /// <summary>
        /// Releases the REM program's resources.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Initializes the REM curves from the original and speech targets and returns the
        /// resulting targets.
        /// </summary>
        CurveCollection InitializeCurves(CurveCollection origTargets, CurveCollection speechTargets);

        /// <summary>
        /// gets/sets Targets to apply to device
        /// </summary>
        CurveCollection Targets { get; set; }

        /// <summary>
        /// Stores the aided targets of the current test in gains unit
        /// </summary>
        CurveCollection AidedGainTargetCurves { get; set; }

        /// <summary>
        /// Stores the aided targets of the current test in response unit
        /// </summary>
        CurveCollection AidedResponseTargetCurves { get; set; }

        /// <summary>
        /// This is the frequencies the REM can copy (really only supports 7 as of yet, but thats changing)
        /// </summary>
        List<int> AppliedFrequencies { get; set; }

        /// <summary>
        /// Tolerance for open fit user
        /// </summary>
        /// <value> Tolerance </value>
        Dictionary<short, MinMaxTolerance> OpenTolerance { get; set; }

        /// <summary>
        /// Tolerance standard user
        /// </summary>
        /// <value> Tolerance </value>
        Dictionary<short, MinMaxTolerance> StandardTolerance { get; set; }

        /// <summary>
        /// Gets or sets the program.
        /// </summary>
        /// <value>The program.</value>
        IProgram Program { get; set; }

        /// <summary>
        /// Medium canal is the difference between probe Tube Hearing Aid Resultant Level and probe Tube Unaided Resultant Level
        /// </summary>
        CurveCollection EstimatedMediumCurve { get; }

        /// <summary>
        /// generates the estimation deltas and saves them to the appliedOffsets of program
        /// </summary>
        /// <param name="inputLevel">inputlevel used to generate</param>
        void ResetEstimationDeltaCurve(InputLevel inputLevel);

        /// <summary>
        /// clears the applied estimation deltas
        /// </summary>
        void ClearEstimationDeltaCurve();

        /// <summary>
        /// Sets the target type
        /// </summary>
        void SetTargetType(TargetTypes targetType);
    }
}
