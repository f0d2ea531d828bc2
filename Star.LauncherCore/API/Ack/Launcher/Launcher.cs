using System.Threading.Tasks;

namespace Star.LauncherCore.API.Ack.Launcher
{
    class UpgradeLauncherResp : BaseResp
    {
        public bool result;
    }

    class UpgradeLauncherReq : BaseReq<UpgradeLauncherResp>
    {
        protected override async Task<UpgradeLauncherResp> ExecInner()
        {
            return new UpgradeLauncherResp { result = await UpgradeManager.instance.Upgrade() };
        }
    }

    class LauncherPatchSizeResp : BaseResp
    {
        public long size;
    }

    class GetLauncherPatchSizeReq : BaseReq<LauncherPatchSizeResp>
    {
        protected override async Task<LauncherPatchSizeResp> ExecInner()
        {
            return new LauncherPatchSizeResp { size = await UpgradeManager.instance.GetPatchSize() };
        }
    }

    class RebootReq : BaseReq<BaseResp>
    {
        protected override async Task<BaseResp> ExecInner()
        {
            await UpgradeManager.instance.Reboot();
            return new BaseResp();
        }
    }
}
