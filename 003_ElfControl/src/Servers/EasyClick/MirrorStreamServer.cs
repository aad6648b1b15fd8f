/*
 * Hosts a WebSocket server that phones connect into to push video frames, and keeps the newest
 * JPEG for each remote IP. Instance creates one shared server on the default port and retries
 * listening on every access, at most once per five seconds. websocket-sharp builds one
 * FrameService per connection, which forwards opens, closes, errors and binary messages to its
 * owner. The owner normalizes the remote address and updates that address's FrameSlot under _gate.
 * TryGetLatestFrame, IsDeviceConnected and the status strings read the same slots under that lock.
 * Log also appends to a size-capped file that the discovery code writes through as well.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using WebSocketSharp.Server;
using WebSocketSharp;
using ElfControl.Servers;

namespace ElfControl.Servers.EasyClick
{
    public sealed class MirrorStreamServer : IDisposable
    {
        private const int DefaultPort = 56008;
        private static MirrorStreamServer _instance;
        private WebSocketServer _server;
        private bool _disposed;
        /// <summary>
        /// Writes to the console and Trace, then appends a timestamped line to a file under
        /// LogGate. Any file error is ignored, so logging never throws to the caller.
        /// </summary>
        public static void Log(string message)
        {
            Console.WriteLine(message);
            Trace.WriteLine(message);
            try
            {
                lock (LogGate)
                {
                    string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MirrorPilot");
                    Directory.CreateDirectory(dir);
                    string file = Path.Combine(dir, "mirror-stream.log");
                    // Past 1 MiB the file is renamed to ".previous", replacing the older copy, so
                    // at most two log files exist.
                    if (File.Exists(file) && new FileInfo(file).Length > 1024 * 1024)
                    {
                        string previous = file + ".previous";
                        if (File.Exists(previous)) File.Delete(previous);
                        File.Move(file, previous);
                    }
                    File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch { }
        }
        public static MirrorStreamServer Instance
        {
            get
            {
                lock (InstanceGate)
                {
                    // Built once; later reads only retry listening through EnsureListening.
                    if (_instance == null) _instance = new MirrorStreamServer(DefaultPort);
                    _instance.EnsureListening();
                    return _instance;
                }
            }
        }
        /// <summary>
        /// Neither creates nor restarts the server. After Dispose this is null, so FrameService
        /// instances created later without an owner ignore all events.
        /// </summary>
        internal static MirrorStreamServer Current { get { return _instance; } }

        public int Port { get; private set; }
        public bool IsListening { get { return _server != null && _server.IsListening; } }
        public string LastError { get; private set; }

        private readonly object _gate = new object();
        private readonly object _listenGate = new object();
        private readonly Dictionary<string, FrameSlot> _frames = new Dictionary<string, FrameSlot>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Time of the last listen attempt in UTC, used to space retries at least five seconds
        /// apart.
        /// </summary>
        private DateTime _lastListenAttempt = DateTime.MinValue;

        public MirrorStreamServer(int port)
        {
            // Out-of-range values such as 0 or 70000 fall back to 56008.
            Port = port >= 1 && port <= 65535 ? port : DefaultPort;
            EnsureListening();
        }

        public void EnsureListening()
        {
            lock (_listenGate)
            {
                // Returns early once disposed, while already listening, or within five seconds of
                // the last attempt. The constructor's own attempt counts, so an Instance read
                // right after creation does not retry.
                if (_disposed || IsListening || (DateTime.UtcNow - _lastListenAttempt).TotalSeconds < 5) return;
                _lastListenAttempt = DateTime.UtcNow;
                try
                {
                    // The old server is stopped before a replacement binds the same port.
                    if (_server != null) { try { _server.Stop(); } catch { } }
                    _server = new WebSocketServer(Port) { ReuseAddress = true };
                    // Both paths use a factory that hands this server to each connection, so
                    // frames reach the owner that accepted them.
                    _server.AddWebSocketService<FrameService>("/video", () => new FrameService(this));
                    _server.AddWebSocketService<FrameService>("/", () => new FrameService(this));

                    _server.Start();
                    // Start can return without listening, so the state is checked and recorded
                    // instead of assumed.
                    LastError = IsListening ? null : "WebSocket 未进入监听状态";
                    Log("[MirrorStream] listen " + Port + " = " + IsListening);
                }
                catch (Exception ex)
                {
                    LastError = $"监听 {Port} 失败: {ex.Message}";
                    Log("[MirrorStream] " + LastError);
                }
            }
        }

        /// <summary>
        /// Caller must hold _gate. Creates the slot on first use, so an error or a bad packet from
        /// an unknown address still gets a slot.
        /// </summary>
        private FrameSlot Slot(string ip)
        {
            FrameSlot slot;
            if (!_frames.TryGetValue(ip, out slot))
            {
                slot = new FrameSlot();
                _frames[ip] = slot;
            }
            return slot;
        }

        internal void OnOpen(string ip, string session)
        {
            ip = Normalize(ip);
            lock (_gate)
            {
                var s = Slot(ip);
                // The first session for an IP drops any frame left from an earlier connection, so
                // an old picture is not reported as current.
                if (s.Sessions.Count == 0) { s.Jpeg = null; s.Time = DateTime.MinValue; }
                s.Sessions.Add(session);
                s.Error = null;
            }
            Log("[MirrorStream] connected " + ip);
        }

        internal void OnClose(string ip, string session)
        {
            ip = Normalize(ip);
            lock (_gate)
            {
                var s = Slot(ip);
                s.Sessions.Remove(session);
                // When the last session for an IP closes, its frame is cleared, so
                // TryGetLatestFrame fails at once instead of waiting out maxAgeMs.
                if (s.Sessions.Count == 0) { s.Jpeg = null; s.Time = DateTime.MinValue; }
            }
            Log("[MirrorStream] disconnected " + ip);
        }

        internal void OnError(string ip, string error)
        {
            lock (_gate) Slot(Normalize(ip)).Error = error;
            Log("[MirrorStream] " + ip + " " + error);
        }

        public bool IsDeviceConnected(string ip, int maxAgeMs = 5000)
        {
            lock (_gate)
            {
                FrameSlot s;
                if (!_frames.TryGetValue(Normalize(ip), out s)) return false;
                // Connected means an open session, or a frame newer than maxAgeMs after all
                // sessions have gone.
                return s.Sessions.Count > 0 || (s.Jpeg != null && (DateTime.UtcNow - s.Time).TotalMilliseconds <= maxAgeMs);
            }
        }

        public bool TryGetLatestFrame(string ip, int maxAgeMs, out byte[] jpeg)
        {
            lock (_gate)
            {
                FrameSlot s;
                if (_frames.TryGetValue(Normalize(ip), out s) && s.Jpeg != null &&
                    (DateTime.UtcNow - s.Time).TotalMilliseconds <= maxAgeMs)
                {
                    // Returns the stored array itself; OnFrame stores a new array per frame rather
                    // than overwriting it.
                    jpeg = s.Jpeg;
                    return true;
                }
                jpeg = null; return false;
            }
        }

        public string DeviceStatus(string ip)
        {
            lock (_gate)
            {
                FrameSlot s;
                if (!_frames.TryGetValue(Normalize(ip), out s))
                    return "尚无广播连接；检查手机电脑 IP、广播扩展签名和 TCP " + Port + " 防火墙规则";
                return Normalize(ip) + " sessions=" + s.Sessions.Count +
                    " packets=" + s.Packets + " jpeg=" + s.Count +
                    " unsupported=" + s.Unsupported + " ageMs=" +
                    (s.Time == DateTime.MinValue ? "-" : ((long)(DateTime.UtcNow - s.Time).TotalMilliseconds).ToString()) +
                    " err=" + (s.Error ?? "-");
            }
        }

        public string Status
        {
            get
            {
                var b = new StringBuilder();
                b.AppendFormat("listen {0}={1} err={2}", Port, IsListening, LastError ?? "-");
                lock (_gate)
                {
                    // DeviceStatus takes _gate again; Monitor locks are reentrant on one thread,
                    // so the nested lock does not block.
                    foreach (string ip in _frames.Keys) b.Append(" [").Append(DeviceStatus(ip)).Append("]");
                }
                return b.ToString();
            }
        }

        internal void OnFrame(string remoteIp, byte[] data)
        {
            if (data == null) return;
            string key = Normalize(remoteIp);
            lock (_gate)
            {
                var s = Slot(key);
                s.Packets++;
                // At least 13 bytes: a 9-byte header plus two start and two end marker bytes.
                // Packets over 8 MiB are rejected.
                if (data.Length < 13 || data.Length > 8 * 1024 * 1024)
                {
                    s.Error = "无效视频包长度";
                    return;
                }
                // Byte 0 must be 1 and the payload must open with FF D8. Anything else counts as
                // unsupported and also clears the current frame, so a switch away from JPEG stops
                // the old picture.
                if (data[0] != 1 || data[9] != 0xFF || data[10] != 0xD8)
                {
                    s.Unsupported++;
                    s.Jpeg = null;
                    s.Time = DateTime.MinValue;
                    s.Error = "收到非 JPEG 视频；此电脑端没有 H.264 解码器，请在手机选择 JPEG 后停止并重新广播";
                    // Logs the first occurrence and every 150th after it, e.g. the 1st, 150th and
                    // 300th.
                    if (s.Unsupported == 1 || s.Unsupported % 150 == 0) Log("[MirrorStream] " + key + " " + s.Error);
                    return;
                }
                // FF D9 is the JPEG end-of-image marker; a packet without it leaves the previous
                // frame in place.
                if (data[data.Length - 2] != 0xFF || data[data.Length - 1] != 0xD9)
                {
                    s.Error = "JPEG 缺少结束标记";
                    return;
                }
                // Header removed, e.g. a 5,009-byte packet stores a 5,000-byte JPEG.
                var jpeg = new byte[data.Length - 9];
                Buffer.BlockCopy(data, 9, jpeg, 0, jpeg.Length);
                s.Jpeg = jpeg;
                s.Time = DateTime.UtcNow;
                s.Count++;
                s.Error = null;
                if (s.Count == 1 || s.Count % 150 == 0) Log("[MirrorStream] " + key + " jpeg=" + s.Count + " bytes=" + jpeg.Length);
            }
        }

        private static string Normalize(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip)) return "?";
            string value = ip.Trim();
            IPAddress parsed;
            if (IPAddress.TryParse(value, out parsed))
            {
                if (value.StartsWith("::ffff:", StringComparison.OrdinalIgnoreCase))
                    return value.Substring(7);
                return parsed.ToString();
            }
            if (value.StartsWith("["))
            {
                int close = value.IndexOf(']');
                if (close > 0) return Normalize(value.Substring(1, close - 1));
            }
            int colon = value.LastIndexOf(':');
            // Only a value with exactly one colon is treated as host:port; bare IPv6 text with
            // several colons is kept.
            if (colon > 0 && value.IndexOf(':') == colon) return Normalize(value.Substring(0, colon));
            if (value.StartsWith("::ffff:", StringComparison.OrdinalIgnoreCase)) return Normalize(value.Substring(7));
            return value;
        }

        public void Dispose()
        {
            // Locks are taken in the order InstanceGate, then _listenGate, then _gate.
            lock (InstanceGate)
            {
                lock (_listenGate)
                {
                    _disposed = true;
                    try { if (_server != null) _server.Stop(); } catch { }
                    lock (_gate) _frames.Clear();
                }
                // The shared instance is cleared only when it is this server, so disposing a
                // separately constructed server leaves Instance alone.
                if (_instance == this) _instance = null;
            }
        }

        private sealed class FrameSlot
        {
            public byte[] Jpeg;
            /// <summary>
            /// UTC receive time of Jpeg, or MinValue when no frame is held.
            /// </summary>
            public DateTime Time;
            public long Count;
            public long Packets;
            public long Unsupported;
            public string Error;
            /// <summary>
            /// WebSocket session IDs open from this address; several can be open at once.
            /// </summary>
            public readonly HashSet<string> Sessions = new HashSet<string>();
        }

        private static readonly object InstanceGate = new object();
        private static readonly object LogGate = new object();
    }

    /// <summary>
    /// WebSocket 服务端点：手机端 WS 连到 /video 或 / 推送 JPEG 视频帧，交给 MirrorStreamServer 处理。
    /// </summary>
    public sealed class FrameService : WebSocketBehavior
    {
        // 存储 ownerserver 引用避免在 OnX 里反复查表
        private readonly MirrorStreamServer _owner;
        /// <summary>
        /// Cached on first read, including the "?" fallback, so every event of one connection uses
        /// the same slot key.
        /// </summary>
        private string _remoteIpCache;
        /// <summary>
        /// Captures whichever server is current at that moment. Each server has websocket-sharp
        /// build one instance per connection with the constructor below, owned by that server.
        /// </summary>
        public FrameService() { _owner = MirrorStreamServer.Current; }
        public FrameService(MirrorStreamServer owner) { _owner = owner; }

        private string RemoteIp
        {
            get
            {
                if (!string.IsNullOrEmpty(_remoteIpCache)) return _remoteIpCache;
                // When the endpoint is unavailable the connection's events all go to the shared
                // "?" slot.
                try { _remoteIpCache = Context != null && Context.UserEndPoint != null ? Context.UserEndPoint.Address.ToString() : "?"; }
                catch { _remoteIpCache = "?"; }
                return _remoteIpCache;
            }
        }

        protected override void OnOpen()
        {
            string ip = RemoteIp;
            if (_owner != null) _owner.OnOpen(ip, ID);
        }

        protected override void OnClose(CloseEventArgs e)
        {
            if (_owner != null) _owner.OnClose(RemoteIp, ID);
        }

        protected override void OnError(WebSocketSharp.ErrorEventArgs e)
        {
            if (_owner != null) _owner.OnError(RemoteIp, e == null ? "WS error" : e.Message);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            // Text messages and empty payloads are not forwarded.
            if (_owner != null && e != null && e.IsBinary && e.RawData != null) _owner.OnFrame(RemoteIp, e.RawData);
        }
    }
}
