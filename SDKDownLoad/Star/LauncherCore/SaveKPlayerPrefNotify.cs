/*
 * Notification carrying one player-preference key and value, both empty by default.
 */
using SDKBase;

namespace Star.LauncherCore {
    public class SaveKPlayerPrefNotify : BaseNotify {
        public string key = "";
        public string value = "";
    }
}
