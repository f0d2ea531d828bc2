/*
 * Decides whether the logged-in user may keep playing under minor play-time limits, using the
 * server time and the real-name record held by the MyUser singleton. CheckUnderAgeCanGame first
 * tests the current server hour against a configured restricted-hours window and then the
 * adultState field; if neither lets the user through, it asks the server through
 * GetAntiAddictStatus and GetAntiAddictReport. A restrictive or repeatedly failed answer is
 * reported through CommonUtil.SendError, using text from tipJson when GetAntiAddictTip has already
 * filled it. GetAdultState, GetAntiAddictReport and GetAntiAddictTip share one request pattern: a
 * base JSON form is AES-encrypted with JTPayKey and posted with the sdkToken, and the reply is
 * decrypted into a CustomHttpResult whose code 200 means success. The static counters persist
 * across calls, and Destroy resets adultState and the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

using RestSharp;
using Star.LauncherCore;
using SDKDownLoad;
using SDKBase;
using System.Threading.Tasks;
using GameLibLitJson;

namespace LORRAREN {
	public static class JTRealNameLogic {
		/// <summary>
		/// 取1970起始时间
		/// </summary>
		static DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));

        /// <summary>
        /// Server time computed by the last CheckUnderAgeCanGame call that had a non-zero
        /// ServerTime; the other methods use their own local copies instead.
        /// </summary>
        static DateTime nowTime;

        /// <summary>
        /// 多次获取服务器时间
        /// </summary>
		static int maxServerTime = 5;

        /// <summary>
        /// The session is ended only when curNetFailTime exceeds this, so with 5 the sixth
        /// consecutive failed query triggers it, and every later failure does too.
        /// </summary>
        static int maxNetFailTime = 5;

        /// <summary>
        /// Counts calls that found ServerTime at 0; calls 1 to 4 return early, and on the fifth it
        /// resets to 0 and the check continues without the hour-window test.
        /// </summary>
        static int curTime = 0;

        /// <summary>
        /// Consecutive -1 results from GetAntiAddictStatus; only results 1 and 2 reset it, and a 0
        /// result leaves it as it is.
        /// </summary>
        static int curNetFailTime = 0;

		/// <summary>
		/// -1 until assigned and again after Destroy; a value of 0 makes CheckUnderAgeCanGame skip
		/// the server query. The values match the 0/1/-1 codes that GetAdultState returns.
		/// </summary>
		public static int adultState = -1;

        /// <summary>
        /// 检查用户是否是防沉迷用户 检查是否是：允许的游玩时间/成年用户
        /// </summary>
		public static async Task CheckUnderAgeCanGame() {
			// Any exception, including a failed int.Parse of the window bounds, is only logged by
			// the catch below, and the session is allowed to continue.
			try {
				SDKBase.Singleton<EVLELIX>.Instance().SDKLog("CheckUnderAgeCanGame");
                // Without a real-name record the method logs and returns without ending the
                // session.
                if (SDKBase.Singleton<MyUser>.Instance().JTRealName == null) {
					SDKBase.Singleton<EVLELIX>.Instance().SDKError("获取不到实名信息，不能登录游戏");
					return;
				}
				
				if (SDKBase.Singleton<MyUser>.Instance().ServerTime == 0) {
					SDKBase.Singleton<EVLELIX>.Instance().SDKError("取不到服务器时间 ");
					curTime++;
					if (curTime < maxServerTime) {
						return;
					} else {
						curTime = 0;
					}
				} else {
					// ServerTime is milliseconds from the local-time 1970 epoch held in dtStart.
					nowTime = dtStart.AddMilliseconds(SDKBase.Singleton<MyUser>.Instance().ServerTime);

                    // The window is "start-end" in hours. If the string does not split into
                    // exactly two parts, the hour test is skipped and the method goes on to the
                    // adult and server checks.
                    string[] minorAntiAddictionTime = SDKBase.Singleton<MyUser>.Instance().JTRealName.minorAntiAddictionTime.Split('-');

                    if (minorAntiAddictionTime.Length == 2) {
                        // The modulo folds 24 to 0, so "22-24" becomes start 22 and end 0, which
                        // takes the wrapping branch below.
                        int startTime = (int.Parse(minorAntiAddictionTime[0]) %24);
                        int endTime = (int.Parse(minorAntiAddictionTime[1]) % 24);
                        // Non-wrapping window, e.g. "20-22": hour 19 or hour 22 lies outside it
                        // and returns early as playable time, while hour 21 continues to the
                        // checks.
                        if (startTime < endTime) {
                            if (nowTime.Hour < startTime || nowTime.Hour >= endTime) {
                                SDKBase.Singleton<EVLELIX>.Instance().SDKLog("可游玩时段 不判断");
                                return;
                            }
                        }else {
                            // Wrapping window, e.g. "22-8": hour 10 satisfies 10>=8 and 10<22 and
                            // returns, while hour 23 continues. When start equals end, this test
                            // is never true, so every hour goes on to the checks.
                            if (nowTime.Hour >= endTime && nowTime.Hour < startTime) {
                                SDKBase.Singleton<EVLELIX>.Instance().SDKLog("可游玩时段 不判断");
                                return;
                            }
                        }

                    }
				}

				// adultState 0 skips the network query entirely.
				if (adultState == 0) {
					SDKBase.Singleton<EVLELIX>.Instance().SDKLog("成年不判断");
					return;
				}
				// Result 0 matches none of the branches below, so the method simply completes.
				int antiaddictCode = await GetAntiAddictStatus();
				//=-1 失败
				if (antiaddictCode == -1) {
					// Only failures count here; the session is ended after the limit is exceeded.
					curNetFailTime++;
					if (curNetFailTime > maxNetFailTime) {
						CommonUtil.SendError("获取防沉迷信息多次失败，即将退出游戏", (int)SDKMsgConfig.E_LoginType.jtID, SDKMsgConfig.E_ErrorType.Login, true);
					}
					return;
				}else if(antiaddictCode == 2) {
					curNetFailTime = 0;
					// Code 2 uses the server tip under underAgeNonGameHours, stripped by
					// GetStringNoHtml, and falls back to fixed text.
					if (tipJson != null && tipJson.ContainsKey(unGameHour)) {
						CommonUtil.SendError(JTHttpLogic.GetStringNoHtml(tipJson[unGameHour].ToString()), (int)SDKMsgConfig.E_LoginType.jtID, SDKMsgConfig.E_ErrorType.Login, true);
					} else {
						CommonUtil.SendError("防沉迷限制，即将退出游戏", (int)SDKMsgConfig.E_LoginType.jtID, SDKMsgConfig.E_ErrorType.Login, true);
					}
					return;
				}else if(antiaddictCode == 1) {
					//提示“未成年 按当前时间不能游戏”
					curNetFailTime = 0;
					// Code 1 prefers parentLimitTipsLoginUnderAge, then underAgeNonGameHours, then
					// the fixed text.
					if (tipJson != null) {
						if (tipJson.ContainsKey("parentLimitTipsLoginUnderAge")) {
							CommonUtil.SendError(JTHttpLogic.GetStringNoHtml(tipJson["parentLimitTipsLoginUnderAge"].ToString()), (int)SDKMsgConfig.E_LoginType.jtID, SDKMsgConfig.E_ErrorType.Login, true);
						} else {
							if (tipJson.ContainsKey(unGameHour)) {
								CommonUtil.SendError(JTHttpLogic.GetStringNoHtml(tipJson[unGameHour].ToString()), (int)SDKMsgConfig.E_LoginType.jtID, SDKMsgConfig.E_ErrorType.Login, true);
							} else {
								CommonUtil.SendError("防沉迷限制，即将退出游戏", (int)SDKMsgConfig.E_LoginType.jtID, SDKMsgConfig.E_ErrorType.Login, true);
							}
						}
					}else {
						CommonUtil.SendError("防沉迷限制，即将退出游戏", (int)SDKMsgConfig.E_LoginType.jtID, SDKMsgConfig.E_ErrorType.Login, true);
					}

					return;
				}
			} catch (Exception e) {
				// Logging only; the caller sees normal completion.
				SDKBase.Singleton<EVLELIX>.Instance().SDKError("CheckUnderAgeCanGame fail:" + e.Message);
			}

		}

        /// <summary>
        /// 发送金证实名认定信息
        /// </summary>
        public static async void SendJTRealNameInfo() {
            // userId is null when there is no login data, and it is then also appended as empty
            // text in the signature string.
            Dictionary<string, string> form = new Dictionary<string, string>();
            form.Add("userId", SDKBase.Singleton<MyUser>.Instance().GetLoginData()?.userID);
            form.Add("deviceId", AppUtils.GetLauncherUid());
            form.Add("channelId", SDKBase.Singleton<EVLELIX>.Instance().GetChannelID().ToString());
            // 0 when the record, server time or birthday is missing, otherwise the bracket code 1,
            // 2, 3 or 5.
            form.Add("channelAgeType", GetJTRealNameInfo().ToString());
            var sb = new StringBuilder();
            sb.Clear();
            // The signature source joins key=value pairs in alphabetical key order with no
            // separators and appends debugKey when the region is negative, otherwise releaseKey,
            // e.g. "channelAgeType=5channelId=3deviceId=...userId=..." followed by the key.
            sb.Append("channelAgeType=").Append(form["channelAgeType"])
            .Append("channelId=").Append(form["channelId"])
            .Append("deviceId=").Append(form["deviceId"])
            .Append("userId=").Append(form["userId"])
            .Append((SDKBase.Singleton<EVLELIX>.Instance().GetRegion() < 0 ? HttpLogic.debugKey : HttpLogic.releaseKey));
            // The lowercase MD5 hex digest of that string is sent as the sign field.
            string sign = MD5Util.MD5(sb.ToString()).ToLower();
            form.Add("sign", sign);

            var result = await HttpUtil.PostAsync(HttpLogic.GetU8Url() + HttpLogic.realNameReport, form);
            // Only a 200 reply is logged; any other outcome is not reported.
            if (result != null && result.StatusCode == HttpStatusCode.OK) {
                SDKBase.Singleton<EVLELIX>.Instance().SDKLog(result.Content);
            }
        }

        /// <summary>
        /// 获取金证实名认定信息 1：小于8岁 2：8岁到16岁 3：16岁到18岁 5：大于18岁
        /// </summary>
        public static int GetJTRealNameInfo() {
            // 0 means unknown and is sent as such by SendJTRealNameInfo.
            if (SDKBase.Singleton<MyUser>.Instance().JTRealName == null) {
                SDKBase.Singleton<EVLELIX>.Instance().SDKError("获取不到实名信息，不能登录游戏");
                return 0;
            }
            // A birthday of -1 marks it as unavailable.
            if (SDKBase.Singleton<MyUser>.Instance().ServerTime == 0 || SDKBase.Singleton<MyUser>.Instance().JTRealName.birthday == -1) {
                SDKBase.Singleton<EVLELIX>.Instance().SDKError("取不到服务器时间 当未成年或取不到玩家生日");
                return 0;
            }

            DateTime nowTime = dtStart.AddMilliseconds(SDKBase.Singleton<MyUser>.Instance().ServerTime);
            DateTime bithdayTime = dtStart.AddMilliseconds(SDKBase.Singleton<MyUser>.Instance().JTRealName.birthday);
            // Compares against birthdays shifted by whole years. For example, born 2010-06-01 with
            // server time 2024-03-01: the 8th birthday (2018) has passed and the 16th (2026) has
            // not, so the result is 2. The value 4 is never returned.
            if (nowTime < bithdayTime.AddYears(8)) {
                return 1;
            }
            else if (nowTime < bithdayTime.AddYears(16)) {
                return 2;
            }
            else if (nowTime < bithdayTime.AddYears(18)) {
                return 3;
            }
            else {
                return 5;
            }
        }

        #region 防沉迷网络认证逻辑
        /// <summary>
        /// tipJson key shared by both restriction branches of CheckUnderAgeCanGame.
        /// </summary>
        const string unGameHour = "underAgeNonGameHours";


        /// <summary>
        /// Filled by JsonMapper from the report's data object; GetAntiAddictStatus reads the two
        /// fields.
        /// </summary>
        public class GMAntiaddictData {
            public string antiAddictState;//正常NORMAL 或 疲劳UN_NORMAL
            public string antiAddictSource;//防沉迷相关说明
        }

        /// <summary>
        /// Both flags default to true, so a key missing from the reply counts as adult.
        /// </summary>
        public class JTAdultState {
            public bool parentSetAdult = true;
            public bool adult = true;
        }

        /// <summary>
        /// Null until GetAntiAddictTip succeeds; a failed fetch leaves the previous value in place.
        /// </summary>
        public static JsonData tipJson;

        //=-1 失败
        //= 0 安全状态，允许进入
        //= 1 在不能进入的时段
        //= 2 防沉闷时间已到，不准进入
        public static async Task<int> GetAntiAddictStatus() {

            // 向服务器请求查询防沉迷接口
            GMAntiaddictData antiaddictData = await GetAntiAddictReport();
            //失败
            if (antiaddictData == null) {
                // Any request, decrypt or result-code failure in the report becomes -1.
                return -1; 
            }

            string antiaddictState = antiaddictData.antiAddictState;
            // Exact, case-sensitive match.
            if (antiaddictState == "NORMAL") {
                //正常 可以开始游戏
                return 0;
            }
            // Any other non-NORMAL reply, including a null source, maps to 2.
            if (antiaddictData.antiAddictSource == "1") {
                //时间问题
                return 1;
            }
            //防沉迷
            return 2;
        }

        public static async Task<GMAntiaddictData> GetAntiAddictReport() {
            // Users who need no real-name check get a synthetic NORMAL report and no request is
            // sent, so the status comes out 0.
            if (!SDKBase.Singleton<MyUser>.Instance().JTRealName.needRealName) {
                //直接返回正常数据
                var data = new GMAntiaddictData();
                data.antiAddictSource = "0";
                data.antiAddictState = "NORMAL";
                return data;
            }
            JsonData form = JTHttpLogic.GetBaseJtJsonData();
            // The durations are always reported as 0.
            form["dailyDuration"] = 0;
            form["totalDuration"] = 0;
            var response = await HttpUtil.AsyncPostAddToken(JTHttpLogic.GetBaseUrl() + "/login/antiAddict/report", AESUtil.AesEncryptBytes(JsonMapper.ToJson(form), HttpLogic.JTPayKey), SDKBase.Singleton<MyUser>.Instance().GetLoginData()?.sdkToken);
            if (response != null && response.StatusCode == HttpStatusCode.OK && response.RawBytes != null) {
                try {
                    // The body is decrypted twice: once for the log and once for parsing.
                    SDKBase.Singleton<EVLELIX>.Instance().SDKLog("result = " + AESUtil.AESDecrypt(response.RawBytes, HttpLogic.JTPayKey));
                    CustomHttpResult result = JsonMapper.ToObject<CustomHttpResult>(AESUtil.AESDecrypt(response.RawBytes, HttpLogic.JTPayKey));
                    if (result != null && result.code == 200) {
                        // Re-serialises the data node so it can be mapped onto GMAntiaddictData.
                        GMAntiaddictData antiaddictData = JsonMapper.ToObject<GMAntiaddictData>(result.data.ToJson());
                        return antiaddictData;
                    }else {
                        SDKBase.Singleton<EVLELIX>.Instance().SDKError(string.Format("AntiAddictReport fail code = {0}", result?.code));
                    }
                }catch (Exception e) {
                    SDKBase.Singleton<EVLELIX>.Instance().SDKError("AntiAddictReport fail:" + e.Message);
                }
            }else {
                SDKBase.Singleton<EVLELIX>.Instance().SDKError("AntiAddictReport fail:" + response?.ErrorMessage);
            }

            // Reached on every failure path, which callers turn into -1.
            return null;
        }

        //adult
        //true，成年 false，未成年

        //parentSetAdult
        //true，家长设置成年 false，家长设置未成年

        //返回 - 0 不受限制 - 1 受限制
        public static async Task<int> GetAdultState() {
			try {
                SDKBase.Singleton<EVLELIX>.Instance().SDKLog(string.Format("MyUser.Instance().JTRealName.needRealName = {0}", SDKBase.Singleton<MyUser>.Instance().JTRealName.needRealName));
                // Users who need no real-name check count as unrestricted.
                if (!SDKBase.Singleton<MyUser>.Instance().JTRealName.needRealName) {
                    return 0;
                }
                JsonData form = JTHttpLogic.GetBaseJtJsonData();
                var response = await HttpUtil.AsyncPostAddToken(JTHttpLogic.GetBaseUrl() + "/login/realName/query", AESUtil.AesEncryptBytes(JsonMapper.ToJson(form), HttpLogic.JTPayKey), SDKBase.Singleton<MyUser>.Instance().GetLoginData()?.sdkToken);
                if (response != null && response.StatusCode == HttpStatusCode.OK && response.RawBytes != null) {
                    SDKBase.Singleton<EVLELIX>.Instance().SDKLog("result = " + AESUtil.AESDecrypt(response.RawBytes, HttpLogic.JTPayKey));
                    CustomHttpResult result = JsonMapper.ToObject<CustomHttpResult>(AESUtil.AESDecrypt(response.RawBytes, HttpLogic.JTPayKey));
                    if (result != null && result.code == 200) {
                        JTAdultState adultState = new JTAdultState();
                        if (result.data.ContainsKey("adult")) {
                            // Compares lowercased text, so a boolean true or the strings "True"
                            // and "true" all count as adult.
                            adultState.adult = "true".Equals((result.data["adult"].ToString().ToLower()));
                        }
                        if (result.data.ContainsKey("parentSetAdult")) {
                            adultState.parentSetAdult = "true".Equals(result.data["parentSetAdult"].ToString().ToLower());
                        }

                        // Both flags must be true for 0; for example, adult true and
                        // parentSetAdult false gives 1.
                        if (adultState.adult && adultState.parentSetAdult) {
                            return 0;
                        } else {
                            return 1;
                        }
                    } else {
                        SDKBase.Singleton<EVLELIX>.Instance().SDKError(string.Format("GetAdultState fail code = {0}", result?.code));
                    }
                } else {
                    SDKBase.Singleton<EVLELIX>.Instance().SDKError("GetAdultState fail:" + response?.ErrorMessage);
                }
            }
            catch (Exception e) {
                SDKBase.Singleton<EVLELIX>.Instance().SDKError("AntiAddictReport fail:" + e.Message);
            }
            // Returned for non-200 replies, non-200 result codes and exceptions alike.
            return -1;
        }

        public static async Task GetAntiAddictTip() {
            JsonData form = JTHttpLogic.GetBaseJtJsonData();
            // There is no try block here, so a decrypt or parse exception propagates to the
            // awaiting caller.
            var response = await HttpUtil.AsyncPostAddToken(JTHttpLogic.GetBaseUrl() + "/login/user/getTips", AESUtil.AesEncryptBytes(JsonMapper.ToJson(form), HttpLogic.JTPayKey), SDKBase.Singleton<MyUser>.Instance().GetLoginData()?.sdkToken);
            if (response != null && response.StatusCode == HttpStatusCode.OK && response.RawBytes != null) {
                SDKBase.Singleton<EVLELIX>.Instance().SDKLog("result = " + AESUtil.AESDecrypt(response.RawBytes, HttpLogic.JTPayKey));
                CustomHttpResult result = JsonMapper.ToObject<CustomHttpResult>(AESUtil.AESDecrypt(response.RawBytes, HttpLogic.JTPayKey));
                if (result != null && result.code == 200) {
                    // Stores the whole data node; CheckUnderAgeCanGame looks its keys up later.
                    tipJson = result.data;
                } else {
                    SDKBase.Singleton<EVLELIX>.Instance().SDKError(string.Format("AntiAddictReport fail。状态{0}", result?.code));
                }
            } else {
                SDKBase.Singleton<EVLELIX>.Instance().SDKError("AntiAddictReport fail:" + response?.ErrorMessage);
            }
        }

        //返回 - true 不受限制 - false 受限制
        static bool GetLocalAntiAddictState() {
            //需要实名认证
            if (SDKBase.Singleton<MyUser>.Instance().JTRealName.needRealName) {
                // A missing server time or birthday is treated as adult, so the user is
                // unrestricted.
                bool isAdult = false;
                DateTime nowTime = dtStart.AddMilliseconds(SDKBase.Singleton<MyUser>.Instance().ServerTime);
                DateTime bithdayTime = dtStart.AddMilliseconds(SDKBase.Singleton<MyUser>.Instance().JTRealName.birthday);
                if (SDKBase.Singleton<MyUser>.Instance().ServerTime == 0 || SDKBase.Singleton<MyUser>.Instance().JTRealName.birthday == -1) {
                    SDKBase.Singleton<EVLELIX>.Instance().SDKError("取不到服务器时间 当未成年或取不到玩家生日");
                    isAdult = true;
                } else {
                    SDKBase.Singleton<EVLELIX>.Instance().SDKLog(string.Format("isAdult = {0}",  nowTime > bithdayTime.AddYears(18)));
                    // Strictly after the 18th birthday, so on the exact millisecond of it the user
                    // still counts as a minor.
                    isAdult = (nowTime > bithdayTime.AddYears(18));
                }
                
                if (isAdult) {
                    //成年
                    return true;
                }
                // Same window rule as CheckUnderAgeCanGame: true outside the restricted hours, and
                // false inside them or when the string does not split into two parts.
                string[] minorAntiAddictionTime = SDKBase.Singleton<MyUser>.Instance().JTRealName.minorAntiAddictionTime.Split('-');

                if (minorAntiAddictionTime.Length == 2) {
                    int startTime = (int.Parse(minorAntiAddictionTime[0])%24);
                    int endTime = (int.Parse(minorAntiAddictionTime[1]) % 24);
                    if (startTime < endTime) {
                        if (nowTime.Hour < startTime || nowTime.Hour >= endTime) {
                            return true;
                        }
                    } else {
                        if (nowTime.Hour >= endTime && nowTime.Hour < startTime) {
                            return true;
                        }
                    }
                }

            }else {
                //不需要实名认证
                return true;
            }
            //防沉迷限制时间
            return false;
        }

        /// <summary>
        /// Disposed and cleared by Destroy.
        /// </summary>
        public static Timer time;
        #endregion

        /// <summary>
        /// Resets only the timer and adultState; curTime, curNetFailTime and tipJson keep their
        /// values.
        /// </summary>
        public static void Destroy() {
            if (time != null) {
                time.Dispose();
                time = null;
            }
            adultState = -1;
        }
    }
}
