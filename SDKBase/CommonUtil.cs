/*
 * Static helpers shared across the SDK: machine identifiers read through WMI and the registry,
 * time conversions, request-string building from JSON, and senders that serialize an
 * SDKMsgConfig.MessageInfo to JSON and pass it to EVLELIX.Instance().SendMessageToGame. Most
 * identifier getters cache their first non-empty result in a static field for the rest of the
 * process, and store a fallback text after a failure so the query is not retried. Server-time
 * formatting depends on MyUser.Instance().ServerTime being set, and IsCooling keeps a lock-guarded
 * map of per-key timestamps.
 */
using GameLibLitJson;
using Microsoft.Win32;
using RestSharp;
using SDKBase;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;


namespace SDKBase
{
    public static class CommonUtil
    {
        /// <summary>
        /// Sub-package id kept for the process; it is written and read only through SetSubPackageId
        /// and GetSubPackageId.
        /// </summary>
        static string m_subPackageId = "";
        private static string sessionID = ""; // 会话密钥。每次启动游戏就重新生成
        private static string clientMac = "";//MAC地址
        private static string displayName = "";//显示设备名字
        private static string physicalMemory = "";//内存大小，用瞎话框查看的才对.单位是byte
        private static string cpuName = "";//cpu名字
        private static string baseBoardID = "";//主板ID。
        private static string osVersion = "";//操作系统版本
        private static string machineGuid = "";//操作系统ID
        private static string productID = "";//产品ID
        private static string diskDrives = "";//硬盘型号
        private static string cpuID = "";//cpu序列号
        /// <summary>
        /// Public IP cache filled by GetIP; it stays empty after a failed lookup, so the next call
        /// retries.
        /// </summary>
        private static string ip = "";

        // 将请求参数转换成string类型
        public static string GetStringByDict(Dictionary<string, object> dict)
        {
            if (dict == null) return "";
            string str = "";
            foreach (var item in dict)
            {
                str += item.Key + "=" + item.Value.ToString();
            }
            return str;
        }
        //获取会话密钥
        public static string GetSession()
        {
            // Generated on the first call, so every later call in the same process returns the
            // same GUID string.
            if (string.IsNullOrEmpty(sessionID))
            {
                sessionID = Guid.NewGuid().ToString();
            }
            return sessionID;
        }

        public static string GetUUID()
        {
            return EVLELIX.Instance().GetClientID();
        }

        /// <summary>
        /// 获取当前计算机的MAC地址 
        /// </summary>
        /// <returns></returns>
        public static string GetClientMAC()
        {
            // Cached after the first lookup, but an empty result (no IP-enabled adapter found)
            // does not count as cached and is queried again next time.
            if (!string.IsNullOrEmpty(clientMac)) return clientMac;
            try
            {
                string strMac = string.Empty;
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    // Each IP-enabled adapter overwrites strMac, so the last one enumerated wins;
                    // spaces are removed from the MAC text.
                    if ((bool)mo["IPEnabled"] == true)
                    {
                        string strmac = mo["MacAddress"].ToString().Replace(" ", "");
                        strMac = strmac;

                        mo.Dispose();
                    }
                }

                clientMac = strMac;
                return strMac;
            }
            catch
            {
                // Any WMI failure caches a fixed fallback string, so later calls never retry the
                // query.
                clientMac = "tbaker";
                return "tbaker";
            }
        }

