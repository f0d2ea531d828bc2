/*
 * Reply to SDKInitReq; extra holds the serialized JSON of configuration values.
 */
using SDKBase;

namespace Star.LauncherCore {
    public class SDKInitResp : BaseResp {
        public string extra;
        public string sdkName;
        public string sdkVersion;
        public int startPid;
        public string channel_id;
    }
}
