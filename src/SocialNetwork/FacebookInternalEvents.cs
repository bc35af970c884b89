/*
 * Defines two event-stream records, one for a failed Facebook call and one for a step of a
 * permission request. Each passes a fixed type name to ESEventBase, copies the same name into
 * msg_short, and stores the ToString() of every constructor argument. FacebookSocialNetwork builds
 * both inside LogEvent factories: the error record in WrapExceptionInternal and the permissions
 * record in AquirePermission.
 */
using SYDENOR.Common.EventStreaming;

namespace SYDENOR.Common.SocialNetwork
{
    /// <summary>
    /// NEVER use this class directly! Use FacebookSocialNetwork.LogEvent().
    /// </summary>
    public class FacebookInternalErrorEvent : ESEventBase
    {
        public readonly string msg_short;
        public string error_code;
        public string error_description;
        public string source;
        public string request;

        /// <summary>
        /// Each argument is converted with ToString(), so a null argument throws here; inside a
        /// LogEvent factory that exception is caught and logged as a warning.
        /// </summary>
        public FacebookInternalErrorEvent(object errorCode, object errorDescription, object source, object request)
            : base("FACEBOOK_ERROR")
        {
            msg_short = "FACEBOOK_ERROR";

            error_code = errorCode.ToString();
            error_description = errorDescription.ToString();
            this.source = source.ToString();
            this.request = request.ToString();
        }
    }

    /// <summary>
    /// NEVER use this class directly! Use FacebookSocialNetwork.LogEvent().
    /// </summary>
    public class FacebookInternalPermissionsFlowEvent : ESEventBase
    {
        public readonly string msg_short;
        public string action;
        public string permissions;
        public string source;
        public string popup;

        /// <summary>
        /// Every caller in FacebookSocialNetwork passes string.Empty for popup and substitutes
        /// "unknown" for a null source.
        /// </summary>
        public FacebookInternalPermissionsFlowEvent(object action, object permissions, object source, object popup)
            : base("FACEBOOK_PERMISSIONS_FLOW")
        {
            msg_short = "FACEBOOK_PERMISSIONS_FLOW";
            
            this.action = action.ToString();
            this.permissions = permissions.ToString();
            this.source = source.ToString();
            this.popup = popup.ToString();
        }
    }
}
