/*
 * Static helpers that send HTTP requests with RestSharp, and move files with HttpClient, logging
 * through the EVLELIX singleton's SDKLog and SDKError. Every RestSharp call builds a new
 * RestClient for the given URL and returns the response whatever its status, so callers must check
 * StatusCode themselves. The form posts add each dictionary entry as a parameter, while the JSON
 * posts send the given bytes or string as the raw body. ReportThink falls back to the static
 * reportUrl set by SetReportUrl when no URL is passed. Get, GetAsync and ReportThink catch
 * exceptions and return null; the other methods have no handler of their own.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using GameLibLitJson;
using RestSharp;
using System;
using System.IO;
using System.Net;

namespace SDKBase
{
	public static class HttpUtil
	{
		/// <summary>
		/// Shared fallback address for ReportThink; it stays empty until SetReportUrl is called.
		/// </summary>
		private static string reportUrl = "";

		public static void SetReportUrl(string url)
		{
			Singleton<EVLELIX>.Instance().SDKLog("修改上报url:" + url);
			reportUrl = url;
		}

		/// <summary>
		/// Blocking form post that returns the response on success and on failure alike.
		/// </summary>
		public static IRestResponse Post(string url, IDictionary<string, string> parameters)
		{
			RestClient resClient = new RestClient(url);
			RestRequest resRequest = new RestRequest(Method.POST);
			string paramsStr = "";
            // A null or empty dictionary sends a POST with no parameters and logs an empty line.
            if(parameters != null && parameters.Count > 0) {
                foreach(string key in parameters.Keys)
                {
                    resRequest.AddParameter(key, parameters[key]);
                    // Used only for logging; for example, {a:1, b:2} is logged as "a = 1&b = 2&".
                    paramsStr += key + " = " + parameters[key] + "&";
                }
            }
			Singleton<EVLELIX>.Instance().SDKLog(paramsStr);
			IRestResponse response = resClient.Execute(resRequest);
			// A status other than 200 is logged as an error with the parameters attached, but it
			// is still returned.
			if (response.StatusCode == HttpStatusCode.OK)
			{
				Singleton<EVLELIX>.Instance().SDKLog("url = " + url + " Content:\n" + response.Content);
				return response;
			}
			else
			{
				Singleton<EVLELIX>.Instance().SDKError("url = " + url + " ErrorMessage:\n" + response.ErrorMessage + "\n param:" + paramsStr, true);
				return response;
			}
		}

		public static async Task<IRestResponse> PostAsync(string url, IDictionary<string, string> parameters)
		{
			RestClient resClient = new RestClient(url);
			RestRequest resRequest = new RestRequest(Method.POST);
			string paramsStr = "";
			if (parameters != null && parameters.Count > 0)
			{
				foreach (string key in parameters.Keys)
				{
					resRequest.AddParameter(key, parameters[key]);
					paramsStr += key + " = " + parameters[key] + "&";
				}
			}
			Singleton<EVLELIX>.Instance().SDKLog(url + " : " + paramsStr);
			// The async variant also prefixes the parameter log with the URL and logs the numeric
			// status code on failure.
			IRestResponse response = await resClient.ExecutePostTaskAsync(resRequest);
			if (response.StatusCode == HttpStatusCode.OK)
			{
				Singleton<EVLELIX>.Instance().SDKLog("url = " + url + " Content:\n" + response.Content);
				return response;
			}
			else
			{
				Singleton<EVLELIX>.Instance().SDKError($"url = {url} ErrorMessage \ncode = {(int)response.StatusCode} message = {response.ErrorMessage} \n params : {paramsStr} ", true);
				return response;
			}
		}

		public static async Task<IRestResponse> PostFormDataAsync(string url, IDictionary<string, string> parameters)
		{
			RestClient resClient = new RestClient(url);
			RestRequest resRequest = new RestRequest(Method.POST);
			// Sets the content type explicitly; the parameters are added the same way as in
			// PostAsync.
			resRequest.AddHeader("Content-Type", "multipart/form-data");
			string paramsStr = "";
			if (parameters != null && parameters.Count > 0)
			{
				foreach (string key in parameters.Keys)
				{
					resRequest.AddParameter(key, parameters[key]);
					paramsStr += key + " = " + parameters[key] + "&";
				}
			}
			Singleton<EVLELIX>.Instance().SDKLog(paramsStr);
			IRestResponse response = await resClient.ExecutePostTaskAsync(resRequest);
			if (response.StatusCode == HttpStatusCode.OK)
			{
				Singleton<EVLELIX>.Instance().SDKLog("url = " + url + " Content:\n" + response.Content);
				return response;
			}
			else
			{
				Singleton<EVLELIX>.Instance().SDKError($"url = {url} ErrorMessage \ncode = {(int)response.StatusCode} message = {response.ErrorMessage} \n param:{paramsStr}", true);
				return response;
			}
		}


		public static IRestResponse Get(string url)
		{
			try
			{
				RestClient resClient = new RestClient(url);
				RestRequest resRequest = new RestRequest(Method.GET);
				// Runs inside try, so an exception is logged and null is returned instead of a
				// response.
				IRestResponse response = resClient.Execute(resRequest);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					Singleton<EVLELIX>.Instance().SDKLog("url = " + url + " \n" + response.Content);
				}
				else
				{
					Singleton<EVLELIX>.Instance().SDKError("url = " + url + " \n" + response.ErrorMessage, true);
				}
				return response;
			}
			catch (Exception ex)
			{
				Singleton<EVLELIX>.Instance().SDKLog(ex.Message);
			}
			return null;
		}

		public static async Task<IRestResponse> GetAsync(string url)
		{
			try
			{
				RestClient resClient = new RestClient(url);
				RestRequest resRequest = new RestRequest(Method.GET);
				IRestResponse response = await resClient.ExecuteGetTaskAsync(resRequest);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					Singleton<EVLELIX>.Instance().SDKLog("url = " + url + " \n" + response.Content);
				}
				else
				{
					// Unlike Get, the failure is reported with SDKError's second argument set to
					// false.
					Singleton<EVLELIX>.Instance().SDKError("url = " + url + " \n" + response.ErrorMessage, false);
				}
				return response;
			}
			catch (Exception ex)
			{
				Singleton<EVLELIX>.Instance().SDKLog(ex.Message);
			}
			return null;
		}

		public static IRestResponse Post(string url, byte[] json)
		{
			RestClient resClient = new RestClient(url);
			RestRequest resRequest = new RestRequest(Method.POST);
			resRequest.RequestFormat = DataFormat.Json;
			// With ParameterType.RequestBody, the first argument is used as the content type and
			// the bytes become the whole body.
			resRequest.AddParameter("application/json", json, ParameterType.RequestBody);
			IRestResponse response = resClient.Execute(resRequest);
			if (response.StatusCode == HttpStatusCode.OK)
			{
				Singleton<EVLELIX>.Instance().SDKLog("url = " + url + " \n" + response.Content);
			}
			else
			{
				Singleton<EVLELIX>.Instance().SDKError("url = " + url + " \n" + response.ErrorMessage, true);
			}
			return response;
		}

		public static async Task<IRestResponse> PostAsync(string url, byte[] json)
		{
			RestClient resClient = new RestClient(url);
			RestRequest resRequest = new RestRequest(Method.POST);
			resRequest.RequestFormat = DataFormat.Json;
			resRequest.AddParameter("application/json", json, ParameterType.RequestBody);
			IRestResponse response = await resClient.ExecutePostTaskAsync(resRequest);
			if (response.StatusCode == HttpStatusCode.OK)
			{
				Singleton<EVLELIX>.Instance().SDKLog("url = " + url + " \n" + response.Content);
			}
			else
			{
				// Failures here are written with SDKLog, not SDKError.
				Singleton<EVLELIX>.Instance().SDKLog("url = " + url + " \n" + response.ErrorMessage);
			}
			return response;
		}

		public static IRestResponse PostAddToken(string url, byte[] json, string token, string grayHead = "")
		{
			RestClient resClient = new RestClient(url);
			RestRequest resRequest = new RestRequest(Method.POST);
			resRequest.RequestFormat = DataFormat.Json;
			// The token is sent exactly as given as the Authorization value, with no scheme prefix
			// added.
			resRequest.AddHeader("Authorization", token);
			if (!string.IsNullOrEmpty(grayHead))
			{
				// grayHead is used as a header name with value "true"; an empty string adds no
				// such header.
				resRequest.AddHeader(grayHead, "true");
			}
			resRequest.AddParameter("application/json", json, ParameterType.RequestBody);
			IRestResponse response = resClient.Execute(resRequest);
			if (response.StatusCode == HttpStatusCode.OK)
			{
				Singleton<EVLELIX>.Instance().SDKLog($"url = {url} \n{response.Content}{response.StatusCode}{grayHead}");
			}
			else
			{
				Singleton<EVLELIX>.Instance().SDKLog("url = " + url + " \n" + response.ErrorMessage);
			}
			return response;
		}

		public static async Task<IRestResponse> AsyncPostAddToken(string url, byte[] json, string token, string grayHead = "")
		{
			RestClient resClient = new RestClient(url);
			RestRequest resRequest = new RestRequest(Method.POST);
			resRequest.RequestFormat = DataFormat.Json;
			resRequest.AddHeader("Authorization", token);
			if (!string.IsNullOrEmpty(grayHead))
			{
				resRequest.AddHeader(grayHead, "true");
			}
			resRequest.AddParameter("application/json", json, ParameterType.RequestBody);
			IRestResponse response = await resClient.ExecutePostTaskAsync(resRequest);
			if (response.StatusCode == HttpStatusCode.OK)
			{
				Singleton<EVLELIX>.Instance().SDKLog($"url = {url} \n{response.Content}{response.StatusCode}{grayHead}");
			}
			else
			{
				Singleton<EVLELIX>.Instance().SDKLog("url = " + url + " \n" + response.ErrorMessage);
			}
			return response;
		}


		public static IRestResponse PostAddHeader(string url, string json, IDictionary<string, string> header)
		{
			RestClient resClient = new RestClient(url);
			RestRequest resRequest = new RestRequest(Method.POST);
			resRequest.RequestFormat = DataFormat.Json;
			// header must not be null, or the foreach throws before any request is sent.
			foreach (KeyValuePair<string, string> keyValuePair in header)
			{
				resRequest.AddHeader(keyValuePair.Key, keyValuePair.Value);
			}
			resRequest.AddParameter("application/json", json, ParameterType.RequestBody);
			IRestResponse response = resClient.Execute(resRequest);
			if (response.StatusCode == HttpStatusCode.OK)
			{
				Singleton<EVLELIX>.Instance().SDKLog($"url = {url} \n{response.Content}{response.StatusCode}");
			}
			else
			{
				Singleton<EVLELIX>.Instance().SDKLog("url = " + url + " \n" + response.ErrorMessage);
			}
			return response;
		}

		public static IRestResponse ReportThink(string url, string param)
		{
			try
			{
				// An empty payload returns null without sending anything.
				if (string.IsNullOrEmpty(param))
				{
					return null;
				}
				// The passed URL takes priority; reportUrl is used only when the argument is
				// empty, and null is returned when both are empty.
				if (string.IsNullOrEmpty(url))
				{
					if (string.IsNullOrEmpty(reportUrl))
					{
						Singleton<EVLELIX>.Instance().SDKLog("上报失败，上报地址为空");
						return null;
					}
					url = reportUrl;
				}
				RestClient resClient = new RestClient(url);
				RestRequest resRequest = new RestRequest(Method.POST);
				resRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded");
				// param is sent verbatim as the form body, so the caller must pass it already
				// encoded, for example "a=1&b=2".
				resRequest.AddParameter("application/x-www-form-urlencoded", param, ParameterType.RequestBody);
				IRestResponse response = resClient.Execute(resRequest);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					Singleton<EVLELIX>.Instance().SDKLog($"url = {url} \n{response.Content}{response.StatusCode}");
				}
				else
				{
					Singleton<EVLELIX>.Instance().SDKLog("url = " + url + " \n" + response.ErrorMessage);
				}
				return response;
			}
			catch (Exception ex)
			{
				Singleton<EVLELIX>.Instance().SDKLog(ex.Message);
			}
			return null;
		}

		public static void Destory()
		{
		}

		public static bool DownLoad(string uri, string localFileName)
		{
			// Creates the parent folder when one is named; a bare file name gives an empty
			// directory and skips this step.
			string dir = Path.GetDirectoryName(localFileName);
			Uri uri2 = new Uri(uri);
			if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
			HttpClient httpClient = new HttpClient();
			// .Result blocks the calling thread until the response headers arrive.
			var result = httpClient.GetAsync(uri2).Result;
			if (result.IsSuccessStatusCode)
			{
				// The local file is created only after a success status, so a failed download
				// leaves any existing file untouched; a successful one overwrites it.
				using (var fileStream = File.Create(localFileName))
				{
					var readStream = result.Content.ReadAsStreamAsync().Result;
					readStream.CopyTo(fileStream);
					return true;
				}
			}
			else return false;
		}

		public static async Task<bool> UploadImageFiles(string uploadUri, string imgPath, string FileStars, string FileNames)
		{
			using (HttpClient httpClient = new HttpClient())
			{
				using (MultipartFormDataContent content = new MultipartFormDataContent())
				{
					// Reads the whole image into memory; a missing path throws before anything is
					// sent.
					ByteArrayContent fileContent = new ByteArrayContent(File.ReadAllBytes(imgPath));
					if (string.IsNullOrEmpty(FileStars))
					{
						content.Add(fileContent, "file", FileNames);
					}
					else
					{
						content.Add(fileContent, "file", FileNames);
					}
					// Returns true only for a 2xx status; network exceptions propagate to the
					// caller.
					HttpResponseMessage response = await httpClient.PostAsync(uploadUri, content);
					if (response.IsSuccessStatusCode)
					{
						Singleton<EVLELIX>.Instance().SDKLog("文件上传成功！");
						return true;
					}
					else
					{
						Singleton<EVLELIX>.Instance().SDKLog($"文件上传失败，错误码：{response.StatusCode}");
						return false;
					}
				}
			}
		}
	}
}
