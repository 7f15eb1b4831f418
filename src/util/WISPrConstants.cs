/*
 * Gathers the string codes for message types and response codes under names, so callers compare
 * protocol fields against those names instead of against literals.
 */
using System;

namespace ZENNEVEL.util
{
    class WISPrConstants
    {
        public WISPrConstants() { }
        /// <summary>
        /// The codes are strings, so matching is by exact text: "050" would not equal "50".
        /// </summary>
        public static String WISPR_MESSAGE_TYPE_INITIAL = "100";
        public static String WISPR_MESSAGE_TYPE_PROXY_NOTIFICATION = "110";
        public static String WISPR_MESSAGE_TYPE_AUTH_NOTIFICATION = "120";
        public static String WISPR_MESSAGE_TYPE_LOGOFF_NOTIFICATION = "130";
        public static String WISPR_MESSAGE_TYPE_RESPONSE_AUTH_POLL = "140";
        public static String WISPR_MESSAGE_TYPE_RESPONSE_ABORT_LOGIN = "150";

        public static String WISPR_RESPONSE_CODE_NO_ERROR = "0";

        public static String WISPR_RESPONSE_CODE_LOGIN_SUCCEEDED = "50";
        public static String WISPR_RESPONSE_CODE_LOGIN_FAILED = "100";
        public static String WISPR_RESPONSE_CODE_RADIUS_ERROR = "102";
        public static String WISPR_RESPONSE_CODE_NETWORK_ADMIN_ERROR = "105";

        /// <summary>
        /// The same text appears in both groups, as with "150" here and for the abort-login message
        /// type, or "100" for login-failed and the initial message type. Which meaning applies
        /// depends on the field the value was read from.
        /// </summary>
        public static String WISPR_RESPONSE_CODE_LOGOFF_SUCCEEDED = "150";
        public static String WISPR_RESPONSE_CODE_LOGING_ABORTED = "151";

        public static String WISPR_RESPONSE_CODE_PROXY_DETECTION = "200";
        public static String WISPR_RESPONSE_CODE_AUTH_PENDING = "201";

        public static String WISPR_RESPONSE_CODE_INTERNAL_ERROR = "255";

        public static String WISPR_NOT_PRESENT = "1024";
        public static String ALREADY_CONNECTED = "1025";

    }
}