        /// <summary>
        /// 获取显示设备名称
        /// </summary>
        /// <returns></returns>
        public static string GetDisplayDeviceName()
        {
            if (!string.IsNullOrEmpty(displayName)) return displayName;
            try
            {
                ManagementClass mc = new ManagementClass("Win32_DisplayConfiguration");
                ManagementObjectCollection moc2 = mc.GetInstances();
                foreach (ManagementBaseObject managementBaseObject in moc2)
                {
                    foreach (PropertyData data in managementBaseObject.Properties)
                    {

                        // Takes the first property whose name contains DeviceName, from the first
                        // instance that has one; if nothing matches, control falls through to
                        // caching "unknown".
                        if (data.Name.Contains("DeviceName"))
                        {
                            displayName = data.Value.ToString().Replace(" ", "");
                            return data.Value.ToString().Replace(" ", "");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                EVLELIX.Instance().SDKLog("GetDisplayDeviceName fail:" + e.Message, false);
            }

            displayName = "unknown";
            return "unknown";
        }

        public static string GetPhysicalMemory()
        {
            if (!string.IsNullOrEmpty(physicalMemory)) return physicalMemory;
            try
            {
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection moc2 = mc.GetInstances();
                foreach (ManagementBaseObject managementBaseObject in moc2)
                {
                    foreach (PropertyData data in managementBaseObject.Properties)
                    {

                        // TotalPhysicalMemory is a byte count returned as its decimal text, e.g.
                        // 17179869184 for 16 GiB; errors are swallowed silently and cached as
                        // "unknown".
                        if (data.Name.Contains("TotalPhysicalMemory"))
                        {
                            physicalMemory = data.Value.ToString().Replace(" ", "");
                            return data.Value.ToString().Replace(" ", "");
                        }
                    }
                }

            }
            catch
            {
            }


            physicalMemory = "unknown";
            return "unknown";
        }

        public static string GetCPUName()
        {
            if (!string.IsNullOrEmpty(cpuName)) return cpuName;
            try
            {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc2 = mc.GetInstances();
                foreach (ManagementBaseObject managementBaseObject in moc2)
                {
                    // Only the first processor is read, with spaces stripped, so a name like "X Y
                    // Z" becomes "XYZ".
                    cpuName = managementBaseObject["Name"].ToString().Replace(" ", "");
                    return managementBaseObject["Name"].ToString().Replace(" ", "");
                }

            }
            catch
            {
            }

            cpuName = "unknown";
            return "unknown";
        }

        public static string GetBaseBoardID()
        {
            if (!string.IsNullOrEmpty(baseBoardID)) return baseBoardID;
            try
            {
                ManagementClass mbsObj = new ManagementClass("Win32_BaseBoard");
                ManagementObjectCollection moc = mbsObj.GetInstances();
                string str = "";
                foreach (ManagementObject mo in moc)
                {
                    // Reads only the first board's serial. With no instances the result is empty,
                    // which the cache check at the top treats as unset, so the next call queries
                    // again.
                    str = mo.Properties["SerialNumber"].Value.ToString().Replace(" ", "");
                    break;
                }

                baseBoardID = str;
                return str;
            }
            catch (Exception e)
            {
                EVLELIX.Instance().SDKLog("GetBaseBoardID fail:" + e.Message, false);
            }

            baseBoardID = "unknown";
            return "unknown";
        }

        /// <summary>
        /// Generic WMI read that returns the attribute of the last instance enumerated, or null
        /// when the class has no instances.
        /// </summary>
        private static string GetDeviceInfo(string _strClass, string _strAttribute)
        {
            string strTemp = null;

            try
            {
                ManagementClass mc = new ManagementClass(_strClass);
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    strTemp = mo[_strAttribute].ToString().Replace(" ", "");
                }
                return strTemp;
            }
            catch (Exception e)
            {
                EVLELIX.Instance().SDKLog("GetDeviceInfo fail:" + e.Message, false);

            }

            return "known";
        }

        /// <summary>
        /// 获取操作系统版本
        /// </summary>
        /// <returns></returns>
        public static string GetOSVersion()
        {
            if (!string.IsNullOrEmpty(osVersion)) return osVersion;
            // GetRegitryKey falls back to its default text rather than null, so Replace cannot hit
            // null; the result is cached unless the stored value is empty.
            osVersion = GetRegitryKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName").Replace(" ", "");
            return osVersion;
        }

        /// <summary>
        ///   获取操作系统ID
        /// </summary>
        /// <returns></returns>
        public static string GetMachineGUID()
        {
            if (!string.IsNullOrEmpty(machineGuid)) return machineGuid;
            machineGuid = GetRegitryKey(@"SOFTWARE\Microsoft\Cryptography", "MachineGuid").Replace(" ", "");
            return machineGuid;

        }

        /// <summary>
        /// 获取产品ID
        /// </summary>
        /// <returns></returns>
        public static string GetWindowProductID()
        {
            if (!string.IsNullOrEmpty(productID)) return productID;
            productID = GetRegitryKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductId").Replace(" ", "");
            return productID;

        }

        /// <summary>
        /// 获取硬盘的型号
        /// </summary>
        /// <returns></returns>
        public static string GetDiskDrives()
        {
            if (!string.IsNullOrEmpty(diskDrives))
            {
                return diskDrives;
            }
            try
            {

                // Collects the Model of every disk, joins them with ';' and then strips spaces,
                // e.g. models "A 1" and "B" give "A1;B".
                ManagementClass mbsObj = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection moc = mbsObj.GetInstances();
                List<string> _modelList = new List<string>();
                foreach (ManagementObject mo in moc)
                {
                    string _id = (string)mo.Properties["Model"].Value;
                    _modelList.Add(_id);
                }
                diskDrives = String.Join(";", _modelList.ToArray()).Replace(" ", "");
                return String.Join(";", _modelList.ToArray()).Replace(" ", "");
            }
            catch (Exception e)
            {
                EVLELIX.Instance().SDKLog("GetDiskDrives fail : " + e.Message, false);

            }


            diskDrives = "unknown";
            return "unknown";
        }

        /// <summary>
        /// 获取机器硬盘盘符
        /// </summary>
        /// <returns></returns>
        public static string[] GetHardDiskDrives()
        {
            // Not cached: each call lists the roots of drives that are both fixed and ready. An
            // empty array is possible; only an exception yields the single "unknown" entry.
            try
            {
                ManagementClass mbsObj = new ManagementClass("Win32_DiskDrive");
                List<string> driveLetterList = new List<string>();
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    if (!drive.IsReady) continue;
                    if (drive.DriveType != DriveType.Fixed) continue;
                    driveLetterList.Add(drive.Name.Replace(" ", ""));
                }

                return driveLetterList.ToArray();
            }
            catch (Exception e)
            {
                EVLELIX.Instance().SDKLog("GetHardDiskDrives fail:" + e.Message, false);
            }

            return new string[] { "unknown" };
        }

        /// <summary>
        /// 获取cpu序列号
        /// </summary>
        /// <returns></returns>
        public static string Get_CPUID()
        {
            if (!string.IsNullOrEmpty(cpuID)) return cpuID;
            try
            {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();
                string strCpuID = null;
                foreach (ManagementObject mo in moc)
                {

                    // Only the first processor's ProcessorId is used. With no processors, strCpuID
                    // stays null and is stored, which makes the next call query again.
                    strCpuID = mo.Properties["ProcessorId"].Value.ToString().Replace(" ", "");
                    mo.Dispose();
                    break;

                }

                cpuID = strCpuID;
                return strCpuID;
            }
            catch
            {
            }

            cpuID = "unkonwn";
            return "unkonwn";
        }

        /// <summary>
        /// Reads the value from both the 64-bit and the 32-bit registry views, so a 32-bit process
        /// still sees the native 64-bit key instead of the redirected one; the 64-bit value is
        /// preferred when both exist.
        /// </summary>
        private static string GetRegitryKey(string path, string key, string defaultValue = "Unknow", bool isCurUser = false)
        {
            try
            {
                RegistryKey hklm = null;
                RegistryKey hklm32 = null;
                if (isCurUser)
                {
                    hklm = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                    hklm32 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                }
                else
                {
                    hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                var _regLms = hklm.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);
                var _regLms32 = hklm32.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);

                object _subkey64 = null;
                if (_regLms != null)
                {
                    // "default" is a sentinel for a missing value, so a stored value that is
                    // literally "default" is treated as missing too.
                    _subkey64 = _regLms.GetValue(key, "default");
                    _regLms.Close();
                    _regLms.Dispose();
                }

                object _subkey32 = null;
                if (_regLms32 != null)
                {
                    _subkey32 = _regLms32.GetValue(key, "default");
                    _regLms32.Close();
                    _regLms32.Dispose();
                }

                if (hklm != null)
                {
                    hklm.Close();
                    hklm.Dispose();
                }

                if (hklm32 != null)
                {
                    hklm32.Close();
                    hklm32.Dispose();
                }

                _regLms = null;
                _regLms32 = null;
                hklm = null;
                hklm32 = null;


                if (_subkey64 != null && _subkey64.ToString() != "default") return _subkey64.ToString();
                if (_subkey32 != null && _subkey32.ToString() != "default") return _subkey32.ToString();
            }
            catch
            {
                return defaultValue;
            }
            // Reached when the value is missing in both views; any exception also returns
            // defaultValue.
            return defaultValue;
        }

