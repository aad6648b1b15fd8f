/*
 * Finds phones running the mirroring extension on the local network and tells a chosen phone which
 * PC address to stream to. ScanAsync runs a UDP broadcast probe and then a TCP sweep of every
 * local /24 segment on a worker thread, and merges both lists keyed by device key plus IP. When
 * both lists hold the same device, the UDP entry is kept. The TCP sweep first connects to the
 * control port on every candidate host in parallel, then fetches /status from each open host one
 * at a time. PushPcHostTo picks the local address that faces the phone and posts it to /config.
 * Network and parse failures become empty lists, null or false instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ElfControl.Servers.EasyClick
{
    /// <summary>
    /// MirrorPilot 手机端发现服务：同时支持 UDP 14099（旧扩展兼容）与 TCP 56009 HTTP /status（新扩展）。
    /// UDP 被 WiFi 路由器隔离时，TCP 扫描仍然能找到设备。
    /// </summary>
    public static class MirrorDiscovery
    {
        /// <summary>
        /// UDP port the legacy probe goes to; Scan sends to it on both the broadcast and the
        /// loopback address.
        /// </summary>
        public const int DiscoveryPort = 14099;
        /// <summary>
        /// Sent as the whole datagram payload, encoded as UTF-8.
        /// </summary>
        public const string Probe = "MIRRORPILOT_DISCOVER";

        /// <summary>异步扫描：先兼容旧 UDP 广播，再枚举所有本机网段扫描手机端口（兜底）。</summary>
        public static Task<List<MirrorDevice>> ScanAsync(int timeoutMs = 2500)
        {
            // The two scans run one after the other on this worker thread, so the task takes at
            // least timeoutMs for the UDP phase plus however long the TCP sweep needs.
            return Task.Run(() =>
            {
                var devices = Scan(timeoutMs); // 旧协议 UDP (14099)
                var http = ScanByHttp();       // 新协议 TCP /status (56009)
                var dict = new Dictionary<string, MirrorDevice>();
                // Key is the Udid when one is present and the IP otherwise, so a device without a
                // Udid is stored as "ip@ip". UDP results are inserted first, so the check below
                // drops an HTTP result that duplicates one of them.
                foreach (var d in devices) dict[d.Key + "@" + d.Ip] = d;
                foreach (var d in http)
                {
                    if (!dict.ContainsKey(d.Key + "@" + d.Ip)) dict[d.Key + "@" + d.Ip] = d;
                }
                return new List<MirrorDevice>(dict.Values);
            });
        }

        /// <summary>
        /// TCP 端口扫描兜底：UDP 广播被路由器/AP 隔离时仍然可用。
        /// （按本机每个网卡的 /24 网段枚举 1..254，并行 TCP 探测 56009 端口。）
        /// </summary>
        public static List<MirrorDevice> ScanByHttp(int ctrlPort = 56009, int tcpTimeoutMs = 250, int degree = 64)
        {
            var devices = new List<MirrorDevice>();
            var segs = new HashSet<string>();
            foreach (var ip in LocalIPv4Addresses())
            {
                int last = ip.LastIndexOf('.');
                if (last > 0) segs.Add(ip.Substring(0, last + 1));
            }
            // With no usable adapter the sweep returns an empty list without sending anything.
            if (segs.Count == 0) return devices;

            var cands = new List<string>();
            foreach (var p in segs)
            {
                // Each segment adds hosts 1 to 254, so two distinct segments give 508 candidates.
                for (int host = 1; host <= 254; host++) cands.Add(p + host.ToString());
            }

            // TCP 探测
            var openIps = new List<string>();
            var gate = new object();
            // At most degree probes are in flight, each bounded by tcpTimeoutMs; with the
            // defaults, one segment of 254 hosts needs about four waves of 250 ms timeouts when
            // nothing answers.
            Parallel.ForEach(cands, new ParallelOptions { MaxDegreeOfParallelism = degree }, ip =>
            {
                if (IsTcpOpen(ip, ctrlPort, tcpTimeoutMs))
                {
                    // List is not thread-safe, so parallel workers append under one lock.
                    lock (gate) { openIps.Add(ip); }
                }
            });

            // 对每个 TCP 开放的 IP 请求 /status
            foreach (var ip in openIps)
            {
                // Requests run one at a time, each bounded by a 1500 ms timeout inside
                // FetchStatus.
                var d = FetchStatus(ip, ctrlPort);
                if (d != null) devices.Add(d);
            }
            return devices;
        }

        private static bool IsTcpOpen(string ip, int port, int timeoutMs)
        {
            try
            {
                using (var tcp = new TcpClient())
                {
                    // A refused connection surfaces as an exception from Wait and ends in the
                    // catch. A timeout returns false from Wait, and the using block then disposes
                    // the client while the connect is still pending.
                    var task = tcp.ConnectAsync(ip, port);
                    bool ok = task.Wait(timeoutMs);
                    return ok && tcp.Connected;
                }
            }
            catch { return false; }
        }

        private static MirrorDevice FetchStatus(string ip, int port)
        {
            try
            {
                // HttpGetSync returns null on any request failure, which the next check turns into
                // a null device.
                string json = HttpGetSync($"http://{ip}:{port}/status", 1500);
                if (string.IsNullOrEmpty(json)) return null;
                var jo = JObject.Parse(json);
                // A reply counts only when "ok" is present and true. A non-boolean "ok" throws,
                // and the catch turns that into null.
                if (jo["ok"] == null || !jo["ok"].Value<bool>()) return null;
                var dev = jo["device"];
                var vid = jo["video"];
                // Missing fields fall back to the name "iPhone", video port 56008 and mode "jpeg".
                // A missing id leaves Udid null, so Key falls back to the IP.
                return new MirrorDevice
                {
                    Ip = ip,
                    Name = dev != null && dev["name"] != null ? dev["name"].ToString() : "iPhone",
                    Udid = dev != null && dev["id"] != null ? dev["id"].ToString() : null,
                    CtrlPort = port,
                    VideoPort = vid != null && vid["port"] != null ? vid["port"].Value<int>() : 56008,
                    VideoMode = vid != null && vid["mode"] != null ? vid["mode"].ToString() : "jpeg"
                };
            }
            catch { return null; }
        }

        /// <summary>发现的一台投屏中的手机。</summary>
        public sealed class MirrorDevice
        {
            public string Ip { get; set; }
            public string Name { get; set; }
            public string Udid { get; set; }
            public int CtrlPort { get; set; }
            public int VideoPort { get; set; }
            public string VideoMode { get; set; }
            /// <summary>
            /// Identity used for de-duplication in ScanAsync and Scan: the Udid when it is
            /// non-empty, otherwise the IP.
            /// </summary>
            public string Key { get { return string.IsNullOrEmpty(Udid) ? Ip : Udid; } }
            public override string ToString()
            {
                return $"{Name}@{Ip} ctrl={CtrlPort} video={VideoPort}";
            }
        }

        // ================== 主动反向连接：让扩展知道投屏端的 PC IP ==================

        /// <summary>把数据发给手机端 HTTP，让手机知道 PC 的 IP 和端口。</summary>
        public static bool PushPcHostTo(string deviceIp, int ctrlPort = 56009, int timeoutMs = 2000)
        {
            string myIp = MyLanIpFor(deviceIp);
            // No local address faces the device, so nothing is sent.
            if (string.IsNullOrEmpty(myIp)) return false;
            // myIp is always IPv4 text from MyLanIpFor, so it goes into the JSON without escaping.
            // The video port and mode are fixed at 56008 and "jpeg".
            string body = "{\"pcHost\":\"" + myIp + "\",\"videoPort\":56008,\"videoMode\":\"jpeg\"}";
            bool success = HttpPostJsonSync($"http://{deviceIp}:{ctrlPort}/config", body, timeoutMs);
            MirrorStreamServer.Log($"[MirrorDiscovery] 同步中控地址给 {deviceIp} → {myIp} : {(success ? "成功" : "失败")}");
            return success;
        }

        /// <summary>用 HttpWebRequest 发送 UTF-8 JSON（.NET Framework 4.8 兼容 System.Net）。</summary>
        private static bool HttpPostJsonSync(string url, string json, int timeoutMs)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = "application/json";
                // Timeout bounds GetRequestStream and GetResponse; ReadWriteTimeout bounds the
                // write to the request stream.
                req.Timeout = timeoutMs;
                req.ReadWriteTimeout = timeoutMs;
                // Without a proxy the request to the LAN address goes straight to the phone.
                req.Proxy = null;
                byte[] bodyBytes = System.Text.Encoding.UTF8.GetBytes(json);
                // Set before GetRequestStream, and counted in UTF-8 bytes rather than characters.
                req.ContentLength = bodyBytes.Length;
                using (var reqStream = req.GetRequestStream()) reqStream.Write(bodyBytes, 0, bodyBytes.Length);
                using (var resp = (HttpWebResponse)req.GetResponse())
                {
                    // 2xx 视作成功
                    int code = (int)resp.StatusCode;
                    // HttpWebRequest raises WebException for error statuses such as 404 or 500, so
                    // those end in the catch below and are logged there.
                    return code >= 200 && code < 300;
                }
            }
            catch (Exception ex)
            {
                MirrorStreamServer.Log("[MirrorDiscovery] POST 失败 " + url + " : " + ex.Message);
                return false;
            }
        }

        private static List<string> LocalIPv4Addresses()
        {
            var ips = new List<string>();
            try
            {
                foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up) continue;
                    if (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback) continue;
                    string nm = (ni.Name + " " + ni.Description);
                    // Case-insensitive substring test on name plus description; a match on any one
                    // word skips the whole adapter, e.g. one described as "Hyper-V Virtual
                    // Ethernet Adapter".
                    if (nm.IndexOf("VMware", StringComparison.OrdinalIgnoreCase) >= 0
                        || nm.IndexOf("Virtual", StringComparison.OrdinalIgnoreCase) >= 0
                        || nm.IndexOf("SSTAP", StringComparison.OrdinalIgnoreCase) >= 0
                        || nm.IndexOf("OpenVPN", StringComparison.OrdinalIgnoreCase) >= 0
                        || nm.IndexOf("TAP-", StringComparison.OrdinalIgnoreCase) >= 0
                        || nm.IndexOf("Hyper-V", StringComparison.OrdinalIgnoreCase) >= 0
                        || nm.IndexOf("Bluetooth", StringComparison.OrdinalIgnoreCase) >= 0)
                        continue;
                    foreach (var ua in ni.GetIPProperties().UnicastAddresses)
                    {
                        var a = ua.Address;
                        if (a.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) continue;
                        string ip = a.ToString();
                        // Link-local addresses are self-assigned and are not used as a scan
                        // segment or a reply address.
                        if (ip.StartsWith("169.254.")) continue;
                        ips.Add(ip);
                    }
                }
            }
            catch { }
            // If enumeration throws partway, the addresses collected before the failure are still
            // returned.
            return ips;
        }

        /// <summary>向 DiscoveryPort 发送广播/本机探测，收集回复。</summary>
        private static List<MirrorDevice> Scan(int timeoutMs)
        {
            var result = new List<MirrorDevice>();
            // De-duplicates replies by key plus sender IP, e.g. when the same device answers both
            // the broadcast and the loopback probe.
            var seen = new HashSet<string>();
            UdpClient udp = null;
            try
            {
                udp = new UdpClient();
                udp.EnableBroadcast = true;
                // Bounds a Receive that follows a positive Poll, so one stuck read cannot hold the
                // loop past the deadline by much.
                udp.Client.ReceiveTimeout = 300;
                var probe = System.Text.Encoding.UTF8.GetBytes(Probe);
                // The loopback target lets an extension on this same machine reply even where
                // broadcast does not reach it.
                var targets = new[]
                {
                    new IPEndPoint(IPAddress.Broadcast, DiscoveryPort),
                    new IPEndPoint(IPAddress.Loopback, DiscoveryPort)
                };
                foreach (var t in targets)
                {
                    // A failed send to one target is ignored so the other target still gets the
                    // probe.
                    try { udp.Send(probe, probe.Length, t); } catch { }
                }
                // The loop keeps collecting until the deadline instead of stopping at the first
                // reply, so several phones can answer.
                var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
                while (DateTime.Now < deadline)
                {
                    // 用 Poll 轮询，保证一直等到截止时间
                    bool anything = udp.Client.Poll(200_000, SelectMode.SelectRead); // 200ms 等一次 readable
                    // Nothing readable within this 200 ms slice; check the deadline and poll
                    // again.
                    if (!anything) continue;
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data;
                    try { data = udp.Receive(ref remote); }
                    catch (SocketException) { continue; }

                    try
                    {
                        var jo = JObject.Parse(System.Text.Encoding.UTF8.GetString(data));
                        // A reply without "svc" is accepted; only a present and different value
                        // rejects it.
                        if (jo["svc"] != null && jo["svc"].ToString() != "mirrorpilot") continue;
                        var dev = new MirrorDevice
                        {
                            Ip = remote.Address.ToString(),
                            Name = (jo["name"] ?? "iPhone").ToString(),
                            Udid = jo["udid"] == null ? null : jo["udid"].ToString(),
                            CtrlPort = jo["ctrl"] == null ? 56009 : jo["ctrl"].Value<int>(),
                            VideoPort = jo["video"] == null ? 56008 : jo["video"].Value<int>(),
                            VideoMode = jo["videoMode"] == null ? "jpeg" : jo["videoMode"].ToString()
                        };
                        // A reported port of zero or less falls back to the default control port.
                        if (dev.CtrlPort <= 0) dev.CtrlPort = 56009;
                        // HashSet.Add returns false for a key already seen, so repeated replies
                        // are kept once.
                        if (seen.Add(dev.Key + "@" + dev.Ip))
                        {
                            result.Add(dev);
                        }
                    }
                    catch { }
                }
            }
            catch (Exception)
            {
                // 静默失败：扫描期间网络不通不应该弹窗
            }
            finally
            {
                if (udp != null)
                {
                    // Closing in finally releases the socket on every exit path, including a
                    // failure while sending.
                    try { udp.Close(); } catch { }
                }
            }
            return result;
        }

        /// <summary>本机 WiFi/以太网 IPv4 中，与 deviceIp 同 /24 网段的那个本机 IP。</summary>
        public static string MyLanIpFor(string deviceIp)
        {
            if (string.IsNullOrEmpty(deviceIp)) return null;

            try
            {
                IPAddress target;
                if (IPAddress.TryParse(deviceIp, out target) && target.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    // Connecting a UDP socket sends no packet; it makes the OS choose a route and
                    // bind the local address that route uses, which LocalEndPoint then shows.
                    using (var probe = new System.Net.Sockets.Socket(
                        System.Net.Sockets.AddressFamily.InterNetwork,
                        System.Net.Sockets.SocketType.Dgram,
                        System.Net.Sockets.ProtocolType.Udp))
                    {
                        probe.Connect(new IPEndPoint(target, 56009));
                        var selected = probe.LocalEndPoint as IPEndPoint;
                        // Loopback (the device is this PC) and the unspecified address are
                        // rejected, and the code falls through to the prefix match.
                        if (selected != null && !IPAddress.IsLoopback(selected.Address) && !selected.Address.Equals(IPAddress.Any))
                            return selected.Address.ToString();
                    }
                }
            }
            catch { }

            int last = deviceIp.LastIndexOf('.');
            if (last <= 0) return null;
            string prefix = deviceIp.Substring(0, last + 1);

            foreach (string ip in LocalIPv4Addresses())
            {
                if (ip.StartsWith(prefix, StringComparison.Ordinal)) return ip;
            }
            return null;
        }

        /// <summary>同步 GET 请求（兼容 .NET Framework 4.8，HttpClient.Timeout 在 Task.Wait 下不可靠）。</summary>
        private static string HttpGetSync(string url, int timeoutMs)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "GET";
                // This one value covers both connecting and waiting for the response headers.
                req.Timeout = timeoutMs;            // connect + response
                req.ReadWriteTimeout = timeoutMs;
                req.Proxy = null;
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var sr = new System.IO.StreamReader(resp.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    // The body is decoded as UTF-8 whatever charset the response declares. Error
                    // statuses throw, so the catch returns null for them.
                    return sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                MirrorStreamServer.Log("[MirrorDiscovery] GET 失败 " + url + " : " + ex.Message);
                return null;
            }
        }

    }
}
