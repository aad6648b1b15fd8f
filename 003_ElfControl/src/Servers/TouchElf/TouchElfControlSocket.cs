/*
 * Drives one networked phone over its HTTP API: status polling, screenshots, touch and key input,
 * script run and stop, file transfer and script encryption. Init must supply the address and port
 * before any request is made. GetStatus caches the last device state, and that cache decides the
 * input route: touches go straight to the touch endpoints when the app version is 7.0.1 or later,
 * and otherwise Send batches them into a Lua snippet. That snippet runs as new content when the
 * device is idle, or is written as a realtime file while a script runs. MouseOption maps view
 * coordinates to device coordinates, can record them for replay through GenerateScriptActions and
 * RunScriptActions, and publishes sync events for mirrored devices. Every request goes through the
 * private helpers at the end, which turn failures into null and feed a shared timeout counter and
 * a five-sample quality score.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.Servers.Interfaces;
using ElfControl.Servers.TouchSprite;
using Newtonsoft.Json;
using RestSharp;
using WebSocketSharp;

namespace ElfControl.Servers.TouchElf
{
    /// <summary>
    /// One instance serves one device, identified by the ip and port given to Init. Its fields
    /// carry the state of the current gesture, the recording and the health of the connection
    /// between calls.
    /// </summary>
    public class TouchElfControlSocket : BindableBase, IAPIElfControl
    {
        /// <summary>
        /// Shape of the JSON returned by /api/app/state; the lowercase property names match the
        /// JSON keys so Newtonsoft.Json can fill them directly.
        /// </summary>
        public class TouchElfState
        {
            public TouchElfAppState app { get; set; }
            public TouchElfScriptState script { get; set; }
            public TouchSystemAppState system { get; set; }
        }


        /// <summary>
        /// Gt701 is filled in by GetStatus from version after deserialization, and every touch and
        /// key path checks it to pick between the direct endpoints and the Lua route.
        /// </summary>
        public class TouchElfAppState
        {
            
            /// <summary>
            /// APP版本
            /// </summary>
            
            public string version { get; set; }
            /// <summary>
            /// 证书
            /// </summary>
            public string license { get; set; }
            
            /// <summary>
            /// GT7.0.1+
            /// </summary>
            public bool Gt701 { get; set; }
        }

        /// <summary>
        /// GetStatus reads running to set Status to Run or Free, and RunLua falls back to select
        /// when no script name has been set.
        /// </summary>
        public class TouchElfScriptState
        {
            /// <summary>
            /// 当前脚本
            /// </summary>
            public string select { get; set; }
            /// <summary>
            /// 是否运行中
            /// </summary>
            public bool running { get; set; } //状态
        }

        public class TouchSystemAppState
        {
            public string os { get; set; }

            public string name { get; set; }

            /// <summary>
            /// GetDeviceId returns sn as the device id, and CheckConnect treats a null sn as a
            /// failed connection.
            /// </summary>
            public string sn { get; set; }

            public string ip { get; set; }

            /// <summary>
            /// 电量
            /// </summary>
            public double battery { get; set; }
            public string log { get; set; }
        }

        /// <summary>
        /// Run, config upload and directory encryption are delegated to this helper, which receives
        /// this instance so it can call back into the device.
        /// </summary>
        private readonly TouchElfRunLuaServer _runServer;
        public TouchElfControlSocket()
        {
            // Quality starts at full before any status poll has recorded a result.
            Quality = 1d;
            _runServer = new TouchElfRunLuaServer(this);
        }

        /// <summary>
        /// Used as device-side extents when MouseOption maps view coordinates: IphoneHeight scales
        /// the view's x ratio and IphoneWidth its y ratio.
        /// </summary>
        public int IphoneWidth { get; set; } = 750;//手机分辨率宽
        public int IphoneHeight { get; set; } = 1334;//手机分辨率高
        /// <summary>
        /// Number of consecutive failures after which the device is reported as Timeout and an
        /// ElfApiErrorEvent is raised; only a successful GetStatus resets the count.
        /// </summary>
        private readonly int _timeoutSum = 6;
        public bool IsRecording { get; set; }

        /// <summary>
        /// Last successful /api/app/state result; GetDeviceId, RunLua and the Gt701 checks read
        /// from it, so until GetStatus succeeds once all input takes the Lua route.
        /// </summary>
        TouchElfState _lastElfState;

        /// <summary>
        /// Filled by MouseOption while IsRecording is true, then consumed and cleared by
        /// GenerateScriptActions.
        /// </summary>
        private List<RecordAction> _actions;

        private string _deviceId;
        private string _ip;
        private int _port;
        /// <summary>
        /// Tracks whether a press is in progress, so a move with no preceding down is dropped
        /// instead of being sent as a drag.
        /// </summary>
        private bool _mouseDown;
        private int _timeoutCount;
        /// <summary>
        /// Set by SetDirection and the snapshot methods; Send reads it to prefix each batched
        /// gesture with the matching rotateScreen call.
        /// </summary>
        private ScreenDirection _direction;
        /// <summary>
        /// MouseOption divides the incoming x and y by Width and Height, so these must hold the
        /// size of the view the coordinates come from.
        /// </summary>
        public double Width { get; set; }


        public double Height { get; set; }
        /// <summary>
        /// Snapshot scale factor; GetSnapshotImageAsync sends it multiplied by 100, so 0.5 requests
        /// scale=50.
        /// </summary>
        public double Scale { get; set; } = 1.0d;
        /// <summary>
        /// Written only by GetStatus; Send and InputTypeAction read it, running Lua content when
        /// Free, writing a realtime file when Run, and dropping the command for any other value.
        /// </summary>
        public LuaStatus Status { get; private set; }

        /// <summary>
        /// Stored through the base class property store so bound views are notified;
        /// RunLuaContentAsync resets it to None.
        /// </summary>
        public LockRunType LockRun
        {
            get => GetProperty(() => LockRun);
            set => SetProperty(() => LockRun, value);
        }

        /// <summary>
        /// 锁定运行
        /// </summary>
        public DateTime LockRunTime { get; set; }

        /// <summary>
        /// 临时主文件
        /// </summary>
        public LuaFile TempMainFile { get; set; }

        /// <summary>
        /// Sliding window of the last five request outcomes from which Quality is computed.
        /// </summary>
        private readonly List<bool> _qualityList = new List<bool>();

        public double Quality
        {
            get => GetProperty(() => Quality);
            set => SetProperty(() => Quality, value);
        }

        /// <summary>
        /// Set in GetStatus's finally block, so it records the time of the last poll attempt
        /// whether it succeeded or failed.
        /// </summary>
        public DateTime RefreshStateTime { get; private set; }

        /// <summary>
        /// Keeps at most five outcomes and sets Quality to the share of successes. Example:
        /// [T,T,F,T,T] gives 4/5 = 0.8; adding a failure drops the oldest T, leaving [T,F,T,T,F] =
        /// 0.6. The lock serialises the window between the status poll and request failures.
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

                Quality = _qualityList.Count(x => x) / (_qualityList.Count * 1.0d);
            }
        }

        /// <summary>
        /// 初始化设备ip和端口
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public void Init(string ip, int port)
        {
            _ip = ip;
            _port = port;
        }
        /// <summary>
        /// Static, so Send is serialised across every device instance, not only within this one.
        /// </summary>
        private static readonly SemaphoreSlim SAsyncLock = new SemaphoreSlim(1);
        /// <summary>
        /// Pending events of the current gesture on the Lua route, flushed as one snippet when the
        /// up arrives.
        /// </summary>
        private readonly Queue<EifInputDto> _queueInput = new Queue<EifInputDto>();
        /// <summary>
        /// Time of the previous queued input; MinValue means no gesture is pending, so the next
        /// down gets no leading sleep.
        /// </summary>
        private DateTime _lastInputTime = DateTime.MinValue;
        /// <summary>
        /// These two rotate the realtime file name between realtime1 and realtime3 when sends come
        /// within a second of each other.
        /// </summary>
        private DateTime _lastSendRealFileTime = DateTime.MinValue;
        private int _lastSendRealFileIndex = 1;
        /// <summary>
        /// Throttles CheckConnect to one real check per eight seconds.
        /// </summary>
        private DateTime? _lastCheckTime;
        /// <summary>
        /// Returns null without any network work when called again within eight seconds. Otherwise
        /// it pings with a 60 ms timeout, then reads the serial number, and invokes okAction and
        /// returns true only when both succeed. The device id comes from the cached state when
        /// present, so later checks do not query the device again.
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
                var reply = ping.Send(_ip, 60);

                if (reply?.Status == IPStatus.Success)
                {
                    _deviceId = await GetDeviceId(cancellationToken);
                    if (_deviceId != null)
                    {
                        okAction.Invoke();
                        return true;
                    }
                }

                return false;
            }, cancellationToken);
        }

        /// <summary>
        /// Only stores the direction; it takes effect on the next flush in Send.
        /// </summary>
        public void SetDirection(ScreenDirection direction)
        {
            _direction = direction;
        }

        /// <summary>
        /// When a direction is given it is stored for Send as well, and the JPEG is passed to
        /// ToRotateByte with the direction's integer value. Without one the raw bytes come back
        /// unchanged. Both paths return null when the download fails.
        /// </summary>
        public async Task<byte[]> GetSnapshotImageAsync(ScreenDirection? direction = null, CancellationToken cancellationToken = default)
        {
                if (direction != null)
                {
                    _direction = direction.Value;
                    var images = await DownloadDataTaskAsync($"/api/screen/snapshot?format=jpg&scale={Scale * 100}",6000,cancellationToken).ConfigureAwait(false);

                    return images.ToRotateByte((int)direction.Value);
                }

                return await DownloadDataTaskAsync($"/api/screen/snapshot?format=jpg&scale={Scale * 100}",6000,cancellationToken);
        }

        /// <summary>
        /// Same flow as GetSnapshotImageAsync but requests PNG with no scale parameter.
        /// </summary>
        public async Task<byte[]> GetSnapshotFullImageAsync(ScreenDirection? direction = null, CancellationToken cancellationToken = default)
        {
            if (direction != null)
            {
                _direction = direction.Value;
                var images = await DownloadDataTaskAsync("/api/screen/snapshot?format=png",6000,cancellationToken);

                return images.ToRotateByte((int)direction.Value);
            }

            return await DownloadDataTaskAsync("/api/screen/snapshot?format=png",6000,cancellationToken);
        }

        /// <summary>
        /// A home press is a key down followed by a key up, each a separate request with a 1000 ms
        /// timeout; the second is sent even if the first fails.
        /// </summary>
        public async Task Home(CancellationToken cancellationToken = default)
        {
            await PostJsonTaskAsync("/api/key/down", new { key = "home" }, 1000, cancellationToken);
            await PostJsonTaskAsync("/api/key/up", new { key = "home" }, 1000, cancellationToken);
        }

        /// <summary>
        /// First pass keeps the press state: a move outside a press is turned into none and the
        /// call returns early. Touch events are mapped from view to device coordinates, sent by the
        /// route chosen from Gt701, mirrored as a sync event when this device is the sync master
        /// and recorded if recording. Other input types go to InputTypeAction.
        /// </summary>
        public async Task MouseOption(InputType type, ScreenDirection direction, int x = 0, int y = 0, int state = 0,
                                      string text = "", CancellationToken cancellationToken = default)
        {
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

            switch (type)
            {
                case InputType.down:
                case InputType.move:
                case InputType.up:

                    // Relative position in the view, e.g. x=100 on a 400 wide view gives wB=0.25.
                    var wB = x / Width;
                    var hB = y / Height;
                    int newX, newY, tX, tY;
                    // newX/newY are what the direct endpoints get and differ per direction. tX/tY
                    // come out as (IphoneHeight*wB, IphoneWidth*hB) in every direction. Example
                    // with wB=0.25, hB=0.5 and 750x1334: HomeRight gives newX=1334-375=959,
                    // newY=333, then tX=333, tY=1334-959=375. HomeLeft gives newX=375,
                    // newY=750-333=417, then tX=333, tY=375.
                    switch (direction)
                    {
                        case ScreenDirection.HomeDown:
                            newX = (int)(IphoneHeight * wB);
                            newY = (int)(IphoneWidth * hB);
                            tX = newX;
                            tY = newY;
                            if (type == InputType.down)
                            {
                                // Tap coordinates are published only on down, and the published
                                // pair always equals tX, tY.
                                this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(_ip, tX, tY));
                            }

                            break;
                        case ScreenDirection.HomeRight:
                            newX = IphoneHeight - (int)(IphoneWidth * hB);
                            newY = (int)(IphoneHeight * wB);
                            tX = newY;
                            tY = IphoneHeight - newX;
                            if (type == InputType.down)
                            {
                                this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(_ip, newY, IphoneHeight - newX));
                            }

                            break;
                        case ScreenDirection.HomeLeft:
                            newX = (int)(IphoneWidth * hB);
                            newY = IphoneWidth - (int)(IphoneHeight * wB);
                            tX = IphoneWidth - newY;
                            tY = newX;
                            if (type == InputType.down)
                            {
                                this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(_ip, IphoneWidth - newY, newX));
                            }

                            break;
                        default:
                            // Any direction other than the three handled throws before anything is
                            // sent.
                            throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
                    }

                    // With the direct endpoints each event is sent at once in rotated coordinates,
                    // and the sync event carries newX/newY. On the Lua route the unrotated tX/tY
                    // are queued, because the snippet's rotateScreen prefix does the rotation.
                    if (_lastElfState?.app?.Gt701 == true)
                    {
                        await SendGt701(type, newX, newY);

                        // Only the device marked as main control broadcasts, so mirrored devices
                        // replaying the event do not publish it again.
                        if (RuntimeData.SyncControl && RuntimeData.MainControlIp == _ip)
                        {
                            this.GetEvent<SyncActionEvent>().Publish(new SyncAction
                            {
                                ip = _ip,
                                type = type,
                                direction = direction,
                                x = newX,
                                y = newY,
                                state = state,
                                text = text
                            });
                        }
                    }
                    else
                    {
                        await Send(new EifInputDto
                        {
                            type = type,
                            x = tX,
                            y = tY,
                            state = state,
                            text = text
                        });

                        if (RuntimeData.SyncControl && RuntimeData.MainControlIp == _ip)
                        {
                            this.GetEvent<SyncActionEvent>().Publish(new SyncAction
                            {
                                ip = _ip,
                                type = type,
                                direction = direction,
                                x = tX,
                                y = tY,
                                state = state,
                                text = text
                            });
                        }
                    }



                    // Records the raw view coordinates, not the mapped ones, so replay through
                    // MouseOption maps them again with the direction given at replay time.
                    if (IsRecording)
                    {
                        _actions ??= new List<RecordAction>();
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

                    break;

                default:
                    // Home, multitask and text input carry no coordinates; x and y are only
                    // forwarded in the sync event.
                    await InputTypeAction(type, text, cancellationToken);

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
                    break;
            }
        }

        public void SetAuth(string auth)
        {
        }

        /// <summary>
        /// Returns null when nothing was recorded or every entry is an up, which drops a recording
        /// made of bare clicks. Otherwise it places a sleep between each pair, with the gap in
        /// milliseconds stored in X. Example: down at t, move at t+120 ms, up at t+300 ms gives
        /// down, sleep 120, move, sleep 180, up. The recording is cleared afterwards, so a second
        /// call returns null.
        /// </summary>
        public List<ScriptAction> GenerateScriptActions()
        {
            if (_actions == null || _actions.Count == 0)
            {
                return null;
            }

            if (_actions.All(x => x.Type == InputType.up)) //过滤点击	
            {
                return null;
            }

            var actions = new List<ScriptAction>();
            for (var i = 0; i < _actions.Count; i++)
            {
                var recordAction = _actions[i];
                actions.Add(recordAction);
                if (i + 1 < _actions.Count)
                {
                    actions.Add(new ScriptAction
                    {
                        Type = InputType.sleep,
                        X = (int)(_actions[i + 1].Time - recordAction.Time).TotalMilliseconds
                    });
                }
            }

            _actions.Clear();
            _actions = null;

            return actions;
        }

        /// <summary>
        /// Replays on a worker thread, sleeping the thread for each sleep entry's X milliseconds.
        /// Touch entries go back through MouseOption with state 0 and empty text, so they are
        /// mapped, sent, mirrored and recorded like live input. Other types are skipped.
        /// </summary>
        public async Task RunScriptActions(List<ScriptAction> actions, ScreenDirection direction,
                                           CancellationToken cancellationToken = default)
        {
            await Task.Run(async () =>
                           {
                               foreach (var action in actions)
                               {
                                   switch (action.Type)
                                   {
                                       case InputType.down:
                                       case InputType.move:
                                       case InputType.up:
                                           await MouseOption(action.Type, direction,action.X, action.Y, 0, "",
                                                             cancellationToken);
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
            return TouchElfConfigServer.CreateUiShowConfig(uiContent, config);
        }

        /// <summary>
        /// Runs the name set by SetLuaPath, falling back to the script selected on the device in
        /// the last cached state. When neither exists nothing is sent. path and name are not read.
        /// </summary>
        public async Task RunLua(string path = null, string name = null, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(_runLuaName))
            {
                _runLuaName = _lastElfState?.script?.select;
            }

            if (!string.IsNullOrWhiteSpace(_runLuaName)) await PostDataTaskAsync($"/api/script/{_runLuaName}/run", Array.Empty<byte>(),1000,cancellationToken);
        }

        /// <summary>
        /// Set by SetLuaPath and cleared by every other run or stop, so RunLua after those falls
        /// back to the device's selected script.
        /// </summary>
        private string _runLuaName;


        /// <summary>
        /// Clears the stored name so a later RunLua does not restart a file picked earlier through
        /// SetLuaPath.
        /// </summary>
        public async Task RunAsync(string luaDir, Dictionary<string, object> config, ShowUICfg showUiCfg,CancellationToken cancellationToken = default)
        {
            _runLuaName = null;
            await _runServer.RunScript(luaDir, config, showUiCfg,cancellationToken);
        }

        /// <summary>
        /// Also used internally by Send and InputTypeAction to execute input snippets while the
        /// device is idle, so each such input also clears _runLuaName and LockRun.
        /// </summary>
        public async Task<bool> RunLuaContentAsync(string content, CancellationToken cancellationToken = default)
        {
            _runLuaName = null;
            LockRun = LockRunType.None;
            return await _runServer.RunLuaContentAsync(content,cancellationToken);
        }


        /// <summary>
        /// mode and isCancelForeRun are not read; the stop request carries no body.
        /// </summary>
        public async Task StopLuaAsync(int mode = 0, bool isCancelForeRun = true, CancellationToken cancellationToken = default)
        {
            _runLuaName = null;
            await PostDataTaskAsync("/api/script/stop", Array.Empty<byte>(),1000,cancellationToken);
        }

        public async Task Reboot(CancellationToken cancellationToken = default)
        {
            await PostDataTaskAsync("/api/system/reboot", Array.Empty<byte>(),1000,cancellationToken);
        }

        public async Task Repair(CancellationToken cancellationToken = default)
        {
            await Task.CompletedTask;
        }

        public async Task ClearFile(CancellationToken cancellationToken = default)
        {
            await Task.CompletedTask;
        }

        public async Task Logout(CancellationToken cancellationToken = default)
        {
            await PostDataTaskAsync("/api/system/respring", Array.Empty<byte>(),1000,cancellationToken);
        }

        /// <summary>
        /// Prefers the cached serial number and only queries the device when none is cached; the
        /// queried state is not stored in the cache.
        /// </summary>
        public async Task<string> GetDeviceId(CancellationToken cancellationToken = default)
        {
            return _lastElfState?.system?.sn ?? (await GetTouchElfStatus(4000, cancellationToken))?.system?.sn;
        }

        /// <summary>
        /// Returns null on an empty body; a body that is not valid state JSON makes
        /// DeserializeObject throw to the caller.
        /// </summary>
        private async Task<TouchElfState> GetTouchElfStatus(int timeout = 4000, CancellationToken cancellationToken = default)
        {
            var client = GetBaseClient(timeout);

            var request = new RestRequest("/api/app/state");
            var response = await client.ExecuteAsync(request, cancellationToken);

            if (string.IsNullOrWhiteSpace(response.Content)) return null;

            return JsonConvert.DeserializeObject<TouchElfState>(response.Content);
        }

        /// <summary>
        /// 获取脚本执行状态(精灵)
        /// </summary>
        /// <returns></returns>
        public async Task<LuaStatus> GetStatus(ElfInfo elfInfo, int timeout = 4000, CancellationToken cancellationToken = default)
        {
            // Success resets the timeout count and records a good sample whether the script runs
            // or not. A WebException counts towards the limit and leaves Status unchanged until
            // six in a row. Any other exception, including a malformed version string or a missing
            // script object, marks Timeout at once.
            try
            {
                var state = await GetTouchElfStatus(timeout, cancellationToken);

                if (state == null)
                {
                    Status = LuaStatus.Timeout;
                    DispatcherHelper.Invoke(() =>
                                            {
                                                elfInfo.LuaStatus = Status;
                                            });
                    return Status;
                }
                if (state.app?.version?.Length>0)
                {
                    // Example: "7.0.0" compares below 7.0.1 and gives false, while "7.1" compares
                    // above it because its minor part is larger and gives true.
                    state.app.Gt701 = new Version(state.app.version).CompareTo(new Version("7.0.1")) >= 0;//7.0.1以上
                }
                _lastElfState = state;
                if (state.script.running == false)
                {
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

                // Device entry fields are updated on the UI dispatcher because they are bound to
                // the view; the reported ip replaces the stored one only when non-empty.
                DispatcherHelper.Invoke(() =>
                                        {
                                            elfInfo.LuaStatus = Status;
                                            elfInfo.BatteryLevel = (int)(state.system.battery);
                                            elfInfo.BatteryTime = DateTime.Now;

                                            elfInfo.DevName = state.system.name;
                                            if (!string.IsNullOrWhiteSpace(state.system.ip))
                                            {
                                                elfInfo.Ip = state.system.ip;
                                            }
                                        });

                return Status;
            }
            catch (WebException e)
            {
                _timeoutCount++;
                SetQuality(false);
                Console.WriteLine($"设备IP:{_ip} 超时 {_timeoutCount} {DateTime.Now:MM:ss}");
                if (_timeoutCount >= _timeoutSum)
                {
                    DispatcherHelper.Invoke(() =>
                                            {
                                                Status = elfInfo.LuaStatus = LuaStatus.Timeout;
                                            });
                }

                return Status;
            }
            catch (Exception e)
            {
                DispatcherHelper.Invoke(() =>
                                        {
                                            Status = elfInfo.LuaStatus = LuaStatus.Timeout;
                                        });
                return Status;
            }
            finally
            {
                RefreshStateTime = DateTime.Now;
            }
        }

        /// <summary>
        /// 下载文件(root忽略参数)
        /// </summary>
        /// <param name="root"></param>
        /// <param name="path"></param>
        /// <param name="file"></param>
        /// <param name="timeout"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<byte[]> GetFileBytes(string root, string path, string file, int timeout = 1500, CancellationToken cancellationToken = default)
        {
            // The parts are joined and one pass of Replace collapses doubled slashes, e.g. "",
            // "/scripts", "a.e3" gives "/scripts/a.e3"; three slashes in a row become two. Returns
            // null when the download fails.
            var pathName = (root + path + "/" + file).Replace("//", "/");
            return await DownloadDataTaskAsync($"/api/file?path={pathName}", timeout, cancellationToken);
        }

        /// <summary>
        /// 查询文件列表(root忽略参数)
        /// </summary>
        /// <param name="root"></param>
        /// <param name="path"></param>
        /// <param name="cancellationToken"></param>
        public async Task<EifFilesDto> GetFileList(string root, string path = "", CancellationToken cancellationToken = default)
        {
            // Entries typed "file" go to Files and any other type goes to Dirs. A failed request
            // or unparsable body returns null instead of an empty listing.
            var pathName = (root + "/" + path).Replace("//", "/");
            var infos = await GetDtoTaskAsync<List<ElfFileInfo>>($"/api/file?path={pathName}", 1500,cancellationToken);
            if (infos != null)
            {
                var dto = new EifFilesDto
                {
                    ret = true,
                    Dirs = new List<string>(),
                    Files = new List<string>(),
                };
                foreach (var info in infos)
                {
                    if (info.type == "file")
                    {
                        dto.Files.Add(info.name);
                    }
                    else
                    {
                        dto.Dirs.Add(info.name);
                    }
                }

                return dto;
            }

            return null;
        }


        /// <summary>
        /// 删除文件及目录（目录需为空）(root忽略参数)
        /// </summary>
        /// <param name="root"></param>
        /// <param name="path"></param>
        /// <param name="file"></param>
        /// <param name="cancellationToken"></param>
        public async Task<bool> RemoveFile(string root, string path, string file, CancellationToken cancellationToken = default)
        {
            // Only path and file form the device path here; root is not used.
            var pathName = (path + "/" + file).Replace("//", "/");
            return await DeleteSuccessTaskAsync($"/api/file?path={pathName}", 1000,cancellationToken) == true;
        }

        /// <summary>
        /// Reads the whole local file into memory and uploads it under its bare file name.
        /// </summary>
        public Task<bool> UploadFile(string filename, string root, string path, int timeout = 10000, CancellationToken cancellationToken = default)
        {
            return UploadFile(File.ReadAllBytes(filename), Path.GetFileName(filename), root, path, timeout, cancellationToken);
        }

        /// <summary>
        /// Chooses the device folder by extension: script types go to /scripts, .so to /var/lib,
        /// and json, txt and images to /res. Any other extension, including upper-case ones, falls
        /// back to /scripts.
        /// </summary>
        public Task<bool> UploadFile(byte[] allBytes, string name, CancellationToken cancellationToken = default)
        {
            var path = @"/scripts";
            switch (Path.GetExtension(name))
            {
                case ".lua":
                case ".tsp":
                case ".e3":
                case ".tepe":
                case ".tep":
                    path = @"/scripts";
                    break;
                case ".so":
                    path = @"/var/lib";
                    break;
                case ".json":
                case ".txt":
                case ".jpg":
                case ".png":
                    path = @"/res";
                    break;
            }

            return UploadFile(allBytes, name, "",path,10000, cancellationToken);
        }

        /// <summary>
        /// 上传文件(root忽略参数)
        /// </summary>
        /// <param name="allBytes"></param>
        /// <param name="name">文件名</param>
        /// <param name="root"></param>
        /// <param name="path"></param>
        /// <param name="timeout"></param>
        /// <param name="cancellationToken"></param>
        public async Task<bool> UploadFile(byte[] allBytes, string name, string root, string path = "/", int timeout = 10000,
                                                 CancellationToken cancellationToken = default)
        {
            // Only path and name build the target; root is not used. The result is true only when
            // PutDataTaskAsync reports true, so null from a failure maps to false.
            var pathName = (path + "/" + name).Replace("//", "/");
            return await PutDataTaskAsync($"/api/file?path={pathName}",allBytes, timeout, cancellationToken) == true;
        }

        /// <summary>
        /// Creates a file with an empty body; PutDataTaskAsync adds no body for a zero-length
        /// array.
        /// </summary>
        public Task<bool> UploadVirtualFile(string name, string root = "", string path = "/", CancellationToken cancellationToken = default)
        {
            return UploadFile(Array.Empty<byte>(),name,root,path,10000,cancellationToken);
        }

        /// <summary>
        /// The bare directory query flag turns the same file PUT into a directory creation; path is
        /// sent unaltered.
        /// </summary>
        public async Task<bool> CreateDirectory(string path, int timeout = 10000, CancellationToken cancellationToken = default)
        {
            return await PutDataTaskAsync($"/api/file?path={path}&directory",Array.Empty<byte>(), timeout, cancellationToken) == true;
        }

        public Task UploadConfigFile(Dictionary<string, object> config, CancellationToken cancellationToken = default)
        {
            return _runServer.UploadConfigFile(config, cancellationToken);
        }

        public Task UploadConfigFile(string config, CancellationToken cancellationToken = default)
        {
            return _runServer.UploadConfigFile(config, cancellationToken);
        }

        public Task UploadConfigFile(string config, string file, CancellationToken cancellationToken = default)
        {
            return _runServer.UploadConfigFile(config, file, cancellationToken);
        }

        /// <summary>
        /// Stores only the file name, dropping the folder, since RunLua builds the run URL from a
        /// bare name; no request is made.
        /// </summary>
        public async Task<bool> SetLuaPath(string path, CancellationToken cancellationToken = default)
        {
            _runLuaName = Path.GetFileName(path);
            return await Task.FromResult(true);
        }


        /// <summary>
        /// Only .lua and .tep are accepted. After the device reports success, the encrypted copy is
        /// read back from /scripts, e.g. main.lua gives ("main.e3", bytes) and x.tep gives
        /// ("x.tepe", bytes). Unsupported types or a failed encrypt give (null, null), and a failed
        /// download gives the name with null bytes.
        /// </summary>
        public async Task<(string, byte[])> EncryptScript(string name)
        {
            var extName = Path.GetExtension(name);

            if (extName != ".lua" && extName != ".tep")
            {
                return (null, null);
            }

            var result = await PostDataTaskAsync($"/api/script/{name}/encrypt",Array.Empty<byte>(),5000);
            if (result == true)
            {
                var fileName = Path.GetFileNameWithoutExtension(name);
                if (fileName != null)
                {
                    switch (extName)
                    {
                        case ".lua":
                            var e3Name = fileName + ".e3";
                            var e3Bytes = await GetFileBytes("", "/scripts", fileName + ".e3");
                            return (e3Name, e3Bytes);
                        case ".tep":
                            var tepeName = fileName + ".tepe";
                            var tepeBytes = await GetFileBytes("", "/scripts", fileName + ".tepe");
                            return (tepeName, tepeBytes);
                    }
                }
            }

            return (null, null);
        }

        /// <summary>
        /// 加密脚本
        /// </summary>
        /// <param name="luaDir">源目录</param>
        /// <param name="saveDir">保存目录</param>
        public async Task<bool> EncryptScript(string luaDir, string saveDir)
        {
            return await _runServer.EncryptScript(luaDir, saveDir);
        }

        public Task StartAutoEnv(CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }

        private void SocketConnect()
        {
        }

        public void SocketClose()
        {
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
        }


        private void Ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            Console.WriteLine("ERROR:" + e.Message);
        }

        #region 拼接发送

        /// <summary>
        /// Queues a sleep equal to the time since the previous input, then moves the reference time
        /// to now. The first event of a gesture gets no sleep because the reference is MinValue.
        /// </summary>
        private void AddSleep()
        {
            if (_lastInputTime != DateTime.MinValue)
            {
                _queueInput.Enqueue(new EifInputDto
                {
                    type = InputType.sleep,
                    state = (int)(DateTime.Now - _lastInputTime).TotalMilliseconds
                });
            }

            _lastInputTime = DateTime.Now;
        }

        /// <summary>
        /// Builds one Lua snippet per gesture on the Lua route. A down starts the queue, moves and
        /// the up are dropped when no down is queued, and the up flushes everything. Example:
        /// down(100,200), move(110,210) 50 ms later, up 80 ms after that, facing HomeDown, gives
        /// "rotateScreen(0) touchDown(0, 100, 200) mSleep(50) touchMove(0, 110, 210) mSleep(80)
        /// touchUp(0) ".
        /// </summary>
        private async Task Send(EifInputDto input)
        {
            await SAsyncLock.WaitAsync();
            try
            {
                // An event two seconds or more after the previous one clears the queue. A press
                // held still that long is discarded, and its later moves and up are then ignored
                // because the queue is empty.
                if ((DateTime.Now - _lastInputTime).TotalSeconds >= 2)
                {
                    _queueInput.Clear();
                }

                switch (input.type)
                {
                    case InputType.down:
                        AddSleep();
                        _queueInput.Enqueue(input);
                        break;
                    case InputType.move:
                        if (_queueInput.Count == 0)
                        {
                            break;
                        }

                        AddSleep();
                        _queueInput.Enqueue(input);
                        break;
                    case InputType.up:
                        if (_queueInput.Count == 0)
                        {
                            break;
                        }

                        AddSleep();
                        _queueInput.Enqueue(input);
                        _lastInputTime = DateTime.Now;
                        var builder = new System.Text.StringBuilder();
                        while (_queueInput.Count > 0)
                        {
                            var info = _queueInput.Dequeue();
                            switch (info.type)
                            {
                                case InputType.down:
                                    builder.Append($"touchDown(0, {info.x}, {info.y}) ");
                                    break;
                                case InputType.move:
                                    builder.Append($"touchMove(0, {info.x}, {info.y}) ");
                                    break;
                                case InputType.up:
                                    builder.Append("touchUp(0) ");
                                    break;
                                case InputType.sleep:
                                    builder.Append($"mSleep({info.state}) ");
                                    break;
                            }
                        }

                        _queueInput.Clear();

                        if (builder.Length > 0)
                        {
                            // Directions outside the three listed add no rotateScreen prefix.
                            switch (_direction)
                            {
                                case ScreenDirection.HomeDown:
                                    builder.Insert(0, "rotateScreen(0) ");
                                    break;
                                case ScreenDirection.HomeRight:
                                    builder.Insert(0, "rotateScreen(90) ");
                                    break;
                                case ScreenDirection.HomeLeft:
                                    builder.Insert(0, "rotateScreen(-90) ");
                                    break;
                            }

                            // The snippet runs as a new script when idle and goes to a realtime
                            // file while a script runs; for any other status it is dropped.
                            if (Status == LuaStatus.Free)
                            {
                                await RunLuaContentAsync(builder.ToString());
                            }
                            else if (Status == LuaStatus.Run)
                            {
                                await SendRealTimeFile(builder.ToString());
                            }

                            // Resetting to MinValue marks the gesture as finished, so the next
                            // down neither gets a leading sleep nor keeps stale entries.
                            _lastInputTime = DateTime.MinValue;
                        }

                        break;
                }
            }
            finally
            {
                SAsyncLock.Release();
            }
        }

        /// <summary>
        /// Uses a single touch id of 1 with a 500 ms timeout; up carries only the id, and types
        /// other than down, move and up send nothing.
        /// </summary>
        private async Task SendGt701(InputType type, int x, int y)
        {
            switch (type)
            {
                case InputType.down:
                    await PostJsonTaskAsync("/api/touch/down", new { id = 1, x, y }, 500);
                    break;
                case InputType.move:
                    await PostJsonTaskAsync("/api/touch/move", new { id = 1, x, y }, 500);
                    break;
                case InputType.up:
                    await PostJsonTaskAsync("/api/touch/up", new { id = 1 }, 500);
                    break;
            }
        }

        /// <summary>
        /// Writes the snippet as UTF-8 to /var/realtime{n}.info. n cycles 1, 2, 3 while sends come
        /// within one second of each other and returns to 1 after a longer gap. Example: sends at
        /// 0, 400, 800 and 1100 ms use 1, 2, 3, 1.
        /// </summary>
        private async Task SendRealTimeFile(string data)
        {
            if (_lastSendRealFileTime == DateTime.MinValue)
            {
                _lastSendRealFileIndex = 1;
            }
            else if ((DateTime.Now - _lastSendRealFileTime).TotalMilliseconds <= 1000)
            {
                _lastSendRealFileIndex += 1;
                if (_lastSendRealFileIndex > 3) _lastSendRealFileIndex = 1;
            }
            else
            {
                _lastSendRealFileIndex = 1;
            }

            _lastSendRealFileTime = DateTime.Now;
            await UploadFile(System.Text.Encoding.UTF8.GetBytes(data),
                             $"realtime{_lastSendRealFileIndex}.info", "",
                             "/var");
        }

        /// <summary>
        /// Entry point for mirrored input: type values above 3 go to InputTypeAction and the rest
        /// are sent as touches. x and y are sent unchanged, and unlike MouseOption no sync event is
        /// published and nothing is recorded.
        /// </summary>
        public async Task SyncSend(EifInputDto input, CancellationToken cancellationToken = default)
        {
            if (input.type > InputType.up)
            {
                await InputTypeAction(input.type, input.text, cancellationToken);
            }
            else
            {
                if (_lastElfState?.app?.Gt701 == true)
                {
                    await SendGt701(input.type, input.x, input.y);
                }
                else
                {
                    await Send(input);
                }
            }
        }

        #endregion

        /// <summary>
        /// With the direct endpoints, Home is one key press and Multitask is two. Otherwise both
        /// become Lua keyDown/keyUp snippets with 100 ms pauses, and text becomes an inputText
        /// call. Any other type builds no command and does nothing.
        /// </summary>
        private async Task InputTypeAction(InputType type, string text, CancellationToken cancellationToken = default)
        {
            var tempCommand = "";
            if (type == InputType.Home)
            {
                if (_lastElfState?.app?.Gt701 == true)
                {
                    await Home(cancellationToken);
                }
                else
                {
                    tempCommand = "keyDown(\"HOME\") mSleep(100) keyUp(\"HOME\")";
                }
            }
            else if (type == InputType.Multitask)
            {
                if (_lastElfState?.app?.Gt701 == true)
                {
                    await Home(cancellationToken);
                    await Home(cancellationToken);
                }
                else
                    tempCommand =
                        "keyDown(\"HOME\") mSleep(100) keyUp(\"HOME\") mSleep(100) keyDown(\"HOME\") mSleep(100) keyUp(\"HOME\")";
            }
            else if (type == InputType.input)
            {
                tempCommand = $"inputText(\"{InputEncode(text)}\")";
            }

            if (!string.IsNullOrWhiteSpace(tempCommand))
            {
                if (Status == LuaStatus.Free)
                {
                    await RunLuaContentAsync(tempCommand);
                }
                else if (Status == LuaStatus.Run)
                {
                    await SendRealTimeFile(tempCommand);
                }
            }
        }

        private string InputEncode(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            if (text.StartsWith("http://") || text.StartsWith("https://"))
            {
                return HttpUtility.UrlEncode(text);
            }

            return text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        #region 基础函数	

        RestClient GetBaseClient(int timeout, string baseUrl = null)
        {
            return RestClientFactory.GetBaseClient(timeout, baseUrl ?? $"http://{_ip}:{_port}");
        }

        /// <summary>
        /// Returns the raw body bytes; any exception gives null, and a WebException is also counted
        /// against the device's timeout limit.
        /// </summary>
        private async Task<byte[]> DownloadDataTaskAsync(string resource, int timeout = 6000, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);

                var request = new RestRequest(resource);

                var response = await client.ExecuteAsync(request, cancellationToken);
                return response.RawBytes;
            }
            catch (WebException e)
            {
                HandleWebException(e);
                return null;
            }
            catch (Exception exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A body is attached only for non-empty data. The result is true for a body of "ok" or an
        /// empty body, false for any other body and null when an exception is thrown.
        /// </summary>
        private async Task<bool?> PostDataTaskAsync(string resource, byte[] data, int timeout, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource);
                if (data.Length > 0)
                    request.AddBody(data);
                var response = await client.ExecuteAsync(request, Method.Post, cancellationToken);
                return response.Content == "ok" || response.Content == "";
            }
            catch (WebException e)
            {
                Console.WriteLine(e.Message);
                HandleWebException(e);
                return null;
            }
            catch (Exception exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same success rule as PostDataTaskAsync, with the object serialized as a JSON body when
        /// not null.
        /// </summary>
        private async Task<bool?> PostJsonTaskAsync(string resource, object jsonBody, int timeout, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource);
                if (jsonBody != null)
                    request.AddJsonBody(jsonBody, "application/json");
                var response = await client.ExecuteAsync(request, Method.Post, cancellationToken);
                return response.Content == "ok" || response.Content == "";
            }
            catch (WebException e)
            {
                Console.WriteLine(e.Message);
                HandleWebException(e);
                return null;
            }
            catch (Exception exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true only for a 2xx answer, so an error status or an unreachable device gives
        /// false. On a WebException, status 204 still counts as success, while 404 and 400 give
        /// false. Any other status, or none, is counted by HandleWebException and gives null.
        /// </summary>
        private async Task<bool?> PutDataTaskAsync(string resource, byte[] data, int timeout, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource);
                if (data.Length>0)
                    request.AddBody(data,"application/octet-stream");
                var response = await client.ExecuteAsync(request, Method.Put, cancellationToken);
                return response.IsSuccessful;
            }
            catch (WebException e)
            {
                // Disposing the error response frees its connection before the status code decides
                // the result.
                using (var hr = (HttpWebResponse)e.Response)
                {
                    if (hr != null)
                    {
                        switch ((int)hr.StatusCode)
                        {
                            case 204:
                                return true;
                            case 404:
                                Console.WriteLine("失败(父目录不存在)");
                                return false;
                            case 400:
                                Console.WriteLine("失败(缺少参数)");
                                return false;
                        }
                    }
                }

                Console.WriteLine(e.Message);
                HandleWebException(e);
                return null;
            }
            catch (Exception exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Same ok-or-empty success rule as the POST helpers, applied to a GET.
        /// </summary>
        private async Task<bool?> GetSuccessTaskAsync(string resource, int timeout, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);

                var request = new RestRequest(resource);
                var response = await client.ExecuteAsync(request, cancellationToken);

                return response.Content == "ok" || response.Content == "";
            }
            catch (WebException e)
            {
                HandleWebException(e);
                return null;
            }
            catch (Exception exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same result mapping as PutDataTaskAsync, applied to a DELETE.
        /// </summary>
        private async Task<bool?> DeleteSuccessTaskAsync(string resource, int timeout,CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);

                var request = new RestRequest(resource);
                var response = await client.ExecuteAsync(request, Method.Delete, cancellationToken);
                return response.IsSuccessful;
            }
            catch (WebException e)
            {
                using (var hr = (HttpWebResponse)e.Response)
                {
                    if (hr != null)
                    {
                        switch ((int)hr.StatusCode)
                        {
                            case 204:
                                return true;
                            case 404:
                                Console.WriteLine("失败(父目录不存在)");
                                return false;
                            case 400:
                                Console.WriteLine("失败(缺少参数)");
                                return false;
                        }
                    }
                }
                HandleWebException(e);
                return null;
            }
            catch (Exception exception)
            {
                return null;
            }
        }

        private async Task<string> GetStringTaskAsync(string resource, int timeout,CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);

                var request = new RestRequest(resource);
                var response = await client.ExecuteAsync(request, cancellationToken);
                return response.Content;
            }
            catch (WebException e)
            {
                HandleWebException(e);
                return null;
            }
            catch (Exception exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Both a failed request and JSON that cannot be parsed into T give null, so callers cannot
        /// tell the two apart.
        /// </summary>
        private async Task<T> GetDtoTaskAsync<T>(string resource, int timeout,CancellationToken cancellationToken = default) where T : class
        {
            var content = await GetStringTaskAsync(resource, timeout,cancellationToken);
            if (content == null) return null;
            try
            {
                return JsonConvert.DeserializeObject<T>(content);
            }
            catch (Exception exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Once the limit is reached it returns -5 without counting further. Protocol errors count
        /// towards the limit but do not lower Quality, returning -2 when the message mentions 400
        /// and -3 otherwise. Timeouts count, lower Quality and return -4, or -5 with an
        /// ElfApiErrorEvent on the call that reaches six. Other statuses return 0.
        /// </summary>
        int HandleWebException(WebException exception)
        {
            if (_timeoutCount >= _timeoutSum) return -5;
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

            if (exception.Status == WebExceptionStatus.Timeout)
            {
                _timeoutCount++;
                SetQuality(false);
                Console.WriteLine($"设备IP:{_ip} 取图超时 {_timeoutCount} {DateTime.Now:MM:ss}");
                if (_timeoutCount >= _timeoutSum)
                {
                    this.GetEvent<ElfApiErrorEvent>().Publish((_ip, _timeoutCount));

                    return -5;
                }

                return -4;
            }

            return 0;
        }

        #endregion

        #region  静态函数
        /// <summary>
        /// 文件信息
        /// </summary>
        private class ElfFileInfo
        {
            /// <summary>
            /// A type of "file" marks a file; GetFileList treats every other value as a directory.
            /// </summary>
            public string type { get; set; }
            public string name { get; set; }
        }
        /// <summary>
        /// 获取运行状态(静态)
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public static async Task<TouchElfState> GetTouchElfStatus(string ip, int port)
        {
            // Works from an absolute URL with a fixed 5000 ms timeout and touches no instance
            // state, so it can probe an address before any instance exists; every failure gives
            // null.
            try
            {
                var client = RestClientFactory.GetBaseClient(5000);

                var response = await client.ExecuteAsync(new RestRequest($"http://{ip}:{port}/api/app/state"));
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<TouchElfState>(response.Content);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// 设置关闭超时状态(静态)
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public static async Task SetCloseNotify(string ip, int port)
        {
            // Sends a PUT to /api/config that disables the cloud setting, with the address pointed
            // at port 3000 on the same ip, and sets notify_stop to false. All errors are
            // swallowed.
            try
            {
                var client = RestClientFactory.GetBaseClient(3000);

                var request = new RestRequest($"http://{ip}:{port}/api/config");
                request.AddJsonBody(new
                {
                    cloud = new { enable = false, address = $"ws://{ip}:3000" },
                    notify_stop = false
                }, "application/json");
                await client.ExecuteAsync(request, Method.Put);
            }
            catch (Exception e)
            {
            }
        }
        #endregion
    }
}
