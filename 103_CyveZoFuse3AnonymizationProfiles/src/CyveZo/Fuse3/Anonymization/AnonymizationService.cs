/*
 * Collects the session's patient, the audiogram for each ear and the active product settings for
 * each ear, passes them through DataAnonymizer and uploads the results through a Client built on a
 * certificate-authenticated HttpClient. Anonymize is the entry point: it builds the mapper and
 * client when missing, then runs the patient upload and the right and left RFT uploads at the same
 * time. Each upload is wrapped by TryAnonymize, which reports its outcome to the log and to
 * analytics instead of throwing. All three share one version header and one correlation id per
 * run, and _StartTime names the folder for optional JSON snapshots. Each run ends by dropping the
 * HTTP client, so the next run builds a fresh one.
 */
using AutoMapper;
using DRANOZA.DataPlatform.Anonymizer;
using DRANOZA.DataPlatform.DataCaptureService.ApiClient;
using DRANOZA.DataPlatform.Models;
using DRANOZA.DataPlatform.Models.Requests;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse3.Automation.Anonymization;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.FittingDataSerializable;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.PatientDataSerializable;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Patient = CyveZo.Fuse2.Domain.Patient;

namespace CyveZo.Fuse3.Anonymization;

public class AnonymizationService : IDisposable
{
    /// <summary>
    /// These labels appear in log lines and snapshot file names. A composed name such as "RFT
    /// Right" is also the key TryAnonymize passes to the AnonymizationAutomationIds lookups.
    /// </summary>
    private const string Patient = "Patient";
    private const string RFT = "RFT";
    private const string Audiograms = "Audiograms";
    private const string BeforeAnonymization = "Before Anonymization";
    private const string AfterAnonymization = "After Anonymization";
    private readonly DataAnonymizer _DataAnonymizer;
    private readonly ICloudServices _CloudService;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private readonly IConfigMan _ConfigMan;
    private readonly ICyveZoLogger _CyveZoLogger;
    /// <summary>
    /// CreateClient creates both clients and Dispose clears them. _Client stays null when client
    /// creation fails or no endpoint URL is configured, and Anonymize uses that null as its signal
    /// to skip uploading.
    /// </summary>
    private HttpClient _HttpClient;
    private Client _Client;
    /// <summary>
    /// Set at the start of each run, so every snapshot from one run goes into the same timestamped
    /// subfolder.
    /// </summary>
    private DateTime _StartTime;
    /// <summary>
    /// Built once and kept across runs, unlike the HTTP client, which is rebuilt on every run.
    /// </summary>
    private IMapper _Mapper;

    public AnonymizationService(
        ICloudServices cloudService,
        IFittingAPISessionPropertiesHandler sessionHandler,
        IConfigMan configMan,
        ICyveZoLogger cyvezoLogger)
    {
        _CloudService = cloudService;
        _SessionHandler = sessionHandler;
        _CyveZoLogger = cyvezoLogger;
        _ConfigMan = configMan;
        // One anonymizer instance serves every run, including the patient and RFT tasks that run
        // at the same time.
        _DataAnonymizer = new DataAnonymizer();
    }

    public async Task Anonymize(CancellationToken token = default)
    {
        // CreateMapper validates the mapping configuration and throws if it is invalid. Nothing
        // here catches that, so Anonymize would fault before any upload.
        _Mapper ??= CreateMapper();
        _StartTime = DateTime.Now;
        // CreateClient's bool result is ignored; the next check on _Client covers both failure and
        // an unconfigured endpoint.
        if (_Client == null)
        {
            await CreateClient();
        }
        if (_Client != null)
        {
            // The version header is fetched once per run and converted to a plain string for each
            // request.
            var versionHeader = await _CloudService.GetUri(CloudServicesUris.DataAnonymizationApiVersion);
            var correlationId = Guid.NewGuid().ToString();
            _CyveZoLogger?.Log($"DataAnonymization:: Starting\n" +
                                $"x_GN_API_VersionHeader: {versionHeader.ToUnsecureString()}\n" +
                                $"x_Correlation_ID: {correlationId}", Category.Debug);
            // TryAnonymize catches every exception, so WhenAll finishes only after all three tasks
            // end, and one failing upload never stops the other two.
            await Task.WhenAll(
                TryAnonymize(() => AnonymizePatient(versionHeader, correlationId, token), Patient),
                TryAnonymize(() => AnonymizeRFT(EarSide.Right, versionHeader, correlationId, token), $"{RFT} {EarSide.Right}"),
                TryAnonymize(() => AnonymizeRFT(EarSide.Left, versionHeader, correlationId, token), $"{RFT} {EarSide.Left}"));
        }
        // Runs whether or not a client was created, so a _HttpClient left without a usable
        // endpoint is still released.
        Dispose();
    }