        /// <summary>
        /// Shows an error in the game: the ErrorMsg is serialized to JSON into MessageInfo.str and
        /// the whole MessageInfo is serialized again, so the game receives JSON whose str field
        /// holds JSON text.
        /// </summary>
        public static void SendError(string errorStr, int code = 1, SDKMsgConfig.E_ErrorType errorType = SDKMsgConfig.E_ErrorType.SessionError, bool isClose = false, int countDownTime = 10, bool isTrace = false)
        {
            if (isTrace)
            {
                EVLELIX.Instance().SDKError(errorStr, true);
            }
            SDKMsgConfig.MessageInfo msg = new SDKMsgConfig.MessageInfo();
            msg.type = SDKMsgConfig.E_MessageType.ShowErrorMsg;
            SDKMsgConfig.ErrorMsg errorMsg = new SDKMsgConfig.ErrorMsg();
            errorMsg.errorType = errorType;
            errorMsg.errorCode = code;
            errorMsg.errorMsg = errorStr;
            errorMsg.needCloseApp = isClose;
            // The countdown is sent only when the app is to close; otherwise it is -1, so isClose
            // false with countDownTime 10 still sends -1.
            errorMsg.countDownTime = isClose ? countDownTime : -1;
            msg.str = JsonMapper.ToJson(errorMsg);
            EVLELIX.Instance().SendMessageToGame(JsonMapper.ToJson(msg));

        }

