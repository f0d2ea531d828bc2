/*
 * Result of an SDK token check: an EErrorCode plus the tokens and user ids, each defaulting to
 * E_OK or an empty string.
 */
using GameLibLitJson;
using SDKBase;

namespace Star.LauncherCore {
    public class LoginResultNotify : BaseNotify {
        public EErrorCode code = EErrorCode.E_OK;
        public string token = "";
        public string sdkToken = "";
        public string userID = "";
        public string sdkUserID = "";
        public string extra = "";
        public string errorMsg = "";
    }
}
