/*
 * Message names for MessageDispatcher; listeners match these exact strings.
 */
namespace Star.LauncherCore {
    public class MessageType_DownLoad {
        public const string SetChannelParam = "SetChannelParam";
        public const string SDKInitFilnish = "SDKInitFilnish";
    }
}
