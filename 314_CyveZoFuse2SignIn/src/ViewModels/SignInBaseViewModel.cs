/*
 * Base for the sign-in view models: it holds the injected authentication, event, logging,
 * preference, session and region services and adds shared helpers on top of them. The cloud
 * services are resolved lazily from the Unity container on first use. The helpers read cloud URIs,
 * navigate a region from any thread, save a signed-in token with its store ID, and refresh
 * hearing-instrument firmware versions from the cloud for cloud sessions.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.SignIn.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using Unity;

namespace CyveZo.Fuse2.SignIn.ViewModels;

public class SignInBaseViewModel : BaseViewModel
{
	protected const string BrandProfile = "b";

	protected const string UiLocales = "ui_locales";

	protected const string Email = "email";

	private IUnityContainer _Container;

	private string _Name;

	private ICloudServices _CloudServices;

	public IAuthenticationServices AuthenticationService { get; }

	public ICloudServices CloudServices
	{
		get
		{
			// Resolves only when ICloudServices is registered; otherwise the property returns null
			// and resolution is tried again on the next read.
			if (_CloudServices == null && _Container.IsRegistered<ICloudServices>())
			{
				_CloudServices = _Container.Resolve<ICloudServices>();
			}
			return _CloudServices;
		}
	}

	public IEventAggregator EventAggregator { get; }

	public ICyveZoLogger Logger { get; }

	public IPreferenceService PreferenceService { get; }

	public IFittingAPISessionPropertiesHandler SessionHandler { get; }

	public IRegionManager RegionManager { get; }

	public string Name
	{
		get
		{
			return _Name;
		}
		set
		{
			SetProperty(ref _Name, value, "Name");
		}
	}

	public bool IsCloudSession()
	{
		// A missing session handler counts as not a cloud session.
		return SessionHandler?.CanSaveFittingToCloud() ?? false;
	}

	public SignInBaseViewModel(IStringServiceManager stringService, ICyveZoDialogService dialogService, IAuthenticationServices authenticationServices, IRegionManager regionManager, IFittingAPISessionPropertiesHandler handler, IEventAggregator eventAggregator, ICyveZoLogger logger, IUnityContainer container, IPreferenceService preferenceService)
		: base(stringService, dialogService)
	{
		AuthenticationService = authenticationServices;
		EventAggregator = eventAggregator;
		Logger = logger;
		PreferenceService = preferenceService;
		SessionHandler = handler;
		RegionManager = regionManager;
		_Container = container;
	}

	protected Task<SecureString> GetCloudScope()
	{
		// Both URI helpers read through CloudServices, so they need ICloudServices registered in
		// the container.
		return CloudServices.GetUri(CloudServicesUris.Scopes, null);
	}

	protected Task<SecureString> GetUipProfile()
	{
		return CloudServices.GetUri(CloudServicesUris.UipProfile, null);
	}

	protected void SafeRequestNavigate(string signInRegion, Uri uri, NavigationParameters parameters)
	{
		// Off the UI thread the navigation is queued with BeginInvoke, so the method returns
		// before the navigation has happened.
		if (!Application.Current.Dispatcher.CheckAccess())
		{
			Application.Current.Dispatcher.BeginInvoke(new Action(delegate
			{
				RegionManager.RequestNavigate(signInRegion, uri, parameters);
			}));
		}
		else
		{
			RegionManager.RequestNavigate(signInRegion, uri, parameters);
		}
	}

	public async Task SaveStoreIdAndToken(SignInPayload? payload)
	{
		// Saving needs all three: a payload, a non-empty StoreID and a token; anything else only
		// logs a warning.
		if (payload != null && !string.IsNullOrEmpty(payload.StoreID) && payload.Token != null)
		{
			// Name is set first so its change notification fires and the formatted name is what
			// gets serialized with the token.
			Name = FormatName(payload.Token.FirstName, payload.Token.LastName);
			string storeId = payload.StoreID;
			await AuthenticationService?.SerializeToken(payload.Token, Name, storeId, canReuse: true, forceDelete: true, payload.Token.Email);
			Logger.Log("Token saved", Category.Info);
		}
		else
		{
			Logger.Log("Token is null or Selected StoreId empty", Category.Warn);
		}
	}

	public async Task SetCloudHIFirmwareVersionsAsync()
	{
		if (IsCloudSession())
		{
			// The models from the last fitting are sent to the cloud, and the returned collection
			// replaces the session's cloud firmware versions.
			List<HearingInstrumentDataModel> hidatamodels = SessionHandler.GetLastFittedHearingInstrumentDataModels(true);
			// Resuming on the captured context makes SetCloudHIFirmwareVersions run on the thread
			// that called this method.
			HearingInstrumentDataModelCollection? updatedHIFirmwareVersions = await CloudServices.RemoteFirmwareUpdateServices.GetCloudHIDataModelCollection(hidatamodels).ConfigureAwait(continueOnCapturedContext: true);
			SessionHandler.SetCloudHIFirmwareVersions(updatedHIFirmwareVersions);
		}
	}

	public virtual string FormatName(string firstName, string lastName)
	{
		// Joins the names with one space, e.g. "Ann" and "Lee" give "Ann Lee"; a null name becomes
		// empty, so a null first name gives " Lee".
		return string.Format(firstName + " " + lastName);
	}
}
