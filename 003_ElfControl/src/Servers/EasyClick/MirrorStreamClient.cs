/*
 * Connects out to a phone's WebSocket video endpoint on a background thread, reconnecting until
 * stopped, and keeps only the newest JPEG frame for callers that poll. Start spawns Loop, which
 * opens the socket, waits while it stays alive, and then backs off before retrying. Each binary
 * message goes to HandleFrame, which strips a 9-byte header and stores the payload and its receive
 * time under _gate. TryGetLatestFrame and HasFreshFrame read that frame under the same lock and
 * reject it once it is older than the given age. Stop clears the running flag and closes the
 * socket so Loop exits.
 */
using System;
using System.Threading;
using Newtonsoft.Json.Linq;
using WebSocketSharp;

namespace ElfControl.Servers.EasyClick
{
    /// <summary>
    /// MirrorPilot 旧反向协议客户端：WS 连入 ws://ip:port/video 接收 JPEG 帧。
    /// 帧格式：9 字节帧头 + payload。
    /// </summary>
    [Obsolete("MirrorPilot 扩展主动连接 PC，请使用 MirrorStreamServer；本类仅兼容旧的反向协议。")]
    public sealed class MirrorStreamClient : IDisposable
    {
        private readonly string _ip;
        private readonly int _port;
        private readonly string _path;
        private Thread _thread;
        /// <summary>
        /// volatile so Loop sees the flag that Stop clears on another thread.
        /// </summary>
        private volatile bool _running;
        private WebSocket _ws;
        /// <summary>
        /// HandleFrame stores a new array for each frame instead of writing into the old one, so an
        /// array already handed out by TryGetLatestFrame does not change later.
        /// </summary>
        private byte[] _latestJpeg;
        private long _frameCount;
        private long _jpegCount;
        private string _lastError;
        private readonly object _gate = new object();
        private DateTime _latestTime = DateTime.MinValue;

        public MirrorStreamClient(string ip, int port = 56008, string path = "/video")
        {
            _ip = ip;
            // A non-positive port falls back to 56008, and an empty path falls back to "/video".
            _port = port > 0 ? port : 56008;
            _path = string.IsNullOrEmpty(path) ? "/video" : path;
        }

        public long FrameCount { get { return _frameCount; } }
        public long JpegCount { get { return _jpegCount; } }
        public string LastError { get { lock (_gate) return _lastError; } }
        public bool HasFreshFrame(int maxAgeMs)
        {
            lock (_gate) return _latestJpeg != null && (DateTime.Now - _latestTime).TotalMilliseconds <= maxAgeMs;
        }
        public string Status
        {
            get { lock (_gate) return $"ws://{_ip}:{_port}{_path} running={_running} frames={_frameCount} jpeg={_jpegCount} last={(_latestTime == DateTime.MinValue ? "-" : _latestTime.ToString("HH:mm:ss"))} err={_lastError ?? "-"}"; }
        }

        public void Start()
        {
            // While the client is already running, a repeated Start does nothing.
            if (_running) return;
            _running = true;
            // Kept in a field so Loop can tell whether it is still the current thread.
            _thread = new Thread(Loop) { IsBackground = true, Name = "MirrorStream-" + _ip };
            _thread.Start();
        }

        public void Stop()
        {
            _running = false;
            // Closing makes IsAlive false, which ends Loop's wait; the flag stops it from
            // reconnecting.
            try { if (_ws != null) { _ws.Close(); _ws = null; } } catch { }
        }

        public void Dispose() { Stop(); }

        public bool TryGetLatestFrame(int maxAgeMs, out byte[] jpeg)
        {
            lock (_gate)
            {
                if (_latestJpeg != null && (DateTime.Now - _latestTime).TotalMilliseconds <= maxAgeMs)
                {
                    // Returns the stored array itself, without copying it.
                    jpeg = _latestJpeg;
                    return true;
                }
                jpeg = null;
                return false;
            }
        }

        private void Loop()
        {
            // Retry delay after each dropped or failed connection goes 1 s, 2 s, 4 s, 8 s, then
            // stays at 8 s. A successful Connect resets it to 1 s. A loop that a later Start
            // replaced ends at its next check.
            int delay = 1000;
            while (_running && _thread == Thread.CurrentThread)
            {
                try
                {
                    string url = $"ws://{_ip}:{_port}{_path}";
                    // Each attempt builds a new socket, so handlers attach to that attempt's
                    // socket only.
                    _ws = new WebSocket(url);
                    _ws.WaitTime = TimeSpan.FromSeconds(4);
                    _ws.OnMessage += (s, e) =>
                    {
                        // Text messages and empty payloads are ignored.
                        if (e != null && e.IsBinary && e.RawData != null) HandleFrame(e.RawData);
                    };
                    _ws.OnError += (s, e) =>
                    {
                        lock (_gate) { _lastError = e != null ? e.Message : "ws error"; }
                    };
                    _ws.Connect();
                    // Connect reports a failure through OnError without throwing, so the backoff
                    // resets only once the socket is open.
                    if (_ws != null && _ws.IsAlive) delay = 1000;
                    // 阻塞直到关闭
                    while (_running && _thread == Thread.CurrentThread && _ws != null && _ws.IsAlive) Thread.Sleep(200);
                }
                catch (Exception ex)
                {
                    lock (_gate) { _lastError = ex.Message; }
                }
                finally
                {
                    // Only the current loop closes and clears _ws, so a loop replaced by a later
                    // Start leaves the newer loop's socket alone.
                    try { if (_ws != null && _thread == Thread.CurrentThread) { _ws.Close(); _ws = null; } } catch { }
                }
                // Checked before sleeping so Stop does not cost another backoff delay.
                if (!_running) return;
                Thread.Sleep(delay);
                if (delay < 8000) delay *= 2;
            }
        }
        private void HandleFrame(byte[] data)
        {
            // 9 字节帧头 + JPEG payload
            if (data == null || data.Length < 9 + 2) return;
            // Counts every binary message long enough, including ones later rejected as non-JPEG.
            _frameCount++;
            int payloadStart = 9;
            if (data.Length <= payloadStart + 1) return;
            // FF D8 is the JPEG start-of-image marker; anything else is dropped without touching
            // the stored frame.
            if (data[payloadStart] != 0xFF || data[payloadStart + 1] != 0xD8) return;

            // Header removed, e.g. a 1,009-byte message yields a 1,000-byte JPEG.
            var jpeg = new byte[data.Length - payloadStart];
            Buffer.BlockCopy(data, payloadStart, jpeg, 0, jpeg.Length);

            lock (_gate)
            {
                _latestJpeg = jpeg;
                _latestTime = DateTime.Now;
                _jpegCount++;
            }
        }
    }
}
