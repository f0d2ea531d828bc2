namespace Star.LauncherCore {
    public class MessageType {
        public const string LoginSuccess = "LoginSuccess";
    }
}
