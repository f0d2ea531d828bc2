/*
 * Request handlers that act on the default game instance. Each ExecInner fetches the instance from
 * GameDepository.GetDefault, checks its state, performs one action (close, move the install
 * folder, repair, or locate an existing install) and returns a response. Failures surface as
 * ErrorCodeException rather than as fields in the response.
 */
using Star.LauncherCore.PublishTool;
using Newtonsoft.Json;
using System.IO;
using System.Threading.Tasks;

namespace Star.LauncherCore.API.Ack.Game
{
    class CloseGameReq : BaseReq<BaseResp>
    {
        protected override async Task<BaseResp> ExecInner()
        {
            var game = GameDepository.GetDefault();
            game.CloseGame();
            return new BaseResp();
        }
    }

    class MoveGameReq : BaseReq<BaseResp>
    {
        public string destFolder;
        protected override async Task<BaseResp> ExecInner()
        {
            var game = GameDepository.GetDefault();
            // Not-installed is checked before running, so a missing install never reports
            // GameIsRunning.
            if(game.state == EGameState.NotInstalled)
            {
                throw new ErrorCodeException(EErrorCode.GameNotInstalled);
            }
            if (game.isRunning)
            {
                throw new ErrorCodeException(EErrorCode.GameIsRunning);
            }
            // An absent destination is accepted as is. An existing one must be empty and is
            // removed before the move.
            if (!Directory.Exists(destFolder))
            {
                //文件夹不存在
            }
            else
            {
                var dirList = Directory.GetDirectories(destFolder);
                var fileList = Directory.GetFiles(destFolder);
                if(dirList.Length > 0 || fileList.Length > 0)
                {
                    throw new ErrorCodeException(EErrorCode.MoveGameFolderNotEmpty);
                }
                else
                {
                    Directory.Delete(destFolder);
                }
            }
            // Every file under the save folder is counted before the move, so progress has a fixed
            // total. With 250 files the callback reports 1/250 through 250/250.
            var total = Directory.GetFiles(game.saveFolder, "*.*", SearchOption.AllDirectories).Length;
            long current = 0;
            FileUtils.MoveDirectory(game.saveFolder, destFolder, (file)=>
             {
                  ++current;
                  ProgressChangeNotify.Notify(ProgressChangeNotify.EProgressType.MoveGame, current, total, 0);
             });

            await Task.Yield();

            // The new path is assigned and saved only after the move returns, so an exception
            // during the move leaves the stored setting pointing at the old folder.
            game.saveFolder = destFolder;

            game.SaveSetting();

            return new BaseResp();
        }
    }



    class RepaireGameResp :BaseResp
    {
        public ERepaireResult result;
    }

    class RepaireGameReq : BaseReq<RepaireGameResp>
    {
        protected override async Task<RepaireGameResp> ExecInner()
        {
            var game = GameDepository.GetDefault();
            if(game.isRunning)
            {
                throw new ErrorCodeException(EErrorCode.GameIsRunning);
            }
            var result =await game.Repaire();


            return new RepaireGameResp
            {
                result = result
            };
        }
    }

    class SearchGameResp : BaseResp
    {
        public string result;
    }

    class SearchGameReq : BaseReq<SearchGameResp>
    {
        public string[] targetFolders;
        protected override async Task<SearchGameResp> ExecInner()
        {
            var game = GameDepository.GetDefault();
            var config = await game.GetConfig();
            // The search names are the executable's file name from the config plus "files.lst".
            // Folders are tried in the given order and the first non-empty hit wins.
            var exeName = Path.GetFileName(config.exePath);
            string[] searchFileName = new string[] { exeName, "files.lst" }; ;

            var target = await Task.Run(() =>
            {
                foreach (var f in targetFolders)
                {
                    var result = FileUtils.SearchFile(f, searchFileName);
                    if (!string.IsNullOrEmpty(result))
                    {
                        return result;
                    }
                }
                return string.Empty;
            });
            // When nothing is found, result stays unset, i.e. null.
            var resp = new SearchGameResp();
            {
                if (!string.IsNullOrEmpty(target))
                {
                    resp.result = target;
                }
            };
            return resp;
        }
    }
}
