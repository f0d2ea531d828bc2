/*
 * Optional capability interfaces a platform wrapper can implement: customer service URL, version,
 * logout, platform name, and keyed string preference storage.
 */
namespace SDKBase {
    public interface ICustomerService {
        string GetKFUrl();
    }

    public interface IGetVersion {
        string GetVersion();
    }

    public interface ILogout {
        string Logout();
    }

    public interface IPlatform {
        string GetPlatform();
    }

    public interface IPlayerPref {
        void SavePlayerPref(string key, string value);
        string GetPlayerPref(string key, string defaultValue);
    }
}
