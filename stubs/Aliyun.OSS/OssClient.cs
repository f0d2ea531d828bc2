// Stand-in for the Aliyun OSS .NET client (object storage, not served by any registry).
// Only the members OSSManager calls: an object is uploaded with an HTTP PUT to {endpoint}/{bucket}/{key},
// carrying the access key id and the security token it was given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Aliyun.OSS.Common;
using Aliyun.OSS.Common.Authentication;

namespace Aliyun.OSS
{
    public class ObjectMetadata
    {
        public IDictionary<string, string> UserMetadata { get; } = new Dictionary<string, string>();
        public string CacheControl { get; set; }
        public string ContentType { get; set; }
    }

    public class OssClient
    {
        private readonly string endpoint;
        private readonly ICredentialsProvider credentialsProvider;

        public OssClient(string endpoint, ICredentialsProvider credsProvider, ClientConfiguration configuration)
        {
            this.endpoint = endpoint.TrimEnd('/');
            credentialsProvider = credsProvider;
        }

        public IAsyncResult BeginPutObject(string bucketName, string key, Stream content, ObjectMetadata metadata, AsyncCallback callback, object state)
        {
            var body = new MemoryStream();
            content.CopyTo(body);
            var task = Task.Factory.StartNew(_ => PutObject(bucketName, key, body.ToArray(), metadata), state);
            task.ContinueWith(t => callback?.Invoke(t));
            return task;
        }

        public void EndPutObject(IAsyncResult asyncResult)
        {
            ((Task)asyncResult).GetAwaiter().GetResult();
        }

        private void PutObject(string bucketName, string key, byte[] body, ObjectMetadata metadata)
        {
            var credentials = credentialsProvider.GetCredentials();
            var request = (HttpWebRequest)WebRequest.Create(endpoint + "/" + bucketName + "/" + key);
            request.Method = "PUT";
            request.ContentType = metadata.ContentType;
            request.Headers["Cache-Control"] = metadata.CacheControl;
            request.Headers["Authorization"] = "OSS " + credentials.AccessKeyId;
            request.Headers["x-oss-security-token"] = credentials.SecurityToken;
            foreach (var item in metadata.UserMetadata)
            {
                request.Headers["x-oss-meta-" + item.Key] = item.Value;
            }
            try
            {
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                request.GetResponse().Dispose();
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                throw new OssException(e.Message)
                {
                    ErrorCode = response == null ? e.Status.ToString() : ((int)response.StatusCode).ToString(),
                    RequestId = response?.Headers["x-oss-request-id"],
                    HostId = request.RequestUri.Host
                };
            }
        }
    }
}

namespace Aliyun.OSS.Common
{
    public class ClientConfiguration
    {
    }

    public class OssException : Exception
    {
        public OssException(string message) : base(message)
        {
        }

        public string ErrorCode { get; set; }
        public string RequestId { get; set; }
        public string HostId { get; set; }
    }
}

namespace Aliyun.OSS.Common.Authentication
{
    public interface ICredentials
    {
        string AccessKeyId { get; }
        string AccessKeySecret { get; }
        string SecurityToken { get; }
    }

    public interface ICredentialsProvider
    {
        ICredentials GetCredentials();
    }

    public class DefaultCredentials : ICredentials
    {
        public DefaultCredentials(string accessKeyId, string accessKeySecret, string securityToken)
        {
            AccessKeyId = accessKeyId;
            AccessKeySecret = accessKeySecret;
            SecurityToken = securityToken;
        }

        public string AccessKeyId { get; }
        public string AccessKeySecret { get; }
        public string SecurityToken { get; }
    }

    public class DefaultCredentialsProvider : ICredentialsProvider
    {
        private readonly ICredentials credentials;

        public DefaultCredentialsProvider(ICredentials creds)
        {
            credentials = creds;
        }

        public ICredentials GetCredentials()
        {
            return credentials;
        }
    }
}
