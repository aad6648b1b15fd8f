/*
 * Controls one device over two channels. HTTP requests to ip:port carry snapshots, key and text
 * events, status polls, file operations and script runs. A websocket on fixed port 51008 carries
 * touch down, move and up. MouseOption maps view coordinates to device coordinates by screen
 * direction, sends them, republishes them for synchronized control and optionally records them;
 * GenerateScriptActions turns a recording into a timed script that RunScriptActions replays
 * through MouseOption. GetStatus and HandleWebException share a consecutive-failure counter and a
 * five-sample success window that drives Quality. Init must run before any request, because the ip
 * and port build every URL.
 */
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.Servers.Interfaces;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using WebSocketSharp;
using GalvaTro.Wpf.Util;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;
using Form = System.Windows.Forms;
using Method = RestSharp.Method;

namespace ElfControl.Servers.TouchSprite
{
    public class ElfControlSocket : BindableBase, IAPIElfControl
    {
        /// <summary>
        /// Runs script folders and Lua content and uploads config files on this device's behalf; it
        /// gets this instance so it can call back into the HTTP methods.
        /// </summary>
        private readonly RunLuaServer _luaServer;
        /// <summary>
        /// Touches captured while IsRecording is set, in raw view coordinates; created lazily on
        /// the first recorded touch and discarded by GenerateScriptActions.
        /// </summary>
        private List<RecordAction> _actions;
        /// <summary>
        /// Sent as an "auth" header on every request when not blank; set only through SetAuth.
        /// </summary>
        private string _auth;
        /// <summary>
        /// Filled by CheckConnect and refreshed by GetStatus on a 400 reply; null means the device
        /// never answered /deviceid.
        /// </summary>
        private string _deviceId;
        /// <summary>
        /// Guards the swap of _ws and the reconnect timestamp so concurrent senders don't create or
        /// tear down sockets twice.
        /// </summary>
        private readonly object _wsLock = new object();
        private System.DateTime _lastReconnectTime = System.DateTime.MinValue;
        private string _ip;
        private int _port;
        /// <summary>
        /// The websocket port is fixed and independent of the HTTP _port passed to Init.
        /// </summary>
        private const int WsPort = 51008;
        private WebSocket _ws;
        /// <summary>
        /// Set by a down and cleared by an up, so moves arriving outside a press are dropped
        /// instead of sent as stray drags.
        /// </summary>
        private bool _mouseDown;
        /// <summary>
        /// Number of consecutive failed requests after which the device is reported as timed out.
        /// </summary>
        private readonly int _timeoutSum = 6;
        /// <summary>
        /// Counts consecutive failures; GetStatus resets it on any f00/f01 reply, and
        /// HandleWebException stops counting once it reaches _timeoutSum.
        /// </summary>
        private int _timeoutCount;
        /// <summary>
        /// Start time of the last CheckConnect, used to throttle checks to one per 8 seconds.
        /// </summary>
        private DateTime? _lastCheckTime;
        /// <summary>
        /// Rolling window of the last five request outcomes used to compute Quality.
        /// </summary>
        private readonly List<bool> _qualityList = new List<bool>();
        public ElfControlSocket()
        {
            // Starts at full quality, so a device reads as healthy before any sample is recorded.
            Quality = 1;
            _luaServer = new RunLuaServer(this);
        }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool IsRecording { get; set; }
        public LuaStatus Status { get; private set; }
        public LockRunType LockRun
        {
            get => GetProperty(() => LockRun);
            set => SetProperty(() => LockRun, value);
        }
        public DateTime LockRunTime { get; set; }
        public LuaFile TempMainFile { get; set; }
        /// <summary>
        /// Fraction from 0 to 1 of successful samples in the rolling window; raises change
        /// notification through SetProperty for binding.
        /// </summary>
        public double Quality
        {
            get => GetProperty(() => Quality);
            set => SetProperty(() => Quality, value);
        }
        public DateTime RefreshStateTime { get; private set; }
        /// <summary>
        /// Pushes one outcome into a five-slot window, dropping the oldest first, then recomputes
        /// the success ratio. Example: window [true, true, false, true] plus a new true gives five
        /// entries, four true, so Quality = 0.8; one more false evicts the first true and gives
        /// [true, false, true, true, false] = 0.6.
        /// </summary>
        private void SetQuality(bool success)
        {
            lock (this)
            {
                if (_qualityList.Count >= 5)
                {
                    _qualityList.RemoveAt(0);
                }

                _qualityList.Add(success);
                Quality = _qualityList.Count(x => x) / (_qualityList.Count * 1.0);
            }
        }

        /// <summary>
        /// Only stores the address; no connection is opened here, and the websocket opens lazily on
        /// the first touch.
        /// </summary>
        public void Init(string ip, int port)
        {
            _ip = ip;
            _port = port;
        }

