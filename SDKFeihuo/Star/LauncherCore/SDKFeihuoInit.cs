/*
 * Returns the launch arguments parsed by FeihuoUtils as a typed response that always reports
 * success. Numeric fields come from int.TryParse, which writes 0 when a key is absent (an empty
 * string) or is not a number. So both "abc" and a missing netbar_id give 0.
 */
using SDKFeihuo;
using System.Threading.Tasks;

namespace Star.LauncherCore
{
    public class SDKFeihuoInit : BaseReq<SDKFeihuoInitResp>
    {
        protected override async Task<SDKFeihuoInitResp> ExecInner()
        {
            var resp = new SDKFeihuoInitResp();
            // Success is set unconditionally, even when FeihuoUtils.Init found no arguments and
            // every field stays empty or 0.
            resp.code = EErrorCode.Success;  
            int.TryParse(FeihuoUtils.GetArgs("netbar_id"), out resp.netbar_id);
            resp.pc_mac = FeihuoUtils.GetArgs("pc_mac");
            int.TryParse(FeihuoUtils.GetArgs("position_id"), out resp.position_id);
            int.TryParse(FeihuoUtils.GetArgs("yun_game_id"), out resp.yun_game_id);
            int.TryParse(FeihuoUtils.GetArgs("fh_game_id"), out resp.fh_game_id);
            resp.location = FeihuoUtils.GetArgs("location");
            int.TryParse(FeihuoUtils.GetArgs("launch_id"), out resp.launch_id);
            resp.s = FeihuoUtils.GetArgs("s");
            return resp;
        }
    }
    public class SDKFeihuoInitResp : BaseResp
    {
        public int netbar_id = 0;
        public string pc_mac = "";
        public int position_id = 0;
        public int yun_game_id = 0;
        public int fh_game_id = 0;
        public string location = "";
        public int launch_id = 0;
        public string s = "";
    }
}
