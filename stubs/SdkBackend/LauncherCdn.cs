// Stand-in for the launcher CDN (files served from a folder, byte ranges honoured) and the middle-platform
// patch API (answering the patch data configured for the channel sort id it is asked about).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SdkBackend
{
    public partial class BackendServer
    {
        /// <summary>Folder whose files the CDN hosts serve under their request path.</summary>
        public string CdnRoot;
        /// <summary>Hosts that answer 503, as a CDN that is down.</summary>
        public readonly HashSet<string> DownHosts = new HashSet<string>();
        /// <summary>Middle-platform patch data (versionId, content) by channel sort id.</summary>
        public readonly ConcurrentDictionary<string, JObject> Patches = new ConcurrentDictionary<string, JObject>();

        private Response HandleLauncher(Received r)
        {
            if (DownHosts.Contains(r.Host))
            {
                return new Response(503, "down");
            }
            if (r.Host.StartsWith("mp-patch."))
            {
                var channelSortId = (string)JObject.Parse(Encoding.UTF8.GetString(r.Body))["channelSortId"];
                return Patches.TryGetValue(channelSortId ?? "", out var patch)
                    ? Json(new JObject { ["code"] = 200, ["data"] = patch })
                    : Json(new JObject { ["code"] = 404, ["msg"] = "no patch for " + channelSortId });
            }
            if (r.Method != "GET" || !r.Host.StartsWith("cdn") || CdnRoot == null)
            {
                return null;
            }
            var path = Path.Combine(CdnRoot, Uri.UnescapeDataString(r.Path).TrimStart('/'));
            if (!File.Exists(path))
            {
                return new Response(404, "not found");
            }
            var bytes = File.ReadAllBytes(path);
            if (!r.Headers.TryGetValue("Range", out var range))
            {
                return new Response(200, bytes);
            }
            // bytes=start-end
            var bounds = range.Substring("bytes=".Length).Split('-');
            var start = long.Parse(bounds[0]);
            var end = bounds[1] == "" ? bytes.Length - 1 : Math.Min(long.Parse(bounds[1]), bytes.Length - 1);
            return new Response(206, bytes.Skip((int)start).Take((int)(end - start + 1)).ToArray())
            {
                Headers = { ["Content-Range"] = "bytes " + start + "-" + end + "/" + bytes.Length }
            };
        }
    }
}
