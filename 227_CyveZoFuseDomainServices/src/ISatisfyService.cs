using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// Acts as a business service for retrieving and operating on satisfy-related features.
    /// </summary>
	public interface ISatisfyService
	{
        /// <summary>
        /// Enables satisfy on one device side; DisableSatisfy is its counterpart and takes a
        /// SatisfyCurves value to limit which curves are turned off. When IsSynchEnabled is true,
        /// satisfy feature values written through this service are stored for both left and right
        /// rather than only the given side, so a caller that wants one side only should check that
        /// flag first. The per-side getters here read a single side, while the SatisfyProgress,
        /// SatisfyDurationPeriod and SatisfyPerDay properties carry no side argument, so which side
        /// they act on is decided by the implementation. IsPreserveFineTuning decides whether
        /// setting SatisfyDurationPeriod mid-session recomputes the remaining days: with 2 days at
        /// 1 hour per day, changing the period leaves the remaining days unchanged. Remaining
        /// duration and total duration are int while period and per-day hours are short, so
        /// converting between them must keep values inside the short range.
        /// </summary>
        void EnableSatisfy(EarSide side);
        /// <summary>
        /// Disables satisfy on a given device side
        /// </summary>
        /// <param name="side">EarSide.LEFT_EAR/Right</param>
        /// <param name="eCurves">Enum determining which curves to be disabled in a satisfy transaction</param>
        void DisableSatisfy(EarSide side, SatisfyCurves eCurves = SatisfyCurves.Both);
        /// <summary>
        /// Checks if satisfy transaction is available on a given device side
        /// </summary>
        /// <param name="side">EarSide.LEFT_EAR/Right</param>
        /// <returns>true if available</returns>
		bool IsSatisfyAvailable(EarSide side);
        /// <summary>
        /// Checks if satisfy transaction is enabled on a given device side
        /// </summary>
        /// <param name="side">EarSide.LEFT_EAR/Right</param>
        /// <returns>true if enabled</returns>
		bool IsSatisfyEnabled(EarSide side);
        /// <summary>
        /// Retrieves the remaining satisfy days on a given device side
        /// </summary>
        /// <param name="side">EarSide.LEFT_EAR/Right</param>
        /// <returns>satisfy duration days</returns>
		int GetSatisfyRemainingDuration(EarSide side);
        /// <summary>
        /// Retrieves the satisfy duration period days on a given device side
        /// </summary>
        /// <param name="side">EarSide.LEFT_EAR/Right</param>
        /// <returns>satisfy duration period days</returns>
        short GetSatisfyDurationPeriod(EarSide side);
        /// <summary>
        /// Retrieves the per-day satisfy hours on a given device side
        /// </summary>
        /// <param name="side">EarSide.LEFT_EAR/Right</param>
        /// <returns>per-day satisfy hours</returns>
        short GetSatisfyPerDayHours(EarSide side);
        /// <summary>
        /// Retrieves the satisfy duration days on a given device side
        /// </summary>
        /// <param name="side">EarSide.LEFT_EAR/Right</param>
        /// <returns>satisfy duration days</returns>
		int GetSatisfyDuration(EarSide side);
        /// <summary>
        /// Determines whether left and right device sides are synched as far as satisfy transaction
        /// </summary>
        /// <param name="side">EarSide.LEFT_EAR/Right</param>
        /// <returns>true if a user can satisfy both of his devices at once</returns>
        bool GetSatisfySynch(EarSide side);
        /// <summary>
        /// Retrieves the value of some side's satisfy progress
        /// </summary>
        /// <param name="side">EarSide.LEFT_EAR/Right</param>
        /// <returns>satisfy progress</returns>
		int GetSatisfyProgress(EarSide side);
        /// <summary>
        /// Determines whether a call to SatisfyDurationPeriod during a satisfy session will change the value of computed days remaining for satisfy <para />
        /// For example, if satisfy was set to 2 days, and 1 per day hour, then a call to 
        /// SatisfyDurationPeriod setter will NOT change the number of remaining days in satisfy
        /// </summary>
        bool IsPreserveFineTuning { get; set; }
        /// <summary>
        /// Determines whether satisfy transaction should be synched for both device sides during setting its features
        /// Example: if that feature is set to true, then setting SatisFyProgress creates a store command which sets that feature value
        /// on both L/R
        /// </summary>
        bool IsSynchEnabled { get; set; }
        /// <summary>
        /// Satisfy progress for some device side
        /// </summary>
        int SatisfyProgress { get; set; }
        /// <summary>
        /// Satisfy period (e.g., 5 days) for some device side
        /// </summary>
        short SatisfyDurationPeriod { get; set; }
        /// <summary>
        /// Satisfy per-day (e.g., 6 hours) for some device side
        /// </summary>
        short SatisfyPerDay { get; set; }
        /// <summary>
        /// Provides the default value of SatisfyDurationPeriod
        /// </summary>
		SatisfyDurationDays DefaultDurationPeriod { get; }
        /// <summary>
        /// Provides the default value of SatisfyPerDayHours
        /// </summary>
        SatisfyPerDayHours DefaultPerDayHours { get; }
	}
}
