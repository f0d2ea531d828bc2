/*
 * Request handler that stores one key/value player preference through EVLELIX; both fields default
 * to empty strings.
 */
using System.Threading.Tasks;
using GameLibLitJson;
using SDKBase;

namespace Star.LauncherCore {
    public class SDKSaveStringReq : BaseReq<BaseResp> {
        public string key = "";
        public string value = "";
        
        protected override async Task<BaseResp> ExecInner() { 
            SDKBase.Singleton<EVLELIX>.Instance().SavePlayerPref(key, value);
            return new BaseResp();
        }
    }
}
