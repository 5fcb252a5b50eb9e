/*
 * Records one update lifecycle event with its id, stage, error code and message, and time; the
 * property name eventId equals the SharedConsts.EventIdHeaderString value.
 */
using DRANOZA.DevOps.Common.API.Constants;
using System;

namespace DRANOZA.DevOps.Common.API.Models
{
    public class UpdateEvent
    {
        public Guid eventId { get; set; }
        public UpdateEventType eventType { get; set; }
        public int errorCode { get; set; }
        public string errorMessage { get; set; }

        public DateTime eventDateTime { get; set; }

    }
}
