namespace DRANOZA.Fitting.LaunchPad.Models;
using Microsoft.AspNetCore.Components;

/// <summary>
/// Represents an item in the Launch Pad list.
/// </summary>
/// <param name="Id">Identifies the program the item launches.</param>
/// <param name="Title">What the LaunchItem is labeled with in the UI</param>
/// <param name="Icon">The icon that will be displayed in the UI.</param>
/// <param name="OnClick">Dictates the behavior of the UI when the LaunchItem is selected</param>
/// <param name="Badge">The short one word description in a floating circle of the program, displayed in UI</param>
/// <param name="Css">The style the LaunchItem will need to be formatted as in the UI.</param>
public record LaunchItem(string Id, string Title, string Icon, EventCallback OnClick, string Badge = "", string Css = "");
