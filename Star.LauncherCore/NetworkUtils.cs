/*
 * Measures connectivity for one host: CheckNetwork sends a single ping, then reports traffic
 * counters from the first active physical Ethernet or Wi-Fi adapter that has moved data. Adapters
 * count as physical when IsPhysicalNetworkInterface matches a known vendor name in their
 * description.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Star.LauncherCore {
    /// <summary>
    /// Plain result holder; fields keep their defaults (false, null, 0) for any step that does not
    /// succeed.
    /// </summary>
    public class NetworkInfo {
        public bool enabled;
        public string name;
        public long bytesReceived;
        public long bytesSend;
        public long roundtripTime;
    }

    public static class NetworkUtils {

        public static bool IsPhysicalNetworkInterface(NetworkInterface ni)
        {
            // Matching is a lowercase substring test on the description, so adapters from any
            // other vendor are treated as non-physical.
            string description = ni.Description.ToLower();

            return (description.Contains("realtek") || description.Contains("intel") || description.Contains("broadcom") || description.Contains("qualcomm"));
        }

        public static NetworkInfo CheckNetwork(string host)
        {
            NetworkInfo info = new NetworkInfo();
            using (Ping pingSender = new Ping())
            {
                try
                {
                    // A ping that completes with a non-Success status leaves enabled false and
                    // roundtripTime 0 without logging.
                    PingReply reply = pingSender.Send(host);
                    if (reply.Status == IPStatus.Success)
                    {
                        info.enabled = true;
                        info.roundtripTime = reply.RoundtripTime;
                    }
                }
                catch(Exception e)
                {
                    info.enabled = false;
                    Logger.Error("PING失败：" + e.Message);
                }
                
            }

            NetworkInterface[] netWorkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface ni in netWorkInterfaces)
            {
                // Filters run from cheapest to costliest: adapter type, then up state, then vendor
                // match, and only then statistics.
                if ((ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet || ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                {
                    if (ni.OperationalStatus == OperationalStatus.Up)
                    {
                        if (IsPhysicalNetworkInterface(ni))
                        {
                            IPv4InterfaceStatistics ipv4InterfaceStatis = ni.GetIPv4Statistics();

                            // The counters are cumulative IPv4 totals, and the first adapter with
                            // any traffic wins. If none qualifies, name stays null and both counts
                            // stay 0.
                            if (ipv4InterfaceStatis.BytesReceived > 0 || ipv4InterfaceStatis.BytesSent > 0)
                            {
                                info.bytesReceived = ipv4InterfaceStatis.BytesReceived;
                                info.bytesSend = ipv4InterfaceStatis.BytesSent;
                                info.name = ni.Name;
                                break;
                            }
                        }
                    }
                }
            }
            return info;
            
        }
    }
}