        public static void SendPayFail(string failResult)
        {
            SDKMsgConfig.MessageInfo msg = new SDKMsgConfig.MessageInfo();
            msg.type = SDKMsgConfig.E_MessageType.PayFail;
            // The failure text is passed through unchanged, while SendPaySuccess below sends the
            // type alone without setting str.
            msg.str = failResult;
            EVLELIX.Instance().SendMessageToGame(JsonMapper.ToJson(msg));
        }

        public static void SendPaySuccess()
        {
            SDKMsgConfig.MessageInfo msg = new SDKMsgConfig.MessageInfo();
            msg.type = SDKMsgConfig.E_MessageType.PaySuccess;
            EVLELIX.Instance().SendMessageToGame(JsonMapper.ToJson(msg));
        }

        public static void SendCommonMsgToGame(SDKMsgConfig.E_MessageType type, string msg)
        {
            SDKMsgConfig.MessageInfo message = new SDKMsgConfig.MessageInfo();
            message.type = type;
            message.str = msg;
            EVLELIX.Instance().SendMessageToGame(JsonMapper.ToJson(message));
        }

        //获取上报封包的时间
        public static string GetReportTime()
        {
            // A ServerTime of 0 means no server time is known yet, so the local clock is used;
            // otherwise the result matches GetServerTime with its default format.
            if (MyUser.Instance().ServerTime != 0)
            {
                return GetDateTimeMilliseconds(MyUser.Instance().ServerTime).ToString("yyyy-MM-dd HH:mm:ss");
            }

          
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        //正式获取服务器时间
        public static string GetServerTime(string strForm = "yyyy-MM-dd HH:mm:ss")
        {
            if (MyUser.Instance().ServerTime != 0)
            {
                return GetDateTimeMilliseconds(MyUser.Instance().ServerTime).ToString(strForm);
            }

           
            return DateTime.Now.ToString(strForm);
        }

        /// <summary>
        /// 毫秒时间戳转换为时间
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime GetDateTimeMilliseconds(long timestamp)
        {
            // One millisecond is 10000 ticks. Adding them to a 1970-01-01 08:00 base gives UTC+8
            // wall time: 0 gives 1970-01-01 08:00:00 and 3600000 gives 09:00:00. The result's Kind
            // is Unspecified.
            long tmpNum = timestamp * 10000;
            DateTime dt_1970 = new DateTime(1970, 1, 1, 8, 0, 0);
            long ticks1970 = dt_1970.Ticks;//1970年1月1日刻度
            long time = ticks1970 + tmpNum;//日志日期刻度
            return new DateTime(time);
        }

        public class IPData
        {
            public string ip = "";
        }

        /// <summary>
        /// 获取本机外网IP
        /// </summary>
        /// <returns></returns>
        public static async Task<string> GetIP()
        {
            if(!string.IsNullOrEmpty(ip))
            {
                return ip;
            }

            // Asks a public IP-echo service for JSON with an ip field; the cache is written only
            // after a reply has been parsed.
            IRestResponse rsp = await HttpUtil.GetAsync("https://api.ipify.org?format=json");
            if (rsp == null || rsp.ErrorMessage != null)
            {
                // A failure returns a fixed fallback and leaves ip empty, so the next call tries
                // again.
                return "0.0.0.0";
            }

            IPData data = JsonMapper.ToObject<IPData>(rsp.Content);
            if (data==null)
            {
                return "0.0.0.0";
            }
            ip = data.ip;
            return data.ip;
        }

        public static string GetValueInJson(JsonData jsonData, string key, string defaultStr = "")
        {
            if(jsonData == null)
            {
                EVLELIX.Instance().SDKLog("jsonData = null", false);
                return defaultStr;
            }

            // A missing key is logged together with the full JSON and yields defaultStr.
            if(!jsonData.ContainsKey(key))
            {
                EVLELIX.Instance().SDKLog("jsonData has not key :" + key + "\n" + jsonData.ToJson(), false);
                return defaultStr;
            }
            // Object values come back as JSON text and everything else via ToString, so nested
            // objects can be parsed again by the caller.
            if (jsonData[key].IsObject)
            {
                return jsonData[key].ToJson();
            }
            return jsonData[key].ToString();
        }

        public static float GetCpuCounter()
        {
            try
            {
                string processName = Process.GetCurrentProcess().ProcessName;
                using (PerformanceCounter performanceCounter = new PerformanceCounter("Process", "% Processor Time", processName))
                {
                    // 速率计数器新建后第一次取值总是 0，隔一秒再取
                    performanceCounter.NextValue();
                    // Blocks the calling thread for one second. The value is a percentage of one
                    // core, so it can exceed 100 on multi-core machines; -1 signals failure.
                    System.Threading.Thread.Sleep(1000);
                    return performanceCounter.NextValue();
                }
            }
            catch (Exception e)
            {
                EVLELIX.Instance().SDKLog(e.Message, false);
            }

            return -1;
        }

        public static float GetRamCounter()
        {
            try
            {
                string processName = Process.GetCurrentProcess().ProcessName;
                using (PerformanceCounter performanceCounter = new PerformanceCounter("Process", "Working Set", processName))
                {
                    // Working Set is a raw value in bytes, so a single NextValue suffices, unlike
                    // the CPU rate counter above.
                    return performanceCounter.NextValue();
                }
            }
            catch (Exception e)
            {
                EVLELIX.Instance().SDKLog(e.Message, false);
            }

            return -1;
        }

        public static string GetTimeStamp()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Convert.ToInt64 rounds to the nearest value rather than truncating, so 1.6 elapsed
            // seconds gives 2.
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }
        public static long GetTimeMillSeconds()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalMilliseconds);
        }


        /// <summary>
        /// SDK用来做请求的时候统一转换把键值对使用等号连接，不同键值对之间使用&amp;连接并且按键值字段进行了升序排序
        /// </summary>
        /// <param name="dictionary">需要转换的Json</param>
        /// <returns></returns>
        public static string GetStrByJson(JsonData dictionary, bool isUrlDec=false)
        {
            if (dictionary == null) return "";
            string str = "";
            // Keys are sorted with the default string comparer, which is culture-sensitive rather
            // than ordinal; {b:2, a:1} gives "a=1&b=2".
            List<string> keys = dictionary.Keys.OrderBy(o => o).ToList<string>();
            for (int i = 0; i < keys.Count; i++)
            {
                if (dictionary.ContainsKey(keys[i]))
                {
                    if (isUrlDec)
                    {
                        // With isUrlDec, each value is URL-decoded as UTF-8 first, e.g. a%20b
                        // becomes "a b".
                        str = str + keys[i] + "=" + HttpUtility.UrlDecode(dictionary[keys[i]].ToString(), Encoding.UTF8) + "&";
                    }
                    else
                    {
                        str += string.Format("{0}={1}&", keys[i], dictionary[keys[i]]);
                    }
                }
            }
            if (!string.IsNullOrEmpty(str) && str.Length > 0)
            {

                // Drops the trailing '&'; an object with no keys gives an empty string.
                return str.Substring(0, str.Length - 1);
            }
            return "";
        }

        public static Dictionary<string,string> GetDicByJson(JsonData json)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            if(json == null)
            {
                return dic;
            }
            foreach (var item in json.Keys)
            {
                // Nested objects are stored as their JSON text and other values via ToString; a
                // null json gives an empty dictionary.
                if (json[item].IsObject)
                {
                    dic.Add(item, json[item].ToJson());
                }
                else
                {
                    dic.Add(item, json[item].ToString());
                }
            }
            return dic;
        }


        public static string GetSubPackageId()
        {
            return m_subPackageId;
        }

        public static void SetSubPackageId(string subPackageId)
        {
            m_subPackageId = subPackageId;
        }

        private static readonly object lockObject = new object();
        private static Dictionary<string, long> coolDic = new Dictionary<string, long>();

        public static bool IsCooling(string key, double coolTime = 1)
        {
            lock (lockObject)
            {
                if (coolDic.ContainsKey(key))
                {
                    // True when the key's last stamp is newer than coolTime seconds ago. The stamp
                    // moves only when the key is not cooling, so repeated calls do not extend the
                    // cooldown: with coolTime 1, calls at 0s, 0.5s and 1.2s return false, true and
                    // false, and the last one restamps.
                    var s = DateTime.Now.AddSeconds(-coolTime).Ticks < coolDic[key];
                    if (!s)
                        coolDic[key] = DateTime.Now.Ticks;
                    return s;

                }

                // A key's first call never counts as cooling; it only records the time.
                coolDic[key] = DateTime.Now.Ticks;
                return false;
            }
        }


        public static string ImgToBase64String(string path)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // Reads the whole file into a buffer sized to its length and returns its
                    // Base64 text; on any failure it reports through SDKError and returns an empty
                    // string.
                    byte[] imageBytes = new byte[fs.Length];
                    fs.Read(imageBytes, 0, (int)fs.Length);
                    return Convert.ToBase64String(imageBytes);
                }
            }
            catch (Exception e)
            {
                EVLELIX.Instance().SDKError("ImgToBase64String fail:" + e.Message, true);

            }

            return "";

        }

        /// <summary>
        /// 字符串转Unicode
        /// </summary>
        /// <param name="source">源字符串</param>
        /// <returns>Unicode编码后的字符串</returns>
        public static string String2Unicode(string source)
        {
            var bytes = Encoding.Unicode.GetBytes(source);
            var stringBuilder = new StringBuilder();
            for (var i = 0; i < bytes.Length; i += 2)
            {
                stringBuilder.AppendFormat("\\u{0}{1}", bytes[i + 1].ToString("x").PadLeft(2, '0'), bytes[i].ToString("x").PadLeft(2, '0'));
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Unicode转字符串
        /// </summary>
        /// <param name="source">经过Unicode编码的字符串</param>
        /// <returns>正常字符串</returns>
        public static string Unicode2String(string source)
        {
            return new Regex(@"\\u([0-9A-F]{4})", RegexOptions.IgnoreCase | RegexOptions.Compiled).Replace(source, x => string.Empty + Convert.ToChar(Convert.ToUInt16(x.Result("$1"), 16)));
        }
    }
}
