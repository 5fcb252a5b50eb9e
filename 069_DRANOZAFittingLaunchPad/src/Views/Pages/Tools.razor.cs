/*
 * Shows the tools launcher page, built as a LaunchItems component given a single "test-device"
 * item. Clicking that item returns the task from ITestDeviceInvoker.BeginTestDevice.
 */
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Fitting.LaunchPad.Views.Components;
using DRANOZA.Web.Invokers;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Fitting.LaunchPad.Views.Pages;

/// <summary>
/// The tools page
/// </summary>
[Route( "/tools" )]
[Layout( typeof( DRANOZA.Web.Layouts.HomeLayout ) )]
public class Tools : ComponentBase
{
    /// <summary>
    /// Gets or sets the string localizer
    /// </summary>
    [Inject]
    public IStringLocalizer<FittingLanguage> Lang { get; set; } = default!;

    /// <summary>
    /// Injected by the framework, and used only by the test-device click handler.
    /// </summary>
    [Inject]
    public ITestDeviceInvoker TestDeviceInvoker { get; set; } = default!;

    /// <summary>
    /// Gets the collection of tools items
    /// </summary>
    private LaunchItem[] ToolsItems => new LaunchItem[]
    {
        new LaunchItem(
            "test-device",
            Lang["8248"],
            "gn-hi-rie-left-outline-icon",
            EventCallback.Factory.Create( this, OnTestDeviceClicked ),
            "",
            "" )
    };

    private Task OnTestDeviceClicked()
    {
        // The event callback awaits this task, so the click stays in progress until the invoker's
        // operation finishes.
        return TestDeviceInvoker.BeginTestDevice();
    }

    protected override void BuildRenderTree( RenderTreeBuilder builder )
    {
        builder.OpenComponent<LaunchItems>( 0 );
        // ToolsItems makes a new array on each access, so every render hands LaunchItems fresh
        // item instances.
        builder.AddComponentParameter( 1, "Items", ToolsItems );
        builder.CloseComponent();
    }
}
