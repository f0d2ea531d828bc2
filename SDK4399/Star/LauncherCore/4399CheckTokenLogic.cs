using GameLibLitJson;
using SDKBase;
using System;
using System.Threading.Tasks;

namespace Star.LauncherCore
{
    public class CheckToken4399Req : BaseReq<CheckToken4399Resp>
    {
        public string data = "";
        protected override async Task<CheckToken4399Resp> ExecInner()
        {
            CheckToken4399Resp resp = new CheckToken4399Resp();
            resp.code = EErrorCode.eErrorCode_CheckTokenFail;


            var result = await DownloadHelp.SDKGetToken(data);

            resp.code = result.code;
            resp.extra = result.extra;
            resp.token = result.token;
            resp.userID = result.userID;
            resp.sdkUserID = result.sdkUserID;
            resp.isCheck = true;

            EVLELIX.Instance().SetCanGame(result.code == EErrorCode.eErrorCode_CheckTokenSuccess);
            EVLELIX.Instance().StartCheckAdult(data);

            return resp;
        }
    }

    public class CheckToken4399Resp : BaseResp
    {
        public string token;
        public string userID;
        public string sdkUserID;
        public string extra;
        public bool isCheck = false;
    }
}
