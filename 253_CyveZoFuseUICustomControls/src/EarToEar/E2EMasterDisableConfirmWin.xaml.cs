/*
 * Modal window that asks the user to confirm disabling device-to-device features. Its view model,
 * built in the constructor with this window's CloseCommand, fills the warning list and sets
 * DisplayMultiButtonWarning before the window loads. Loaded then restores the owner's opacity and
 * enlarges the window when the multi-button warning is shown. Closed disposes the view model.
 */
using System;
using System.Windows;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using ISession = CyveZo.Fuse.Domain.Interfaces.ISession;

namespace CyveZo.Fuse.UI.CustomControls.EarToEar;

public partial class E2EMasterDisableConfirmWin
{
    public static readonly DependencyProperty E2EDisableConfirmViewModelProperty =
        DependencyProperty.Register("E2EDisableConfirmViewModel", typeof(E2EDisableConfirmViewModel),
            typeof(E2EMasterDisableConfirmWin), new UIPropertyMetadata(null));

    /// <summary>
    /// The window takes this height only when the multi-button warning is displayed; otherwise it
    /// keeps the height set in XAML.
    /// </summary>
    private const double _WindowHeightWithMultiButtonWarning = 310;

    public E2EMasterDisableConfirmWin(DomainServices.E2EFeatureStatusRetriever assembler, DomainServices.IFeatureService featureService, DomainServices.IFeatureRetrievalService retrievalService, Library.StringService.IStringServiceManager stringService, ISession session)
    {
        InitializeComponent();

        E2EDisableConfirmViewModel = new E2EDisableConfirmViewModel(assembler, featureService, retrievalService, stringService, CloseCommand, session);

        Loaded += E2EMasterDisableConfirmWin_Loaded;

        Closed += E2EMasterDisableConfirmWin_Closed;
    }

    public E2EDisableConfirmViewModel E2EDisableConfirmViewModel
    {
        get => (E2EDisableConfirmViewModel)GetValue(E2EDisableConfirmViewModelProperty);
        set => SetValue(E2EDisableConfirmViewModelProperty, value);
    }

    private void E2EMasterDisableConfirmWin_Closed(object sender, EventArgs e)
    {
        Closed -= E2EMasterDisableConfirmWin_Closed;

        // Clearing the property after Dispose stops the window from holding on to the disposed
        // view model.
        if (E2EDisableConfirmViewModel != null)
        {
            E2EDisableConfirmViewModel.Dispose();
            E2EDisableConfirmViewModel = null;
        }
    }

    private void E2EMasterDisableConfirmWin_Loaded(object sender, RoutedEventArgs e)
    {
        // The handler detaches itself, so these adjustments run once.
        Loaded -= E2EMasterDisableConfirmWin_Loaded;

        //Restore owner opacity to normal.
        //The owner is based from FuseBaseDialog (I.E E2EMasterControlWin is a FuseBaseDialog)
        if (Owner != null && Owner is RoundedDialog)
        {
            // This happens only when the owner is a RoundedDialog; other owners keep their
            // opacity.
            Owner.Opacity = 1.0;
        }

        if (E2EDisableConfirmViewModel != null && E2EDisableConfirmViewModel.DisplayMultiButtonWarning)
        {
            this.Height = _WindowHeightWithMultiButtonWarning;
        }
    }
}
