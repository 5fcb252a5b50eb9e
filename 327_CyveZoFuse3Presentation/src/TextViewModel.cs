/*
 * Adds font size, foreground and background settings to a text block view model, each stored
 * through SetProperty. Unlike SpanViewModel, these are not nullable, so the constructor gives each
 * one a starting value.
 */
using Prism.Ioc;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;

namespace CyveZo.Fuse3.Presentation;

public class TextViewModel : BindableTextBlockViewModel, ITextViewModel
{
    private FontSize _FontSize;
    public FontSize FontSize
    {
        get => _FontSize;
        set => SetProperty(ref _FontSize, value);
    }

    private PresentationBrush _FontForeground;
    public PresentationBrush FontForeground
    {
        get => _FontForeground;
        set => SetProperty(ref _FontForeground, value);
    }

    private PresentationBrush _FontBackground;
    public PresentationBrush FontBackground
    {
        get => _FontBackground;
        set => SetProperty(ref _FontBackground, value);
    }

    protected internal TextViewModel()
    {
        // Defaults are assigned through the properties, so they pass through SetProperty like
        // later changes: centered vertically, medium size, ForestPrimary foreground and a
        // transparent background.
        VerticalAlignment = VerticalAlignment.Center;
        FontSize = FontSize.Medium;
        FontForeground = PresentationBrush.ForestPrimary;
        FontBackground = PresentationBrush.Transparent;// no initial background
    }
}