        /// <summary>
        /// Checks reachability by ping and then /deviceid, and invokes okAction only when both
        /// succeed. Within 8 seconds of the previous call it returns a task holding null. The timestamp is taken before the work
        /// runs, so a check that is still running also blocks new ones.
        /// </summary>
        public Task<bool?> CheckConnect(Action okAction, CancellationToken cancellationToken = default)
        {
            if (_lastCheckTime != null && (DateTime.Now - _lastCheckTime.Value).TotalSeconds <= 8)
            {
                return Task.FromResult<bool?>(null);
            }
            _lastCheckTime = DateTime.Now;
            return Task.Run<bool?>(async () =>
            {
                var ping = new Ping();
                // The ping uses a 10 ms timeout, so only a quickly answering host on the local
                // network passes; a slower device yields false without the HTTP probe.
                var reply = ping.Send(_ip, 10);
                if (reply?.Status == IPStatus.Success)
                {
                    // A non-null id, even an empty string, counts as connected; null comes back
                    // when the request itself failed.
                    _deviceId = await GetDeviceId(cancellationToken);
                    if (_deviceId != null)
                    {
                        okAction();
                        return true;
                    }
                }

                return false;
            }, cancellationToken);
        }

        #region Api

        /// <summary>
        /// Requests a heavily compressed JPEG scaled by Scale for live preview, with a 3 s timeout;
        /// orient is sent only when a direction is given. Returns null when the request throws.
        /// </summary>
        public async Task<byte[]> GetSnapshotImageAsync(ScreenDirection? direction, CancellationToken cancellationToken = default)
        {
            return direction != null
                ? await DownloadDataTaskAsync(
                    $"/snapshot1?ext=jpg&compress=0.00001&scale={Scale}&orient={(int) direction.Value}", 3000,
                    cancellationToken)
                : await DownloadDataTaskAsync($"/snapshot1?ext=jpg&compress=0.00001&scale={Scale}", 3000,
                    cancellationToken);
        }

        /// <summary>
        /// Full-resolution PNG with no scale or compression parameters and a longer 5 s timeout
        /// than the preview.
        /// </summary>
        public async Task<byte[]> GetSnapshotFullImageAsync(ScreenDirection? direction, CancellationToken cancellationToken = default)
        {
            return direction != null
                ? await DownloadDataTaskAsync($"/snapshot?ext=png&orient={(int) direction.Value}", 5000,
                    cancellationToken)
                : await DownloadDataTaskAsync($"/snapshot?ext=png", 5000, cancellationToken);
        }

        public async Task Home(CancellationToken cancellationToken = default)
        {
            await GetStringTaskAsync("/event?type=20&state=0&text=", 1000, cancellationToken);
        }

