namespace CyveZo.Fuse3.Evaluation.Interfaces.Models;

/// <summary>
/// The evaluation record of one brand and version: launches, use time and start date.
/// </summary>
public interface IEvaluationItemModel
{
    string Brand { get; set; }

    string Version { get; set; }

    string LaunchCount { get; set; }

    string UseTime { get; set; }

    string StartDate { get; set; }

    void UpdateLaunchCount(int count = 1);

    void UpdateUseTime(TimeSpan timeSpan);

    bool CheckIfExpiredByTimeSpan(TimeSpan endTimeSpan);
}
