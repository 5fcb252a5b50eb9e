/*
 * Maps each ear side to an items view model and adds a padding flag and a vertical centering flag.
 */
using System.Collections.Generic;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public interface IInteractionContentPerSide:IDictionary<EarSide,IObjectItemsViewModel>
{
    bool HasPadding { get; set; }
    bool IsVerticallyCentered { get; set; }
}
public class ItemsViewModelPerSide : Dictionary<EarSide, IObjectItemsViewModel>,IInteractionContentPerSide
{
    public bool IsVerticallyCentered { get; set; }
    /// <summary>
    /// Defaults to true, while IsVerticallyCentered starts as false.
    /// </summary>
    public bool HasPadding { get; set; } = true;
}