        /// <summary>
        /// Entry point for user input. Touch types (down, move, up) are mapped to device pixels and
        /// sent over the websocket; every InputType value above move goes to the /event HTTP route
        /// unmapped. Both paths republish the action when this device is the main one under
        /// synchronized control, and only socket-bound touches are recorded.
        /// </summary>
        public async Task MouseOption(
            InputType type,
            ScreenDirection direction,
            int x = 0,
            int y = 0,
            int state = 0,
            string text = "", CancellationToken cancellationToken = default)
        {
            switch (type)
            {
                case InputType.down:
                    _mouseDown = true;
                    break;
                case InputType.move:
                    // A move without a preceding down becomes none and is discarded below; this
                    // also filters hover movement.
                    if (!_mouseDown)
                    {
                        type = InputType.none;
                    }
                    break;
                case InputType.up:
                    _mouseDown = false;
                    // An up with no socket returns before reaching Send, so a release never opens
                    // a new connection on its own.
                    if (_ws == null)
                        return;
                    break;
            }

            if (type == InputType.none)
                return;
            // Relies on the enum order: values after move are treated as non-touch events.
            if (type > InputType.move)
            {
                // 非 socket 事件类型（点击/滚动/键盘等）走 HTTP 路由
                await GetStringTaskAsync($"/event?type={(int)type}&state={state}&text={InputEncode(text)}", 1000, cancellationToken);
                // The HTTP path publishes the caller's raw x and y, while the socket path below
                // publishes the mapped device coordinates.
                if (RuntimeData.SyncControl && RuntimeData.MainControlIp == _ip)
                {
                    this.GetEvent<SyncActionEvent>().Publish(new SyncAction
                    {
                        ip = _ip,
                        type = type,
                        direction = direction,
                        x = x,
                        y = y,
                        state = state,
                        text = text
                    });
                }
                return;
            }

            // Normalizes the view position to fractions of the displayed image, so Width and
            // Height must be the current on-screen size and not zero.
            double wB = x / Width;
            double hB = y / Height;
            int nowX;
            int nowY;
            // Each case maps the fractions onto a 750 by 1334 device grid (IphoneWidth by
            // IphoneHeight) for that orientation. The TapCoordsEvent value always comes out as
            // (IphoneHeight·wB, IphoneWidth·hB). Example: wB = 0.25, hB = 0.5 gives (333, 375) in
            // every case, while the coordinates sent to the device differ per orientation.
            switch (direction)
            {
                // Example: wB = 0.25, hB = 0.5 gives nowX = 1334·0.25 = 333 and nowY = 750·0.5 =
                // 375.
                case ScreenDirection.HomeDown:
                    nowX = (int) (IphoneHeight * wB);
                    nowY = (int) (IphoneWidth * hB);
                    if (type == InputType.down)
                    {
                        this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(_ip, nowX, nowY));
                    }
                    break;
                case ScreenDirection.HomeRight:
                    // Example: wB = 0.25, hB = 0.5 gives nowX = 1334 − 375 = 959 and nowY = 333;
                    // the published tap (333, 1334 − 959 = 375) undoes the rotation.
                    nowX = IphoneHeight - (int) (IphoneWidth * hB);
                    nowY = (int) (IphoneHeight * wB);
                    if (type == InputType.down)
                    {
                        this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(_ip, nowY, IphoneHeight - nowX));
                    }
                    break;
                case ScreenDirection.HomeLeft:
                    // Example: wB = 0.25, hB = 0.5 gives nowX = 375 and nowY = 750 − 333 = 417;
                    // the published tap (750 − 417 = 333, 375) undoes the rotation.
                    nowX = (int) (IphoneWidth * hB);
                    nowY = IphoneWidth - (int) (IphoneHeight * wB);
                    if (type == InputType.down)
                    {
                        this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(_ip, IphoneWidth - nowY, nowX));
                    }
                    break;
                // Any other direction value throws before anything is sent.
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }

            // Send does not wait for delivery; when the socket is not open the input is dropped
            // and a background reconnect is scheduled.
            Send(new EifInputDto {type = type, x = nowX, y = nowY, state = state, text = text});
            if (RuntimeData.SyncControl && RuntimeData.MainControlIp == _ip)
            {
                this.GetEvent<SyncActionEvent>().Publish(new SyncAction
                {
                    ip = _ip,
                    type = type,
                    direction = direction,
                    x = nowX,
                    y = nowY,
                    state = state,
                    text = text
                });
            }
            // 录制
            if (IsRecording)
            {
                // Recording stores the unmapped view coordinates with a timestamp, so a replay
                // must pass the same direction and view size to map identically.
                if (_actions == null)
                {
                    _actions = new List<RecordAction>();
                }

                switch (type)
                {
                    case InputType.down:
                    case InputType.up:
                    case InputType.move:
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
        }

        
        public double Scale { get; set; } = 1;
        public int IphoneWidth { get; set; } = 750;
        public int IphoneHeight { get; set; } = 1334;
        /// <summary>
        /// Turns the recording into a replayable list with a sleep between neighbouring actions
        /// whose X holds the gap in milliseconds. Example: down at 0 ms, move at 40 ms, up at 100
        /// ms gives down, sleep 40, move, sleep 60, up. Returns null when nothing was recorded or
        /// only ups were, and otherwise clears the recording.
        /// </summary>
        public List<ScriptAction> GenerateScriptActions()
        {
            if (_actions == null || _actions.Count == 0) return null;
            if (_actions.All(x => x.Type == InputType.up)) return null;
            var scripts = new List<ScriptAction>();
            for (var i = 0; i < _actions.Count; i++)
            {
                var action = _actions[i];
                // RecordAction is stored directly as a ScriptAction, so its X, Y and Type carry
                // over; no sleep follows the last action.
                scripts.Add(action);
                if (i + 1 < _actions.Count)
                    scripts.Add(new ScriptAction {Type = InputType.sleep, X = (int) (_actions[i + 1].Time - action.Time).TotalMilliseconds});
            }

            _actions.Clear();
            _actions = null;
            return scripts;
        }

        /// <summary>
        /// Replays on a worker thread through MouseOption, so coordinates are remapped with the
        /// given direction and the mouse-down rule still applies. Sleeps block that thread for
        /// their full length; the token is not checked between actions once the loop has started.
        /// </summary>
        public async Task RunScriptActions(List<ScriptAction> actions, ScreenDirection direction, CancellationToken cancellationToken = default)
        {
            await Task.Run(async () =>
            {
                foreach (var action in actions)
                {
                    switch (action.Type)
                    {
                        case InputType.down:
                        case InputType.up:
                        case InputType.move:
                            await MouseOption(action.Type, direction, action.X, action.Y, 0, "", cancellationToken);
                            break;
                        case InputType.sleep:
                            Thread.Sleep(action.X);
                            break;
                    }
                }
            }, cancellationToken);
        }

        public ShowUICfg CreateUiShowConfig(string uiContent, Dictionary<string, object> config)
        {
            return ElfConfigServer.CreateUiShowConfig(uiContent, config);
        }

        public async Task RunLua(string path = null, string name = null, CancellationToken cancellationToken = default)
        {
            await GetStringTaskAsync("/runLua", 1000, cancellationToken);
        }

        public async Task RunAsync(string luaDir, Dictionary<string, object> config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken = default)
        {
            await _luaServer.RunScript(luaDir, config, showUiCfg, cancellationToken);
        }

        /// <summary>
        /// Clears LockRun before handing the content to the Lua server.
        /// </summary>
        public async Task<bool> RunLuaContentAsync(string content, CancellationToken cancellationToken = default)
        {
            LockRun = LockRunType.None;
            return await _luaServer.RunLuaContentAsync(content, cancellationToken);
        }

        /// <summary>
        /// mode 0 only stops the script; mode 1 also presses Home; mode 2 presses Home and then
        /// runs a Lua snippet that closes every installed app that is running. isCancelForeRun
        /// decides whether LockRun is cleared; mode 2 clears it anyway through RunLuaContentAsync.
        /// </summary>
        public async Task StopLuaAsync(int mode = 0, bool isCancelForeRun = true,
            CancellationToken cancellationToken = default)
        {
            if (isCancelForeRun)
            {
                LockRun = LockRunType.None;
            }

            await GetStringTaskAsync($"/stopLua", 1000, cancellationToken);
            if (mode == 1)
            {
                await Home(cancellationToken);
            }
            else if (mode == 2)
            {
                await Home(cancellationToken);
                await RunLuaContentAsync(
                    "require \"TSLib\" tb = getInstalledApps(); for k,v in pairs(tb) do if appIsRunning(v) == 1 then closeApp(v);end end", cancellationToken);
            }
        }

        /// <summary>
        /// reboot type=1 restarts the device; Logout uses the same route with type=0.
        /// </summary>
        public async Task Reboot(CancellationToken cancellationToken = default)
        {
            await GetStringTaskAsync("/reboot?type=1", 1000, cancellationToken);
        }

        /// <summary>
        /// Deletes the config-root entries whose names start with zk.config, zkconfig or mainlua;
        /// when the listing fails nothing is deleted. Deletions run one after another, and a failed
        /// delete does not stop the loop.
        /// </summary>
        public async Task Repair(CancellationToken cancellationToken = default)
        {
            var fileList = await GetFileList("config", "/", cancellationToken);
            if (fileList?.Files == null)
            {
                Console.WriteLine("获取config目录失败");
                return;
            }

            foreach (var file in fileList.Files)
            {
                if (file.StartsWith("zk.config")
                    || file.StartsWith("zkconfig")
                    || file.StartsWith("mainlua"))
                {
                    await RemoveFile("config", "/", file, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Empties the config, res, log and lua roots one level deep, except the four named key and
        /// config files. A root whose listing fails is skipped and the others are still cleaned.
        /// </summary>
        public async Task ClearFile(CancellationToken cancellationToken = default)
        {
            var dirs = new[]
            {
                "config",
                "res",
                "log",
                "lua",
            };
            foreach (var dir in dirs)
            {
                var fileList = await GetFileList(dir, "/", cancellationToken);
                if (fileList?.Files == null)
                    continue;
                foreach (var file in fileList.Files)
                {
                    if (file == "public.key"
                        || file == "remote.key"
                        || file == "screen.cfg"
                        || file == "config.plist")
                        continue;
                    await RemoveFile(dir, "/", file, cancellationToken);
                }
            }
        }

        public async Task Logout(CancellationToken cancellationToken = default)
        {
            await GetStringTaskAsync("/reboot?type=0", 1000, cancellationToken);
        }

        /// <summary>
        /// Returns null when the request throws, and otherwise the raw response body, which can be
        /// empty.
        /// </summary>
        public async Task<string> GetDeviceId(CancellationToken cancellationToken = default)
        {
            return await GetStringTaskAsync("/deviceid", 1000, cancellationToken);
        }

        /// <summary>
        /// Polls /status and maps the reply: empty means Timeout, f00 means Free, f01 means Run,
        /// and any other text means Record. Only f00 and f01 reset the failure counter and count as
        /// successful samples. The result is written to elfInfo on the UI thread, and
        /// RefreshStateTime is stamped on every path.
        /// </summary>
        public async Task<LuaStatus> GetStatus(ElfInfo elfInfo, int timeout = 4000,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest("/status");
                SetClientAuth(request);
                var response = await client.ExecuteAsync(request, cancellationToken);
                var data = response.Content;
                if (string.IsNullOrWhiteSpace(data))
                {
                    // An empty body sets Timeout at once without touching the failure counter or
                    // the quality window.
                    Status = LuaStatus.Timeout;
                }
                else if (data.StartsWith("f00"))
                {
                    _timeoutCount = 0;
                    SetQuality(true);
                    Status = LuaStatus.Free;
                    _timeoutCount = 0;
                }
                else if (data.StartsWith("f01"))
                {
                    _timeoutCount = 0;
                    SetQuality(true);
                    Status = LuaStatus.Run;
                    _timeoutCount = 0;
                }
                else
                {
                    Status = LuaStatus.Record;
                }

                // Looks at elfInfo's previous status, before this poll's value is written below.
                if (elfInfo.ClientType != 1 && (elfInfo.LuaStatus != LuaStatus.Denied && elfInfo.LuaStatus != LuaStatus.Timeout))
                {
                    DispatcherHelper.Invoke(() => { elfInfo.ClientType = 1; });
                }

                DispatcherHelper.Invoke(() => elfInfo.LuaStatus = Status);
                return Status;
            }
            catch (WebException e)
            {
                // A 400 reply means the API refused access: the device is marked Denied at once
                // and does not count as a timeout.
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    if (e.Message.Contains("(400)"))
                    {
                        Console.WriteLine("设备IP:" + _ip + " api权限不足");
                        // The id is re-read only when one was already known.
                        if (!string.IsNullOrWhiteSpace(_deviceId))
                        {
                            _deviceId = await GetDeviceId(cancellationToken);
                        }

                        DispatcherHelper.Invoke(() =>
                        {
                            elfInfo.LuaStatus = Status = LuaStatus.Denied;
                        });
                        return Status;
                    }
                }

                // Other web errors mark the device Timeout only after six consecutive failures;
                // below that, the previous Status is returned unchanged and elfInfo is left as it
                // was.
                _timeoutCount++;
                SetQuality(false);
                Console.WriteLine($"设备IP:{_ip} 超时 {_timeoutCount} {DateTime.Now:MM:ss}");
                if (_timeoutCount >= _timeoutSum)
                {
                    DispatcherHelper.Invoke(() =>
                    {
                        elfInfo.LuaStatus = Status = LuaStatus.Timeout;
                    });
                    return Status;
                }
            }
            catch (Exception)
            {
                DispatcherHelper.Invoke(() =>
                {
                    elfInfo.LuaStatus = Status = LuaStatus.Timeout;
                });
            }
            finally
            {
                RefreshStateTime = DateTime.Now;
            }

            return Status;
        }
        

        /// <summary>
        /// File name and sub-path go in URL-encoded headers while the root is sent as is. Returns
        /// null on a request exception.
        /// </summary>
        public Task<byte[]> GetFileBytes(string root, string path, string file, int timeout = 1500, CancellationToken cancellationToken = default)
        {
            var header = new WebHeaderCollection
            {
                ["Root"] = root,
                ["Path"] = HttpUtility.UrlEncode(path),
                ["file"] = HttpUtility.UrlEncode(file)
            };
            SetHeadAuth(header);
            return DownloadDataTaskAsync("/getFile", header, timeout, cancellationToken);
        }

        /// <summary>
        /// Returns null when the request fails or the body is not valid JSON for EifFilesDto;
        /// callers check Files for null as well.
        /// </summary>
        public Task<EifFilesDto> GetFileList(string root, string path = "/", CancellationToken cancellationToken = default)
        {
            var header = new WebHeaderCollection
            {
                ["Root"] = root,
                ["Path"] = HttpUtility.UrlEncode(path)
            };
            SetHeadAuth(header);
            return GetDtoTaskAsync<EifFilesDto>("/getFileList",header, 1500, cancellationToken);
        }

        /// <summary>
        /// Reads the whole local file into memory and uploads it under its own name; a missing file
        /// throws before any request is made.
        /// </summary>
        public Task<bool> UploadFile(string filename, string root, string path, int timeout = 10000, CancellationToken cancellationToken = default)
        {
            return UploadFile(File.ReadAllBytes(filename), Path.GetFileName(filename), root, path, timeout, cancellationToken);
        }

        /// <summary>
        /// Picks the device root from the extension: .lua and .tsp go to lua, .so goes to plugin,
        /// everything else goes to res. The comparison is case sensitive, so "main.LUA" lands in
        /// res while "main.lua" lands in lua.
        /// </summary>
        public Task<bool> UploadFile(byte[] allBytes, string name, CancellationToken cancellationToken = default)
        {
            var root = "res";
            var ext = Path.GetExtension(name);
            if (ext == ".lua" || ext == ".tsp")
            {
                root = "lua";
            }
            if (ext == ".so")
            {
                root = "plugin";
            }
            if (ext == ".json"
                || ext == ".txt"
                || ext == ".jpg"
                || ext == ".png")
            {
                root = "res";
            }
            return UploadFile(allBytes, name, root, "/", 10000, cancellationToken);
        }

        /// <summary>
        /// Uploads a zero-byte file under the given name, creating an empty file on the device.
        /// </summary>
        public Task<bool> UploadVirtualFile(string name, string root = "lua", string path = "/", CancellationToken cancellationToken = default)
        {
            return UploadFile(Array.Empty<byte>(), name, root, path, 10000, cancellationToken);
        }

        /// <summary>
        /// Posts {"path": ...} as JSON; true only when the device replies with exactly "ok", and a
        /// failed request becomes false.
        /// </summary>
        public async Task<bool> SetLuaPath(string path, CancellationToken cancellationToken = default)
        {
            var ret = await PostDataTaskAsync("/setLuaPath", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new {path})), 1000, cancellationToken);
            return ret ?? false;
        }

        #endregion

        #region 文件

        /// <summary>
        /// Success means the body is exactly "ok"; an exception becomes false, so callers can't
        /// tell a refusal from an unreachable device.
        /// </summary>
        public async Task<bool> RemoveFile(string root, string path, string file, CancellationToken cancellationToken = default)
        {
            var header = new WebHeaderCollection
            {
                ["Root"] = root,
                ["Path"] = HttpUtility.UrlEncode(path),
                ["file"] = HttpUtility.UrlEncode(file)
            };
            SetHeadAuth(header);
            var ret = await GetSuccessTaskAsync("/rmFile", header, 1000, cancellationToken);
            return ret ?? false;
        }

        /// <summary>
        /// Sends the raw bytes as the body with the touchsprite/uploadfile content type, and names
        /// the target through the root, path and filename headers.
        /// </summary>
        public async Task<bool> UploadFile(byte[] allBytes, string name, string root, string path = "/", int timeout = 10000,
            CancellationToken cancellationToken = default)
        {
            var header = new WebHeaderCollection
            {
                ["Content-Type"] = "touchsprite/uploadfile",
                ["root"] = root,
                ["path"] = HttpUtility.UrlEncode(path),
                ["filename"] = HttpUtility.UrlEncode(name)
            };
            SetHeadAuth(header);
            var ret = await PostDataTaskAsync("/upload", allBytes, "touchsprite/uploadfile", header, timeout, cancellationToken);
            return ret ?? false;
        }

        #endregion

        #region Socket

        /// <summary>
        /// Returns at once if an open socket exists. Otherwise it creates a new socket under the
        /// lock and connects outside it, so a slow connect doesn't hold other threads on the lock.
        /// A failed connect is only logged and leaves the unopened socket in _ws, which Send then
        /// sees as not open.
        /// </summary>
        private void SocketConnect()
        {
            WebSocket ws;
            lock (_wsLock)
            {
                if (_ws != null && _ws.ReadyState == WebSocketState.Open)
                    return;
                ws = new WebSocket($"ws://{_ip}:{WsPort}");
                _ws = ws;
            }
            try
            {
                ws.Connect();
                Console.WriteLine("连接" + _ip);
            }
            catch (Exception ex)
            {
                Console.WriteLine("WS 连接失败 " + _ip + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Detaches the socket under the lock before closing it, so a concurrent Send sees null and
        /// reconnects instead of using a closing socket.
        /// </summary>
        public void SocketClose()
        {
            WebSocket ws;
            lock (_wsLock)
            {
                ws = _ws;
                _ws = null;
            }
            try { ws?.CloseAsync(); }
            catch (Exception ex) { Console.WriteLine("WS 关闭异常 " + _ip + ": " + ex.Message); }
            Console.WriteLine("断开" + _ip);
        }

        /// <summary>
        /// Allows at most one reconnect every 3 seconds; the timestamp is updated under the lock
        /// before the task starts, so touch bursts during an outage don't spawn a reconnect per
        /// event.
        /// </summary>
        private void ReconnectInBackground()
        {
            lock (_wsLock)
            {
                if ((System.DateTime.Now - _lastReconnectTime).TotalSeconds < 3)
                    return;
                _lastReconnectTime = System.DateTime.Now;
            }

            // Closes and reopens on a worker thread so the caller's input path never waits for the
            // handshake.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    SocketClose();
                    SocketConnect();
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("WS 重连异常 " + _ip + ": " + ex.Message);
                }
            });
        }

        private void Ws_OnOpen(object sender, EventArgs e)
        {
            Console.WriteLine("CONNECTED");
        }
        private void Ws_OnClose(object sender, CloseEventArgs e)
        {
            Console.WriteLine("DISCONNECTED");
        }
        private void Ws_OnMessage(object sender, MessageEventArgs e)
        {
            Console.WriteLine("RESPONSE:" + e.Data);
            _ws.Close();
        }
        private void Ws_OnError(object sender, ErrorEventArgs e)
        {
            Console.WriteLine("ERROR:" + e.Message);
        }

        /// <summary>
        /// Connects synchronously only when no socket exists; when the socket is in any other state
        /// than Open, this input is dropped and a throttled background reconnect is scheduled.
        /// </summary>
        private void Send(EifInputDto input)
        {
            var ws = _ws;
            if (ws == null)
            {
                SocketConnect();
                ws = _ws;
            }
            if (ws != null && ws.ReadyState == WebSocketState.Open)
            {
                var dto = new EifControlDto
                {
                    input = input
                };
                // The input is wrapped in an EifControlDto and sent as JSON text.
                ws.Send(JsonConvert.SerializeObject(dto));
            }
            else
            {
                ReconnectInBackground();
            }
        }

        /// <summary>
        /// Replays an action received from the main device: HTTP types go to /event, and touches go
        /// straight to the socket with no coordinate mapping, mouse-down filtering, recording or
        /// republishing.
        /// </summary>
        public async Task SyncSend(EifInputDto input, CancellationToken cancellationToken = default)
        {
            if (input.type > InputType.move)
            {
                // 非 socket 事件类型（点击/滚动/键盘等）走 HTTP 路由
                await GetStringTaskAsync(
                    $"/event?type={(int)input.type}&state={input.state}&text={InputEncode(input.text)}",
                    1000, cancellationToken);
                return;
            }
            Send(input);
        }

        #endregion

        #region Lua

        /// <summary>
        /// Blank or whitespace-only text becomes an empty parameter; anything else is URL-encoded
        /// for the query string.
        /// </summary>
        private string InputEncode(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;
            return HttpUtility.UrlEncode(text);
        }

        #endregion

        #region Private

        private RestClient GetBaseClient(int timeout, string baseUrl = null)
        {
            return RestClientFactory.GetBaseClient(timeout, baseUrl ?? $"http://{_ip}:{_port}");
        }

        /// <summary>
        /// Returns the raw body bytes of the response, which can be null or empty when the device
        /// sent nothing; thrown errors become null.
        /// </summary>
        private async Task<byte[]> DownloadDataTaskAsync(string resource, int timeout = 6000, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource, Method.Get);
                SetClientAuth(request);
                var response = await client.ExecuteAsync(request, cancellationToken);
                return response.RawBytes;
            }
            catch (WebException exception)
            {
                HandleWebException(exception);
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies each header entry onto the request, then adds auth.
        /// </summary>
        private async Task<byte[]> DownloadDataTaskAsync(string resource, WebHeaderCollection header, int timeout, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource, Method.Get);
                if (header != null)
                {
                    foreach (string key in header)
                    {
                        request.AddHeader(key, header[key]);
                    }
                }
                SetClientAuth(request);
                var response = await client.ExecuteAsync(request, cancellationToken);
                return response.RawBytes;
            }
            catch (WebException exception)
            {
                HandleWebException(exception);
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Used for uploads and JSON posts: true only when the body is exactly "ok", false for any
        /// other reply, and null when an exception was thrown. The content type falls back to
        /// application/json.
        /// </summary>
        private async Task<bool?> PostDataTaskAsync(string resource, byte[] data, string contentType, WebHeaderCollection header, int timeout, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource);
                if (header != null)
                {
                    foreach (string key in header)
                    {
                        request.AddHeader(key, header[key]);
                    }
                }
                SetClientAuth(request);
                request.AddBody(data, contentType ?? "application/json");
                var response = await client.ExecuteAsync(request, Method.Post, cancellationToken);
                return response.Content == "ok";
            }
            catch (WebException exception)
            {
                Console.WriteLine(exception.Message);
                HandleWebException(exception);
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private Task<bool?> PostDataTaskAsync(string resource, byte[] data, int timeout, CancellationToken cancellationToken = default)
        {
            return PostDataTaskAsync(resource, data, null, null, timeout, cancellationToken);
        }

        /// <summary>
        /// Sends a request and reports true only when the body is exactly "ok", or null when an
        /// exception was thrown.
        /// </summary>
        private async Task<bool?> GetSuccessTaskAsync(string resource, WebHeaderCollection header, int timeout, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource);
                if (header != null)
                {
                    foreach (string key in header)
                    {
                        request.AddHeader(key, header[key]);
                    }
                }
                SetClientAuth(request);
                var response = await client.ExecuteAsync(request, cancellationToken);
                return response.Content == "ok";
            }
            catch (WebException exception)
            {
                HandleWebException(exception);
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Base of every string and DTO call: adds the headers and auth and returns the body text,
        /// or null when an exception was thrown.
        /// </summary>
        private async Task<string> GetStringTaskAsync(string resource, WebHeaderCollection header, int timeout, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource);
                if (header != null)
                {
                    foreach (string key in header)
                    {
                        request.AddHeader(key, header[key]);
                    }
                }
                SetClientAuth(request);
                var response = await client.ExecuteAsync(request, cancellationToken);
                return response.Content;
            }
            catch (WebException exception)
            {
                HandleWebException(exception);
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private Task<string> GetStringTaskAsync(string resource, int timeout, CancellationToken cancellationToken = default)
        {
            return GetStringTaskAsync(resource, null, timeout, cancellationToken);
        }

        /// <summary>
        /// Null covers both a failed request and a body that isn't valid JSON for T.
        /// </summary>
        private async Task<T> GetDtoTaskAsync<T>(string resource, WebHeaderCollection header, int timeout,
            CancellationToken cancellationToken = default) where T : class
        {
            var content = await GetStringTaskAsync(resource, header, timeout, cancellationToken);
            if (content == null) return null;
            try
            {
                return JsonConvert.DeserializeObject<T>(content);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Classifies a web error and returns a code: −2 for a 400, −3 for other protocol errors,
        /// −4 for a timeout below the limit, −5 at or over the limit, and 0 otherwise. It shares
        /// _timeoutCount with GetStatus.
        /// </summary>
        private int HandleWebException(WebException exception)
        {
            // Once the limit is reached it returns early without counting, so ElfApiErrorEvent is
            // published once per failure streak until GetStatus resets the counter.
            if (_timeoutCount >= _timeoutSum)
            {
                return -5;
            }
            // Protocol errors advance the counter but are not recorded in the quality window.
            if (exception.Status == WebExceptionStatus.ProtocolError)
            {
                _timeoutCount++;
                if (exception.Message.Contains("(400)"))
                {
                    Console.WriteLine("设备IP:" + _ip + " api权限不足");
                    return -2;
                }

                return -3;
            }
            else if (exception.Status == WebExceptionStatus.Timeout)
            {
                _timeoutCount++;
                SetQuality(false);
                Console.WriteLine($"设备IP:{_ip} 取图超时 {_timeoutCount} {DateTime.Now:MM:ss}");
                // Example: the sixth consecutive failure raises the count to 6, publishes the ip
                // and the count, and returns −5.
                if (_timeoutCount >= _timeoutSum)
                {
                    this.GetEvent<ElfApiErrorEvent>().Publish((_ip, _timeoutCount));
                    return -5;
                }

                return -4;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Nothing is added while no auth is set, so requests go without the header.
        /// </summary>
        private void SetClientAuth(RestRequest request)
        {
            if (!string.IsNullOrWhiteSpace(_auth))
            {
                request.AddHeader("auth", _auth);
            }
        }

        private void SetHeadAuth(WebHeaderCollection header)
        {
            if (!string.IsNullOrWhiteSpace(_auth))
            {
                header["auth"] = _auth;
            }
        }
        #endregion

        #region TouchSprite 兼容桩
        /// <summary>
        /// Applies to every later request from this instance; it does not affect the static
        /// GetDeviceByIp and GetDeviceName probes.
        /// </summary>
        public void SetAuth(string auth) => _auth = auth;

        /// <summary>
        /// Always reports false without contacting the device.
        /// </summary>
        public Task<bool> CreateDirectory(string path, int timeout = 10000,
            CancellationToken cancellationToken = default)
        {
            Console.WriteLine($"[TouchSprite] CreateDirectory 未接通（官方无此端点）path={path}");
            return Task.FromResult(false);
        }

        public Task UploadConfigFile(Dictionary<string, object> config,
            CancellationToken cancellationToken = default)
            => _luaServer.UploadConfigFile(config, cancellationToken);

        public Task UploadConfigFile(string config, CancellationToken cancellationToken = default)
            => _luaServer.UploadConfigFile(config, cancellationToken);

        public Task UploadConfigFile(string config, string file, CancellationToken cancellationToken = default)
            => _luaServer.UploadConfigFile(config, file, cancellationToken);

        /// <summary>
        /// Always returns a null name and body, so callers must handle a null result.
        /// </summary>
        public Task<(string, byte[])> EncryptScript(string name)
        {
            Console.WriteLine($"[TouchSprite] EncryptScript 不支持 name={name}");
            return Task.FromResult<(string, byte[])>((null, null));
        }

        public Task<bool> EncryptScript(string luaDir, string saveDir)
        {
            Console.WriteLine($"[TouchSprite] EncryptScript 不支持 luaDir={luaDir} saveDir={saveDir}");
            return Task.FromResult(false);
        }

        public Task StartAutoEnv(CancellationToken cancellationToken = default)
            => Task.CompletedTask;

        public void SetDirection(ScreenDirection screenDirection)
        {
        }

        /// <summary>
        /// 依次尝试端口 50005、50016 查 /deviceid。
        /// 返回 (deviceid,port)；都探不到返回 (null,0)。
        /// </summary>
        public static async Task<(string id, int port)> GetDeviceByIp(string ip, int port = 50005)
        {
            var id = await GetString(new Uri($"http://{ip}:{port}/deviceid"), 5000);
            if (!string.IsNullOrWhiteSpace(id))
                return (id, port);
            port = 50016;
            id = await GetString(new Uri($"http://{ip}:{port}/deviceid"), 5000);
            if (!string.IsNullOrWhiteSpace(id))
                return (id, port);
            return (null, 0);
        }

        /// <summary>
        /// 设备名。GET http://ip:port/devicename。
        /// </summary>
        public static async Task<string> GetDeviceName(string ip, int port)
        {
            return await GetString(new Uri($"http://{ip}:{port}/devicename"), 2000);
        }

        /// <summary>
        /// Sends no auth header, and any exception, including a timeout, becomes null, so callers
        /// treat null or blank text as no device.
        /// </summary>
        private static async Task<string> GetString(Uri uri, int timeout)
        {
            try
            {
                var client = RestClientFactory.GetBaseClient(timeout);
                var request = new RestRequest(uri, Method.Get);
                var response = await client.ExecuteAsync(request);
                return response.Content;
            }
            catch (WebException) { return null; }
            catch (TimeoutException) { return null; }
            catch (Exception) { return null; }
        }
        #endregion
    }
}
