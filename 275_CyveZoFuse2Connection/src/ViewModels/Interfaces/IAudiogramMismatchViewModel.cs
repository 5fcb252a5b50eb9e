/*
 * Audiogram mismatch view model contract. Its one added member is a settable delegate that returns
 * an object for item template selection.
 */
using CyveZo.Fuse3.Presentation.Interfaces;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// Interface for the AudiogramMismatchViewModel
/// </summary>
public interface IAudiogramMismatchViewModel : IBaseViewModel, IStringServiceViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
    Func<object> AudiogramItemTemplateSelectorFunction { get; set; }
}