    public void Dispose()
    {
        _HttpClient?.Dispose();
        _HttpClient = null;
        _Client = null;
    }

    private async Task<bool> CreateClient()
    {
        try
        {
            // The handler sends the client certificate manually and checks certificate revocation.
            // Passing true on the next HttpClient line makes disposing the HttpClient also dispose
            // this handler.
            var httpClientHandler = new HttpClientHandler() { ClientCertificateOptions = ClientCertificateOption.Manual, CheckCertificateRevocationList = true };
            var clientCertificate = CertificateHelper.FetchClientCertificate();
            httpClientHandler.ClientCertificates.Add(clientCertificate);
            _HttpClient = new HttpClient(httpClientHandler, true);
            var endpointUrl = _CloudService.IXDETORDataAnonymizationURL;
            _CyveZoLogger?.Log($"DataAnonymization:: EndpointUrl: {endpointUrl}", Category.Debug);
            // A blank or whitespace URL means the service is unsupported in this environment; the
            // result is only logged.
            if (!string.IsNullOrWhiteSpace(endpointUrl))
            {
                _Client = new Client(endpointUrl, _HttpClient);
                _CyveZoLogger?.Log("DataAnonymization:: Client Creation Succeeded", Category.Info);
            }
            else if (_CyveZoLogger != null)
            {
                // The environment and base URI are fetched only when a logger exists, because they
                // serve only that log line.
                var environment = (await _CloudService.GetUri(CloudServicesUris.Environment)).ToUnsecureString();
                var uri = (await _CloudService.GetUri(CloudServicesUris.BaseUri)).ToUnsecureString();
                _CyveZoLogger.Log($"DataAnonymization:: Not Supported\nEnvironment: {environment}\nURI: {uri}", Category.Debug);
            }
        }
        catch (CryptographicException ce)
        {
            // Certificate failures get their own analytics id, separate from the one for other
            // client errors; in both cases _Client stays null.
            AnalyticsDelegateCommand.ExecuteAnalytics(AnonymizationAutomationIds.AnonymizationCertificateFailureAction);
            _CyveZoLogger?.Log("DataAnonymization:: Client Failed", Category.Error);
            _CyveZoLogger?.LogException(ce);
        }
        catch (Exception ex)
        {
            AnalyticsDelegateCommand.ExecuteAnalytics(AnonymizationAutomationIds.AnonymizationClientFailureAction);
            _CyveZoLogger?.Log("DataAnonymization:: Client Failed", Category.Error);
            _CyveZoLogger?.LogException(ex);
        }
        return _Client != null;
    }

    /// <summary>
    /// Returns false, which is logged as "Not Needed", when there is no mappable patient or the
    /// anonymizer returns null. Errors from the upload itself propagate to TryAnonymize.
    /// </summary>
    private async Task<bool> AnonymizePatient(SecureString versionHeader, string correlationId, CancellationToken token = default)
    {
        PatientAudiogramRequest patientAudiogramRequest = null;
        // If the session patient is not the domain Patient type, the cast gives null. Because
        // CreateMapper allows null destination values, AutoMapper then maps it to null.
        var patientSerializable = _Mapper.Map<PatientSerializable>(_SessionHandler.Patient as Patient);
        if (patientSerializable != null)
        {
            await SaveJsonToFile(patientSerializable, $"{Patient} {BeforeAnonymization}");
            // The list can be empty when neither ear has an audiogram; it is still passed to the
            // anonymizer.
            var audiograms = GetAudiograms();
            await SaveJsonToFile(audiograms, $"{Audiograms} {BeforeAnonymization}");
            patientAudiogramRequest = _DataAnonymizer.Anonymize(patientSerializable, audiograms);
            if (patientAudiogramRequest != null)
            {
                // The country code is set from the Market preference after anonymization, so it is
                // sent exactly as configured.
                patientAudiogramRequest.Patient.CountryCode = _ConfigMan.GetApplicationPreference("Market");
                await SaveJsonToFile(patientAudiogramRequest, $"{Patient} and {Audiograms} {AfterAnonymization}");
                await _Client.RftPatientAudiogramsAsync(versionHeader.ToUnsecureString(), correlationId, patientAudiogramRequest, token);
            }
        }
        return patientAudiogramRequest != null;
    }

