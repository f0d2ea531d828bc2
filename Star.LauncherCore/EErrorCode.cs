namespace Star.LauncherCore
{
    /// <summary>
    /// 错误码，0 表示成功
    /// </summary>
    public enum EErrorCode
    {
        Success = 0,
        SUCCESS = Success,
        E_OK = Success,
        eErrorCode_CheckTokenSuccess = Success,
        TokenSuccess = Success,

        // 通用
        UndefinedError = 1,
        SDK_ERROR,
        THINK_RATE_LIMIT,

        // 登录与 token
        LoginFailed = 100,
        HttpLoginFailed,
        CheckTokenError,
        InValidToken,
        sdk_CD_ing,
        E_TOKEN_CHECK_ERROR,
        E_LOGIN_CHECK_ING,
        E_NO_ACTION,
        E_NOT_STRENGTHENED,
        eErrorCode_CheckTokenFail,
        eErrorCode_CheckTokenCooling,
        TokenCooling,
        TokenNotFoundSdk,
        TokenNeedRealName,
        TokenRealNameForAdult,
        Error_Login_Fail,
        Error_IdCard_Too_Many,
        Error_IdCard_No_Register,
        Error_IdCard_No_Adult,

        // 防沉迷
        PLAT_ADULT_STATE_FAIL_CHECK_TOKEN = 200,
        PLAT_ANTI_ADDICT_LOCK_CHECK_TOKEN,
        PLAT_UNDERAGE_BLOCK_CHECK_TOKEN,
        PLAT_UNDERAGE_LOCK_CHECK_TOKEN,

        // 游戏管理
        GameNotInstalled = 300,
        GameIsRunning,
        GameIsNewest,
        MoveGameFolderNotEmpty,
        FolderNotFound,
        FolderNotValid,
        RunGameFail,
        SetupGameFail,
        GameSetupOutOfSpace,
        GameSetupInsufficientPermissions,
        RepairGameConfigDataError,

        // 下载
        DowloandFail = 400,
        DownloadWebError,
        DownLoaderIOError,
        GameDownLoaderMD5Error,
        GameHotterError,

        // 启动器
        LauncherIsNewest = 500,
    }
}
