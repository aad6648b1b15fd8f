/*
 * Drives one device through an HTTP JSON API: each command posts a small JSON body naming the
 * device to an /openapi endpoint through PostTaskAsync, which returns the raw reply bytes or null.
 * Pointer input from an on-screen view enters MouseOption, is scaled and rotated into device
 * coordinates, and is folded by Send into one long click or swipe when the pointer is released,
 * using gesture state guarded by a static semaphore shared by every instance. While IsRecording is
 * set, view-space pointer events are captured, then turned by GenerateScriptActions into a timed
 * list that RunScriptActions replays through MouseOption. GetStatus polls the refresh endpoint,
 * counts consecutive failures, keeps a success ratio in Quality and copies device details into the
 * caller's ElfInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.Servers.Interfaces;
using ElfControl.Servers.TouchSprite;
using ElfControl.Servers.TouchSprite.JsonModel;
using Newtonsoft.Json;
using RestSharp;

using Method = RestSharp.Method;

namespace ElfControl.Servers.EasyClick
{
    public class EasyClickControlSocket : GalvaTro.Wpf.Util.Mvvm.BindableBase, IAPIElfControl
    {
        private string _ip = "127.0.0.1";
        private int _port = 8019;
        /// <summary>
        /// Number of consecutive failures GetStatus and HandleWebException tolerate before treating
        /// the device as lost.
        /// </summary>
        private readonly int _timeoutSum = 6;
        /// <summary>
        /// Rolling window of the last five poll outcomes; SetQuality derives Quality from it.
        /// </summary>
        private readonly List<bool> _qualityList = new List<bool>();
        /// <summary>
        /// Time of the last pointer down or up; Send uses it to compute how long a press or swipe
        /// lasted.
        /// </summary>
        private DateTime _lastInputTime = DateTime.MinValue;
        private readonly EasyClickRunLuaServer _runServer;
        /// <summary>
        /// Last successful refresh result, kept so GetDeviceId can answer without a network call.
        /// </summary>
        private RefreshMsg _lastElfState;
        /// <summary>
        /// Recorded pointer events in view coordinates; null until the first event is recorded and
        /// reset to null by GenerateScriptActions.
        /// </summary>
        private List<RecordAction> _actions;
        private readonly string _deviceId;
        /// <summary>
        /// True between a down and an up; moves arriving while it is false are dropped as
        /// InputType.none.
        /// </summary>
        private bool _mouseDown;
        /// <summary>
        /// Consecutive failure count; reset to zero by any successful status poll.
        /// </summary>
        private int _timeoutCount;
        private DateTime? _lastCheckTime;

        /// <summary>
        /// Static, so gesture handling in Send is serialised across all device instances, not just
        /// this one.
        /// </summary>
        private static readonly SemaphoreSlim SAsyncLock = new SemaphoreSlim(1);
        private InputType _lastInputType;
        /// <summary>
        /// Device coordinates of the last down, used as the start point of the long click or swipe
        /// sent on up.
        /// </summary>
        private int _startX;
        private int _startY;

        /// <summary>
        /// Device screen size in the units the API expects; MouseOption maps view fractions onto
        /// these values.
        /// </summary>
        public int IphoneWidth { get; set; } = 750;

        public int IphoneHeight { get; set; } = 1334;

        /// <summary>
        /// Capture scale factor, sent as a percentage: 1.0 becomes scale = 100 in the snapshot
        /// request.
        /// </summary>
        public double Scale { get; set; } = 1.0;


        public EasyClickControlSocket(string deviceId)
        {
            _deviceId = deviceId;
            // Starts at full quality so a new device does not look degraded before its first
            // status poll.
            Quality = 1;

            // The run server receives this instance and uses it for its script operations.
            _runServer = new EasyClickRunLuaServer(this);
        }

        public bool IsRecording { get; set; }
        /// <summary>
        /// Size of the view that incoming pointer x,y are measured in; MouseOption divides by
        /// these, so they must be non-zero before pointer input arrives.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }

        public LuaStatus Status { get; private set; }

        public LockRunType LockRun { 
            get => GetProperty(() => LockRun); 
            set => SetProperty(() => LockRun, value); }

        public DateTime LockRunTime { get; set; }
        public LuaFile TempMainFile { get; set; }

        public double Quality { get => GetProperty(()=>Quality); set => SetProperty(()=>Quality, value); }

        public DateTime RefreshStateTime { get; private set; }

        private void SetQuality(bool success)
        {
            // Locked because SetQuality may be called from concurrent polls, and the list is not
            // thread-safe.
            lock (this)
            {
                // Keeps at most five entries. Example: outcomes [true, true, false, true, true]
                // give Quality = 4 / 5.0 = 0.8; a sixth result drops the oldest first.
                if (_qualityList.Count >= 5) _qualityList.RemoveAt(0);
                _qualityList.Add(success);
                Quality = _qualityList.Count(x => x) / (_qualityList.Count * 1.0);
            }
        }
        public void Init(string ip, int port)
        {
        }

        /// <summary>
        /// Reachability check by ICMP ping rather than by the HTTP API.
        /// </summary>
        public Task<bool?> CheckConnect(Action okAction, CancellationToken cancellationToken = default)
        {
            // Throttles checks: a call within 8 seconds of the previous one returns null (unknown)
            // without pinging.
            if (_lastCheckTime != null && (DateTime.Now - _lastCheckTime.Value).TotalSeconds <= 8)
            {
                return Task.FromResult<bool?>(null);
            }
            // The time is stamped before the ping runs, so overlapping callers within the window
            // also get null instead of starting a second ping.
            _lastCheckTime = DateTime.Now;
            return Task.Run(() =>
            {
                var pinger = new System.Net.NetworkInformation.Ping();
                // Ping timeout is 60 ms; okAction runs only on a successful reply, on the worker
                // thread.
                var reply = pinger.Send(_ip,60);
                if (reply?.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    okAction.Invoke();
                    return true;
                }
                else return (bool?)false;
            },cancellationToken);
        }

        public void SocketClose()
        {
        }

        public void SetDirection(ScreenDirection direction)
        {
        }

        public async Task<byte[]> GetSnapshotImageAsync(
            ScreenDirection? direction = null,
            CancellationToken cancellationToken = default)
        {
            // With a direction, the returned image bytes are rotated by that direction's numeric
            // value; without one they are returned as received.
            if (direction != null)
            {
                // Unlike GetSnapshotFullImageAsync, this request carries a type and the percentage
                // scale derived from Scale.
                var bytes = await PostTaskAsync("/openapi/captureFullScreenByteEx",
                    new { deviceId = _deviceId, type = 2, scale = Scale * 100 },
                    1000,
                    cancellationToken);
                return ImageExtension.ToRotateByte(bytes, (int) direction.Value);
            }
            else
            {
                return await PostTaskAsync("/openapi/captureFullScreenByteEx",
                    new { deviceId = _deviceId, type = 2, scale = Scale * 100 },
                    1000,
                    cancellationToken);
            }

        }

        public async Task<byte[]> GetSnapshotFullImageAsync(
            ScreenDirection? direction = null,
            CancellationToken cancellationToken = default)
        {
            if (direction != null)
            {
                // Full-size capture: only the device id is sent, with no scale, so Scale has no
                // effect here.
                var bytes = await PostTaskAsync("/openapi/captureFullScreenPng",
                    new { deviceId = _deviceId },
                    1000,
                    cancellationToken);
                return ImageExtension.ToRotateByte(bytes, (int) direction.Value);
            }
            else
            {
                return await PostTaskAsync("/openapi/captureFullScreenPng",
                    new { deviceId = _deviceId },
                    1000,
                    cancellationToken);
            }
        }

        public async Task Home(CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/home",
                new { deviceId = _deviceId },
                1000,
                cancellationToken);
        }

        public async Task InputText(string content, CancellationToken cancellationToken = default)
        {
            // The text goes through InputEncode in InputTypeAction before reaching here; delay is
            // passed to the device as sent.
            await PostTaskAsync("/openapi/inputText",
                new { deviceId = _deviceId, content = content, delay = 1000 },
                1000,
                cancellationToken);
        }

        public async Task ClickPoint(int x, int y, CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/clickPoint",
                new { deviceId = _deviceId, x, y },
                1000,
                cancellationToken);
        }


        public async Task DoubleClickPoint(int x, int y, CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/doubleClickPoint",
                new { deviceId = _deviceId, x, y },
                1000,
                cancellationToken);
        }

        public async Task LongClickPoint(int x, int y, int duration, CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/longClickPoint",
                new { deviceId = _deviceId, x, y, duration },
                1000,
                cancellationToken);
        }

        public async Task SwipeToPoint(int startX, int startY, int endX, int endY, int duration, CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/swipeToPoint",
                new { deviceId = _deviceId, startX, startY, endX, endY, duration },
                1000,
                cancellationToken);
        }

        public async Task MultiTouch(int action, int x, int y, int delay = 20, CancellationToken cancellationToken = default)
        {
            // Sends a single touch point with touch id 1; action codes are passed through
            // unchanged.
            await PostTaskAsync("/openapi/multiTouch",
                new { deviceId = _deviceId, data = new[] { new { action, x, y, id = 1, delay } } },
                1000,
                cancellationToken);
        }

        /// <summary>
        /// Batch form: every point uses id 1 and a fixed 20 ms delay, and the call cannot be
        /// cancelled since no token is passed on.
        /// </summary>
        public async Task MultiTouch(params (int action, int x, int y)[] actions)
        {
            await PostTaskAsync("/openapi/multiTouch",
                new
                {
                    deviceId = _deviceId,
                    data = actions.Select(x => new { action = x.action, x = x.x, y = x.y, id = 1, delay = 20 }).ToArray()
                },
                1000);
        }


        /// <summary>
        /// Runs the non-pointer commands; types other than Home, Multitask and input do nothing
        /// here.
        /// </summary>
        private async Task InputTypeAction(InputType type, string text, CancellationToken cancellationToken = default)
        {
            if (type == InputType.Home)
            {
                await Home(cancellationToken);
            }
            else if (type == InputType.Multitask)
            {
                // Multitask is produced by two Home presses sent one after the other.
                await Home(cancellationToken);
                await Home(cancellationToken);
            }
            else if (type == InputType.input)
            {
                await InputText(InputEncode(text), cancellationToken);
            }
        }

        /// <summary>
        /// Entry point for view-driven input. Pointer types are mapped to device coordinates and
        /// sent; types ordered after InputType.up are run as direct commands.
        /// </summary>
        public async Task MouseOption(InputType type, ScreenDirection direction, int x = 0, int y = 0, int state = 0,
            string text = "", CancellationToken cancellationToken = default)
        {
            // First pass tracks the pressed state; a move with no preceding down becomes none and
            // is ignored entirely, including recording and sync.
            switch (type)
            {
                case InputType.down:
                    _mouseDown = true;
                    break;
                case InputType.move:
                    if (!_mouseDown) type = InputType.none;
                    break;
                case InputType.up:
                    _mouseDown = false;
                    break;
            }

            if (type != InputType.none)
            {
                // Non-pointer commands skip the coordinate mapping, so x and y in the sync event
                // stay in the caller's units.
                if (type > InputType.up)
                {
                    await InputTypeAction(type, text, cancellationToken);

                    // Only the device acting as main control republishes its actions, so followers
                    // receiving them do not echo them back.
                    if (RuntimeData.SyncControl && RuntimeData.MainControlIp == _ip)
                        this.GetEvent<SyncActionEvent>().Publish(new SyncAction()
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
                else
                {
                    // Position as a fraction of the view; the cases below project it onto the
                    // device size for each orientation.
                    var wB = x * 1.0 / Width;
                    var hB = y * 1.0 / Height;
                    int nowX;
                    int nowY;
                    int tX;
                    int tY;
                    switch (direction)
                    {
                        // Example for every case: Width 400, Height 500, x 100, y 200 give wB 0.25
                        // and hB 0.4. Here nowX = 1334 * 0.25 = 333 and nowY = 750 * 0.4 = 300,
                        // and the tap point equals the device point.
                        case ScreenDirection.HomeDown:
                            nowX = (int) (IphoneHeight * wB);
                            nowY = (int) (IphoneWidth * hB);
                            tX = nowX;
                            tY = nowY;
                            if (type == InputType.down)
                            {
                                this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(_ip, tX, tY));
                            }

                            break;

                        // With the same input: nowX = 1334 - 300 = 1034 and nowY = 333; the
                        // published tap point is (333, 1334 - 1034) = (333, 300), matching the
                        // HomeDown point.
                        case ScreenDirection.HomeRight:
                            nowX = IphoneHeight - (int) (IphoneWidth * hB);

                            nowY = (int) (IphoneHeight * wB);

                            tX = nowY;
                            tY = IphoneHeight - nowX;
                            if (type == InputType.down)
                            {
                                this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(_ip, nowY, IphoneHeight - nowX));
                            }

                            break;

                        // Mirror of HomeRight: device Y counts back from IphoneWidth, and the tap
                        // point is rotated back the other way.
                        case ScreenDirection.HomeLeft:
                            // With the same input: nowX = 300 and nowY = 750 - 333 = 417; the tap
                            // point is (750 - 417, 300) = (333, 300).
                            nowX = (int) (IphoneWidth * hB);

                            nowY = IphoneWidth - (int) (IphoneHeight * wB);

                            tX = IphoneWidth - nowY;
                            tY = nowX;

                            if (type == InputType.down)
                            {
                                this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(_ip, IphoneWidth - nowY, nowX));
                            }

                            break;
                        default:
                            // Any other direction value aborts the input before anything is sent
                            // or recorded.
                            throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
                    }

                    // Send receives device coordinates; a down or move only updates gesture state,
                    // and the device call is made on up.
                    await Send(new EifInputDto {type = type, x = nowX, y = nowY, state = state, text = text});

                    // Unlike the command branch above, this sync event carries the mapped device
                    // coordinates.
                    if (RuntimeData.SyncControl && RuntimeData.MainControlIp == _ip)
                        this.GetEvent<SyncActionEvent>().Publish(new SyncAction()
                        {
                            ip = _ip,
                            type = type,
                            direction = direction,
                            x = nowX,
                            y = nowY,
                            state = state,
                            text = text
                        });


                    // Recording stores the original view coordinates, not device ones, so replay
                    // through MouseOption maps them again with the replay direction.
                    if (IsRecording)
                    {
                        _actions ??= new List<RecordAction>();

                        switch (type)
                        {
                            case InputType.down:
                            case InputType.move:
                            case InputType.up:
                                _actions.Add(new RecordAction {X = x, Y = y, Type = type, Time = DateTime.Now});
                                break;
                        }
                    }
                }
            }
        }

        public void SetAuth(string auth)
        {
        }

        public List<ScriptAction> GenerateScriptActions()
        {
            // Returns null when nothing was recorded, or when only up events were recorded, since
            // those alone describe no gesture.
            if (_actions == null || _actions.Count == 0)
                return null;
            if (_actions.All(x => x.Type == InputType.up))
                return null;
            var list = new List<ScriptAction>();
            // Each recorded action is followed by a sleep holding the gap to the next one in
            // milliseconds in X. Example: down at 0 ms, up at 120 ms gives [down, sleep X = 120,
            // up].
            for (var i = 0; i < _actions.Count; i++)
            {
                var action = _actions[i];
                // RecordAction entries go straight into the ScriptAction list, keeping their type
                // and view coordinates.
                list.Add(action);
                if (i + 1 < _actions.Count)
                {
                    list.Add(new ScriptAction
                    {
                        Type = InputType.sleep,
                        X = (int) (_actions[i + 1].Time - action.Time).TotalMilliseconds
                    });
                }
            }

            // Consumes the recording, so the next recording starts from an empty list.
            _actions.Clear();
            _actions = null;

            return list;
        }

        public async Task RunScriptActions(List<ScriptAction> actions, ScreenDirection direction,
            CancellationToken cancellationToken = default)
        {
            // Replays on a worker thread in list order; each pointer action awaits MouseOption
            // before the next starts.
            await Task.Run(async () =>
            {
                foreach (var action in actions)
                {
                    switch (action.Type)
                    {
                        // Skipped silently, as are any types not listed in this switch.
                        case InputType.none:
                            continue;
                        case InputType.down:
                        case InputType.move:
                        case InputType.up:
                            await MouseOption(action.Type, direction, action.X, action.Y, 0,
                                cancellationToken: cancellationToken);
                            continue;
                        case InputType.sleep:
                            // Blocks the worker thread for the recorded gap; X holds milliseconds
                            // here, not a coordinate.
                            Thread.Sleep(action.X);
                            break;
                    }
                }
            }, cancellationToken);
        }

        public ShowUICfg CreateUiShowConfig(string uiContent, Dictionary<string, object> config)
        {
            return new ShowUICfg();
        }

        public async Task RunLua(string iecPath = null, string name = null,
            CancellationToken cancellationToken = default)
        {
            // Starts a script on the device by name or path; the API takes an array of device ids,
            // here holding only this one.
            await PostTaskAsync("/openapi/startScript",
                new {deviceIds = new[] {_deviceId}, name = name, iecPath = iecPath},
                1000, cancellationToken);
        }


        public async Task RunAsync(string luaDir, Dictionary<string, object> config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken = default)
        {
            await _runServer.RunScript(luaDir, config, showUiCfg, cancellationToken);
        }

        public async Task<bool> RunLuaContentAsync(string content, CancellationToken cancellationToken = default)
        {
            // Clears any lock on running before the run server executes the content.
            LockRun = LockRunType.None;
            return await _runServer.RunLuaContentAsync(content, cancellationToken);
        }


        public async Task StopLuaAsync(int mode = 0, bool isCancelForeRun = true, CancellationToken cancellationToken = default)
        {
            // mode and isCancelForeRun are not sent; the stop request only names the device.
            await PostTaskAsync("/openapi/stopScript",
                new {deviceIds = new[] {_deviceId}},
                1000, cancellationToken);
        }

        public async Task StartAutoEnv(CancellationToken cancellationToken = default)
        {
            // Given a 10 s timeout, ten times the 1 s used by the other commands.
            await PostTaskAsync("/openapi/startAutoEnv",
                new {deviceId = _deviceId},
                10000, cancellationToken);
        }

        public async Task CloseEnv(CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/closeEnv",
                new {deviceId = _deviceId},
                1000, cancellationToken);
        }

        public async Task ResetUsbConn(CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/resetUsbConn",
                new {deviceId = _deviceId},
                1000, cancellationToken);
        }

        public async Task Reboot(
            CancellationToken cancellationToken = default)
        {
            await PostTaskAsync("/openapi/reboot",
                new {deviceId = _deviceId},
                1000, cancellationToken);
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
            await Task.CompletedTask;
        }

        public async Task<string> GetDeviceId(
            CancellationToken cancellationToken = default)
        {
            // Prefers the id from the last successful refresh; only when none exists does it query
            // getDeviceInfo, returning null if that also fails.
            return _lastElfState?.deviceId ?? (await GetTouchElfStatus(1000, cancellationToken))?.data?.DeviceId;
        }

        private async Task<EasyClickState<AppState>> GetTouchElfStatus(int timeout = 1000,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var data = await PostTaskAsync("/openapi/getDeviceInfo",
                    new
                    {
                        deviceId = _deviceId
                    }
                    , timeout, cancellationToken);
                // A missing reply and any exception both come back as null to the caller.
                if (data == null) return null;
                return JsonConvert.DeserializeObject<EasyClickState<AppState>>(Encoding.UTF8.GetString(data));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        private async Task<RefreshMsg> GetTouchElfRefreshMsg(int timeout = 1000,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // The reply's data object is keyed by device id, so this device's entry is picked
                // out below.
                var data = await PostTaskAsync("/openapi/refreshMsg",
                    new
                    {
                        deviceIds = new[] {_deviceId}
                    }
                    , timeout, cancellationToken);
                // Thrown on purpose: the filter on the catch below lets WebException through, so
                // GetStatus counts a missing reply as a timeout.
                if (data == null) throw new WebException("no reply");
                dynamic jObject = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(data));
                // A non-zero code means the API refused the query; that is treated as unreadable,
                // not as a timeout.
                if (jObject == null || jObject.code != 0) return null;
                var dto = jObject.data[_deviceId];
                // Flags arrive as strings and count as true only when equal to "1"; absent numbers
                // default to 0. A failure while reading fields, such as a missing entry for this
                // device, lands in the catch and yields null.
                var msg = new RefreshMsg()
                {
                    battery = dto.battery != null ? (int) dto.battery : 0,
                    isCharging = dto.isCharging != null && dto.isCharging == "1",
                    deviceId = (string) dto.deviceId,
                    deviceName = (string) dto.deviceName,
                    orientation = dto.orientation != null ? (int) dto.orientation : 0,
                    orientationClick = dto.orientationClick != null ? (int) dto.orientationClick : 0,
                    productVersion = (string) dto.productVersion,
                    screenHeight = dto.screenHeight != null ? (int) dto.screenHeight : 0,
                    screenWidth = dto.screenWidth != null ? (int) dto.screenWidth : 0,
                    serialNo = (string) dto.serialNo,
                    msg = (string) dto.msg,
                    online = dto.online != null && dto.online == "1",
                    onlineLongTime = dto.onlineLongTime != null ? (long) dto.onlineLongTime : 0,
                    scriptRunning = dto.scriptRunning != null && dto.scriptRunning == "1",
                    scriptName = (string) dto.scriptName,
                    serviceOk = dto.serviceOk != null && dto.serviceOk == "1",
                    port = dto.port != null ? (int) dto.port : 0,
                };
                return msg;
            }
            catch (Exception e) when (!(e is WebException))
            {
                Console.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// A successful refresh resets the failure count and marks the device Free or Run. An
        /// unreadable reply, a missing id or offline marks it NotConnect at once. No reply at all
        /// is a web error, and web errors mark it NotConnect only after _timeoutSum consecutive
        /// failures. RefreshStateTime is stamped on every outcome.
        /// </summary>
        public async Task<LuaStatus> GetStatus(ElfInfo elfInfo, int timeout = 1000,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var state = await GetTouchElfRefreshMsg(timeout, cancellationToken);
                if (state == null || string.IsNullOrEmpty(state.deviceId) || !state.online)
                {
                    // An unreadable reply or offline device marks NotConnect at once, without
                    // touching _timeoutCount or Quality.
                    DispatcherHelper.Invoke(() => { Status = elfInfo.LuaStatus = LuaStatus.NotConnect; });
                    return Status;
                }

                // Cached before the status is set, so GetDeviceId can use it from now on.
                _lastElfState = state;
                if (!state.scriptRunning)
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

                // Copies the refresh details into the shared ElfInfo and stamps BatteryTime with
                // the poll time.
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
                // Example with _timeoutSum = 6: polls one to five return the previous Status
                // unchanged; the sixth consecutive failure marks NotConnect.
                _timeoutCount++;
                SetQuality(false);
                Console.WriteLine($"设备IP:{_ip} 超时 {_timeoutCount} {DateTime.Now:MM:ss}");
                if (_timeoutCount >= _timeoutSum)
                {
                    DispatcherHelper.Invoke(() => { Status = elfInfo.LuaStatus = LuaStatus.NotConnect; });
                }

                return Status;
            }
            catch (Exception)
            {
                DispatcherHelper.Invoke(() => { Status = elfInfo.LuaStatus = LuaStatus.NotConnect; });
                return Status;
            }
            finally
            {
                RefreshStateTime = DateTime.Now;
            }
        }

        public Task<bool> UploadFile(byte[] allBytes, string name, CancellationToken cancellationToken = default)
        {
            var path = "/scripts";
            var ext = System.IO.Path.GetExtension(name);
            // Picks a device folder by extension; comparisons are case-sensitive, and unmatched
            // extensions keep the /scripts default.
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

            // Forwards with an empty root and the default 10 s timeout of the full overload.
            return UploadFile(allBytes, name, "", path, cancellationToken: cancellationToken);
        }

        public Task<bool> UploadFile(byte[] allBytes, string name, string root, string path = "/", int timeout = 10000,
            CancellationToken cancellationToken = default)
        {
            return Task.FromResult(true);
        }

        public Task<bool> UploadVirtualFile(string name, string root = "", string path = "/",
            CancellationToken cancellationToken = default)
        {
            return Task.FromResult(true);
        }

        public Task<bool> CreateDirectory(string path, int timeout = 10000,
            CancellationToken cancellationToken = default)
        {
            return Task.FromResult(true);
        }

        public Task UploadConfigFile(Dictionary<string, object> config, CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }

        public Task UploadConfigFile(string config, CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }

        public Task UploadConfigFile(string config, string file, CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }

        public async Task<bool> SetLuaPath(string path, CancellationToken cancellationToken = default)
        {
            return await Task.FromResult(true);
        }


        /// <summary>
        /// Turns down/move/up events into single API calls: nothing is sent until up, which decides
        /// between a long click and a swipe.
        /// </summary>
        private async Task Send(EifInputDto input)
        {
            await SAsyncLock.WaitAsync();
            try
            {
                switch (input.type)
                {
                    case InputType.down:
                        _lastInputType = input.type;
                        _lastInputTime = DateTime.Now;
                        // Start point and time are fixed at down; later moves do not update them.
                        _startX = input.x;
                        _startY = input.y;
                        break;
                    case InputType.move:
                        _lastInputType = input.type;
                        break;
                    case InputType.up:
                        if (_lastInputType == InputType.down)
                        {
                            // A press with no move in between becomes a long click at the start
                            // point lasting as long as it was held. Example: down at 0 ms, up at
                            // 450 ms gives duration 450.
                            await LongClickPoint(_startX, _startY,
                                (int) (DateTime.Now - _lastInputTime).TotalMilliseconds);
                        }
                        else if (_lastInputType == InputType.move)
                        {
                            // A move in between makes it a swipe from the down point to the up
                            // point; its duration runs from the down, since moves do not reset
                            // _lastInputTime.
                            await SwipeToPoint(_startX, _startY, input.x, input.y,
                                (int) (DateTime.Now - _lastInputTime).TotalMilliseconds);
                        }

                        // Recording up as the last type means a second up without a new down sends
                        // nothing.
                        _lastInputType = input.type;
                        _lastInputTime = DateTime.Now;
                        break;
                }
            }
            finally
            {
                SAsyncLock.Release();
            }
        }

        /// <summary>
        /// Replays an event received from the main device; its coordinates are already device ones,
        /// so it bypasses the mapping in MouseOption.
        /// </summary>
        public async Task SyncSend(EifInputDto input, CancellationToken cancellationToken = default)
        {
            if (input.type > InputType.up)
            {
                await InputTypeAction(input.type, input.text, cancellationToken);
            }
            else
            {
                await Send(input);
            }
        }


        private string InputEncode(string text)
        {
            // Null, empty or whitespace-only text is sent as an empty string.
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;

            if (text.StartsWith("http://") || text.StartsWith("https://"))
            {
                return System.Web.HttpUtility.UrlEncode(text);
            }

            return text;
        }

        private RestClient GetBaseClient(int timeout, string baseUrl = null)
        {
            // A caller-supplied baseUrl overrides the per-device address built from _ip and _port.
            return RestClientFactory.GetBaseClient(timeout, baseUrl ?? $"http://{_ip}:{_port}");
        }

        private async Task<byte[]> DownloadDataTaskAsync(string resource,
            int timeout = 6000, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource, Method.Get);
                var response = await client.ExecuteAsync(request, cancellationToken);
                return response.RawBytes;
            }
            catch (WebException e)
            {
                // Web errors go through HandleWebException, whose code is discarded; every failure
                // returns null.
                HandleWebException(e);
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private async Task<byte[]> PostTaskAsync(string resource, object data, int timeout = 1000,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource, Method.Post);
                request.AddJsonBody(data);
                var response = await client.ExecuteAsync(request, cancellationToken);
                // RestSharp reports most transport and HTTP failures inside the response, so a
                // failed call usually shows up as null RawBytes rather than an exception; callers
                // treat null as no reply.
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
        /// Returns a status code and advances the shared failure count: -5 once the count has
        /// reached _timeoutSum, -3 for a protocol error, -4 for a timeout below the threshold, 0
        /// for anything else.
        /// </summary>
        private int HandleWebException(WebException exception)
        {
            // Once the threshold is reached no further counting or events happen until a
            // successful poll resets the count.
            if (_timeoutCount >= _timeoutSum) return -5;

            if (exception.Status == WebExceptionStatus.ProtocolError)
            {
                // Protocol errors count toward the threshold but do not lower Quality.
                _timeoutCount++;
                return -3;
            }
            else if (exception.Status == WebExceptionStatus.Timeout)
            {
                _timeoutCount++;
                SetQuality(false);
                Console.WriteLine($"设备IP:{_ip} 取图超时 {_timeoutCount} {DateTime.Now:MM:ss}");
                if (_timeoutCount >= _timeoutSum)
                {
                    // Raised when a timeout brings the count up to the threshold; a protocol error
                    // reaching it returns -3 and raises nothing.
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

        /// <summary>
        /// Reply envelope of the API: a status code plus the typed payload.
        /// </summary>
        public class EasyClickState<T>
        {
            public int code { get; set; }

            public T data { get; set; }
        }

        /// <summary>
        /// JSON shape of one device as returned by getDeviceInfo and by the device list in
        /// SearchDevices.
        /// </summary>
        public class AppState
        {
            [JsonProperty("battery")] public long Battery { get; set; }

            [JsonProperty("charging")] public bool Charging { get; set; }

            [JsonProperty("deviceAlias")] public string DeviceAlias { get; set; }


            [JsonProperty("deviceId")] public string DeviceId { get; set; }

            [JsonProperty("deviceName")] public string DeviceName { get; set; }

            [JsonProperty("model")] public string Model { get; set; }

            [JsonProperty("orientation")] public long Orientation { get; set; }

            [JsonProperty("orientationClick")] public long OrientationClick { get; set; }

            [JsonProperty("productVersion")] public string ProductVersion { get; set; }

            [JsonProperty("screenHeight")] public long ScreenHeight { get; set; }

            [JsonProperty("screenWidth")] public long ScreenWidth { get; set; }

            [JsonProperty("serialNo")] public string SerialNo { get; set; }
        }

        /// <summary>
        /// Filled field by field from the dynamic refresh reply in GetTouchElfRefreshMsg rather
        /// than by deserialisation.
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

        /// <summary>
        /// Lists attached devices from a fixed loopback endpoint on port 8020, separate from the
        /// per-device command address, with a 2 s timeout.
        /// </summary>
        public static async Task<List<AppState>> SearchDevices()
        {
            try
            {
                var client = RestClientFactory.GetBaseClient(2000);

                // No method is set, so RestSharp sends a GET.
                var response = await client.ExecuteAsync(new RestRequest("http://127.0.0.1:8020/devapi/devicenum"));

                // No content, an empty parse or any exception all return null rather than an empty
                // list.
                if (response.Content == null) return null;


                var list =
                    JsonConvert.DeserializeObject<EasyClickState<List<AppState>>>(response.Content);

                if (list == null)
                {
                    return null;
                }

                return list.data;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }
    }
}