    /// <summary>
    /// rftSetting is reassigned to the anonymized result, so a false return means either no active
    /// product exists for this side or the anonymizer returned null.
    /// </summary>
    private async Task<bool> AnonymizeRFT(EarSide side, SecureString versionHeader, string correlationId, CancellationToken token = default)
    {
        var rftSetting = GetRftSetting(side);
        if (rftSetting != null)
        {
            await SaveJsonToFile(rftSetting, $"{RFT} {BeforeAnonymization} {side}");
            rftSetting = _DataAnonymizer.Anonymize(rftSetting);
            if (rftSetting != null)
            {
                await SaveJsonToFile(rftSetting, $"{RFT} {AfterAnonymization} {side}");
                await _Client.RftSettingsAsync(versionHeader.ToUnsecureString(), correlationId, rftSetting, token);
            }
        }
        return rftSetting != null;
    }

    /// <summary>
    /// The outcome becomes one of these labels: success (analytics plus log), "Not Needed" (log
    /// only), API bad request, canceled (which includes an HttpClient timeout), or unknown failure.
    /// The specific catches must stay ahead of the general Exception catch.
    /// </summary>
    private async Task TryAnonymize(Func<Task<bool>> func, string name)
    {
        try
        {
            _CyveZoLogger?.Log($"DataAnonymization:: {name} Started", Category.Debug);
            // Elapsed time is measured from this task's own start, not from the run's _StartTime.
            var start = DateTime.Now;
            var success = await func.Invoke();
            if (success)
            {
                AnalyticsDelegateCommand.ExecuteAnalytics(AnonymizationAutomationIds.GetAnonymizationSuccessActionAutomationIds(name));
                _CyveZoLogger?.Log($"DataAnonymization:: {name} Successful Total Time: {DateTime.Now - start}", Category.Info);
            }
            else
            {
                _CyveZoLogger?.Log($"DataAnonymization:: {name} Not Needed Total Time: {DateTime.Now - start}", Category.Info);
            }
        }
        catch (ApiException<BadRequestErrorType> ex)
        {
            AnalyticsDelegateCommand.ExecuteAnalytics(AnonymizationAutomationIds.GetAnonymizationApiFailureActionAutomationIds(name));
            if (ex.Result != null)
            {
                _CyveZoLogger?.Log($"DataAnonymization:: {name} Failed\nCode: {ex.Result.Code}\nErrorType: {ex.Result.ErrorType}\nErrorMessage: {ex.Result.ErrorMessage}\nParam: {ex.Result.Param}", Category.Error);
            }
            _CyveZoLogger?.LogException(ex);
        }
        catch (TaskCanceledException tce)
        {
            AnalyticsDelegateCommand.ExecuteAnalytics(AnonymizationAutomationIds.GetAnonymizationCancelledActionAutomationIds(name));
            _CyveZoLogger?.Log($"DataAnonymization:: {name} Canceled", Category.Error);
            _CyveZoLogger?.LogException(tce);
        }
        catch (Exception e)
        {
            AnalyticsDelegateCommand.ExecuteAnalytics(AnonymizationAutomationIds.GetAnonymizationUnknownFailureActionAutomationIds(name));
            _CyveZoLogger?.Log($"DataAnonymization:: {name} Failed Unknown Exception", Category.Error);
            _CyveZoLogger?.LogException(e);
        }
    }

    /// <summary>
    /// The right ear is added first, then the left, and missing ears are skipped, giving zero, one
    /// or two entries.
    /// </summary>
    private List<JallerixAudiogram> GetAudiograms()
    {
        var audiograms = new List<JallerixAudiogram>();
        var audiogram = GetAudiogram(EarSide.Right);
        if (audiogram != null)
        {
            audiograms.Add(audiogram);
        }
        audiogram = GetAudiogram(EarSide.Left);
        if (audiogram != null)
        {
            audiograms.Add(audiogram);
        }
        return audiograms;
    }

    /// <summary>
    /// Returns null for a side that is not monaural or has no audiogram. Byte identifiers are
    /// Base64-encoded, and a missing token or byte array gives null.
    /// </summary>
    private JallerixAudiogram GetAudiogram(EarSide side)
    {
        JallerixAudiogram jallerixAudiogram = null;
        if (side.IsMonaural())
        {
            var ag = _SessionHandler.GetAudiogramForSide(side);
            var token = _SessionHandler.GetSessionAuthenticationToken(side);
            if (ag != null)
            {
                jallerixAudiogram = new JallerixAudiogram
                {
                    BleAddress = token?.BlueToothAddress != null ? ConversionHelpers.GetBase64StringFromBytes(token.BlueToothAddress) : null,
                    CDIVersion = _SessionHandler.GetCurrentCDIDisplayVersion(side),
                    CreatedDate = ag.CreationDate,
                    FDIVersion = _SessionHandler.GetProductVersion(side),
                    FittingSessionId = _SessionHandler.GetLastFittedId(side).ToString(),
                    HearingInstrumentId = token?.HIUniqueID != null ? ConversionHelpers.GetBase64StringFromBytes(token.HIUniqueID) : null,
                    MobileDeviceId = _SessionHandler.Patient?.PatientCloudId,
                    NetworkAddress = _SessionHandler.GetNetworkAddress(side),
                    OtherNetworkAddress = _SessionHandler.GetOtherNetworkAddress(side),
                    PayLoadContent = ag as Audiogram,
                    ReceiverSerialNumber = _SessionHandler.GetReceiverSerialNumber(side),
                    ReceiverType = (int)_SessionHandler.GetReceiverType(side),
                    SerialNumber = _SessionHandler.GetSerialNumber(side)
                };
            }
        }
        return jallerixAudiogram;
    }

