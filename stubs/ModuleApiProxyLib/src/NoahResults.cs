// Stand-in for the Noah office system's module API client library (ModuleApiProxyLib and its
// SharedLib models): only the result values the fitting program reads from it.
namespace ModuleApiProxyLib
{
    /// <summary>
    /// The outcome of connecting to the Noah module API.
    /// </summary>
    public enum ConnectRes
    {
        Ok,
    }
}

namespace SharedLib.Models
{
    /// <summary>
    /// The kind of error the Noah module API last reported.
    /// </summary>
    public enum NoahExceptionType
    {
        PatientNotFound,
        // The patient asked for could not be selected: a patient the office system doesn't find.
        ProfileDataDeleted
    }
}
