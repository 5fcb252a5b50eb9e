/*
 * Hosts the master device-to-device view model and supplies the services and the confirmation
 * callback it needs. The constructor builds all four services from one ServiceFactoryBasicImpl
 * over the session. It then gives the view model a callback that opens the disable-confirm dialog
 * modally. Checkbox Checked and Unchecked events go to the view model's enable and disable
 * requests. Closing the window disposes the view model and the factory.
 */
using System;
using System.Windows;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.DomainServices.Assembly;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;

namespace CyveZo.Fuse.UI.CustomControls.EarToEar;

public partial class E2EMasterControlWin
{
    public static readonly DependencyProperty E2EMasterControlViewModelProperty =
        DependencyProperty.Register("E2EMasterControlViewModel", typeof(E2EMasterControlViewModel),
            typeof(E2EMasterControlWin));

    private readonly CyveZo.Fuse.Common.Validation.ArgumentValidator _Validator = new();
    private ISession _Session;
    private ServiceFactoryBasicImpl _ServiceFactory;
    private IFeatureService _FeatureService;
    private IFeatureRetrievalService _RetrievalService;
    private IE2EService _E2EService;
    private IProductFeatureService _AllProductSettingService;
    private Library.StringService.IStringServiceManager _StringService;

    public E2EMasterControlWin(ISession session, Library.StringService.IStringServiceManager strMgr)
    {
        _Validator.VerifyParamsNonNull(session, strMgr);

        InitializeComponent();

        _Session = session;

        _StringService = strMgr;

        // GetConfirmationToDisableE2E uses these service fields, so they must be built before the
        // view model gets that callback.
        BuildServices();

        E2EMasterControlViewModel = new E2EMasterControlViewModel(_Session, _StringService, CloseCommand, GetConfirmationToDisableE2E);

        Loaded += E2EMasterControlWin_Loaded;

        Closed += E2EMasterControlWin_Closed;
    }

    public E2EMasterControlViewModel E2EMasterControlViewModel
    {
        get => (E2EMasterControlViewModel)GetValue(E2EMasterControlViewModelProperty);
        set => SetValue(E2EMasterControlViewModelProperty, value);
    }

    private void BuildServices()
    {
        // Every service below comes from this one factory, which Dispose releases.
        _ServiceFactory = new ServiceFactoryBasicImpl(_Session, null);

        _FeatureService = _ServiceFactory.GetFeatureService();

        _RetrievalService = _ServiceFactory.GetFeatureRetrievalService();

        _E2EService = _ServiceFactory.GetE2EService();

        _AllProductSettingService = _ServiceFactory.GetProductService();
    }

    /// <summary>
    /// The result is true only when the dialog ends with DialogResult true. A null result, such as
    /// a close without choosing, gives false.
    /// </summary>
    private bool GetConfirmationToDisableE2E()
    {
        bool confirmToDisable = false;
        // Each call creates a new retriever, so every dialog builds its statuses afresh.
        var assembler = new E2EFeatureStatusRetriever(_Session, _E2EService, _StringService);

        var win = new E2EMasterDisableConfirmWin(assembler, _FeatureService, _RetrievalService, _StringService, _Session);

        // Owner must be set before ShowDialog, because the dialog's Loaded handler reads Owner to
        // restore its opacity.
        win.Owner = this;

        win.ShowDialog();

        if (win.DialogResult != null)
        {
            confirmToDisable = (bool)win.DialogResult;
        }

        return confirmToDisable;
    }

    private void E2EMasterControlWin_Loaded(object sender, RoutedEventArgs e)
    {
        // The handler detaches itself, so the animation check runs only on the first load.
        Loaded -= E2EMasterControlWin_Loaded;

        E2EMasterControlViewModel?.RequestAnimationEvaluation();
    }

    private void E2EMasterControlWin_Closed(object sender, EventArgs e)
    {
        Closed -= E2EMasterControlWin_Closed;

        // Closing the window is what triggers Dispose.
        Dispose();
    }

    private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
        if (E2EMasterControlViewModel != null)
        {
            E2EMasterControlViewModel.RequestDisableE2EFeature();
        }
    }

    private void CheckBox_Checked(object sender, RoutedEventArgs e)
    {
        if (E2EMasterControlViewModel != null)
        {
            E2EMasterControlViewModel.RequestEnableE2E();
        }
    }

    /// <summary>
    /// This hides the base Dispose instead of overriding it. Setting the view model to null makes a
    /// second call skip that part.
    /// </summary>
    public new void Dispose()
    {
        if (E2EMasterControlViewModel != null)
        {
            ((BaseViewModel)E2EMasterControlViewModel).Dispose();
            E2EMasterControlViewModel = null;
        }

        if (_ServiceFactory != null)
        {
            _ServiceFactory.Dispose();
        }

        base.Dispose();
    }
}
