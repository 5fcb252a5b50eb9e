using System;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.Extensions;

/// <summary>
/// Provides methods to retrieve audiogram information such as date and hearing instrument details.
/// </summary>
public interface IAudiogramInfoProvider
{
    /// <summary>
    /// Gets combined ObjectName with audiogram datetime and combines right and left audiogram information.
    /// </summary>
    /// <param name="includeRight">Indicates whether right ear should be included or not when combining datetimes.</param>
    /// <param name="includeLeft">Indicates whether left ear should be included or not when combining datetimes.</param>
    /// <param name="rightEarObjectName">Right ear object name</param>
    /// <param name="leftEarObjectName">Left ear object name</param>
    /// <returns>Instance of ObjectName containing combined audiogram information.</returns>
    ObjectName CombineObjectNameWithAudiogramDateTime(bool includeRight, bool includeLeft, ObjectName rightEarObjectName, ObjectName leftEarObjectName);

    /// <summary>
    /// Gets combined ObjectName with hearing instrument datetime and combines right and left instruments.
    /// </summary>
    /// <param name="includeRight">Indicates whether right ear should be included or not when combining datetimes.</param>
    /// <param name="includeLeft">Indicates whether left ear should be included or not when combining datetimes.</param>
    /// <param name="rightEarObjectName">Right ear object name</param>
    /// <param name="leftEarObjectName">Left ear object name</param>
    /// <returns>Instance of ObjectName containing combined instrument information.</returns>
    ObjectName CombineObjectNameWithInstrumentAudiogramDateTime(bool includeRight, bool includeLeft, ObjectName rightEarObjectName, ObjectName leftEarObjectName);

    /// <summary>
    /// Checks if the audiogram datetime for the specified ear side is within the one-year sampling period prior to the bluetooth pairing date time
    /// </summary>
    /// <param name="side">Ear side to check the date for</param>
    /// <returns>True if the audiogram datetime is within the valid range; otherwise, false.</returns>
    bool CheckIfIsValidSessionAudiogram(EarSide side);

    /// <summary>
    /// Gets the audiogram datetime for the specified ear side, checks from instrument properties first. 
    /// </summary>
    /// <param name="side">Ear side to retrieve the date time for.</param>
    /// <returns>Full date and time of audiogram, including the day, month, year, and time</returns>
    DateTime GetAudiogramDateTime(EarSide side);

    /// <summary>
    /// Gets the audiogram datetime for the specified ear side, only from instrument properties
    /// </summary>
    /// <param name="side">Ear side to retrieve the date time for.</param>
    /// <returns>Full date and time from instrument properties, including the day, month, year, and time</returns>
    DateTime GetInstrumentAudiogramDateTime(EarSide side);
}
