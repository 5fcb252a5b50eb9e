using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace CyveZo.Fuse2.RemoteFineTuning;

/// <summary>
/// Remote firmware update services interface.
/// </summary>
public interface IRemoteFirmwareUpdateServices : IDisposable
{
    /// <summary>
    /// Makes an GetAllRFUs API call to receive all RFUs.
    /// </summary>
    /// <param name="patientId">The patient id.</param>
    /// <param name="modelRight">The right hearing instrument model.</param>
    /// <param name="modelLeft">The left hearing instrument model.</param>
    /// <returns>List of RemoteFirmwareUpdateDataModel with the RFUs.</returns>
    Task<List<RemoteFirmwareUpdateDataModel>?> GetAllRFUs(string patientId, HearingInstrumentDataModel? modelRight, HearingInstrumentDataModel? modelLeft);

    /// <summary>
    /// Request cloud to get hearing instrument information.
    /// </summary>
    /// <param name="rightModel">Right hearing instrument</param>
    /// <param name="leftModel">Left hearing instrument</param>
    Task<HearingInstrumentDataModelCollection?> GetHICloudDetailsAsync(HearingInstrumentDataModel? rightModel, HearingInstrumentDataModel? leftModel);

    /// <summary>
    /// Gets the RFUs that are available for all platforms after the specified release date.
    /// </summary>
    /// <param name="releaseDate">The release date.</param>
    /// <returns>
    /// A list of FirmwareModel objects.
    /// <br/>
    /// NOTE: If the NULL was returned from this method
    /// it means that list of RFU available for all platforms is empty and also FW download information is empty.
    /// </returns>
    Task<List<FirmwareModel>?> GetRFUList(DateTimeOffset releaseDate);

    /// <summary>
    /// Gets the RFU Release Notes for a specific language code.
    /// </summary>
    /// <param name="languageCode"> Request the release notes by language code.</param>
    /// <param name="firmwareVersion"> int Release notes firmware version </param>
    /// <returns>A RFUNotesModel object.</returns>
    Task<RFUNotesModel?> GetRFUReleaseNotesAsync(string languageCode, int firmwareVersion);

    /// <summary>
    /// Gets the hi data model collection from cloud.
    /// </summary>
    /// <param name="hiModels">List of Hearing Instruments from JALLERIX which needs to be requested from the cloud.</param>
    /// <returns>model object.</returns>
    Task<HearingInstrumentDataModelCollection?> GetCloudHIDataModelCollection(List<HearingInstrumentDataModel> hiModels);
}
