/*
 * Uploads a local file to an OSS bucket through one shared client built from temporary
 * credentials, and reports the outcome through the caller's callback. AsyncPutObject records the
 * arguments, starts the asynchronous put and waits on an AutoResetEvent that PutObjectCallback
 * signals. When a put fails, the callback hands the error to ReGetToken, which refreshes the
 * credentials, rebuilds the client and replays the saved arguments, at most once per minute.
 * m_result doubles as a busy flag: while it is set, new uploads are turned away. Init must
 * complete before the first upload so that client exists.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Aliyun.OSS;
using Aliyun.OSS.Common;
using GameLibLitJson;
using SDKBase;

namespace SDKBase {
    public static class OSSManager
    {
        /// <summary>
        /// Snapshot of the last upload request, kept so ReGetToken can replay it after fresh
        /// credentials arrive; CleanArgs blanks it after a success.
        /// </summary>
        public struct LastArgs
        {
            public string filePath;
            public string userID;
            public Action<CustomResult> result;
            public string contentType;
        } 
        
        /// <summary>
        /// Access key id, secret and security token taken from the token response; they keep their
        /// previous values when a response lacks them.
        /// </summary>
        private static string m_ak;
        private static string m_sk;
        private static string m_token;
        public const string endpoint = "https://oss-cn-beijing.aliyuncs.com";
        private const string region = "cn-beijingc";
        private static string bucketName = "galneno-logcat";
        private static OssClient client;
        private static Action<CustomResult> m_result;
        private static string curFilePath;
        private static LastArgs lastArgs;
        /// <summary>
        /// Starts unsignaled; AsyncPutObject waits on it and PutObjectCallback sets it in its
        /// finally block, which releases one waiter.
        /// </summary>
        private static AutoResetEvent _event = new AutoResetEvent(false); 
        public static async Task Init() {
            try {
                Singleton<EVLELIX>.Instance().SDKLog("OSSManager init");
                // Reuses SLS token data already fetched by SLSSDKManager when present, and
                // requests it only otherwise.
                JsonData data = SLSSDKManager.slsData ??  await HttpLogic.GetSLSToken();
                if(data.ContainsKey("data") && data["data"].ContainsKey("accessKeySecret")) {
                    m_ak = data["data"]["accessKeyId"].ToString();
                    m_sk = data["data"]["accessKeySecret"].ToString();
                    m_token = data["data"]["token"].ToString();
                }
                ClientConfiguration conf = new ClientConfiguration();
                Aliyun.OSS.Common.Authentication.DefaultCredentialsProvider credentialsProvider = new Aliyun.OSS.Common.Authentication.DefaultCredentialsProvider(new Aliyun.OSS.Common.Authentication.DefaultCredentials(m_ak, m_sk, m_token));
                client = new OssClient(endpoint, credentialsProvider, conf);
            } catch (System.Exception e) {
                Singleton<EVLELIX>.Instance().SDKError("OSSManager init fail:" + e.Message);
            }
        }

        /// <summary>
        /// Time of the last credential refresh in milliseconds; because it starts at 0, the first
        /// failure always refreshes.
        /// </summary>
        private static long lastTime = 0;
        private static async void ReGetToken(string errorMsg) {
            var now = CommonUtil.GetTimeMillSeconds();
            // Example: a failure 30 000 ms after the previous refresh is under 60 000, so the
            // caller gets a failure result and nothing is retried.
            if (now - lastTime < (60 * 1000)) {
                Singleton<EVLELIX>.Instance().SDKError("请求ReGetToken太频繁，冷却中");
                // This branch runs before the callback's finally block clears m_result, so the
                // caller's callback is still reachable here.
                m_result?.Invoke(new CustomResult { isSuccess = false, errorMsg = "上传失败：" + errorMsg});
                return;
            }
            lastTime = now;
            // If this await completes asynchronously, the callback's finally block has already
            // cleared m_result, which lets the replayed upload pass the busy check.
            JsonData data =  await HttpLogic.GetSLSToken();
            if (data != null && data.ContainsKey("data") && data["data"].ContainsKey("accessKeySecret")) {
                m_ak = data["data"]["accessKeyId"].ToString();
                m_sk = data["data"]["accessKeySecret"].ToString();
                m_token = data["data"]["token"].ToString();
            }
            ClientConfiguration conf = new ClientConfiguration();
            Aliyun.OSS.Common.Authentication.DefaultCredentialsProvider credentialsProvider = new Aliyun.OSS.Common.Authentication.DefaultCredentialsProvider(new Aliyun.OSS.Common.Authentication.DefaultCredentials(m_ak, m_sk, m_token));
            client = new OssClient(endpoint, credentialsProvider, conf);
            RePutObject();
        }
        
        private static async void RePutObject() {
            // Replays with the arguments saved by SaveLastArgs; the returned task is not awaited,
            // so outcomes arrive only through the saved callback.
            AsyncPutObject(lastArgs.filePath, lastArgs.userID, lastArgs.result, lastArgs.contentType);
        }
        
        static void PutObjectCallback(IAsyncResult ar)
        {
            try
            {
                Singleton<EVLELIX>.Instance().SDKLog("OSSManager PutObjectCallback ");
                // Any exception from EndPutObject goes to the catch below and from there to
                // ReGetToken.
                client.EndPutObject(ar);
                Singleton<EVLELIX>.Instance().SDKLog(ar.AsyncState as string);
                // 异常错误情况
                if (!String.IsNullOrEmpty(ar.AsyncState as string))
                {
                    Singleton<EVLELIX>.Instance().SDKError(String.Format("上传失败：{0}", ar.AsyncState));
                    ReGetToken(ar.AsyncState.ToString());
                    return;
                }
                if(m_result != null) {
                    // Success reports the object key, not the local path, in extra.
                    m_result(new CustomResult { isSuccess = true, extra = curFilePath});
                    CleanArgs();
                }
                Singleton<EVLELIX>.Instance().SDKLog("Put object succeeded");
            }
            catch (Exception e)
            {
                Singleton<EVLELIX>.Instance().SDKError("上传失败 ：" + e.Message);
                ReGetToken(e.Message);
            }
            finally
            {
                // Runs on success and failure alike: it releases the waiting AsyncPutObject and
                // clears the busy flag so a later upload, including the retry, can start.
                _event.Set();
                m_result = null;
                curFilePath = null;
            }
        }
        
        private static void SaveLastArgs(string filePath, string userID, Action<CustomResult> result, string contentType = "image/jpg") {
            lastArgs.filePath = filePath;
            lastArgs.userID = userID;
            lastArgs.result = result;
            lastArgs.contentType = contentType;
        } 
        
        private static void CleanArgs() {
            lastArgs.filePath = "";
            lastArgs.userID = "";
            lastArgs.result = null;
            lastArgs.contentType = "";
        }
      
        public static async Task AsyncPutObject(string filePath, string uuid, Action<CustomResult> result, string contentType = "image/jpg")
        {
            try
            {
                // A pending callback means an upload is in flight; the new request is failed at
                // once, and the saved arguments are left untouched.
                if(m_result != null) {
                    result(new CustomResult() { isSuccess = false, errorMsg = "上传接口冷却中,确认网络无异常后,请1分钟后再使用。"});
                    return;
                }
                SaveLastArgs(filePath, uuid, result, contentType);
                m_result = result;
                Singleton<EVLELIX>.Instance().SDKLog("OSSManager AsyncPutObject ");
                // 只读打开，日志等仍被别处写着的文件也能上传
                using (var fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var metadata = new ObjectMetadata();
                    metadata.UserMetadata.Add("mykey1", "myval1");
                    metadata.UserMetadata.Add("mykey2", "myval2");
                    metadata.CacheControl = "No-Cache";
                    metadata.ContentType = contentType;

                    // 标记返回结果类型
                    var resultStr = "Notice user: put object finish";
                    // AsyncState是Object类型，可以传递任意类型对象，用于标识或者其他目的
                    Singleton<EVLELIX>.Instance().SDKLog("OSSManager userID  = " + uuid + " ");
                    // The object key groups uploads per user; for example, uuid 42 and a path
                    // ending in app.log give RALRONOR/User_42/app.log.
                    var fileName = "RALRONOR/User_" + uuid + "/" + Path.GetFileName(filePath);
                    Singleton<EVLELIX>.Instance().SDKLog(string.Format("OSSManager fileName  = {0} {1} {2}", fileName, fileName == null , fs == null));
                    curFilePath = fileName;
                    // The char array passed as state comes back to PutObjectCallback as
                    // ar.AsyncState.
                    client.BeginPutObject(bucketName, fileName, fs, metadata, PutObjectCallback, resultStr.ToCharArray());
                    // 等上传回调时不占住调用方(界面)线程
                    await Task.Run(() => _event.WaitOne());
                }
            }
            catch (OssException ex)
            {
                // This catch and the general one below both report through the caller's own result
                // delegate, not m_result, and both clear the busy flag.
                Singleton<EVLELIX>.Instance().SDKLog("Failed with error code: " + ex.ErrorCode + "; Error info: " + ex.Message +
                    ". \nRequestID:" + ex.RequestId + "\tHostID:" + ex.HostId);
                result(new CustomResult{isSuccess = false, errorMsg = "上传失败：" + ex.Message});
                m_result = null;
                curFilePath = "";
            }
            catch (Exception ex)
            {
                // Errors raised before the put starts, such as File.Open failing on a missing
                // file, land here and are not retried.
                Singleton<EVLELIX>.Instance().SDKLog("Failed with error info: " + ex.Message);
                result(new CustomResult{isSuccess = false, errorMsg = "上传失败：" + ex.Message});
                m_result = null;
                curFilePath = "";
            }
        }
        
    }
}
