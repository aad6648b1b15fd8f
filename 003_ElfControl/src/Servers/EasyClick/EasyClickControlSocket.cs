/*
 * Drives one phone through an EasyClick control server's HTTP /openapi endpoints, with an optional
 * USB HID board for touch and keys and a separate path for mirror devices that stream frames to a
 * local server. Init sets the target address and reads the HID settings. Touch events from
 * MouseOption go to the HID board when one is open; otherwise they are mapped to device
 * coordinates and collapsed by Send into long-click or swipe requests when the finger lifts.
 * GetStatus polls refreshMsg, keeps a five-sample success ratio and a consecutive-timeout count,
 * and writes results into an ElfInfo through DispatcherHelper.Invoke. Recorded touches can be
 * turned into script actions with sleeps between them and replayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.Servers.Interfaces;
using ElfControl.Servers.TouchSprite;
using Newtonsoft.Json;
using Prism.Ioc;
using RestSharp;
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;

namespace ElfControl.Servers.EasyClick
{
    /// <summary>
    /// EasyClick 中控手机控制端接口（/openapi）
    /// </summary>
    public class EasyClickControlSocket : BindableBase, IAPIElfControl
    {
        /// <summary>
        /// 分辨率宽度
        /// </summary>
        public int IphoneWidth { get; set; } = 750;

        /// <summary>
        /// 分辨率高度
        /// </summary>
        public int IphoneHeight { get; set; } = 1334;

        /// <summary>
        /// Snapshot quality factor, sent as Scale * 100 to captureFullScreenByteEx, so the default
        /// 1 requests 100.
        /// </summary>
        public double Scale { get; set; } = 1;

        /// <summary>
        /// Set when every EnsureHidReady step fails and cleared by a successful EnableHid. Together
        /// with _lastHidAttempt it holds off retries for HidRetrySeconds.
        /// </summary>
        private bool _hidAttemptFailed;
        private const int HidRetrySeconds = 20;
        private DateTime _lastHidAttempt = DateTime.MinValue;
        /// <summary>
        /// Default address until Init replaces both values. Every openapi URL, the ping and the
        /// mirror lookups read these at call time.
        /// </summary>
        private string _ip = "127.0.0.1";
        private int _port = 8019;
        /// <summary>
        /// Number of consecutive refreshMsg or capture timeouts after which the device is marked
        /// Disconnect.
        /// </summary>
        private readonly int _timeoutSum = 6;
        /// <summary>
        /// Sliding window of the last five poll outcomes, used to compute Quality.
        /// </summary>
        private readonly List<bool> _qualityList = new List<bool>();
        // 镜像化 HTTP 截图缓存（0.2 秒内复用）。
        private byte[] _lastShotCache;
        private DateTime _lastShotTime = DateTime.MinValue;
        // 中控 EasyClick 脚本引擎。
        private readonly EasyClickRunLuaServer _runServer;
        /// <summary>
        /// Last good refreshMsg result from GetStatus. GetDeviceId reads its deviceId before asking
        /// the device.
        /// </summary>
        private EasyClickControlSocket.RefreshMsg _lastElfState;
        /// <summary>
        /// Static, so one gate is shared by every instance and Send calls from all devices run one
        /// at a time.
        /// </summary>
        private static readonly SemaphoreSlim SAsyncLock = new SemaphoreSlim(1);
        /// <summary>
        /// Recorded touches. The list is created on the first recorded event and set back to null
        /// by GenerateScriptActions.
        /// </summary>
        private List<RecordAction> _actions;
        /// <summary>
        /// Sent as deviceId, or inside deviceIds, in every openapi body. A "mirror:" prefix also
        /// marks the device as a mirror device.
        /// </summary>
        private readonly string _deviceId;

        /// <summary>
        /// USB 硬件爪控，仅在调用 EnableHid 后启用触控/按键。
        /// </summary>
        private HidBridgeClient _hid;
        public bool AutoDiscoverHid { get; set; } = true;

        /// <summary>
        /// Quality starts at 1, so a new device shows full success before any poll. The script
        /// engine is given this instance.
        /// </summary>
        public EasyClickControlSocket(string deviceId)
        {
            _deviceId = deviceId;
            Quality = 1;
            _runServer = new EasyClickRunLuaServer(this);
        }

        /// <summary>
        /// 分配得到的板子串口（各手机对应不同板子，可在脚本或运行时设置，如 "COM12"）。
        /// 留空则自动发现。
        /// </summary>
        public string DeviceHidPort { get; set; }

        /// <summary>IosMirror 设备（端口 56009 / 设备 id 前缀 mirror:）</summary>
        public bool IsMirrorDevice
        {
            get
            {
                // Either test is enough: the id prefix, compared ignoring case, or the mirror
                // port. _port is only set by Init, so before Init only the prefix can match.
                if (!string.IsNullOrEmpty(_deviceId) && _deviceId.StartsWith("mirror:", StringComparison.OrdinalIgnoreCase)) return true;
                return _port == 56009;
            }
        }

        /// <summary>取得镜像化服务端实例（非镜像设备返回 null）。</summary>
        public MirrorStreamServer EnsureMirrorStream()
        {
            // Non-mirror devices get null, so callers that skip the IsMirrorDevice check must test
            // the result.
            if (!IsMirrorDevice) return null;
            return MirrorStreamServer.Instance;
        }

        /// <summary>
        /// 镜像化取不到视频帧时允许回退 HTTP 截图。触控仍走 HID。
        /// </summary>
        public bool AllowMirrorHttpSnapshotFallback { get; set; }

        /// <summary>
        /// Guards _mirrorConfigStatus, which the background push in Init writes, and
        /// _lastMirrorWarning.
        /// </summary>
        private readonly object _mirrorStatusGate = new object();
        private string _mirrorConfigStatus = "尚未同步，手机须填写电脑 IP 并选 JPEG";
        private DateTime _lastMirrorWarning = DateTime.MinValue;

        /// <summary>镜像化流状态（服务端 | 设备 | 配置同步）。</summary>
        public string MirrorStreamStatus
        {
            get
            {
                // Past this check, EnsureMirrorStream takes its Instance path rather than its null
                // case.
                if (!IsMirrorDevice) return "非 MirrorPilot 设备";
                var server = EnsureMirrorStream();
                string config;
                lock (_mirrorStatusGate) config = _mirrorConfigStatus;
                // Joins three parts with " | ": the server status, the device status for this IP,
                // and the last config-sync text.
                return server.Status + " | " + server.DeviceStatus(_ip) + " | " + config;
            }
        }

        /// <summary>
        /// 取最新视频帧；没有新帧时按设置回退 HTTP 截图，否则返回 null。
        /// </summary>
        private async Task<byte[]> GetMirrorVideoFrameAsync(CancellationToken cancellationToken)
        {
            // Only a token that was cancelled before the call is honored; the frame lookup itself
            // takes no token.
            cancellationToken.ThrowIfCancellationRequested();
            var server = EnsureMirrorStream();
            // A frame for this IP is returned directly. The warning and the fallback below run
            // only when no frame is available.
            if (server != null && server.TryGetLatestFrame(_ip, 5000, out var frame)) return frame;
            var report = false;
            lock (_mirrorStatusGate)
            {
                // Warnings are limited to one every five seconds per instance. The check and the
                // new timestamp happen under the same lock, so two callers cannot both report.
                report = (DateTime.UtcNow - _lastMirrorWarning).TotalSeconds >= 5;
                if (report) _lastMirrorWarning = DateTime.UtcNow;
            }
            if (report) MirrorStreamServer.Log("[MirrorStream] 无新鲜 JPEG：" + MirrorStreamStatus);
            // Without the fallback flag the caller gets null and must treat it as having no frame.
            if (AllowMirrorHttpSnapshotFallback) return await MirrorSnapshotAsync(cancellationToken);
            return null;
        }

        private async Task<byte[]> MirrorSnapshotAsync(CancellationToken cancellationToken)
        {
            // Calls within 0.2 seconds reuse the last image. For example, a viewer polling every
            // 33 ms reaches the device only about every sixth call.
            if (_lastShotCache != null && (DateTime.Now - _lastShotTime).TotalSeconds < 0.2)
            {
                return _lastShotCache;
            }
            try
            {
                // Uses the device's own port with a 4-second client timeout, and a GET /screenshot
                // request rather than the openapi capture.
                var client = ElfControl.Extensions.RestClientFactory.GetBaseClient(4000, $"http://{_ip}:{_port}");
                var request = new RestRequest("/screenshot", Method.Get);
                var response = await client.ExecuteAsync(request, Method.Get, cancellationToken);
                // Only a successful, non-empty body updates the cache. A failure returns null and
                // leaves the old image and its time untouched.
                if (response != null && response.IsSuccessful && response.RawBytes is { Length: > 0 })
                {
                    _lastShotCache = response.RawBytes;
                    _lastShotTime = DateTime.Now;
                    return _lastShotCache;
                }
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }
        /// <summary>
        /// Time of the last down or up, used by Send for hold and swipe durations.
        /// </summary>
        private DateTime _lastInputTime = DateTime.MinValue;

        /// <summary>
        /// 启用硬件爪控：打开指定串口，profilePath 可传手机屏幕校准文件路径。
        /// </summary>
        public bool EnableHid(string portName, string profilePath = null)
        {
            // Any current board is released first, so a failed open leaves the socket with no
            // board rather than the old one.
            DisableHid();
            var client = new HidBridgeClient { PortName = portName };
            // The profile loads before Open; a blank path skips loading.
            if (!string.IsNullOrWhiteSpace(profilePath)) client.LoadProfile(profilePath);
            if (!client.Open())
            {
                // The error is copied before Dispose so callers can still read why the open
                // failed.
                LastHidError = client.LastError;
                client.Dispose();
                return false;
            }
            _hid = client;
            // Success clears the retry hold-off that EnsureHidReady uses.
            _hidAttemptFailed = false;
            LastHidError = null;
            return true;
        }

        public void DisableHid()
        {
            // The field is cleared before Dispose, so code checking _hid sees null instead of a
            // client being disposed. Errors from Dispose are swallowed.
            var h = _hid;
            _hid = null;
            if (h != null) { try { h.Dispose(); } catch { /* 已释放 */ } }
        }

        public HidBridgeClient Hid => _hid;
        public string LastHidError { get; private set; }

        /// <summary>
        /// 屏幕校准文件路径（json）。未设置时 EnsureHidReady 会从用户配置读取。
        /// </summary>
        public string HidProfilePath { get; set; }

        /// <summary>
        /// 确保当前 socket 已挂载到它独占的板子。
        /// 先用手动分配的 <see cref="DeviceHidPort"/>，再用配置中的端口，最后才自动发现。
        /// </summary>
        public bool EnsureHidReady()
        {
            // An open board returns at once, with no config reads.
            if (_hid != null && _hid.IsOpen) return true;
            // After a full failure, calls within 20 seconds return false at once. For example, a
            // failed attempt at t=0 blocks retries until t=20 s.
            if (_hidAttemptFailed && (DateTime.Now - _lastHidAttempt).TotalSeconds < HidRetrySeconds)
            {
                return false;
            }
            // The time is stamped before trying, so the 20-second window counts from the start of
            // the failed attempt.
            _lastHidAttempt = DateTime.Now;

            var profilePath = HidProfilePath;
            try
            {
                // An explicit HidProfilePath wins. The config's HidProfile is used only when that
                // path is blank, and the result is stored back for later calls.
                var cfg = this.GetUserConfig();
                if (cfg != null && string.IsNullOrWhiteSpace(profilePath))
                    profilePath = cfg.HidProfile;
            }
            catch { /* 配置未加载则跳过 */ }
            HidProfilePath = profilePath;

            // 1) 手动分配的独立端口（各手机不同板子）。
            if (!string.IsNullOrWhiteSpace(DeviceHidPort) && EnableHid(DeviceHidPort, profilePath))
                return true;
            // 2) 配置中给这台手机的板子端口。
            try
            {
                var cfgHid = this.GetUserConfig();
                if (cfgHid != null && !string.IsNullOrWhiteSpace(cfgHid.HidPort)
                    && EnableHid(cfgHid.HidPort, profilePath))
                    return true;
            }
            catch { /* 配置未加载则跳过 */ }
            // 3) 排除已占用端口后自动分配新板子。
            try
            {
                // Ports already held by any ElfInfo are excluded, so two phones do not claim the
                // same board.
                var used = RuntimeData.ElfInfos
                    .Where(x => x != null && !string.IsNullOrWhiteSpace(x.HidPort))
                    .Select(x => x.HidPort)
                    .ToList();
                var freeBoard = HidBridgeClient.FindFreeBoard(used, 400);
                if (!string.IsNullOrEmpty(freeBoard))
                {
                    // The found port is stored even if the open below fails, so the next attempt
                    // tries it first as the manual port.
                    DeviceHidPort = freeBoard;
                    if (EnableHid(freeBoard, profilePath))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LastHidError = "自动分配板子失败: " + ex.Message;
            }
            // Reached when every step fails, including when all three are skipped. This starts the
            // 20-second hold-off.
            _hidAttemptFailed = true;
            return false;
        }

        /// <summary>
        /// USB 爪控功能键与文字输入。
        /// </summary>
        private bool HidInputAction(InputType type, string text)
        {
            // False means "not handled": either the board is closed or the key is not supported.
            // MouseOption then falls back to the HTTP path.
            if (_hid == null || !_hid.IsOpen) return false;
            switch (type)
            {
                case InputType.Home:
                    return _hid.Key("home");
                case InputType.Multitask:
                    // Multitask is sent to the board as the back key.
                    return _hid.Key("back");
                case InputType.input:
                    // Null text is sent as an empty string. Unlike the HTTP path, the text is not
                    // URL-encoded.
                    return _hid.Text(text ?? string.Empty);
                default:
                    return false;
            }
        }

        /// <summary>
        /// 自动发现板子并挂载硬件爪控。失败时返回 false，
        /// 由调用方按原流程回落。
        /// </summary>
        public bool TryEnableHidAuto()
        {
            // Unlike EnsureHidReady, this takes whatever port DiscoverBoard returns without
            // excluding ports used by other phones, and it does not set the retry hold-off.
            var port = HidBridgeClient.DiscoverBoard(500);
            if (string.IsNullOrEmpty(port))
            {
                LastHidError = "未发现 HID 板子（检查板子是否插在 USB 上）";
                return false;
            }
            return EnableHid(port, HidProfilePath);
        }

        /// <summary>
        /// 设置设备横竖屏（此实现无操作）。
        /// </summary>
        public void SetDirection(ScreenDirection direction)
        {
        }

        #region 方法

        /// <summary>
        /// 获取快照图片
        /// </summary>
        public async Task<byte[]> GetSnapshotImageAsync(ScreenDirection? direction = null,
            CancellationToken cancellationToken = default)
        {
            // Mirror devices never use the openapi capture, and the direction is ignored for them.
            if (IsMirrorDevice)
            {
                return await GetMirrorVideoFrameAsync(cancellationToken);
            }

            if (direction != null)
            {
                // type is sent as 2 and quality as Scale * 100. The returned bytes are rotated
                // locally by the direction's integer value.
                var bytes = await PostTaskAsync("/openapi/captureFullScreenByteEx",
                    new
                    {
                        deviceId = _deviceId,
                        type = 2,
                        quality = Scale * 100
                    }, 1000, cancellationToken);
                return bytes.ToRotateByte((int)direction);
            }
            return await PostTaskAsync("/openapi/captureFullScreenByteEx",
                new
                {
                    deviceId = _deviceId,
                    type = 2,
                    quality = Scale * 100
                }, 1000, cancellationToken);
        }

        /// <summary>
        /// 获取快照图片
        /// </summary>
        public async Task<byte[]> GetSnapshotFullImageAsync(ScreenDirection? direction = null,
            CancellationToken cancellationToken = default)
        {
            if (IsMirrorDevice)
            {
                return await GetMirrorVideoFrameAsync(cancellationToken);
            }
            if (direction != null)
            {
                // Same flow as GetSnapshotImageAsync, but with the PNG endpoint, whose body
                // carries only the device id.
                var bytes = await PostTaskAsync("/openapi/captureFullScreenPng",
                    new
                    {
                        deviceId = _deviceId
                    }, 1000, cancellationToken);
                return bytes.ToRotateByte((int)direction);
            }
            return await PostTaskAsync("/openapi/captureFullScreenPng",
                new
                {
                    deviceId = _deviceId
                }, 1000, cancellationToken);
        }

        /// <summary>
        /// Home键
        /// </summary>
        public async Task Home(CancellationToken cancellationToken = default)
        {
            // The reply is discarded, so a failed request is not reported to the caller.
            await PostTaskAsync("/openapi/home",
                new
                {
                    deviceId = _deviceId
                }, 1000, cancellationToken);
        }

        /// <summary>
        /// 输入文字
        /// </summary>
        public async Task InputText(string content, CancellationToken cancellationToken = default)
        {
            // The body's duration is fixed at 1000, separately from the 1000 ms client timeout.
            await PostTaskAsync("/openapi/inputText",
                new
                {
                    deviceId = _deviceId,
                    content = content,
                    duration = 1000
                }, 1000, cancellationToken);
        }

        /// <summary>
        /// 点击
        /// </summary>
        public async Task ClickPoint(int x, int y, CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/clickPoint",
                new
                {
                    deviceId = _deviceId,
                    x = x,
                    y = y
                }, 1000, cancellationToken);
        }

        /// <summary>
        /// 双击
        /// </summary>
        public async Task DoubleClickPoint(int x, int y, CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/doubleClickPoint",
                new
                {
                    deviceId = _deviceId,
                    x = x,
                    y = y
                }, 1000, cancellationToken);
        }

        /// <summary>
        /// 长按
        /// </summary>
        public async Task LongClickPoint(int x, int y, int duration, CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/longClickPoint",
                new
                {
                    deviceId = _deviceId,
                    x = x,
                    y = y,
                    duration = duration
                }, 1000, cancellationToken);
        }

        /// <summary>
        /// 滑动
        /// </summary>
        public async Task SwipeToPoint(int startX, int startY, int endX, int endY, int duration,
            CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/swipeToPoint",
                new
                {
                    deviceId = _deviceId,
                    startX = startX,
                    startY = startY,
                    endX = endX,
                    endY = endY,
                    duration = duration
                }, 1000, cancellationToken);
        }

        /// <summary>
        /// 多点触控
        /// </summary>
        public async Task MultiTouch(int action, int x, int y, int delay = 20,
            CancellationToken cancellationToken = default)
        {
            // Sends one finger track holding a single event with pointer 1; delay defaults to 20.
            await PostTaskAsync("/openapi/multiTouch",
                new
                {
                    deviceId = _deviceId,
                    finger1 = new[]
                    {
                        new
                        {
                            action = action,
                            x = x,
                            y = y,
                            pointer = 1,
                            delay = delay
                        }
                    }
                }, 1000, cancellationToken);
        }

        /// <summary>
        /// 多点触控
        /// </summary>
        public async Task MultiTouch(params ValueTuple<int, int, int>[] actions)
        {
            // Each tuple is (action, x, y) and becomes one event in the same finger1 track with a
            // delay of 20. No token can be passed to this overload.
            await PostTaskAsync("/openapi/multiTouch",
                new
                {
                    deviceId = _deviceId,
                    finger1 = actions.Select(x => new
                    {
                        action = x.Item1,
                        x = x.Item2,
                        y = x.Item3,
                        pointer = 1,
                        delay = 20
                    }).ToArray()
                }, 1000, default(CancellationToken));
        }

        /// <summary>
        /// 功能键
        /// </summary>
        private async Task InputTypeAction(InputType type, string text, CancellationToken cancellationToken = default)
        {
            // Types other than Home, Multitask and input do nothing here.
            if (type == InputType.Home)
            {
                await Home(cancellationToken);
            }
            else if (type == InputType.Multitask)
            {
                // EasyClick 无后台按键接口，用两次 Home 代替。
                await Home(cancellationToken);
                await Home(cancellationToken);
            }
            else if (type == InputType.input)
            {
                await InputText(InputEncode(text), cancellationToken);
            }
        }

        /// <summary>
        /// 编码输入字符串
        /// </summary>
        private string InputEncode(string text)
        {
            // Null or whitespace-only text becomes an empty string.
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            if (text.StartsWith("http://") || text.StartsWith("https://"))
            {
                return HttpUtility.UrlEncode(text);
            }
            return text;
        }

        /// <summary>
        /// 鼠标操作
        /// </summary>
        public async Task MouseOption(InputType type, ScreenDirection direction, int x = 0, int y = 0,
            int state = 0, string text = "", CancellationToken cancellationToken = default)
        {
            // Tracks whether a press is in progress. A move with no prior down is turned into none
            // and dropped, so moves without a press never reach the device.
            switch (type)
            {
                case InputType.down:
                    _mouseDown = true;
                    break;
                case InputType.move:
                    if (!_mouseDown)
                    {
                        type = InputType.none;
                    }
                    break;
                case InputType.up:
                    _mouseDown = false;
                    break;
            }
            if (type == InputType.none)
            {
                return;
            }
            // Types ordered after up are handled as keys and text. down, move and up, and any type
            // ordered before them, take the touch branch below.
            if (type > InputType.up)
            {
                // A closed or missing board triggers a connect attempt, which is subject to the
                // 20-second hold-off.
                if (_hid == null || !_hid.IsOpen)
                {
                    EnsureHidReady();
                }
                if (HidInputAction(type, text))
                {
                    // The sync event is published only while sync control is on and this socket's
                    // IP is the main control IP.
                    if (RuntimeData.SyncControl && RuntimeData.MainControlIp == this._ip)
                    {
                        this.GetEvent<SyncActionEvent>().Publish(new SyncAction
                        {
                            ip = this._ip,
                            type = type,
                            direction = direction,
                            x = x,
                            y = y,
                            state = state,
                            text = text
                        });
                    }
                    // Only this HID key branch records keys. The HTTP key branch below publishes
                    // the sync event but records nothing.
                    if (this.IsRecording)
                    {
                        if (this._actions == null)
                        {
                            this._actions = new List<RecordAction>();
                        }
                        this._actions.Add(new RecordAction
                        {
                            X = x,
                            Y = y,
                            Type = type,
                            Time = DateTime.Now
                        });
                    }
                }
                else
                {
                    // HTTP fallback for keys: Multitask becomes two Home presses, and text is
                    // URL-encoded when it is a link.
                    await this.InputTypeAction(type, text, cancellationToken);
                    if (RuntimeData.SyncControl && RuntimeData.MainControlIp == this._ip)
                    {
                        this.GetEvent<SyncActionEvent>().Publish(new SyncAction
                        {
                            ip = this._ip,
                            type = type,
                            direction = direction,
                            x = x,
                            y = y,
                            state = state,
                            text = text
                        });
                    }
                }
            }
            else
            {
                // Unlike the key branch, this tries to connect only when no client exists. A
                // client that is present but closed skips the attempt and falls through to the
                // HTTP path.
                if (_hid == null)
                {
                    EnsureHidReady();
                }
                if (_hid != null && _hid.IsOpen)
                {
                    var board = _hid;

                    // Width and Height are the displayed size, so pbx and pby are fractions of it.
                    // A zero size maps the point to 0.
                    var pbx = Width > 0 ? x / Width : 0;
                    var pby = Height > 0 ? y / Height : 0;
                    // The board's own screen size is used when known; otherwise 390 by 844.
                    int hw = board.ScreenWidth > 0 ? board.ScreenWidth : 390;
                    int hh = board.ScreenHeight > 0 ? board.ScreenHeight : 844;
                    int hx, hy;
                    // Worked example with the 390 by 844 default, pbx 0.25 and pby 0.1: portrait
                    // gives 97, 84. HomeRight gives hx 390 - 84 = 306 and hy 97. HomeLeft gives hx
                    // 84 and hy 844 - 97 = 747.
                    switch (direction)
                    {
                        case ScreenDirection.HomeRight:
                            hx = hw - (int)(pby * hh);
                            hy = (int)(pbx * hw);
                            break;
                        case ScreenDirection.HomeLeft:
                            hx = (int)(pby * hh);
                            hy = hh - (int)(pbx * hw);
                            break;
                        default:
                            hx = (int)(pbx * hw);
                            hy = (int)(pby * hh);
                            break;
                    }
                    // Any other type that reaches here is sent as a tap.
                    switch (type)
                    {
                        case InputType.down: board.Down(hx, hy); break;
                        case InputType.move: board.MoveDrag(hx, hy); break;
                        case InputType.up: board.Up(); break;
                        default: board.Tap(hx, hy); break;
                    }
                    // The tap-marker event is published only on down, with board coordinates.
                    if (type == InputType.down)
                        this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(this._ip, hx, hy));
                    // The sync event carries board coordinates, but the recording below keeps the
                    // original display coordinates, so a replay through MouseOption maps them
                    // again.
                    if (RuntimeData.SyncControl && RuntimeData.MainControlIp == _ip)
                    {
                        this.GetEvent<SyncActionEvent>().Publish(new SyncAction
                        {
                            ip = _ip,
                            type = type,
                            direction = direction,
                            x = hx,
                            y = hy,
                            state = state,
                            text = text
                        });
                    }
                    if (IsRecording)
                    {
                        if (_actions == null) _actions = new List<RecordAction>();
                        switch (type)
                        {
                            case InputType.down:
                            case InputType.move:
                            case InputType.up:
                                _actions.Add(new RecordAction
                                {
                                    X = x,
                                    Y = y,
                                    Type = type,
                                    Time = DateTime.Now
                                });
                                break;
                        }
                    }
                    // The board handled the event, so the HTTP path is skipped.
                    return;
                }
                // IosMirror 设备必须有 HID 板子才能操作；不可控则不下发事件
                if (IsMirrorDevice)
                {
                    // Mirror devices stop here with an error message instead of using the HTTP
                    // path.
                    LastHidError = "IosMirror 设备需要 HID 板子才能操作（未找到可用板子）";
                    return;
                }
                // With no board, the same fractions are scaled to the IphoneWidth by IphoneHeight
                // size and passed to Send, which collapses each gesture into a single openapi
                // call.
                var wB = x / Width;
                var hB = y / Height;
                int nowX;
                int nowY;
                int tX;
                int tY;
                // With the 750 by 1334 defaults, wB 0.5 and hB 0.25: HomeDown gives nowX 667 and
                // nowY 187. HomeRight gives nowX 1334 - 187 = 1147 and nowY 667. HomeLeft gives
                // nowX 187 and nowY 750 - 667 = 83. The marker coordinates tX, tY undo the
                // rotation and give 667, 187 in all three cases.
                switch (direction)
                {
                    case ScreenDirection.HomeDown:
                        nowX = (int)(IphoneHeight * wB);
                        nowY = (int)(IphoneWidth * hB);
                        tX = nowX;
                        tY = nowY;
                        // 触点圆点：客户端直接预填坐标，不等回发
                        if (type == InputType.down)
                            this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(this._ip, tX, tY));
                        break;
                    case ScreenDirection.HomeRight:
                        nowX = IphoneHeight - (int)(IphoneWidth * hB);
                        nowY = (int)(IphoneHeight * wB);
                        tX = nowY;
                        tY = IphoneHeight - nowX;
                        if (type == InputType.down)
                            this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(this._ip, tX, tY));
                        break;
                    case ScreenDirection.HomeLeft:
                        nowX = (int)(IphoneWidth * hB);
                        nowY = IphoneWidth - (int)(IphoneHeight * wB);
                        tX = IphoneWidth - nowY;
                        tY = nowX;
                        if (type == InputType.down)
                            this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(this._ip, tX, tY));
                        break;
                    default:
                        // Any direction other than these three throws, so only they work without a
                        // board.
                        throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
                }
                // Send issues a request only on up; down and move just update the gesture state.
                await Send(new EifInputDto
                {
                    type = type,
                    x = nowX,
                    y = nowY,
                    state = state,
                    text = text
                });
                if (RuntimeData.SyncControl && RuntimeData.MainControlIp == this._ip)
                {
                    this.GetEvent<SyncActionEvent>().Publish(new SyncAction
                    {
                        ip = this._ip,
                        type = type,
                        direction = direction,
                        x = nowX,
                        y = nowY,
                        state = state,
                        text = text
                    });
                }
                if (this.IsRecording)
                {
                    if (this._actions == null)
                    {
                        this._actions = new List<RecordAction>();
                    }
                    switch (type)
                    {
                        case InputType.down:
                        case InputType.move:
                        case InputType.up:
                            this._actions.Add(new RecordAction
                            {
                                X = x,
                                Y = y,
                                Type = type,
                                Time = DateTime.Now
                            });
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 设置授权
        /// </summary>
        public void SetAuth(string auth)
        {
        }

        /// <summary>
        /// 根据录制的操作生成脚本动作（相邻动作之间插入等待）
        /// </summary>
        public List<ScriptAction> GenerateScriptActions()
        {
            // If nothing was recorded, or only ups, the result is null rather than an empty list.
            if (_actions == null || _actions.Count == 0) return null;
            if (_actions.All(x => x.Type == InputType.up)) return null;
            var result = new List<ScriptAction>();
            // Each action is followed by a sleep holding the gap to the next one in milliseconds.
            // For example, a down at 0 ms and an up at 120 ms give down, sleep 120, up.
            for (var i = 0; i < _actions.Count; i++)
            {
                var action = _actions[i];
                result.Add((ScriptAction)action);
                if (i + 1 < _actions.Count)
                {
                    result.Add(new ScriptAction
                    {
                        Type = InputType.sleep,
                        X = (int)(_actions[i + 1].Time - action.Time).TotalMilliseconds
                    });
                }
            }
            // The recording is used up: the list is cleared and dropped, so a second call returns
            // null until new events are recorded.
            _actions.Clear();
            _actions = null;
            return result;
        }

        /// <summary>
        /// 执行脚本动作
        /// </summary>
        public async Task RunScriptActions(List<ScriptAction> actions, ScreenDirection direction,
            CancellationToken cancellationToken = default)
        {
            // The replay runs on a pool thread. The token can stop the start and the MouseOption
            // calls, but the sleeps use Thread.Sleep and do not watch it.
            await Task.Run(async () =>
            {
                foreach (var action in actions)
                {
                    switch (action.Type)
                    {
                        case InputType.down:
                        case InputType.move:
                        case InputType.up:
                            await MouseOption(action.Type, direction, action.X, action.Y, 0, "", cancellationToken);
                            break;
                        case InputType.sleep:
                            // The sleep length is carried in X.
                            Thread.Sleep(action.X);
                            break;
                    }
                }
            }, cancellationToken);
        }

        /// <summary>
        /// 创建界面显示配置
        /// </summary>
        public ShowUICfg CreateUiShowConfig(string uiContent, Dictionary<string, object> config)
        {
            return new ShowUICfg();
        }

        #endregion

        /// <summary>
        /// 通过检查指定的IP地址，判断设备是否已连接。
        /// 如果设备已连接，则执行相应的操作。
        /// </summary>
        /// <param name="okAction">设备连接成功时执行的操作。</param>
        /// <param name="cancellationToken">可选的取消令牌，用于取消异步操作。</param>
        /// <returns>
        /// 一个任务，该任务的结果指示设备是否已连接（true为已连接，false为未连接）。
        /// 如果检查过于频繁，则返回null。
        /// </returns>
        public Task<bool?> CheckConnect(Action okAction, CancellationToken cancellationToken = default)
        {
            // A connected mirror device reports true at once. This skips the eight-second throttle
            // and does not update its timestamp; otherwise the code falls through to the ping.
            if (IsMirrorDevice)
            {
                var mirror = EnsureMirrorStream();
                if (mirror != null && mirror.IsDeviceConnected(_ip, 5000))
                {
                    okAction();
                    return Task.FromResult<bool?>(true);
                }
            }
            // 上一次检查时间到现在是否大于8秒，如果小于返回null
            if (_lastCheckTime.HasValue && (DateTime.Now - _lastCheckTime.Value).TotalSeconds <= 8)
            {
                // A Task holding null, so callers can await it as they await a real check.
                return Task.FromResult<bool?>(null);
            }
            // Stamped before the ping, so a failing ping also blocks checks for eight seconds.
            _lastCheckTime = DateTime.Now;
            // 异步执行操作以进行ping操作
            return Task.Run<bool?>(() =>
            {
                var ping = new Ping();
                // The ping timeout is 60 ms. okAction runs on the pool thread, and only on
                // success.
                var pingReply = ping.Send(_ip, 60);
                if (pingReply?.Status == IPStatus.Success)
                {
                    okAction();
                    return true;
                }
                return false;
            }, cancellationToken);
        }

        /// <summary>
        /// 关闭socket。已改 HTTP，无需实现。
        /// </summary>
        public void SocketClose()
        {
        }

        /// <summary>
        /// 发送
        /// </summary>
        private async Task Send(EifInputDto input)
        {
            // 异步锁
            await SAsyncLock.WaitAsync();
            try
            {
                // State machine across calls: down saves the start point and time, move only notes
                // that a move happened, and up issues one request based on what came before it.
                switch (input.type)
                {
                    case InputType.down:
                        {
                            _lastInputType = input.type;
                            _lastInputTime = DateTime.Now;
                            _startX = input.x;
                            _startY = input.y;
                            break;
                        }
                    case InputType.move:
                        {
                            _lastInputType = input.type;
                            break;
                        }
                    case InputType.up:
                        {
                            if (_lastInputType == InputType.down)
                            {
                                // A down then an up with no move becomes a long click at the start
                                // point for the time held. For example, a press held 80 ms gives
                                // LongClickPoint(x, y, 80), so a quick tap is sent as a short
                                // long-click.
                                await LongClickPoint(_startX, _startY, (int)(DateTime.Now - _lastInputTime).TotalMilliseconds);
                            }
                            else if (_lastInputType == InputType.move)
                            {
                                // A move before the up becomes one swipe from the down point to
                                // the up point. Its duration counts from the down, because move
                                // does not reset the time. For example, a down at (100, 200) and
                                // an up at (300, 200) 350 ms later give SwipeToPoint(100, 200,
                                // 300, 200, 350).
                                await SwipeToPoint(_startX, _startY, input.x, input.y, (int)(DateTime.Now - _lastInputTime).TotalMilliseconds);
                            }
                            // Recording up as the last type makes a repeated up do nothing.
                            _lastInputType = input.type;
                            _lastInputTime = DateTime.Now;
                            break;
                        }
                }
            }
            finally
            {
                SAsyncLock.Release();
            }
        }

        /// <summary>
        /// 发送同步（异步锁）
        /// </summary>
        public async Task SyncSend(EifInputDto input, CancellationToken cancellationToken = default)
        {
            // Same key-versus-touch split as in MouseOption, but without HID, coordinate mapping,
            // sync or recording. Send passes the coordinates straight to the openapi calls.
            if (input.type > InputType.up)
            {
                await InputTypeAction(input.type, input.text, cancellationToken);
            }
            else
            {
                await Send(input);
            }
        }

        /// <summary>
        /// 查询中控设备列表
        /// </summary>
        public static async Task<List<AppState>> SearchDevices()
        {
            try
            {
                // Static, so it queries the fixed local service on port 8020 rather than an
                // instance address, with a 2-second timeout.
                var restClient = ElfControl.Extensions.RestClientFactory.GetBaseClient(2000);
                var request = new RestRequest("http://127.0.0.1:8020/devapi/devicenum", Method.Get);
                var response = await restClient.ExecuteAsync(request);
                // A missing body, an envelope that does not parse, or any exception yields null.
                // The code field is not checked.
                if (response.Content == null) return null;
                var model = JsonConvert.DeserializeObject<EasyClickState<List<AppState>>>(response.Content);
                if (model == null)
                {
                    return null;
                }
                return model.data;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// Envelope of the openapi and devapi replies: a numeric code and a typed data payload.
        /// </summary>
        public class EasyClickState<T>
        {
            public int code { get; set; }
            public T data { get; set; }
        }

        /// <summary>
        /// 精灵心跳状态
        /// </summary>
        public class AppState
        {
            [JsonProperty("battery")]
            public long Battery { get; set; }
            [JsonProperty("charging")]
            public bool Charging { get; set; }
            [JsonProperty("deviceAlias")]
            public string DeviceAlias { get; set; }
            [JsonProperty("deviceId")]
            public string DeviceId { get; set; }
            [JsonProperty("deviceName")]
            public string DeviceName { get; set; }
            [JsonProperty("model")]
            public string Model { get; set; }
            [JsonProperty("orientation")]
            public long Orientation { get; set; }
            [JsonProperty("orientationClick")]
            public long OrientationClick { get; set; }
            [JsonProperty("productVersion")]
            public string ProductVersion { get; set; }
            [JsonProperty("screenHeight")]
            public long ScreenHeight { get; set; }
            [JsonProperty("screenWidth")]
            public long ScreenWidth { get; set; }
            [JsonProperty("serialNo")]
            public string SerialNo { get; set; }
        }

        /// <summary>
        /// Flattened entry for one device from a refreshMsg reply, filled field by field in
        /// GetTouchElfRefreshMsg.
        /// </summary>
        public class RefreshMsg
        {
            public int battery { get; set; }
            public bool isCharging { get; set; }
            public string deviceId { get; set; }
            public string deviceName { get; set; }
            public int orientation { get; set; }
            public int orientationClick { get; set; }
            public string productVersion { get; set; }
            public int screenHeight { get; set; }
            public int screenWidth { get; set; }
            public string serialNo { get; set; }
            public string msg { get; set; }
            public long onlineLongTime { get; set; }
            public bool online { get; set; }
            public bool scriptRunning { get; set; }
            public string scriptName { get; set; }
            public bool serviceOk { get; set; }
            public int port { get; set; }
        }

        #region Prope

        /// <summary>
        /// 是否正在录制
        /// </summary>
        public bool IsRecording { get; set; }

        /// <summary>
        /// 设备宽度
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// 设备高度
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// 精灵脚本运行状态
        /// </summary>
        public LuaStatus Status { get; private set; }

        /// <summary>
        /// 锁定脚本状态
        /// </summary>
        public LockRunType LockRun
        {
            get => GetProperty(() => LockRun);
            set => SetProperty(() => LockRun, value);
        }

        /// <summary>
        /// 锁定脚本时间
        /// </summary>
        public DateTime LockRunTime { get; set; }

        public LuaFile TempMainFile { get; set; }


        /// <summary>
        /// 成功率(5次)
        /// </summary>
        public double Quality
        {
            get => GetProperty(() => Quality);
            set => SetProperty(() => Quality, value);
        }

        /// <summary>
        /// 刷新状态时间
        /// </summary>
        public DateTime RefreshStateTime { get; private set; }

        private void SetQuality(bool success)
        {
            // Locks the instance so that concurrent polls do not interleave the remove, the add
            // and the count.
            lock (this)
            {
                // Keeps at most five outcomes and drops the oldest. For example, true, true,
                // false, true, true gives a Quality of 0.8.
                if (_qualityList.Count >= 5)
                {
                    _qualityList.RemoveAt(0);
                }
                _qualityList.Add(success);
                Quality = _qualityList.Count(x => x) / (_qualityList.Count * 1.0);
            }
        }

        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init(string ip, int port)
        {
            // Must run before any request, because the client URL, the ping and the port test in
            // IsMirrorDevice all use these values.
            _ip = ip;
            _port = port;
            // 读取 HID 配置
            try
            {
                var cfg = this.GetUserConfig();
                if (cfg != null)
                {
                    AutoDiscoverHid = cfg.HidAutoDiscover;
                    HidProfilePath = cfg.HidProfile;
                    // A DeviceHidPort assigned before Init wins over the config port. With neither
                    // set, no board is opened here and EnsureHidReady tries later.
                    var bridgePort = !string.IsNullOrWhiteSpace(DeviceHidPort) ? DeviceHidPort : cfg.HidPort;
                    if (!string.IsNullOrWhiteSpace(bridgePort))
                        EnableHid(bridgePort, cfg.HidProfile);
                }
            }
            catch (Exception ex) { LastHidError = "读取 HID 配置失败: " + ex.Message; }
            if (IsMirrorDevice)
            {
                try
                {
                    var server = EnsureMirrorStream();
                    if (server != null && server.IsListening)
                    {
                        // These copies are captured so the background task targets the address as
                        // of this call.
                        var setupIp = _ip;
                        var setupPort = _port;
                        // 后台把电脑 IP / 56008 / JPEG 配置推送给手机。
                        _ = Task.Run(() =>
                        {
                            // The push runs in the background without being awaited. Its outcome
                            // reaches users only through MirrorStreamStatus and the log.
                            var ok = MirrorDiscovery.PushPcHostTo(setupIp, setupPort, 2000);
                            var text = ok
                                ? "已同步电脑 IP / 56008 / JPEG；请停止后重新开始手机广播"
                                : "配置同步失败：请在手机前台手动填写电脑 IP，选择 JPEG 后重新广播";
                            lock (_mirrorStatusGate) _mirrorConfigStatus = text;
                            MirrorStreamServer.Log("[MirrorStream] " + setupIp + " " + text);
                        });
                    }
                    // A missing server or one that is not listening is logged, and no push is
                    // attempted.
                    if (server == null || !server.IsListening)
                        MirrorStreamServer.Log("[MirrorStream] 服务端未监听: " + (server == null ? "null" : server.Status));
                }
                catch (Exception ex)
                {
                    MirrorStreamServer.Log("[MirrorStream] 启动异常: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Consecutive-timeout streak, reset by each good poll in GetStatus.
        /// </summary>
        int _timeoutCount;
        /// <summary>
        /// Time of the last real ping in CheckConnect; null before the first one.
        /// </summary>
        DateTime? _lastCheckTime;
        InputType _lastInputType;

        /// <summary>
        /// 设备ID获取
        /// </summary>
        public async Task<string> GetDeviceId(CancellationToken cancellationToken = default)
        {
            // The cached state avoids a request. Before the first good poll it asks getDeviceInfo,
            // and the result is null if that fails.
            return _lastElfState?.deviceId ?? (await GetTouchElfStatus(1000, cancellationToken))?.data?.DeviceId;
        }

        /// <summary>
        /// Set on down and cleared on up in MouseOption, whichever path then handles the event.
        /// </summary>
        bool _mouseDown = false;
        /// <summary>
        /// Start point of the current gesture in device coordinates, saved by Send on down.
        /// </summary>
        int _startX;
        int _startY;

        /// <summary>
        /// Decodes the UTF-8 body as the code-and-data envelope. A null body or any exception gives
        /// null.
        /// </summary>
        private async Task<EasyClickState<AppState>> GetTouchElfStatus(int timeOut = 1000, CancellationToken cancellationToken = default)
        {
            try
            {
                var data = await PostTaskAsync("/openapi/getDeviceInfo", new
                {
                    deviceId = _deviceId
                }, timeOut, cancellationToken);
                if (data == null) return null;
                return JsonConvert.DeserializeObject<EasyClickState<AppState>>(Encoding.UTF8.GetString(data));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        private async Task<RefreshMsg> GetTouchElfRefreshMsg(int timeOut = 1000, CancellationToken cancellationToken = default)
        {
            try
            {
                var data = await PostTaskAsync("/openapi/refreshMsg", new
                {
                    deviceIds = new[] { _deviceId }
                }, timeOut, cancellationToken);
                // A null body is thrown as a WebException, which the filter below lets escape so
                // that GetStatus can count it as a timeout.
                if (data == null) throw new WebException("no reply");
                // Parsed dynamically because data is an object keyed by device id. Flags arrive as
                // strings, where only "1" means true, and missing numbers become 0.
                dynamic reply = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(data));
                if (reply == null || reply.code != 0)
                {
                    return null;
                }

                var model = new RefreshMsg();
                // If this device's entry is absent, the member reads below throw, and the catch
                // turns that into null, which GetStatus treats as disconnected.
                var msg = reply.data[_deviceId];
                // A missing battery is 0.
                model.battery = msg.battery == null ? 0 : msg.battery;
                model.isCharging = msg.isCharging != null && msg.isCharging == "1";
                model.deviceId = msg.deviceId;
                model.deviceName = msg.deviceName;
                model.orientation = msg.orientation == null ? 0 : msg.orientation;
                model.orientationClick = msg.orientationClick == null ? 0 : msg.orientationClick;
                model.productVersion = msg.productVersion;
                model.screenHeight = msg.screenHeight == null ? 0 : msg.screenHeight;
                model.screenWidth = msg.screenWidth == null ? 0 : msg.screenWidth;
                model.serialNo = msg.serialNo;
                model.msg = msg.msg;
                model.online = msg.online != null && msg.online == "1";
                model.onlineLongTime = msg.onlineLongTime == null ? 0 : msg.onlineLongTime;
                model.scriptRunning = msg.scriptRunning != null && msg.scriptRunning == "1";
                model.scriptName = msg.scriptName;
                model.serviceOk = msg.serviceOk != null && msg.serviceOk == "1";
                model.port = msg.port == null ? 0 : msg.port;

                return model;
            }
            catch (Exception e) when (!(e is WebException))
            {
                Console.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// 获取运行状态
        /// </summary>
        public async Task<LuaStatus> GetStatus(ElfInfo elfInfo, int timeout = 1000, CancellationToken cancellationToken = default)
        {
            // 镜像化设备固定为空闲。
            if (IsMirrorDevice)
            {
                // Mirror devices always report Free and connected, without sending a request.
                Status = LuaStatus.Free;
                if (elfInfo != null)
                {
                    elfInfo.LuaStatus = LuaStatus.Free;
                    elfInfo.IsConnect = true;
                }
                return LuaStatus.Free;
            }
            try
            {
                var state = await GetTouchElfRefreshMsg(timeout, cancellationToken);
                // An unreadable reply, an empty device id or the offline flag is an immediate
                // Disconnect, with no timeout counting. No reply at all is counted below.
                if (state == null || string.IsNullOrEmpty(state.deviceId) || !state.online)
                {
                    DispatcherHelper.Invoke(() =>
                    {
                        elfInfo.LuaStatus = Status = LuaStatus.Disconnect;
                    });
                    return Status;
                }
                // Cached for GetDeviceId.
                _lastElfState = state;
                // 中控这个版本没有「脚本暂停」态：运行中即报 Run。
                if (!state.scriptRunning)
                {
                    // Both outcomes reset the timeout streak and count as a success; only the
                    // reported status differs.
                    _timeoutCount = 0;
                    SetQuality(true);
                    Status = LuaStatus.Free;
                }
                else
                {
                    _timeoutCount = 0;
                    SetQuality(true);
                    Status = LuaStatus.Run;
                }
                // The ElfInfo updates go through DispatcherHelper.Invoke, and the battery time is
                // stamped on every good poll.
                DispatcherHelper.Invoke(() =>
                {
                    elfInfo.LuaStatus = Status;
                    elfInfo.BatteryLevel = state.battery;
                    elfInfo.IsCharging = state.isCharging;
                    elfInfo.BatteryTime = DateTime.Now;
                    elfInfo.SysVer = state.productVersion;
                    elfInfo.DevName = state.deviceName;
                    elfInfo.IsOpenServer = state.serviceOk;
                });
                return Status;
            }
            catch (WebException)
            {
                // Counts consecutive polls with no reply. Below six, the previous Status is
                // returned unchanged; for example, five timeouts in a row still show the old Run
                // or Free. The sixth marks Disconnect.
                _timeoutCount++;
                SetQuality(false);
                Console.WriteLine($"设备IP:{_ip} 超时 {_timeoutCount} {DateTime.Now:MM:ss}");
                if (_timeoutCount >= _timeoutSum)
                {
                    DispatcherHelper.Invoke(() =>
                    {
                        elfInfo.LuaStatus = Status = LuaStatus.Disconnect;
                    });
                }
                return Status;
            }
            catch (Exception)
            {
                // Any other error marks Disconnect at once, without touching the timeout count.
                DispatcherHelper.Invoke(() =>
                {
                    elfInfo.LuaStatus = Status = LuaStatus.Disconnect;
                });
                return Status;
            }
            finally
            {
                // Stamped on every path, including those that end in an exception.
                RefreshStateTime = DateTime.Now;
            }
        }

        #region 文件操作
        /// <summary>
        /// 获取文件字节
        /// </summary>
        public Task<byte[]> GetFileBytes(string root, string path, string file, int timeout = 1500, CancellationToken cancellationToken = default)
        {
            Console.WriteLine("[EasyClick] GetFileBytes 未接通 root=" + root + " path=" + path + " file=" + file);
            return Task.FromResult<byte[]>(null);
        }

        /// <summary>
        /// 查询文件列表
        /// </summary>
        public Task<EifFilesDto> GetFileList(string root, string path = "", CancellationToken cancellationToken = default)
        {
            Console.WriteLine("[EasyClick] GetFileList 未接通 root=" + root + " path=" + path);
            return Task.FromResult<EifFilesDto>(null);
        }

        /// <summary>
        /// 移除文件
        /// </summary>
        public Task<bool> RemoveFile(string root, string path, string file, CancellationToken cancellationToken = default)
        {
            Console.WriteLine("[EasyClick] RemoveFile 未接通 root=" + root + " path=" + path + " file=" + file);
            return Task.FromResult(false);
        }



        public Task<bool> UploadFile(string filename, string root, string path, int timeout = 10000, CancellationToken cancellationToken = default)
        {
            Console.WriteLine("[EasyClick] UploadFile(按路径) 未接通 root=" + root + " path=" + path + " file=" + filename);
            return Task.FromResult(false);
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        public Task<bool> UploadFile(byte[] allBytes, string name, CancellationToken cancellationToken = default)
        {
            var path = "/scripts";
            var ext = System.IO.Path.GetExtension(name);
            if (ext == ".lua" || ext == ".tsp" || ext == ".e3" || ext == ".tepe" || ext == ".tep")
            {
                path = "/scripts";
            }
            else if (ext == ".so")
            {
                path = "/var/lib";
            }
            else if (ext == ".json" || ext == ".txt" || ext == ".jpg" || ext == ".png")
            {
                path = "/res";
            }
            return UploadFile(allBytes, name, "", path, 10000, cancellationToken);
        }

        public Task<bool> UploadFile(byte[] allBytes, string name, string root, string path = "/", int timeout = 10000, CancellationToken cancellationToken = default)
        {
            Console.WriteLine("[EasyClick] UploadFile 未接通（原为假成功）name=" + name + " path=" + path);
            return Task.FromResult(false);
        }

        /// <summary>
        /// 上传虚拟文件
        /// </summary>
        public Task<bool> UploadVirtualFile(string name, string root = "", string path = "/", CancellationToken cancellationToken = default)
        {
            Console.WriteLine("[EasyClick] UploadVirtualFile 未接通（原为假成功）name=" + name);
            return Task.FromResult(false);
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        public Task<bool> CreateDirectory(string path, int timeout = 10000, CancellationToken cancellationToken = default)
        {
            Console.WriteLine("[EasyClick] CreateDirectory 未接通（原为假成功）path=" + path);
            return Task.FromResult(false);
        }



        /// <summary>
        /// 配置运行配置
        /// </summary>
        public Task UploadConfigFile(Dictionary<string, object> config, CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// 上传运行配置数据
        /// </summary>
        public Task UploadConfigFile(string config, CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// 上传运行配置数据
        /// </summary>
        public Task UploadConfigFile(string config, string file, CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// 快捷开始运行脚本。
        /// </summary>
        public async Task RunLua(string iecPath = null, string name = null, CancellationToken cancellationToken = default)
        {
            // The body's property names, name and iecPath, are taken from the parameters.
            await PostTaskAsync("/openapi/startScript", new
            {
                deviceIds = new[] { _deviceId },
                name,
                iecPath
            }, 1000, cancellationToken);
        }

        /// <summary>
        /// 运行脚本目录（中控 EasyClick 脚本引擎）。
        /// </summary>
        public async Task RunAsync(string luaDir, Dictionary<string, object> config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken = default)
        {
            // Delegates to the script engine created in the constructor.
            await _runServer.RunScript(luaDir, config, showUiCfg, cancellationToken);
        }

        /// <summary>
        /// 直接运行脚本文本内容。
        /// </summary>
        public async Task<bool> RunLuaContentAsync(string content, CancellationToken cancellationToken = default)
        {
            // Clears any run lock before running the text.
            LockRun = LockRunType.None;
            return await _runServer.RunLuaContentAsync(content, cancellationToken);
        }

        /// <summary>
        /// 停止精灵脚本
        /// </summary>
        public async Task StopLuaAsync(int mode = 0, bool isCancelForeRun = true, CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/stopScript",
                new
                {
                    deviceIds = new[] { _deviceId }
                }, 1000, cancellationToken);
        }

        /// <summary>
        /// 一键启动脚本连接
        /// </summary>
        public async Task StartAutoEnv(CancellationToken cancellationToken = default)
        {
            // Uses a 10-second timeout, longer than the 1-second timeout of the other calls.
            await PostTaskAsync("/openapi/startAutoEnv",
                new
                {
                    deviceId = _deviceId
                }, 10000, cancellationToken);
        }

        /// <summary>
        /// 结束精灵控件
        /// </summary>
        public async Task CloseEnv(CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/closeEnv",
                new
                {
                    deviceId = _deviceId
                }, 1000, cancellationToken);
        }

        /// <summary>
        /// 刷新设备链接
        /// </summary>
        public async Task ResetUsbConn(CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/resetUsbConn",
                new
                {
                    deviceId = _deviceId
                }, 1000, cancellationToken);
        }

        /// <summary>
        /// 重启设备
        /// </summary>
        public async Task Reboot(CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/reboot",
                new
                {
                    deviceId = _deviceId
                }, 1000, cancellationToken);
        }

        /// <summary>
        /// 修正
        /// </summary>
        public async Task Repair(CancellationToken cancellationToken = default)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// 清理文件
        /// </summary>
        public async Task ClearFile(CancellationToken cancellationToken = default)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// 登出并清空授权
        /// </summary>
        public async Task Logout(CancellationToken cancellationToken = default)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// 配置精灵路径
        /// </summary>
        public async Task<bool> SetLuaPath(string path, CancellationToken cancellationToken = default)
        {
            return await Task.FromResult(true);
        }

        /// <summary>
        /// 脚本加密（EasyClick 无此 API）。
        /// </summary>
        public Task<(string, byte[])> EncryptScript(string name)
        {
            Console.WriteLine("[EasyClick] EncryptScript 不支持（中控 API 无此能力）name=" + name);
            return Task.FromResult<(string name, byte[] bytes)>((null, null));
        }

        /// <summary>
        /// 脚本文件夹加密（EasyClick 无此 API）。
        /// </summary>
        public Task<bool> EncryptScript(string luaDir, string saveDir)
        {
            Console.WriteLine("[EasyClick] EncryptScript 不支持 luaDir=" + luaDir + " saveDir=" + saveDir);
            return Task.FromResult(false);
        }

        #region 私有方法

        /// <summary>
        /// 基础配置
        /// </summary>
        private RestClient GetBaseClient(int timeout, string baseUrl = null)
        {
            // The base URL is built from the current _ip and _port on each call, so requests
            // follow any later Init.
            return ElfControl.Extensions.RestClientFactory.GetBaseClient(timeout, baseUrl ?? $"http://{_ip}:{_port}");
        }

        /// <summary>
        /// 下载数据请求
        /// </summary>
        private async Task<byte[]> DownloadDataTaskAsync(string resource, int timeout = 6000, CancellationToken cancellationToken = default)
        {
            try
            {
                var restClient = GetBaseClient(timeout, null);
                var request = new RestRequest(resource, Method.Get);
                var response = await restClient.ExecuteAsync(request, cancellationToken);
                return response.RawBytes;
            }
            catch (WebException e)
            {
                HandleWebException(e);
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// POST 请求
        /// </summary>
        private async Task<byte[]> PostTaskAsync(string resource, object data, int timeout = 1000, CancellationToken cancellationToken = default)
        {
            // Builds a new client per request with the given timeout and sends the object as the
            // JSON body. It returns the raw body, which may be null; any exception also gives
            // null, so every failure reaches the caller as null.
            try
            {
                var restClient = GetBaseClient(timeout, null);
                var request = new RestRequest(resource, Method.Post);
                request.AddJsonBody(data);
                var response = await restClient.ExecuteAsync(request, cancellationToken);
                return response.RawBytes;
            }
            catch (WebException e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 处理异常
        /// </summary>
        /// <param name="exception">异常</param>
        private int HandleWebException(WebException exception)
        {
            // Return codes: -5 once the timeout streak reaches six, -3 for a protocol error, -4
            // for a timeout below the limit, and 0 otherwise. Protocol errors raise the count
            // without lowering Quality.
            if (_timeoutCount >= _timeoutSum) return -5;
            if (exception.Status == WebExceptionStatus.ProtocolError)
            {
                _timeoutCount++;
                return -3;
            }
            if (exception.Status == WebExceptionStatus.Timeout)
            {
                _timeoutCount++;
                SetQuality(false);
                Console.WriteLine($"设备IP:{_ip} 取图超时 {_timeoutCount} {DateTime.Now:MM:ss}");
                if (_timeoutCount >= _timeoutSum)
                {
                    // The error event fires once, on the timeout that brings the count to six.
                    // Later calls return -5 at the top without publishing.
                    this.GetEvent<ElfApiErrorEvent>().Publish((_ip, _timeoutCount));
                    return -5;
                }
                else
                {
                    return -4;
                }
            }
            return 0;
        }

        #endregion
    }
}
