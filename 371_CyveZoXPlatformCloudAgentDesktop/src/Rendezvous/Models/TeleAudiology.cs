/*
 * Plain data models for the rendezvous service: account telekey settings, hearing-instrument
 * identity with a live-assistance flag, connection-error reports, and the request and reply of a
 * session call. RendezvousAgent sends each one as a request body or receives it as a deserialized
 * reply.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudAgentDesktop.Rendezvous.Models
{
    /// <summary>
    /// Returned by the telekey GET; PlanType, ExpirationDate, AllottedTime and RemainingTime are
    /// nullable, so readers must check HasValue before using them.
    /// </summary>
    public class AccountTeleKeySettings
    {
        public int DataSourceID { get; set; }
        public string ParentAccountNumber { get; set; }
        public bool ActiveInd { get; set; }
        public CyveZo.XPlatform.CloudCommonData.TelekeyStatus Status { get; set; }
        public CyveZo.XPlatform.CloudCommonData.TelekeyPlanType? PlanType { get; set; }
        public Nullable<DateTimeOffset> ExpirationDate { get; set; }
        public TimeSpan? AllottedTime { get; set; }
        public TimeSpan? RemainingTime { get; set; }
    }

    /// <summary>
    /// Used as both POST body and GET reply for live-assistance status;
    /// GetLiveAssistanceSessionStatusAsync reads only HIID and BTAddress from it.
    /// </summary>
    public class HIDataModel
    {
        public string HIID { get; set; }
        public string BTAddress { get; set; }
        public string SerialNumber { get; set; }
        public bool IsLAEnabled { get; set; }
    }

    public class HIDataModelCollection
    {
        public List<HIDataModel> HIs { get; set; }
    }

    /// <summary>
    /// Body of the session-error POST.
    /// </summary>
    public class TeleAudiologyConnectionError
    {
        public string SessionID { get; set; }
        public string ConnectionID { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
    }

    public class TeleAudiologySessionRequest
    {
        public string HIID { get; set; }
        /// <summary>
        /// BTAddress
        /// </summary>
        public string BTAddress { get; set; }
        /// <summary>
        /// Declared uint, so it cannot be negative, unlike the string LastFittedID of
        /// HearingInstrumentSecurityDataModelCollection.
        /// </summary>
        public uint LastFittedID { get; set; }
        /// <summary>
        /// Patient identifier
        /// </summary>
        public string PatientID { get; set; }
        /// <summary>
        /// Store identifier
        /// </summary>
        public string StoreID { get; set; }
        /// <summary>
        /// Account identifier
        /// </summary>
        public string ParentAccountNumber { get; set; }
        /// <summary>
        /// Data source identifier
        /// </summary>
        public int DataSourceID { get; set; }
    }

    /// <summary>
    /// Reply to the session POST.
    /// </summary>
    public class TeleAudiologySessionResponse
    {
        public int ApiKey { get; set; }
        public string SessionID { get; set; }
        public string Token { get; set; }
    }
}
