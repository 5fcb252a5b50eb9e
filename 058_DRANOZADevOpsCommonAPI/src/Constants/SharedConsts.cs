/*
 * Holds one shared string constant, "eventId", for use across the API.
 */
namespace DRANOZA.DevOps.Common.API.Constants
{
    public class SharedConsts
    {
        public const string EventIdHeaderString = "eventId";
    }
}
