/*
 * An event carrying details of a failed API call under the event name "API_SERVER_ERRORS". Each
 * argument is converted with ToString, so every argument must be non-null. The public field names
 * become keys in the record that is sent.
 */
namespace SYDENOR.Common.EventStreaming.Events
{
    public class HttpErrorEvent : ESEventBase
    {
        public string request_url;
        public string request_post;
        public string response;
        public string response_code;
        public string http_error_reason;
        public string host;

        public const string msg_short = "API_SERVER_ERRORS";

        public HttpErrorEvent(object requestUrl,
            object requestPost,
            object response,
            object httpResponseCode,
            object httpErrorReason,
            object host)
            : base(msg_short)
        {
            request_url = requestUrl.ToString();
            request_post = requestPost.ToString();
            this.response = response.ToString();
            response_code = httpResponseCode.ToString();
            http_error_reason = httpErrorReason.ToString();
            this.host = host.ToString();
        }
    }
}
