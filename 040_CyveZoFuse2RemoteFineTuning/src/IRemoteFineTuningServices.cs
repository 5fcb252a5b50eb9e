using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.RemoteFineTuning;

/// <summary>
/// Remote fine tuning services interface.
/// </summary>
public interface IRemoteFineTuningServices : IDisposable
{
    /// <summary>
    /// Re-attempts the upload of RFT packages stored in the local database. 
    /// These packages should be missing the  cloud id due to previous upload failures.
    /// </summary>
    /// <returns>The Task.</returns>
    Task UploadPendingPackages();

    /// <summary>
    /// Uploads the remote fine tuning package by making an AddFittingRecommendation call.
    /// </summary>
    /// <param name="model">The Remote Fitting Package Model.</param>
    /// <param name="enableCaching">Cache the fitting on failure</param>
    /// <returns>RFT Fitting Id</returns>
    Task<string?> UploadRemoteFineTuningPackageAsync(RftPackageModel model, bool enableCaching = true);

    /// <summary>
    /// Gets all remote fine tuning data for a hearing instrument.
    /// </summary>
    /// <param name="patientId">The patient id.</param>
    /// <param name="modelRight">The right hearing instrument model.</param>
    /// <param name="modelLeft">The left hearing instrument model.</param>
    /// <returns>List of RemoteFineTuningDataModel with the remote fine tuning data.</returns>
    Task<List<RemoteFineTuningDataModel>?> GetAllRemoteFineTuning(string patientId, HearingInstrumentDataModel? modelRight, HearingInstrumentDataModel? modelLeft);

    /// <summary>
    /// Gets all remote fine tuning data for a patient.
    /// </summary>
    /// <param name="patientId">The patient id.</param>
    /// <returns>List of RemoteFineTuningDataModel.</returns>
    Task<List<RemoteFineTuningDataModel>?> GetAllRemoteFineTuning(string patientId);

    /// <summary>
    /// Gets Callano Pairing information for a hearing instrument.
    /// </summary>
    /// <param name="hInstrument">The hInstrument.</param>
    /// <returns>CallanoPairingInfoModel with Callano pairing info data.</returns>
    Task<CallanoPairingInfoModel?> GetCallanoPairingInformation(HearingInstrumentDataModel hInstrument);

    /// <summary>
    /// Gets the fitting rating for a rft.
    /// </summary>
    /// <param name="rftId">The rft id.</param>
    /// <returns>RemoteFineTuningRatingsModel with the rft rating data.</returns>
    Task<RemoteFineTuningRatingsModel?> GetFittingRating(string rftId);

    /// <summary>
    /// Updates the remote fine tuning status.
    /// </summary>
    /// <param name="rftId">The remote fine tuning id.</param>
    /// <param name="notes">The notes.</param>
    /// <param name="status">The new status.</param>
    /// <returns>true if the update is successfull, otherwise false.</returns>
    Task<bool> UpdateRemoteFineTuningStatus(string rftId, string? notes, RFTStatus status);

    /// <summary>
    /// The update fitting rating visibility async.
    /// </summary>
    /// <param name="rftID">
    /// The RF tId.
    /// </param>
    /// <param name="status">
    /// The status.
    /// </param>
    /// <returns>
    /// A <see cref="Task"/> representing the async operation that will return <c>true</c> 
    /// if the update of visibility was successful, otherwise, <c>false</c>. 
    /// </returns>
    Task<bool> UpdateFittingRatingVisibilityAsync(string rftID, VisibilityStatus status);
}
