/*
 * Collects machine identity and hardware details through WMI and the registry, and manages the
 * launcher's own registry entries: the auto-run value, the uninstall entry's version and command,
 * and a per-product launcher uid. Single-value reads go through GetRegitryKey, which checks both
 * the 64-bit and 32-bit registry views. Writes go straight to HKEY_LOCAL_MACHINE and turn
 * exceptions into a false result. The hardware lookups catch their own errors and return a
 * fallback string instead of throwing. Two lazily created GUIDs, the unsaved launcher uid and the
 * session id, are kept in static fields for the life of the process.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Security.Principal;

namespace Star.LauncherCore {
    public static class AppUtils {

        /// <summary>
        /// Names the 32-bit Run key explicitly, so both auto-run methods target the same key
        /// whatever view Registry.LocalMachine opens for this process.
        /// </summary>
        private const string AUTO_RUN_REGISTRY_KEY = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Run";
        /// <summary>
        /// The trailing backslash lets a product code be appended directly as a subkey name.
        /// </summary>
        private const string LAUNCHER_UID_KEY = "SOFTWARE\\Launcher\\";
        /// <summary>
        /// Uses the configured appKey as the value name and the running executable's full path as
        /// the command to start.
        /// </summary>
        public static bool SetAutoRun() {
            return SetAutoRun(ApplicationConfig.config.appKey, Process.GetCurrentProcess().MainModule.FileName);
        }

        /// <summary>
        /// Removes the value named by appKey that SetAutoRun writes.
        /// </summary>
        public static bool CancleAutoRun() {
            return CancleAutoRun(ApplicationConfig.config.appKey, Process.GetCurrentProcess().MainModule.FileName);
        }

        /// <summary>
        /// A null MacAddress makes ToString throw, which lands in the catch and yields "nomacaddr".
        /// </summary>
        public static string GetClientMAC() {
            try {
                string MAC = string.Empty;
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach(ManagementObject mo in moc) {
                    if((bool)mo["IPEnabled"])
                    //如果网卡的TCP/IP协议处于启用状态            
                    {
                        // Each enabled adapter overwrites MAC, so the result is the last
                        // IP-enabled adapter in WMI's order, or an empty string when none is
                        // enabled.
                        MAC = mo["MacAddress"].ToString().Trim();
                        mo.Dispose();
                    }
                }
                return MAC;
            }
            catch {
                return "nomacaddr";
            }
        }

        /// <summary>
        /// Returns the first property whose name contains "DeviceName" on the first instance that
        /// has one; a null value throws and falls through to "Unknow".
        /// </summary>
        public static string GetDisplayDeviceName() {
            try {
                ManagementClass mc = new ManagementClass("Win32_DisplayConfiguration");
                var moc = mc.GetInstances();
                foreach(ManagementObject mo in moc) {
                    foreach(PropertyData pp in mo.Properties) {
                        if(pp.Name.Contains("DeviceName"))
                            return pp.Value.ToString();
                    }
                }
            }
            catch {
            }
            return "Unknow";
        }

        /// <summary>
        /// Returns the first instance's TotalPhysicalMemory value as text, or "Unknow" when there
        /// are no instances or the read fails.
        /// </summary>
        public static string GetPhysicalMemory() {
            try {
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                var moc = mc.GetInstances();
                foreach(ManagementObject mo in moc) {
                    foreach(PropertyData pp in mo.Properties) {
                        if(pp.Name.Contains("TotalPhysicalMemory"))
                            return pp.Value.ToString();
                    }
                }
            }
            catch {

                return "Unknow";
            }
            return "Unknow";
        }

        /// <summary>
        /// Only the first processor's Name is read; with no instances the loop is skipped and
        /// "Unknow" is returned.
        /// </summary>
        public static string GetCPUName() {
            try {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                var moc = mc.GetInstances();
                foreach(ManagementObject mo in moc) {
                    return mo["Name"].ToString();
                }
            }
            catch {
                return "Unknow";
            }
            return "Unknow";
        }

        /// <summary>
        /// Takes the first board's SerialNumber; with no boards the result is an empty string
        /// rather than "Unknow".
        /// </summary>
        public static string GetBaseBoardID() {
            try {
                ManagementClass mc = new ManagementClass("Win32_BaseBoard");
                var moc = mc.GetInstances();
                string str = "";
                foreach(ManagementObject mo in moc) {
                    str = mo.Properties["SerialNumber"].Value.ToString();
                    break;
                }
                return str;
            }
            catch {
                return "Unknow";
            }
        }

        /// <summary>
        /// Opens the base hive in both the 64-bit and 32-bit views and reads the value from each.
        /// The 64-bit result wins, and the 32-bit one is used only when the first is missing.
        /// "default" serves as the not-found marker, so a stored value that is literally "default"
        /// counts as absent. When both are absent, or anything throws, defaultValue is returned.
        /// </summary>
        static string GetRegitryKey(string path, string key, string defaultValue = "Unknow", bool isCurUser = false)
        {
            try
            {
                RegistryKey HKLM;
                RegistryKey Wow6432N;
                // isCurUser switches the hive from HKEY_LOCAL_MACHINE to HKEY_CURRENT_USER; either
                // way both views are consulted.
                if (isCurUser)
                {
                    HKLM = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                    Wow6432N = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                }
                else
                {
                    HKLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    Wow6432N = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                var reg = HKLM.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);
                var reg2 = Wow6432N.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);

                object r = null;
                // A missing subkey leaves r null, which the checks below treat the same as a
                // missing value.
                if (reg != null)
                {
                    r = reg.GetValue(key, "default");
                    reg.Close();
                    reg.Dispose();
                }

                object r2 = null;
                if (reg2 != null)
                {
                    r2 = reg2.GetValue(key, "default");
                    reg2.Close();
                    reg2.Dispose();
                }

                if (HKLM != null)
                {
                    HKLM.Close();
                    HKLM.Dispose();
                }

                if (Wow6432N != null)
                {
                    Wow6432N.Close();
                    Wow6432N.Dispose();
                }

                reg = null;
                reg2 = null;
                HKLM = null;
                Wow6432N = null;

                // Example: ProductId present only in the 32-bit view gives r = "default" and r2 =
                // the real id, so r2 is returned.
                if (r != null && r.ToString() != "default")
                {
                    return r.ToString();
                }
                else if (r2 != null && r2.ToString() != "default")
                {
                    return r2.ToString();
                }
                
            }
            catch
            {
                return defaultValue;
            }
            return defaultValue;
        }

        public static string GetWindowProductID() {
            return GetRegitryKey(
                "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion",
                "ProductId",
                "Unknow");
        }

        /// <summary>
        /// Joins every drive's Model with ';', for example two drives give "ModelA;ModelB". On
        /// failure the exception is logged and "Unknow" is returned.
        /// </summary>
        public static string GetDiskDrives()
        {
            try
            {
                ManagementClass mc = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection moc = mc.GetInstances();
                var arrayList = new List<string>();

                foreach (ManagementObject wmiObject in moc)
                {
                    var model = (string)wmiObject.Properties["Model"].Value;
                    arrayList.Add(model);
                }

                return string.Join(";", arrayList.ToArray());
            }
            catch(Exception e) {

                Logger.Exception(e,"");
            }
            return "Unknow";
        }

        /// <summary>
        /// Returns root names such as "C:\\" for fixed drives that report IsReady, skipping
        /// removable, network and not-ready drives. Returns an empty array on any exception.
        /// </summary>
        public static string[] GetHardDiskDrives()
        {
            try
            {
                ManagementClass mc = new ManagementClass("Win32_DiskDrive");
                var arrayList = new List<string>();
                DriveInfo[] dis = DriveInfo.GetDrives();
                foreach(var di in dis)
                {
                    if(di.IsReady)
                    {
                        if(di.DriveType == DriveType.Fixed)
                        {
                            arrayList.Add(di.Name);
                        }
                    }
                }
                return arrayList.ToArray();
            }
            catch
            {
                return new string[0];
            }
        }

       

        /// <summary>
        /// Reads ProcessorId of the first processor only. Returns null when WMI yields no processor
        /// and an empty string on failure, unlike the "Unknow" fallback used elsewhere.
        /// </summary>
        public static string Get_CPUID() {
            try {

                ManagementClass mc = new ManagementClass("Win32_Processor");
                var moc = mc.GetInstances();
                string strCpuID = null;
                //取CPU编号
                foreach(ManagementObject mo in moc) {
                    strCpuID = mo.Properties["ProcessorId"].Value.ToString();
                    mo.Dispose();
                    break;
                }
                return strCpuID;
            }
            catch {
                return "";
            }
        }

        public static string GetOSVersion() {
            return GetRegitryKey(
                "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion",
                "ProductName",
                "Unknow");
        }

        public static string GetMachineGUID() {
            return GetRegitryKey(
                "SOFTWARE\\Microsoft\\Cryptography",
                "MachineGuid",
                "Unknow");
        }

        /// <summary>
        /// Reports whether the current process token is in the built-in Administrators role; any
        /// exception yields false.
        /// </summary>
        public static bool IsAdmin() {
            try {
                WindowsIdentity current = WindowsIdentity.GetCurrent();
                WindowsPrincipal windowsPrincipal = new WindowsPrincipal(current);

                return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch {
            }
            return false;
        }

        /// <summary>
        /// Unlike the launcher uid, exeName is read from HKEY_CURRENT_USER under the product's
        /// subkey.
        /// </summary>
        public static string GetExeName() {
            string productId = ApplicationConfig.config.productCode;
            return GetRegitryKey(LAUNCHER_UID_KEY + productId, "exeName", "Unknow", true);
        }

        private static string m_launcherUid = "";
        /// <summary>
        /// Returns the uid stored under HKEY_LOCAL_MACHINE for this product. If none exists, a GUID
        /// generated once per process is used instead.
        /// </summary>
        public static string GetLauncherUid() {
            string productId = ApplicationConfig.config.productCode;
            string regKey = LAUNCHER_UID_KEY + productId;
            //不能使用  RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64); 
            //否则会出现混乱
            string launcherUid = GetRegitryKey(regKey, "launcherUid");

            // "Unknow" is GetRegitryKey's default, so this branch runs when the value is missing
            // or unreadable.
            if (launcherUid == "Unknow")
            {
                // 没有管理员权限时写不进注册表，本次运行沿用同一个新生成的 uid，而不是占位的 "Unknow"
                if (string.IsNullOrEmpty(m_launcherUid))
                {
                    m_launcherUid = Guid.NewGuid().ToString();
                }
                launcherUid = m_launcherUid;
                // The write result is ignored; a failed write is handled by the re-read below.
                SetRegisitValue(regKey, "launcherUid", launcherUid);
                // Re-reads with the generated uid as the default, so a stored value is preferred
                // and a failed write still returns the in-memory uid.
                launcherUid = GetRegitryKey(regKey, "launcherUid", launcherUid);
            }

            return launcherUid;
        }

        /// <summary>
        /// Opens the path writable, creating it when absent, and sets a string value. Any
        /// exception, such as lacking write access to the hive, returns false.
        /// </summary>
        static bool SetRegisitValue(string path, string key, string value)
        {
            try
            {
                // Registry.LocalMachine uses the process's default view, unlike the dual-view read
                // in GetRegitryKey.
                RegistryKey rkLocalMachine = Registry.LocalMachine;

                RegistryKey regKey = rkLocalMachine.OpenSubKey(path, true);
                if (regKey == null)
                {
                    regKey = rkLocalMachine.CreateSubKey(path);
                }
                using (regKey)
                {
                    regKey.SetValue(key, value);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        public static bool SetDisplayVersion(string version)
        {
            try
            {
                string productCode = ApplicationConfig.config.productCode.ToUpper();
                // The product code is upper-cased and wrapped in braces to match the GUID-style
                // uninstall subkey name.
                string path = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{" + productCode + "}";
                RegistryKey rkLocalMachine = Registry.LocalMachine;
                RegistryKey rkLocal = rkLocalMachine.OpenSubKey(path, true);
                // A missing uninstall key is skipped silently and still reports true; only an
                // exception returns false.
                if (rkLocal != null)
                {
                    rkLocal.SetValue("DisplayVersion", version);
                    rkLocal.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans uninstall subkeys whose names are wrapped in braces and returns the name of the
        /// last one whose DisplayName starts with productName. An empty productName matches every
        /// such entry. Returns an empty string when nothing matches or neither uninstall key opens.
        /// </summary>
        public static string GetProductCode(string productName)
        {
            //读取卸载节点下所有字键列表，并读取对应键值；
            string strProductCode = string.Empty;
            string path = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            string path32 = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            RegistryKey rkLocalMachine = Registry.LocalMachine;
            RegistryKey rkLocal = rkLocalMachine.OpenSubKey(path);
            // The Wow6432Node path is tried only when the first path cannot be opened, so entries
            // in both locations are never merged.
            if(rkLocal == null)
                rkLocal = rkLocalMachine.OpenSubKey(path32);
            if(rkLocal == null)
                return strProductCode;
            //遍历子节点
            foreach(string child in rkLocal.GetSubKeyNames()) {
                //过滤GUID，否则产品将无法卸载
                if(!child.StartsWith("{") || !child.EndsWith("}")) {
                    continue;
                }

                RegistryKey app = rkLocal.OpenSubKey(child);
                //取得该键下的DisplayName键值，即应用程序显示的名字 
                string Name = app.GetValue("DisplayName") == null ? string.Empty : app.GetValue("DisplayName").ToString(); 
                // Later matches overwrite earlier ones, so the final match in subkey order is
                // returned.
                if (Name.StartsWith(productName))
                    strProductCode = child;
                app.Close();
            }
            rkLocal.Close();
            return strProductCode;
        }

        /// <summary>
        /// The caller supplies the code in its braced form, because it is appended unchanged to
        /// both the key path and the command.
        /// </summary>
        public static bool SetUninstallString(string productCode)
        {
            //修改卸载节点下键值；
            try
            {
                string path = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + productCode;
                RegistryKey rkLocalMachine = Registry.LocalMachine;

                RegistryKey rkLocal = rkLocalMachine.OpenSubKey(path, true);
                if (rkLocal != null)
                {
                    // Example: productCode "{ABC}" stores "MsiExec.exe /X{ABC}".
                    rkLocal.SetValue("UninstallString", "MsiExec.exe /X" + productCode);
                    rkLocal.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores filePath under keyName in the Run key. If the key cannot be opened, the resulting
        /// exception is logged and false is returned.
        /// </summary>
        public static bool SetAutoRun(string keyName, string filePath)
        {
            try
            {
                RegistryKey rkLocal = Registry.LocalMachine.OpenSubKey(AUTO_RUN_REGISTRY_KEY, true);
                rkLocal.SetValue(keyName, filePath);
                rkLocal.Close();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 取消开机启动
        /// </summary>
        /// <returns></returns>
        public static bool CancleAutoRun(string keyName, string filePath)
        {
           
            try
            {
                RegistryKey rkLocal = Registry.LocalMachine.OpenSubKey(AUTO_RUN_REGISTRY_KEY, true);
                // Deletes only an existing value, so a missing key or value still counts as
                // success.
                if(rkLocal != null && rkLocal.GetValue(keyName) != null)
                {
                    rkLocal.DeleteValue(keyName);
                }
                rkLocal?.Close();
               
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Created on the first GetSession call and reused for the rest of the process.
        /// </summary>
        private static string m_Session = "";
        public static string GetSession()
        {
            if (string.IsNullOrEmpty(m_Session))
            {
                m_Session = Guid.NewGuid().ToString();
            }
            return m_Session;
        }

        /// <summary>
        /// Resolves path against the application base directory; an already rooted path comes back
        /// unchanged, as Path.Combine does.
        /// </summary>
        public static string GetFullPath(string path)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }
    }
}
