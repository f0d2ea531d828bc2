/*
 * Holds the per-user launcher settings as a .NET ApplicationSettingsBase: download speed limit,
 * auto-run flag, two version strings, window size, client id and channel id. Each property reads
 * and writes the base indexer under its own name, with defaults taken from DefaultSettingValue.
 * Changes persist only when Save is called.
 */
using System.Configuration;

namespace Star.LauncherCore {
    public sealed class UserSetting : ApplicationSettingsBase {
        /// <summary>
        /// The single shared instance is wrapped by SettingsBase.Synchronized so that access from
        /// several threads is serialized.
        /// </summary>
        public static UserSetting defaultSetting = ((UserSetting)(SettingsBase.Synchronized(new UserSetting())));
        /// <summary>
        /// 最大下载速度
        /// </summary>
        [UserScopedSetting]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [DefaultSettingValue("0")]
        public long maximumBytesPerSecond {
            get {
                // The indexer returns the value already converted to the property type, starting
                // from the default "0".
                return ((long)(this["maximumBytesPerSecond"]));
            }
            set {
                this["maximumBytesPerSecond"] = value;
            }
        }

        /// <summary>
        /// 开机启动
        /// </summary>
        [UserScopedSetting]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [DefaultSettingValue("False")]
        public bool autoRun {
            get {
                // Read at startup by UpgradeManager.InitAfter to decide whether to add or remove
                // the Run entry.
                return ((bool)(this["autoRun"]));
            }
            set {
                this["autoRun"] = value;
            }
        }
        /// <summary>
        /// 本地启动器版本
        /// </summary>
        [UserScopedSetting]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [DefaultSettingValue("1.0.0")]
        public string localLauncherVersion {
            get {
                // Tracks the version of the running build; Init compares it with the application
                // config version.
                return ((string)(this["localLauncherVersion"]));
            }
            set {
                this["localLauncherVersion"] = value;
            }
        }

        /// <summary>
        /// 启动器版本
        /// </summary>
        [UserScopedSetting]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [DefaultSettingValue("1.0.0")]
        public string launcherVersion {
            get {
                // Tracks the launcher version last downloaded; Upgrade and GetPatchSize compare it
                // with the remote version.
                return ((string)(this["launcherVersion"]));
            }
            set {
                this["launcherVersion"] = value;
            }
        }
        /// <summary>
        /// 启动器宽度
        /// </summary>
        [UserScopedSetting]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [DefaultSettingValue("0")]
        public float appWidth {
            get {
                // Width and height both start at 0 until a value is stored.
                return ((float)(this["appWidth"]));
            }
            set {
                this["appWidth"] = value;
            }
        }

        /// <summary>
        /// 启动器高度
        /// </summary>
        [UserScopedSetting]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [DefaultSettingValue("0")]
        public float appHeight {
            get {
                return ((float)(this["appHeight"]));
            }
            set {
                this["appHeight"] = value;
            }
        }

        /// <summary>
        /// clientId
        /// </summary>
        [UserScopedSetting]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [DefaultSettingValue("")]
        public string clientId {
            get {
                // Starts empty; Init fills it from the launcher uid, or with a new GUID.
                return ((string)(this["clientId"]));
            }
            set {
                this["clientId"] = value;
            }
        }

        /// <summary>
        /// 渠道id
        /// </summary>
        [UserScopedSetting]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [DefaultSettingValue("")]
        public string channelSortId {
            get {
                // Starts empty and is copied once from the launcher config, then kept.
                return ((string)(this["channelSortId"]));
            }
            set {
                this["channelSortId"] = value;
            }
        }
    }
}
