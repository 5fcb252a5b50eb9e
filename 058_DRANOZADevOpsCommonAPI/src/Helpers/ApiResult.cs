/*
 * Wraps an API response as a success flag plus either a data payload or an error code and message;
 * SuccessResult leaves both error fields null and ErrorResult sets Data to null.
 */
namespace DRANOZA.DevOps.Common.API.Helpers
{
    public class ApiResult
    {
        public static ApiResult SuccessResult(object data)
        {
            return new ApiResult(true, data);
        }

        public static ApiResult ErrorResult(int errorCode, string errorMessage)
        {
            return new ApiResult(false, null, errorCode, errorMessage);
        }

        /// <summary>
        /// The error code and message default to null, so a caller passing only success and data
        /// gets no error details.
        /// </summary>
        public ApiResult(bool success, object data, int? errorCode = null, string errorMessage = null)
        {
            Success = success;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            Data = data;
        }

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public int? ErrorCode { get; set; }

        public object Data { get; set; }
    }

}
