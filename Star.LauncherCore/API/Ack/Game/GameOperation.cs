using System.Threading.Tasks;

namespace Star.LauncherCore.API.Ack.Game
{
    class SetupGameReq : BaseReq<BaseResp>
    {
        protected override async Task<BaseResp> ExecInner()
        {
            await GameDepository.GetDefault().Setup();
            return new BaseResp();
        }
    }

    class RunGameReq : BaseReq<BaseResp>
    {
        /// <summary>
        /// json 格式启动参数
        /// </summary>
        public string args;
        protected override async Task<BaseResp> ExecInner()
        {
            await GameDepository.GetDefault().Run(args);
            return new BaseResp();
        }
    }

    class UpgradeGameReq : BaseReq<BaseResp>
    {
        protected override async Task<BaseResp> ExecInner()
        {
            await GameDepository.GetDefault().Upgrade();
            return new BaseResp();
        }
    }

    class FullUpdateGameReq : BaseReq<BaseResp>
    {
        protected override async Task<BaseResp> ExecInner()
        {
            await GameDepository.GetDefault().FullUpdate();
            return new BaseResp();
        }
    }

    class PatchSizeResp : BaseResp
    {
        public long size;
    }

    class GetGamePatchSizeReq : BaseReq<PatchSizeResp>
    {
        protected override async Task<PatchSizeResp> ExecInner()
        {
            return new PatchSizeResp { size = await GameDepository.GetDefault().GetPatchSize() };
        }
    }

    class SetSaveFolderReq : BaseReq<BaseResp>
    {
        public string folder;
        public bool isFirst;
        protected override async Task<BaseResp> ExecInner()
        {
            GameDepository.GetDefault().SetSaveFolder(folder, isFirst);
            return new BaseResp();
        }
    }

    class DeleteGameReq : BaseReq<BaseResp>
    {
        protected override async Task<BaseResp> ExecInner()
        {
            await GameDepository.GetDefault().DeleteGame();
            return new BaseResp();
        }
    }

    class NotifyGameStateReq : BaseReq<BaseResp>
    {
        protected override async Task<BaseResp> ExecInner()
        {
            await GameDepository.GetDefault().NotifyState();
            return new BaseResp();
        }
    }
}
