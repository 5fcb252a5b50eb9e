/*
 * Outcome of checking a record's trailing validity marker.
 */
namespace CyveZo.XPlatform.ADL
{
    public enum ValidStatus
    {
        Success,
        ErrorInHearingInstrumentDead,
        ErrorInHearingInstrumentOverrideOfStatus,
        /// <summary>
        /// SerializationReader.Valid yields only the first three values, never this one or
        /// ErrorOutOfRange.
        /// </summary>
        ErrorOutOfTimeLimit,
        ErrorOutOfRange
    }
}
