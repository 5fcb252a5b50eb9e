// Stand-in for the Noah office system's module API client library (SharedLib.Helpers): the IMC data an IMC
// server sends with its notifications, serialized as JSON that names each object's type, and read back.
using Newtonsoft.Json;

namespace SharedLib.Helpers
{
    public static class ImcDataSerializer
    {
        static readonly JsonSerializerSettings _Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects };

        public static string Serialize(object data) => JsonConvert.SerializeObject(data, _Settings);

        /// <summary>
        /// The IMC data of a notification (a DataReady, TargetData or ErrorInfo); none for no data.
        /// </summary>
        public static object DeserializeIMCDataReady(this string cmdData) =>
            string.IsNullOrEmpty(cmdData) ? null : JsonConvert.DeserializeObject(cmdData, _Settings);
    }
}