    /// <summary>
    /// Unlike the audiogram, CreatedDate here is the current UTC time. RftSettingsId comes from the
    /// patient's remote service request only in remote fitting mode and is null otherwise.
    /// </summary>
    private RftSetting GetRftSetting(EarSide side)
    {
        RftSetting rftSetting = null;
        if (side.IsMonaural())
        {
            var ap = _SessionHandler.GetActiveProduct(side);
            var token = _SessionHandler.GetSessionAuthenticationToken(side);
            if (ap != null)
            {
                rftSetting = new RftSetting
                {
                    BleAddress = token?.BlueToothAddress != null ? ConversionHelpers.GetBase64StringFromBytes(token.BlueToothAddress) : null,
                    CDIVersion = _SessionHandler.GetCurrentCDIDisplayVersion(side),
                    CreatedDate = DateTime.UtcNow,
                    FDIVersion = _SessionHandler.GetProductVersion(side),
                    FittingSessionId = _SessionHandler.GetLastFittedId(side).ToString(),
                    HearingInstrumentId = token?.HIUniqueID != null ? ConversionHelpers.GetBase64StringFromBytes(token.HIUniqueID) : null,
                    MobileDeviceId = _SessionHandler.Patient?.PatientCloudId,
                    NetworkAddress = _SessionHandler.GetNetworkAddress(side),
                    OtherNetworkAddress = _SessionHandler.GetOtherNetworkAddress(side),
                    PayLoadContent = _Mapper.Map<ActiveProductSerializable>(ap as ActiveProduct),
                    ReceiverSerialNumber = _SessionHandler.GetReceiverSerialNumber(side),
                    ReceiverType = (int)_SessionHandler.GetReceiverType(side),
                    SerialNumber = _SessionHandler.GetSerialNumber(side),
                    IsRFTEnabled = _SessionHandler.IsRftServiceEnabled(),
                    IsRFUEnabled = _SessionHandler.IsRfuServiceEnabled(),
                    RftType = 4,
                    PowerLevel = (int)_SessionHandler.GetCurrentDeviceConfiguration(side),
                    RftSettingsId = _SessionHandler.Mode == FittingMode.Remote ? _SessionHandler.Patient?.RemoteServiceRequest?.Id : null
                };
            }
        }
        return rftSetting;
    }

    private async Task SaveJsonToFile<T>(T jsonObject, string fileName)
    {
        // A missing preference service yields null, which is treated as false, so no files are
        // written.
        var saveLocally = _ConfigMan?.PreferenceServiceNew?.GetValue<bool>("SaveDataAnonymizationToFileJallerix");
        if (saveLocally ?? false)
        {
            // The result is trimmed, so an empty middle name leaves no trailing space. For
            // example, a run started at 14:05:09 writes "Patient Before Anonymization.json" under
            // DocumentsPath/"Last First Guid"/a folder named by date followed by "T140509".
            var patientName = $"{_SessionHandler.Patient.LastName} {_SessionHandler.Patient.FirstName} {_SessionHandler.Patient.MiddleName}".Trim();
            var directoryName = Path.Combine(_ConfigMan.DocumentsPath, $"{patientName} {_SessionHandler.Patient.Guid}");
            var subDirectory = _StartTime.ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture);
            directoryName = Path.Combine(directoryName, subDirectory);
            await jsonObject.ToJson(Path.Combine(directoryName, $"{fileName}.json"), _CyveZoLogger);
        }
    }

    /// <summary>
    /// Loads every mapping profile in this assembly. Null collections and null destination values
    /// are allowed, so missing session data maps to null rather than to empty objects.
    /// </summary>
    public static IMapper CreateMapper()
    {
        var mapperConfig = new MapperConfiguration(config =>
        {
            config.AddMaps(typeof(AnonymizationService).Assembly);
            config.AllowNullCollections = true;
            config.AllowNullDestinationValues = true;
        });
        mapperConfig.AssertConfigurationIsValid();
        return mapperConfig.CreateMapper();
    }
}
