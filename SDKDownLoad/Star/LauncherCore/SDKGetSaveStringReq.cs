/*
 * Request handler that reads one stored player preference by key through EVLELIX and returns it in
 * SDKGetSaveStringResp; it finishes synchronously.
 */
using System.Threading.Tasks;
using GameLibLitJson;
using SDKBase;

namespace Star.LauncherCore {
    public class SDKGetSaveStringReq : BaseReq<SDKGetSaveStringResp> {
        public string key;
        
        protected override async Task<SDKGetSaveStringResp> ExecInner() { 
            var resp = new SDKGetSaveStringResp();
            resp.value = SDKBase.Singleton<EVLELIX>.Instance().GetPlayerPref(key);
            return resp;
        }
    }
    
    public class SDKGetSaveStringResp : BaseResp {
        public string value;
    }
}
