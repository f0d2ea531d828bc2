/*
 * Result of ShowLoginReq; extra holds serialized JSON, not an object.
 */
namespace Star.LauncherCore
{
    public class ShowLoginResp : BaseResp
    {
        public string channel;
        public string url;
        public string extra;
        public string sdkName;
        public string sdkVersion;
    }
}
