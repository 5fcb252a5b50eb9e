/*
 * Declares a disposable contract for remote service requests: listing them per patient or by date
 * range and status, fetching one by id, updating a status, and deserializing a package string.
 * Each async list or detail result pairs a bool with its payload.
 */
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Security.Cryptography;
using CyveZo.XPlatform.Encryption;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.RemoteFineTuning
{
    public interface IRemoteServiceRequestServices : IDisposable
    {
        Task<Tuple<bool, List<RemoteServiceRequestDataModel>>> GetAllRemoteServiceRequests(string patientId, HearingInstrumentDataModel modelRight, HearingInstrumentDataModel modelLeft);

        Task<Tuple<bool, List<RemoteServiceRequestDataModel>>> GetAllRemoteServiceRequests(string patientId);

        Task<Tuple<bool, RemoteServiceRequestDataModel>> GetRemoteServiceRequestDetail(string rsrId);

        /// <summary>
        /// Unlike the other async members, this returns two bools and a ServiceException rather
        /// than one bool and a payload.
        /// </summary>
        Task<Tuple<bool, bool, ServiceException>> UpdateRemoteServiceRequestStatus(RemoteServiceRequestDataModel rsr);

        RemoteServiceRequestModel DeserializePackage(string package, EnvironmentMapper envMapper);

        Task<Tuple<bool, List<RemoteServiceRequestDataModel>>> GetRSRList(DateTimeOffset fromDate, DateTimeOffset toDate, RSRStatus rsrStatus);
    }
}
