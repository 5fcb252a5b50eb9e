/*
 * Holds one evaluation record with every field stored as a string and serialized through an
 * encrypting converter. Typed views of those strings are parsed on demand. The update methods read
 * a typed view, add to it and write the string back. Expiry is judged from the accumulated use
 * time and the time elapsed since the start date.
 */
using Newtonsoft.Json;
using CyveZo.Fuse3.Evaluation.Interfaces.Models;
using CyveZo.XPlatform.Json;
using System.Globalization;

namespace CyveZo.Fuse3.Evaluation.Models;

[JsonObject(MemberSerialization.OptOut)]
public class EvaluationItemModel : IEvaluationItemModel
{
    public const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

    private string? _StartDate;

    [JsonConverter(typeof(EncryptingJsonConverter), "Brand")]
    public string Brand { get; set; }

    [JsonConverter(typeof(EncryptingJsonConverter), "Version")]
    public string Version { get; set; }

    [JsonConverter(typeof(EncryptingJsonConverter), "LaunchCount")]
    public string LaunchCount { get; set; }

    [JsonConverter(typeof(EncryptingJsonConverter), "UseTime")]
    public string UseTime { get; set; }

    [JsonConverter(typeof(EncryptingJsonConverter), "StartDate")]
    public string StartDate
    {
        get => _StartDate!;
        set
        {
            // An unparsable value, null included, is replaced by the current time; e.g. text
            // missing the .fff milliseconds fails the exact parse and becomes now.
            var dto = ParseDateTimeOffset(value);
            _StartDate = dto == DateTimeOffset.MinValue ? DateTimeOffset.Now.ToString(DATE_FORMAT, CultureInfo.InvariantCulture) : value;
        }
    }

    [JsonIgnore]
    public int ActualLaunchCount => int.TryParse(LaunchCount, out int value) ? value : 0;

    [JsonIgnore]
    public TimeSpan ActualUseTime => TimeSpan.TryParse(UseTime, CultureInfo.InvariantCulture, out TimeSpan value) ? value : TimeSpan.Zero;

    [JsonIgnore]
    public DateTimeOffset ActualStartDate => ParseDateTimeOffset(StartDate);

    public EvaluationItemModel()
    {
        LaunchCount = "0";
        UseTime = TimeSpan.Zero.ToString();
        StartDate = DateTimeOffset.Now.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// E.g. LaunchCount "4" with count 1 becomes "5"; a garbled value restarts from 0.
    /// </summary>
    public void UpdateLaunchCount(int count = 1) => LaunchCount = (ActualLaunchCount + count).ToString();

    public void UpdateUseTime(TimeSpan timeSpan) => UseTime = (timeSpan + ActualUseTime).ToString();

    public bool CheckIfExpiredByTimeSpan(TimeSpan endTimeSpan)
    {
        var n = DateTimeOffset.Now;
        var diff = n.Subtract(ActualStartDate);

        // Never expired while no use time is recorded. After that it is expired if use exceeds the
        // limit, the start date lies in the future, or more than the limit has passed since it.
        // E.g. limit 30 days, start 31 days ago, use 2 hours: expired.
        return ActualUseTime > TimeSpan.Zero && (ActualUseTime > endTimeSpan || diff < TimeSpan.Zero || diff > endTimeSpan);
    }

    public override string ToString() => $"{Brand} {Version} {LaunchCount} {UseTime} {StartDate}";

    /// <summary>
    /// MinValue is the failure sentinel that the StartDate setter tests for.
    /// </summary>
    private DateTimeOffset ParseDateTimeOffset(string input)
    {
        return DateTimeOffset.TryParseExact(input, DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset dateTimeResult) ? dateTimeResult : DateTimeOffset.MinValue;
    }
}
