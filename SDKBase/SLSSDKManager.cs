/*
 * Fetches short-lived access credentials over HTTP and hands them to the native SLSNet library.
 * SetSLSToken first registers a log callback and a token-refresh callback, once each, and pins
 * each delegate with a GCHandle so the function pointer held by the native side stays valid. It
 * then calls CInit on a first load, or ReGetTokenReturn when refreshing. When the native library
 * asks for new credentials through the refresh callback, ReGetTokenFunction runs SetSLSToken(true)
 * on the thread pool. Destroy frees the two handles.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using GameLibLitJson;
using System.Runtime.ExceptionServices;


namespace SDKBase
{
  
    public static class SLSSDKManager
    {
        /// <summary>
        /// Last token response, read as data.accessKeyId, data.accessKeySecret and data.token; only
        /// accessKeySecret is checked for before use.
        /// </summary>
        public static JsonData slsData;
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LogCallback(string message);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ReGetTokenCB();
        private static LogCallback logCallback = null;
        private static ReGetTokenCB reGetTokenCB = null;

        [DllImport("SLSNet", CallingConvention = CallingConvention.StdCall)]
        private static extern void CInit(string key, string ak, string sk, string token);

        [DllImport("SLSNet", CallingConvention = CallingConvention.StdCall)]
        private static extern void ReGetTokenReturn(string ak, string sk, string token);

        [DllImport("SLSNet", CallingConvention = CallingConvention.StdCall)]
        private static extern void CTest();

        [DllImport("SLSNet", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetDisplayLog(LogCallback callback);

        [DllImport("SLSNet", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetReGetToken(ReGetTokenCB callback);

        [HandleProcessCorruptedStateExceptions] //异常
        public static async Task SetSLSToken(bool isReGetToken = false)
        {
            try
            {
                if (logCallback == null)
                {
                    logCallback = new LogCallback(LogFunction);
                    _gcLogCBHandle = GCHandle.Alloc(logCallback);
                    SetDisplayLog(logCallback);
                }
                if (reGetTokenCB == null)
                {
                    reGetTokenCB = new ReGetTokenCB(ReGetTokenFunction);
                    _gcReGetTokenHandle = GCHandle.Alloc(reGetTokenCB);
                    SetReGetToken(reGetTokenCB);
                }
                slsData = await HttpLogic.GetSLSToken();
                // Credentials are forwarded only when the response has data.accessKeySecret;
                // otherwise nothing reaches the native side and no error is raised.
                if (slsData.ContainsKey("data") && slsData["data"].ContainsKey("accessKeySecret"))
                {
                    if (isReGetToken)
                    {
                        ReGetTokenReturn(slsData["data"]["accessKeyId"].ToString(), slsData["data"]["accessKeySecret"].ToString(),
                          slsData["data"]["token"].ToString());
                    }
                    else
                    {
                        CInit("", slsData["data"]["accessKeyId"].ToString(), slsData["data"]["accessKeySecret"].ToString(),
                          slsData["data"]["token"].ToString());
                    }
                }
            }
            catch (AccessViolationException)
            {
                // Faults from the native calls are logged rather than rethrown, while any other
                // exception is reported through SDKError.
                EVLELIX.Instance().SDKLog("SetSLSToken fail:AccessViolationException", false);
            }
            catch (System.Runtime.InteropServices.SEHException e)
            {
                EVLELIX.Instance().SDKLog("SetSLSToken fail:" + e.Message + "\n" + e.StackTrace, false);
            }
            catch (Exception ex)
            {
                EVLELIX.Instance().SDKError("EVLELIX slsInit fail:" + ex.Message, true);
            }
        }
        
        /// <summary>
        /// Called from native code. It returns at once, and the fresh credentials arrive later
        /// through ReGetTokenReturn once the HTTP request completes.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static void ReGetTokenFunction()
        {
            EVLELIX.Instance().SDKLog("ReGetTokenFunction", false);
            Task.Run(async () => { SetSLSToken(true); }).ConfigureAwait(false);
        }


        [HandleProcessCorruptedStateExceptions]
        private static void LogFunction(string message)
        {
            try
            {

            }
            catch (Exception)
            {            }
        }

        private static GCHandle _gcLogCBHandle;
        private static GCHandle _gcReGetTokenHandle;

        /// <summary>
        /// The IsAllocated checks let this run even if SetSLSToken never ran or Destroy was already
        /// called. Once the handles are freed, the delegates may be collected, so the native side
        /// must not invoke the callbacks afterwards.
        /// </summary>
        public static void Destroy()
        {
            if (_gcLogCBHandle.IsAllocated)
            {
                _gcLogCBHandle.Free();
            }
            if (_gcReGetTokenHandle.IsAllocated)
            {
                _gcReGetTokenHandle.Free();
            }
        }


    }
}
