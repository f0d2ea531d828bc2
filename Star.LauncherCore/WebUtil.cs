/*
 * Fetches JSON from a semicolon-separated CDN list, trying each host in order and deserializing
 * the first response that succeeds. WebClientWithTimeout enforces a timeout on both the request
 * and the awaited task. Every failed host is logged, and the last error is rethrown once all hosts
 * are exhausted.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Text;
using System.Security.Cryptography;

namespace Star.LauncherCore {
    public static class WebUtil {
        /// <summary>
        /// 加载 web 端口
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cdnList"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static T LoadWebJsonConfig<T>(string cdnList, string path) {
            // Blocks on the async version; GetAwaiter().GetResult rethrows the original exception
            // rather than wrapping it.
            return LoadWebJsonConfigAsync<T>(cdnList, path,true).GetAwaiter().GetResult();
        }

        public static async Task<T> LoadWebJsonConfigAsync<T>(string cdnList, string path,bool randomArg = true) {
            // Entries are trimmed and empty ones dropped, so " a ; ;b" yields "a" and "b".
            IEnumerable<string> cdns = cdnList.Split(new char[] { ';' }).Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x));
            Exception lastExp = null;
            foreach(string cdn in cdns) {
                string url = "";
                try {
                    url = cdn + "/" + path;
                    // A fresh GUID query string makes each request unique, so caches return no
                    // stale copy.
                    if(randomArg) url += "?" + Guid.NewGuid().ToString();
                    Logger.Info("send url:" + url);
                    using(WebClientWithTimeout client = new WebClientWithTimeout()) {
                        client.Timeout = 15000;
                        client.Encoding = Encoding.UTF8;
                        client.Proxy = null;
                        string json = await client.DownloadStringTaskAsync(new Uri(url));
                        // Deserialization errors are caught below too, so a bad response moves on
                        // to the next host.
                        return JsonConvert.DeserializeObject<T>(json);
                    }
                }
                catch(TimeoutException e) {
                    Logger.Error(string.Format("异常监控点2:加载超时：url = {0}| errorCode = {1}", url, e.HResult));
                    lastExp = e;
                }
                catch(Exception e) {
                    Logger.Error("异常监控点2:加载异常：url = " + url + "| " + e.Message);
                    lastExp = e;
                }
            }

            // With no usable hosts, lastExp stays null and an ArgumentException naming the list is
            // thrown instead.
            throw lastExp ?? new ArgumentException("cdn 列表为空:" + cdnList, nameof(cdnList));
        }

        public class WebClientWithTimeout : WebClient {
            /// <summary>
            /// Copies Timeout onto each request; this applies to the request itself, and
            /// RunWithTimeout bounds the async calls.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri uri) {
                WebRequest w = base.GetWebRequest(uri);
                w.Timeout = this.Timeout;
                return w;
            }

            public int Timeout { get; set; } = 10000;

            /// <summary>
            /// Declared with new, not override, so the timeout applies only when called through a
            /// WebClientWithTimeout reference.
            /// </summary>
            public async Task<string> DownloadStringTaskAsync(Uri address)
            {
                return await RunWithTimeout(base.DownloadStringTaskAsync(address));
            }

            public async Task<string> UploadStringTaskAsync(string address, string data)
            {
                return await RunWithTimeout(base.UploadStringTaskAsync(address, data));
            }


            private async Task<T> RunWithTimeout<T>(Task<T> task)
            {
                // Races the call against a delay of Timeout milliseconds; if the delay finishes
                // first, the request is cancelled and a TimeoutException is thrown.
                if (task == await Task.WhenAny(task, Task.Delay(this.Timeout)))
                    return await task;

                this.CancelAsync();
                throw new TimeoutException();
            }
        }
    }
}
