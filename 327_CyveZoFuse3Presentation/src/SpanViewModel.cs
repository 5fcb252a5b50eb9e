/*
 * Adds optional font size, foreground and background settings to a span view model, each stored
 * through SetProperty. All three are nullable and the constructor sets none, so they start null.
 * The protected internal constructor limits creation to this assembly and to derived types.
 */
using Prism.Ioc;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;

namespace CyveZo.Fuse3.Presentation;

public class SpanViewModel : BindableSpanViewModel, ISpanViewModel
{
    private FontSize? _FontSize;
    public FontSize? FontSize
    {
        get => _FontSize;
        set => SetProperty(ref _FontSize, value);
    }

    private PresentationBrush? _FontForeground;
    public PresentationBrush? FontForeground
    {
        get => _FontForeground;
        set => SetProperty(ref _FontForeground, value);
    }

    private PresentationBrush? _FontBackground;
    public PresentationBrush? FontBackground
    {
        get => _FontBackground;
        set => SetProperty(ref _FontBackground, value);
    }

    protected internal SpanViewModel()
    {
    }
}
