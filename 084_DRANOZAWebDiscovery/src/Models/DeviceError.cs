using DRANOZA.Web.CommonComponents;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Web.Discovery.Models;

/// <summary>
/// Represents a specific device error condition with associated localization information.
/// </summary>
/// <param name="ErrorType">The specific type of device error that occurred.</param>
/// <param name="Side">The device side (left/right) that experienced the error.</param>
/// <param name="TitleId">Optional localization key for the error title.</param>
/// <param name="MessageId">Optional localization key for the error message.</param>
/// <param name="IsFatal">Indicates if this error prevents normal device operation.</param>
public record DeviceError(
    ErrorType ErrorType,
    EarSide Side,
    string? TitleId = null,
    string? MessageId = null,
    bool IsFatal = true
)
{
}
