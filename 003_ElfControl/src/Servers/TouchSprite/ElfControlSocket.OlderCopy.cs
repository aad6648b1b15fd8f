/*
 * Drives a remote device at one IP over HTTP and a WebSocket. REST calls made with RestSharp fetch
 * snapshots, send key and text events, manage files, run or stop Lua scripts and poll the script
 * status. Pointer down, move and up are rescaled from view coordinates to device coordinates and
 * streamed as JSON over a WebSocket that is opened lazily. Those pointer actions can also be
 * recorded and replayed later as timed script actions. Init must run before any network call,
 * because every request builds its base URL from the stored IP and port, and SetAuth, when given a
 * non-blank value, adds an auth header to each instance request. GetStatus and HandleWebException
 * share one timeout counter, and SetQuality keeps a rolling success ratio fed by both paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.Servers.Exceptions;
using ElfControl.Servers.Interfaces;
using ElfControl.Utils;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using WebSocketSharp;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;
using Method = RestSharp.Method;

namespace ElfControl.Servers.TouchSprite
{
    /// <summary>
    /// 触动精灵socket api
    /// </summary>
    public class ElfControlSocket : GalvaTro.Wpf.Util.Mvvm.BindableBase, IAPIElfControl
    {
        #region TouchSprite

        /// <summary>
        /// Created in the constructor with this instance. Script runs and config uploads are
        /// delegated to it.
        /// </summary>
        private readonly RunLuaServer _luaServer;

        /// <summary>
        /// Recorded pointer actions. The list is created lazily by MouseOption while IsRecording is
        /// true, and GenerateScriptActions clears it and sets it back to null.
        /// </summary>
        private List<RecordAction> _actions = null!;

        /// <summary>
        /// 缩放比例
        /// </summary>
        public double Scale { get; set; } = 1.0;

        /// <summary>
        /// 设备宽度
        /// </summary>
        public int IphoneWidth { get; set; } = 750;

        /// <summary>
        /// 设备高度
        /// </summary>
        public int IphoneHeight { get; set; } = 1334;

        /// <summary>
        /// Auth value from SetAuth. When it is null, empty or whitespace, no auth header is added
        /// to any request.
        /// </summary>
        private string _auth = null!;

        /// <summary>
        /// Holds the content of the last /deviceid reply from CheckConnect. GetStatus re-fetches it
        /// on a 400 reply only when it already holds a non-blank value.
        /// </summary>
        private string? _deviceId;

        /// <summary>
        /// 宽度
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// 高度
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// 是否录制
        /// </summary>
        public bool IsRecording { get; set; }

        /// <summary>
        /// Last status worked out by GetStatus. Some failure paths there return it without
        /// reassigning it, so it can still hold an earlier result.
        /// </summary>
        public LuaStatus Status { get; private set; }

        /// <summary>
        /// Stored through the base class GetProperty/SetProperty. RunLuaContentAsync resets it to
        /// None, and StopLuaAsync does the same when isCancelForeRun is true.
        /// </summary>
        public LockRunType LockRun
        {
            get => GetProperty(() => LockRun);
            set => SetProperty(() => LockRun, value);
        }

        public DateTime LockRunTime { get; set; }

        public LuaFile? TempMainFile { get; set; }

        /// <summary>
        /// Success ratio over the last five recorded outcomes at most, from 0 to 1. The constructor
        /// sets it to 1 before any outcome exists.
        /// </summary>
        public double Quality
        {
            get => GetProperty(() => Quality);
            set => SetProperty(() => Quality, value);
        }

        /// <summary>
        /// Stamped in the finally block of GetStatus, so it is updated on every exit path,
        /// exceptions included.
        /// </summary>
        public DateTime RefreshStateTime { get; private set; }

        /// <summary>
        /// 手机ip
        /// </summary>
        private string _ip = null!;

        /// <summary>
        /// api端口
        /// </summary>
        private int _port;

        /// <summary>
        /// websocket端口
        /// </summary>
        private const int WsPort = 51008;

        /// <summary>
        /// 超时次数累计
        /// </summary>
        private readonly int _timeoutSum = 6;

        /// <summary>
        /// 当前超时数累计
        /// </summary>
        private int _timeoutCount;

        /// <summary>
        /// Time of the last CheckConnect call that went past the 8-second throttle.
        /// </summary>
        private DateTime? _lastCheckTime;

        /// <summary>
        /// socket
        /// </summary>
        private WebSocket? _ws;

        /// <summary>
        /// Tracks whether a pointer is held, so that a move with no prior down is dropped.
        /// </summary>
        private bool _mouseDown;

        /// <summary>
        /// Rolling window of request outcomes. SetQuality reads and changes it only under
        /// lock(this).
        /// </summary>
        private readonly List<bool> _qualityList = new();

        /// <summary>
        /// The oldest entry is dropped once five are held, then the new one is appended and the
        /// ratio recomputed. Example: [T,T,F,T,T] plus F becomes [T,F,T,T,F], giving 3/5 = 0.6. The
        /// list is never empty at the division because an item was just added, and the 1.0 factor
        /// forces floating-point division.
        /// </summary>
        private void SetQuality(bool success)
        {
            lock(this)
            {
                if(_qualityList.Count >= 5)
                {
                    _qualityList.RemoveAt(0);
                }

                _qualityList.Add(success);
                Quality = _qualityList.Count(x => x) / (_qualityList.Count * 1.0);
            }
        }

        /// <summary>
        /// Quality starts at 1 so a new device shows full quality until real outcomes arrive.
        /// </summary>
        public ElfControlSocket()
        {
            Quality = 1;
            _luaServer = new RunLuaServer(this);
        }

        #region init

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public void Init(string ip, int port)
        {
            // Only stores the values and opens no connection. Every later request reads these
            // fields when it builds its URL.
            _ip = ip;
            _port = port;
        }

        /// <summary>
        /// 检查连接
        /// </summary>
        /// <param name="okAction">连接成功回调</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        public Task<bool?> CheckConnect(Action okAction, CancellationToken cancellationToken = default)
        {
            // Checks are throttled to one per 8 seconds. Inside that window the method returns a
            // task holding null.
            if (_lastCheckTime != null && (DateTime.Now - _lastCheckTime.Value).TotalSeconds <= 8)
            {
                return Task.FromResult<bool?>(null);
            }

            // The timestamp is set before the check starts. Any call within the next 8 seconds
            // therefore gets null, even while this check is still running.
            _lastCheckTime = DateTime.Now;
            return Task.Run<bool?>(async () =>
            {
                // Ping.Send is synchronous with a 10 ms timeout and blocks the pool thread started
                // by Task.Run. Only a Success status goes on to the device id request.
                var ping = new System.Net.NetworkInformation.Ping();
                var reply = ping.Send(_ip, 10);
                if (reply?.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    // Any non-null response content counts as reaching the device, and it is
                    // stored in _deviceId.
                    _deviceId = await GetDeviceId(cancellationToken);
                    if (_deviceId != null)
                    {
                        // The callback runs on the pool thread inside Task.Run, not on the
                        // caller's thread.
                        okAction();
                        return true;
                    }
                }

                // Reached when the ping fails or the device id request gives null.
                return false;
            }, cancellationToken);
        }

        #endregion

        /// <summary>
        /// 截屏
        /// </summary>
        /// <param name="direction">方向</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        public async Task<byte[]?> GetSnapshotImageAsync(ScreenDirection? direction, CancellationToken cancellationToken = default)
        {
            // Requests a JPEG at the current Scale. The orient parameter, the integer value of the
            // direction, is added only when a direction is given. The timeout is 3 seconds, and
            // the result is null when the download helper catches an exception.
            return direction == null
                ? await DownloadDataTaskAsync($"/snapshot1?ext=jpg&compress=0.00001&scale={Scale}", 3000, cancellationToken)
                : await DownloadDataTaskAsync(
                    $"/snapshot1?ext=jpg&compress=0.00001&scale={Scale}&orient={(int) direction}", 3000, cancellationToken);
        }


        /// <summary>
        /// 获取完整的原始图片
        /// </summary>
        /// <param name="direction">方向</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        public async Task<byte[]?> GetSnapshotFullImageAsync(ScreenDirection? direction, CancellationToken cancellationToken = default)
        {
            // The full image is a PNG with no scale parameter and a 5-second timeout. As with the
            // snapshot, orient is added only when a direction is given.
            return direction == null
                ? await DownloadDataTaskAsync(
                    $"/snapshot?ext=png", 5000, cancellationToken)
                : await DownloadDataTaskAsync(
                    $"/snapshot?ext=png&orient={(int) direction}", 5000, cancellationToken);
        }


        /// <summary>
        /// home键
        /// </summary>
        public async Task Home(CancellationToken cancellationToken = default)
        {
            // Sends an event request with type 20, state 0 and empty text. The response is
            // ignored.
            await GetStringTaskAsync($"/event?type=20&state=0&text=", 1000, cancellationToken);
        }

        /// <summary>
        /// 键盘鼠标操作
        /// </summary>
        /// <param name="type"></param>
        /// <param name="direction"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="state"></param>
        /// <param name="text"></param>
        /// <param name="cancellationToken"></param>
        public async Task MouseOption(InputType type, ScreenDirection direction, int x = 0, int y = 0, int state = 0,
            string text = "", CancellationToken cancellationToken = default)
        {
            // This first switch updates the press state before anything is sent. The value of type
            // may be rewritten here so that later steps skip the input.
            switch (type)
            {
                case InputType.down:
                    _mouseDown = true;
                    break;
                // A move that arrives with no down before it becomes none, so it is neither sent
                // nor recorded.
                case InputType.move:
                    if (!_mouseDown)
                    {
                        type = InputType.none;
                    }

                    break;
                // Up always clears the press flag. If no socket exists it returns early, because
                // Send would otherwise open a new connection just to deliver this up.
                case InputType.up:
                    _mouseDown = false;
                    //处理异常情况，如果没有down就up时不处理
                    if (_ws == null)
                    {
                        return;
                    }

                    break;
            }

            // Inputs turned into none above end here without any request.
            if (type != InputType.none)
            {
                // Any type whose enum value is greater than move is sent as an HTTP event request
                // carrying state and URL-encoded text. The coordinates are not used on this path.
                if (type > InputType.move)
                {
                    await GetStringTaskAsync(
                        $"/event?type={(int) type}&state={state}&text={InputEncode(text)}", 1000, cancellationToken);
                    // When sync control is on and this device is the main control, the action is
                    // published so other devices can mirror it. On this branch the raw x and y are
                    // published.
                    if (RuntimeData.SyncControl && RuntimeData.MainControlIp == _ip)
                    {
                        this.GetEvent<SyncActionEvent>().Publish(new SyncAction()
                            {ip = _ip, type = type, direction = direction, x = x, y = y, state = state, text = text});
                    }
                }
                else
                {
                    // The fractions of the displayed view size come from Width and Height. Both
                    // must be set to non-zero values before pointer input, or the fractions become
                    // infinite or NaN.
                    var wB = x / Width;
                    var hB = y / Height;
                    int nowX,
                        nowY;
                    switch (direction)
                    {
                        // With defaults 750x1334 on a 400x300 view, x=100 and y=150 give wB=0.25
                        // and hB=0.5, so nowX=(int)333.5=333 and nowY=375. The device height axis
                        // follows the view's x axis.
                        case ScreenDirection.HomeDown:
                            nowX = (int) (IphoneHeight * wB);
                            nowY = (int) (IphoneWidth * hB);
                            if (type == InputType.down)
                            {
                                this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(_ip, nowX, nowY));
                            }

                            break;
                        // With the same input, nowX=1334-375=959 and nowY=333. The published tap
                        // is (nowY, IphoneHeight-nowX)=(333,375).
                        case ScreenDirection.HomeRight:
                            nowX = IphoneHeight - (int) (IphoneWidth * hB);
                            nowY = (int) (IphoneHeight * wB);
                            if (type == InputType.down)
                            {
                                this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(_ip, nowY, IphoneHeight - nowX));
                            }

                            break;
                        // With the same input, nowX=375 and nowY=750-333=417. The published tap is
                        // (IphoneWidth-nowY, nowX)=(333,375). In all three directions the tap
                        // event therefore gets the same point, (int)(IphoneHeight*wB) and
                        // (int)(IphoneWidth*hB), while only the sent coordinates change.
                        case ScreenDirection.HomeLeft:
                            nowX = (int) (IphoneWidth * hB);
                            nowY = IphoneWidth - (int) (IphoneHeight * wB);
                            if (type == InputType.down)
                            {
                                this.GetEvent<TapCoordsEvent>().Publish(new TapCoordsItem(_ip, IphoneWidth - nowY, nowX));
                            }

                            break;
                        // Only the three directions above are handled. Any other value throws
                        // before anything is sent.
                        default:
                            throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
                    }

                    // Pointer input goes over the WebSocket with the mapped device coordinates.
                    // Send connects first if needed and drops the input if the socket is not open.
                    Send(new EifInputDto() {type = type, x = nowX, y = nowY, state = state, text = text});
                    // Unlike the HTTP branch, the sync event here carries the mapped device
                    // coordinates.
                    if (RuntimeData.SyncControl && RuntimeData.MainControlIp == _ip)
                    {
                        this.GetEvent<SyncActionEvent>().Publish(new SyncAction()
                            {ip = _ip, type = type, direction = direction, x = nowX, y = nowY, state = state, text = text});
                    }

                    //录制指令
                    if (IsRecording)
                    {
                        // The raw view x and y are recorded with a timestamp, not the device
                        // coordinates. Replay sends them through MouseOption again, so the mapping
                        // is reapplied with the direction given at replay.
                        _actions ??= new List<RecordAction>();
                        // Only down, move and up are kept. Moves dropped by the press filter never
                        // reach this point.
                        switch (type)
                        {
                            case InputType.down:
                            case InputType.move:
                            case InputType.up:
                                _actions.Add(new RecordAction()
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
        }

        /// <summary>
        /// 生成脚本操作列表
        /// </summary>
        /// <returns></returns>
        public List<ScriptAction>? GenerateScriptActions()
        {
            // Null is returned when nothing was recorded or when every entry is an up, since such
            // a list would replay nothing useful.
            if (_actions == null || _actions.Count == 0)
                return null;

            if (_actions.All(x => x.Type == InputType.up))
                return null;

            var newActions = new List<ScriptAction>();

            // A sleep entry goes between each pair of actions, with X holding the gap in truncated
            // whole milliseconds. Example: down at t, move at t+40 ms and up at t+120 ms give
            // down, sleep 40, move, sleep 80, up.
            for (var i = 0; i < _actions.Count; i++)
            {
                var action = _actions[i];
                newActions.Add(action);
                if (i + 1 < _actions.Count)
                {
                    newActions.Add(new ScriptAction()
                    {
                        Type = InputType.sleep, X = (int) (_actions[i + 1].Time - action.Time).TotalMilliseconds
                    });
                }
            }

            // The list is cleared and reset to null so the next recording starts empty.
            // IsRecording itself is left unchanged.
            _actions.Clear();
            _actions = null!;

            return newActions;
        }

        /// <summary>
        /// 执行脚本记录的操作
        /// </summary>
        /// <param name="actions">执行列表</param>
        /// <param name="direction">方向</param>
        /// <param name="cancellationToken">取消标记</param>
        public async Task RunScriptActions(List<ScriptAction> actions, ScreenDirection direction,
            CancellationToken cancellationToken = default)
        {
            // Runs on a pool thread. Thread.Sleep blocks that thread for each sleep entry, and the
            // token does not interrupt a sleep once it has started.
            await Task.Run(async () =>
            {
                foreach (var action in actions)
                {
                    // Types other than down, move, up and sleep are skipped. A replayed move is
                    // sent only if an earlier down has set the press flag.
                    switch (action.Type)
                    {
                        case InputType.down:
                        case InputType.move:
                        case InputType.up:
                            await MouseOption(action.Type, direction, action.X, action.Y, 0, "", cancellationToken);
                            break;
                        case InputType.sleep:
                            Thread.Sleep(action.X);
                            break;
                    }
                }
            }, cancellationToken);
        }


        #region Lua

        /// <summary>
        /// 创建触动脚本参数配置
        /// </summary>
        /// <param name="uiContent">ui构造字符串</param>
        /// <param name="config">脚本参数配置</param>
        /// <returns></returns>
        public ShowUICfg CreateUiShowConfig(string uiContent, Dictionary<string, object> config)
        {
            // Delegates to the static ElfConfigServer helper.
            return ElfConfigServer.CreateUiShowConfig(uiContent, config);
        }


        /// <summary>
        /// 修复异常情况下没有ui返回
        /// </summary>
        public async Task RunLua(string? path = null, string? name = null, CancellationToken cancellationToken = default)
        {
            // Sends a GET to /runLua without using path or name. The response is ignored.
            await GetStringTaskAsync($"/runLua", 1000, cancellationToken);
        }

        /// <summary>
        /// 运行脚本
        /// </summary>
        /// <param name="luaDir">脚本根目录（目录下应有main.lua文件）</param>
        /// <param name="config">配置参数</param>
        /// <param name="showUiCfg">参数ui配置</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns>返回值异常情况抛出连接不正常的异常</returns>
        public async Task RunAsync(string luaDir, Dictionary<string, object> config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken = default)
        {
            // The whole run, including config handling, is done by the shared RunLuaServer.
            await _luaServer.RunScript(luaDir, config, showUiCfg, cancellationToken);
        }

        /// <summary>
        /// 运行脚本文本
        /// 注意：手机在脚本运行中会破坏原有脚本运行
        /// </summary>
        /// <param name="content">脚本</param>
        /// <param name="cancellationToken">取消标记</param>
        public async Task<bool> RunLuaContentAsync(string content, CancellationToken cancellationToken = default)
        {
            // The lock is cleared before the content is handed to RunLuaServer.
            LockRun = LockRunType.None;
            return await _luaServer.RunLuaContentAsync(content, cancellationToken);
        }

        /// <summary>
        /// 停止运行脚本
        /// </summary>
        /// <param name="mode">停止执行的模式 0:无 1：返回HOME 2：关闭所有app</param>
        /// <param name="isCancelForeRun">取消强制执行锁</param>
        /// <param name="cancellationToken">取消标记</param>
        public async Task StopLuaAsync(int mode = 0, bool isCancelForeRun = true, CancellationToken cancellationToken = default)
        {
            // Clearing the lock is optional. Stopping the script always happens afterwards.
            if (isCancelForeRun)
            {
                LockRun = LockRunType.None;
            }

            await GetStringTaskAsync("/stopLua", 1000, cancellationToken);
            // Mode 1 presses Home. Mode 2 presses Home and then runs Lua that closes each
            // installed app reported as running. Any other mode only stops the script. Mode 2 goes
            // through RunLuaContentAsync, which resets LockRun to None even when isCancelForeRun
            // is false.
            switch (mode)
            {
                case 1:
                    //按下home
                    await Home(cancellationToken);
                    break;
                case 2:
                    await Home(cancellationToken);
                    //关闭app
                    await RunLuaContentAsync("require \"TSLib\" tb = getInstalledApps(); for k,v in pairs(tb) do if appIsRunning(v) == 1 then closeApp(v);end end", cancellationToken);
                    break;
            }
        }

        #endregion


        #region Manage

        /// <summary>
        /// 重启
        /// </summary>
        public async Task Reboot(CancellationToken cancellationToken = default)
        {
            // Same endpoint as Logout, but with type=1. The response is ignored.
            await GetStringTaskAsync("/reboot?type=1", 1000, cancellationToken);
        }

        /// <summary>
        /// 修复
        /// </summary>
        public async Task Repair(CancellationToken cancellationToken = default)
        {
            // Lists the config root. If that fails it writes a message and stops without deleting
            // anything.
            var fileList = await GetFileList("config", "/", cancellationToken);
            if (fileList?.Files == null)
            {
                Console.WriteLine("获取config目录失败");
                return;
            }

            // Deletes each file whose name starts with one of the three prefixes. Each delete
            // result is ignored.
            foreach (var file in fileList.Files)
            {
                if (file.StartsWith("zk.config")
                    || file.StartsWith("zkconfig") || file.StartsWith("mainlua"))
                {
                    await RemoveFile("config", "/", file, cancellationToken);
                }
            }
        }

        /// <summary>
        /// 清理文件
        /// </summary>
        public async Task ClearFile(CancellationToken cancellationToken = default)
        {
            // Walks four roots in order and skips any root whose listing fails.
            var dirs = new[] {"config", "res", "log", "lua"};
            foreach (var dir in dirs)
            {
                var fileList = await GetFileList(dir, "/", cancellationToken);
                if (fileList?.Files == null)
                {
                    continue;
                }

                // Files with these four exact names are kept in every root, and all other files
                // are deleted.
                foreach (var file in fileList.Files)
                {
                    if (file == "public.key"
                        || file == "remote.key"
                        || file == "screen.cfg"
                        || file == "config.plist"
                    )
                        continue;
                    await RemoveFile(dir, "/", file, cancellationToken);
                }
            }
        }

        /// <summary>
        /// 注销
        /// </summary>
        public async Task Logout(CancellationToken cancellationToken = default)
        {
            // Same endpoint as Reboot, with type=0.
            await GetStringTaskAsync("/reboot?type=0", 1000, cancellationToken);
        }

        #endregion

        #region Info

        /// <summary>
        /// 获取设备id
        /// </summary>
        public async Task<string?> GetDeviceId(CancellationToken cancellationToken = default)
        {
            // Returns the response content, or null when the request helper catches an exception.
            return await GetStringTaskAsync("/deviceid", 1000, cancellationToken);
        }

        /// <summary>
        /// 获取脚本运行状态
        /// </summary>
        /// <param name="elfInfo">设备信息（变化时同步设备）</param>
        /// <param name="timeout">超时设置</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns>状态值</returns>
        public async Task<LuaStatus> GetStatus(ElfInfo elfInfo, int timeout = 4000, CancellationToken cancellationToken = default)
        {
            try
            {
                // A client with the given timeout is built for each call. The auth header is added
                // only when an auth value is set.
                var client = GetBaseClient(timeout);
                var request = new RestRequest("/status", Method.Get);
                SetClientAuth(request);

                var response = await client.ExecuteAsync(request, cancellationToken);
                var data = response.Content;

                // An empty or whitespace reply maps to Timeout. Unlike the exception path, it
                // neither increments the counter nor records a quality outcome.
                if (string.IsNullOrWhiteSpace(data))
                {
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
                    // Any other non-empty reply maps to Record.
                    Status = LuaStatus.Record;
                }

                // The check uses the status elfInfo held before this poll, because the new status
                // is written only afterwards.
                if (elfInfo.ClientType != 1 && elfInfo.LuaStatus != LuaStatus.Denied &&
                    elfInfo.LuaStatus != LuaStatus.Timeout)
                {
                    DispatcherHelper.Invoke(() => { elfInfo.ClientType = 1; });
                }

                // The new status is written to elfInfo through DispatcherHelper.Invoke.
                DispatcherHelper.Invoke(() => { elfInfo.LuaStatus = Status; });

                return Status;
            }
            catch (WebException e)
            {
                // A protocol error whose message contains (400) maps to Denied right away, without
                // counting as a timeout.
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    if (e.Message.Contains("(400)"))
                    {
                        Console.WriteLine($"设备IP:{_ip} api权限不足");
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

                // Other web errors increment the shared counter and record a failure.
                _timeoutCount++;
                SetQuality(false);

                Console.WriteLine($"设备IP:{_ip} 超时 {_timeoutCount} {DateTime.Now:MM:ss}");

                // Only when the counter reaches _timeoutSum (6) does the status become Timeout.
                // Below that the method falls through and returns the earlier Status. Example:
                // five failures in a row keep the last known status, and the sixth sets Timeout.
                if (_timeoutCount >= _timeoutSum)
                {
                    DispatcherHelper.Invoke(() => { elfInfo.LuaStatus = Status = LuaStatus.Timeout; });
                    return Status;
                }
            }
            catch (Exception)
            {
                DispatcherHelper.Invoke(() => { elfInfo.LuaStatus = Status = LuaStatus.Timeout; });
                return Status;
            }
            finally
            {
                RefreshStateTime = DateTime.Now;
            }

            return Status;
        }

        #endregion


        #region files

        /// <summary>
        /// 获取文件
        /// </summary>
        /// <param name="root">资源组（lua）</param>
        /// <param name="path">目录</param>
        /// <param name="file">文件名</param>
        /// <param name="timeout">超时设置</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns>字节数组</returns>
        public Task<byte[]?> GetFileBytes(string root, string path, string file, int timeout = 1500,
            CancellationToken cancellationToken = default)
        {
            // Root is sent raw, while path and file are URL-encoded. SetHeadAuth adds auth into
            // this collection, which the download helper then copies onto the request.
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
        /// 获取文件列表
        /// </summary>
        /// <param name="root">资源组（lua）</param>
        /// <param name="path">目录</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns>文件列表</returns>
        public Task<EifFilesDto?> GetFileList(string root, string path = "/", CancellationToken cancellationToken = default)
        {
            var header = new WebHeaderCollection
            {
                ["Root"] = root,
                ["Path"] = HttpUtility.UrlEncode(path)
            };
            SetHeadAuth(header);
            // The reply is parsed as JSON into EifFilesDto. Null comes back when the request fails
            // or the JSON cannot be parsed.
            return GetDtoTaskAsync<EifFilesDto>("/getFileList", header, 1500, cancellationToken);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="root">资源组（lua）</param>
        /// <param name="path">目录</param>
        /// <param name="file">文件名</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns>是否成功</returns>
        public async Task<bool> RemoveFile(string root, string path, string @file, CancellationToken cancellationToken = default)
        {
            var header = new WebHeaderCollection
            {
                ["Root"] = root,
                ["Path"] = HttpUtility.UrlEncode(path),
                ["file"] = HttpUtility.UrlEncode(file)
            };
            SetHeadAuth(header);
            // A null result from a caught exception is turned into false.
            var ret = await GetSuccessTaskAsync("/rmFile", header, 1000, cancellationToken);
            return ret ?? false;
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="filename">文件</param>
        /// <param name="root">资源组（lua）</param>
        /// <param name="path">目录</param>
        /// <param name="timeout">超时设置</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns>是否成功</returns>
        public Task<bool> UploadFile(string filename, string root, string path, int timeout = 10000,
            CancellationToken cancellationToken = default)
        {
            // The file is read fully into memory. This overload is not async, so an exception from
            // File.ReadAllBytes is thrown straight to the caller rather than through the task.
            var allBytes = File.ReadAllBytes(filename);
            var name = Path.GetFileName(filename);
            return UploadFile(allBytes, name, root, path, timeout, cancellationToken);
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="allBytes">文件内容（字节）</param>
        /// <param name="name">文件名称</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns>是否成功</returns>
        public Task<bool> UploadFile(byte[] allBytes, string name, CancellationToken cancellationToken = default)
        {
            // The default root is res. .lua and .tsp go to lua, .so goes to plugin, and the listed
            // media and text extensions stay in res. The comparison is case-sensitive, so a file
            // named "MAIN.LUA" goes to res.
            var root = "res";
            var extension = Path.GetExtension(name);
            if (extension == ".lua" || extension == ".tsp")
            {
                root = "lua";
            }

            if (extension == ".so")
            {
                root = "plugin";
            }

            if (extension == ".json" || extension == ".txt" || extension == ".jpg" || extension == ".png")
            {
                root = "res";
            }

            // Always uploads to the root path with a 10-second timeout.
            return UploadFile(allBytes, name, root, "/", 10000, cancellationToken);
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="allBytes">文件内容（字节）</param>
        /// <param name="name">文件名称</param>
        /// <param name="root">资源组（lua）</param>
        /// <param name="path">目录</param>
        /// <param name="timeout">超时设置</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns>是否成功</returns>
        public async Task<bool> UploadFile(byte[] allBytes, string name, string root, string path = "/",
            int timeout = 10000, CancellationToken cancellationToken = default)
        {
            // The content type appears both as a copied header and as the body content type. Path
            // and file name are URL-encoded.
            var header = new WebHeaderCollection()
            {
                ["Content-Type"] = "touchsprite/uploadfile",
                ["root"] = root,
                ["path"] = HttpUtility.UrlEncode(path),
                ["filename"] = HttpUtility.UrlEncode(name)
            };
            SetHeadAuth(header);
            var ret = await PostDataTaskAsync(
                resource: "/upload",
                data: allBytes,
                contentType: "touchsprite/uploadfile",
                header: header,
                timeout: timeout,
                cancellationToken: cancellationToken);
            // True only when the reply body is exactly ok. Caught exceptions give false.
            return ret ?? false;
        }


        /// <summary>
        /// 上传虚拟文件（空白文件，用于权限设置）
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="root">资源组（lua）</param>
        /// <param name="path">目录</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns>是否成功</returns>
        public Task<bool> UploadVirtualFile(string name, string root = "lua", string path = "/",
            CancellationToken cancellationToken = default)
        {
            // The upload has an empty body, so only the name, root and path reach the device.
            return UploadFile(Array.Empty<byte>(), name, root, path, 10000, cancellationToken);
        }

        /// <summary>
        /// 设置lua文件
        /// </summary>
        /// <param name="path">路径（注意：需要手动运行脚本来触发重载）</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns>是否成功</returns>
        public async Task<bool> SetLuaPath(string path, CancellationToken cancellationToken = default)
        {
            // Posts {"path": value} as UTF-8 JSON with the default application/json type and a
            // 1-second timeout.
            var ret =
                await PostDataTaskAsync("/setLuaPath", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new {path})), 1000,
                    cancellationToken);
            return ret ?? false;
        }

        #endregion

        #region socket 事件

        /// <summary>
        /// 连接socket
        /// </summary>
        private void SocketConnect()
        {
            // The URL uses the stored IP and the fixed WsPort. Connect is called synchronously
            // here.
            _ws = new WebSocket($"ws://{_ip}:{WsPort}");
            _ws.Connect();
            Console.WriteLine("连接" + _ip);
        }

        /// <summary>
        /// 关闭socket
        /// </summary>
        public void SocketClose()
        {
            // The field is set to null after the close is requested, so the next Send opens a new
            // connection.
            _ws?.CloseAsync();
            _ws = null;
            Console.WriteLine("断开" + _ip);
        }

        /// <summary>
        /// 已连接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ws_OnOpen(object? sender, EventArgs e)
        {
            Console.WriteLine("CONNECTED");
        }

        /// <summary>
        /// 已断开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ws_OnClose(object? sender, CloseEventArgs e)
        {
            Console.WriteLine("DISCONNECTED");
        }

        /// <summary>
        /// 消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ws_OnMessage(object? sender, MessageEventArgs e)
        {
            Console.WriteLine("RESPONSE:" + e.Data);
            _ws.Close();
        }

        /// <summary>
        /// 错误
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ws_OnError(object? sender, ErrorEventArgs e)
        {
            Console.WriteLine("ERROR:" + e.Message);
        }

        /// <summary>
        /// socket发送
        /// </summary>
        private void Send(EifInputDto input)
        {
            // Connects lazily on first use or after SocketClose.
            if (_ws == null)
            {
                SocketConnect();
            }

            // If the socket is not open, even right after connecting, the input is dropped with no
            // error.
            if (_ws?.ReadyState == WebSocketState.Open)
            {
                // The input is wrapped in EifControlDto under input and sent as JSON text.
                var dto = new EifControlDto() {input = input};
                _ws.Send(JsonConvert.SerializeObject(dto));
            }
        }

        /// <summary>
        /// 事件方法
        /// </summary>
        /// <param name="input"></param>
        /// <param name="cancellationToken"></param>
        public async Task SyncSend(EifInputDto input, CancellationToken cancellationToken = default)
        {
            // Uses the same type split as MouseOption, but does no coordinate mapping, recording,
            // press tracking or sync publishing. Inputs are sent exactly as received.
            if (input.type > InputType.move)
            {
                await GetStringTaskAsync(
                    $"/event?type={(int) input.type}&state={input.state}&text={InputEncode(input.text)}", 1000,
                    cancellationToken);
            }
            else
            {
                Send(input);
            }
        }

        #endregion

        #region 工具函数

        /// <summary>
        /// 编码输入数据
        /// </summary>
        /// <param name="text">输入数据</param>
        /// <returns></returns>
        private string InputEncode(string text)
        {
            // Null, empty or whitespace text becomes an empty string. Any other text is
            // URL-encoded.
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            if (text.StartsWith("http://") || text.StartsWith("https://"))
            {
                return HttpUtility.UrlEncode(text);
            }
            else
            {
                return HttpUtility.UrlEncode(text);
            }
        }

        /// <summary>
        /// 获取 RestClient
        /// </summary>
        /// <param name="timeout">超时时间</param>
        /// <param name="baseUrl">指定基础连接</param>
        /// <returns></returns>
        private RestClient GetBaseClient(int timeout,string? baseUrl = null)
        {
            // Without an explicit base URL, the client targets the IP and port stored by Init.
            return RestClientFactory.GetBaseClient(timeout, baseUrl ?? $"http://{_ip}:{_port}");
        }

        /// <summary>
        /// 下载数据
        /// </summary>
        /// <param name="resource">连接路径</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        private async Task<byte[]?> DownloadDataTaskAsync(string resource, int timeout = 6000,
            CancellationToken cancellationToken = default)
        {
            // Returns the raw bytes of whatever response arrives. A WebException first goes
            // through HandleWebException, and any exception gives null.
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource, Method.Get);
                SetClientAuth(request);
                var response = await client.ExecuteAsync(request, cancellationToken);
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
        /// 下载数据
        /// </summary>
        /// <param name="resource">连接路径</param>
        /// <param name="header">头协议</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        private async Task<byte[]?> DownloadDataTaskAsync(string resource, WebHeaderCollection? header,
            int timeout, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource, Method.Get);
                // Each header in the collection is copied onto the request, then the auth header
                // is added.
                if (header != null)
                {
                    foreach (var h in header.AllKeys)
                    {
                        request.AddHeader(h, header[h]);
                    }
                }

                SetClientAuth(request);
                var response = await client.ExecuteAsync(request, cancellationToken);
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
        /// 上传数据
        /// </summary>
        /// <param name="resource">连接路径</param>
        /// <param name="data">数据</param>
        /// <param name="contentType">上传类型</param>
        /// <param name="header">头协议</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        private async Task<bool?> PostDataTaskAsync(string resource, byte[] data, string? contentType,
            WebHeaderCollection? header, int timeout, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource, Method.Post);
                if (header != null)
                {
                    foreach (var h in header.AllKeys)
                    {
                        request.AddHeader(h, header[h]);
                    }
                }

                SetClientAuth(request);
                // The body is sent with the given content type, or application/json when none is
                // given.
                request.AddBody(data, contentType ?? "application/json");
                var response = await client.ExecuteAsync(request, cancellationToken);
                // Success means the reply body is exactly ok. Null means an exception was caught.
                return response.Content == "ok";
            }
            catch (WebException e)
            {
                Console.WriteLine(e.Message);
                HandleWebException(e);
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 上传数据
        /// </summary>
        /// <param name="resource">连接路径</param>
        /// <param name="data">数据</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        private Task<bool?> PostDataTaskAsync(string resource, byte[] data, int timeout,
            CancellationToken cancellationToken = default)
        {
            // Posts with no extra headers and the application/json default.
            return PostDataTaskAsync(resource, data, null, null, timeout, cancellationToken);
        }

        /// <summary>
        /// 获取结果是否成功
        /// </summary>
        /// <param name="resource">连接路径</param>
        /// <param name="header">头协议</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        private async Task<bool?> GetSuccessTaskAsync(string resource, WebHeaderCollection? header,
            int timeout, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource, Method.Get);
                if (header != null)
                {
                    foreach (var h in header.AllKeys)
                    {
                        request.AddHeader(h, header[h]);
                    }
                }

                SetClientAuth(request);
                var response = await client.ExecuteAsync(request, cancellationToken);
                // Same success rule as the post helper: the body must be exactly ok.
                return response.Content == "ok";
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

        #region Rest like java

        /// <summary>
        /// 获取字符串结果
        /// </summary>
        /// <param name="resource">连接路径</param>
        /// <param name="header">头协议</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        private async Task<string?> GetStringTaskAsync(string resource, WebHeaderCollection? header,
            int timeout, CancellationToken cancellationToken = default)
        {
            try
            {
                var client = GetBaseClient(timeout);
                var request = new RestRequest(resource, Method.Get);
                if (header != null)
                {
                    foreach (var h in header.AllKeys)
                    {
                        request.AddHeader(h, header[h]);
                    }
                }

                SetClientAuth(request);
                var response = await client.ExecuteAsync(request, cancellationToken);
                // Returns the response content as is. Null comes only from a caught exception.
                return response.Content;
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
        /// 获取字符串结果
        /// </summary>
        /// <param name="resource">连接路径</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        private Task<string?> GetStringTaskAsync(string resource, int timeout, CancellationToken cancellationToken = default)
        {
            return GetStringTaskAsync(resource, null, timeout: timeout, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// 获取Dto结果
        /// </summary>
        /// <param name="resource">连接路径</param>
        /// <param name="header">头协议</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        private async Task<T?> GetDtoTaskAsync<T>(string resource, WebHeaderCollection? header,
            int timeout, CancellationToken cancellationToken = default) where T : class
        {
            // Null content skips parsing. A JSON parse failure also gives null rather than
            // throwing.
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

        #endregion

        /// <summary>
        /// Rest错误处理
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        private int HandleWebException(WebException exception)
        {
            // Once the shared counter has reached the limit, the method returns -5 at once without
            // counting again. The error event therefore fires only at the moment the counter
            // reaches the limit, until a successful status poll resets it.
            if (_timeoutCount >= _timeoutSum) return -5;
            // Protocol errors count toward the limit without recording a quality failure. A
            // message containing (400) gives -2, and any other protocol error gives -3.
            if (exception.Status == WebExceptionStatus.ProtocolError)
            {
                _timeoutCount++;
                if (exception.Message.Contains("(400)"))
                {
                    Console.WriteLine($"设备IP:{_ip} api权限不足");
                    return -2;
                }

                return -3;
            }

            // Timeouts count, record a failure, and return -4. When this increment reaches
            // _timeoutSum, ElfApiErrorEvent is published with the IP and count, and -5 is
            // returned.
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

            // Other exception statuses return 0 and leave the counter and quality unchanged.
            return 0;
        }

        /// <summary>
        /// 配置状态信息
        /// </summary>
        /// <param name="request"></param>
        private void SetClientAuth(RestRequest request)
        {
            // Adds the auth header directly to a request, used by every instance request helper.
            if (!string.IsNullOrWhiteSpace(_auth))
            {
                request.AddHeader("auth", _auth);
            }
        }

        /// <summary>
        /// 配置header验证
        /// </summary>
        /// <param name="header"></param>
        private void SetHeadAuth(WebHeaderCollection header)
        {
            // Writes auth into a header collection that a request helper later copies onto the
            // request.
            if (!string.IsNullOrWhiteSpace(_auth))
            {
                header["auth"] = _auth;
            }
        }

        /// <summary>
        /// 设置权限
        /// </summary>
        /// <param name="auth">权限</param>
        public void SetAuth(string auth)
        {
            // Used by all later instance requests. A null or blank value turns the auth header
            // off.
            _auth = auth;
        }

        #endregion


        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="path">指定目录</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        public Task<bool> CreateDirectory(string path, int timeout = 10000, CancellationToken cancellationToken = default)
        {
            // Always throws NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 上传配置文件
        /// </summary>
        /// <param name="config">配置</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        public Task UploadConfigFile(Dictionary<string, object> config, CancellationToken cancellationToken = default)
        {
            // Delegated to RunLuaServer.
            return _luaServer.UploadConfigFile(config, cancellationToken);
        }

        /// <summary>
        /// 上传配置文件
        /// </summary>
        /// <param name="config">配置</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        public Task UploadConfigFile(string config, CancellationToken cancellationToken = default)
        {
            // Delegated to RunLuaServer.
            return _luaServer.UploadConfigFile(config, cancellationToken);
        }

        /// <summary>
        /// 创建配置文件
        /// </summary>
        /// <param name="config">配置</param>
        /// <param name="file">文件名称</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns></returns>
        public Task UploadConfigFile(string config, string file, CancellationToken cancellationToken = default)
        {
            // Delegated to RunLuaServer with the target file name.
            return _luaServer.UploadConfigFile(config, file, cancellationToken);
        }

        /// <summary>
        /// 加密脚本
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Task<(string, byte[])> EncryptScript(string name)
        {
            // Always throws NotSupportedException.
            throw new NotSupportedException();
        }

        public Task<bool> EncryptScript(string luaDir,string saveDir)
        {
            // Always throws NotSupportedException.
            throw new NotSupportedException();
        }
        public Task StartAutoEnv(CancellationToken cancellationToken = default)
        {
            // Always throws NotSupportedException.
            throw new NotSupportedException();
        }

        public void SetDirection(ScreenDirection screenDirection)
        {
        }

        /// <summary>
        /// 通过ip获取设备
        /// </summary>
        /// <param name="ip">ip</param>
        /// <param name="port">端口</param>
        /// <returns></returns>
        public static async Task<(string?, int)> GetDeviceByIp(string ip, int port = 50005)
        {
            // Tries the given port first, 50005 by default, and then 50016. It returns the first
            // non-blank id together with the port that answered, or (null, 0) when neither
            // answers. Each attempt has a 5-second timeout, and no auth header is sent.
            var id = await GetString(new Uri($"http://{ip}:{port}/deviceid"), 5000);
            if (!string.IsNullOrWhiteSpace(id)) return (id, port);
            port = 50016;
            id = await GetString(new Uri($"http://{ip}:{port}/deviceid"), 5000);
            if (!string.IsNullOrWhiteSpace(id)) return (id, port);
            return (null, 0);
        }

        /// <summary>
        /// 获取设备名
        /// </summary>
        /// <param name="ip">ip</param>
        /// <param name="port">端口</param>
        /// <returns></returns>
        public static async Task<string?> GetDeviceName(string ip, int port)
        {
            // Static and sent without auth. It returns null on any exception.
            return await GetString(new Uri($"http://{ip}:{port}/devicename"), 2000);
        }

        private static async Task<string?> GetString(Uri uri, int timeout)
        {
            try
            {
                var client = RestClientFactory.GetBaseClient(timeout, null);
                // The absolute URI is used as is, because the client is created with no base URL.
                // Every exception type is caught and gives null.
                var request = new RestRequest(uri, Method.Get);
                var response = await client.ExecuteAsync(request);
                return response.Content;
            }
            catch (WebException)
            {
                return null;
            }
            catch (TimeoutException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
