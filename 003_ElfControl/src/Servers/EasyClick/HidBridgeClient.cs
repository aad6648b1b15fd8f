/*
 * Drives a serial-attached HID bridge board through a line-based text protocol: each command is
 * one newline-terminated line, and its answer is the first reply line that is not a log line. Open
 * opens the port, sends INFO in Handshake to learn firmware, mode and zero state, then pushes the
 * screen size. In "usb" mode each action is one command with absolute, clamped coordinates. In
 * "ble" mode the client tracks a virtual cursor from a ZERO origin and reaches targets with paced
 * relative MOVE steps, after undoing the calibration in ToCommand. All port access goes through
 * _gate, and failures are reported as false or null with text in LastError; a small script
 * interpreter and port discovery are built on the same calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElfControl.Servers.EasyClick
{
    /// <summary>
    /// 基于 HID 桥板的设备控制客户端（USB 直通 / BLE 两种模式）。
    /// 全程无弹窗，所有失败写入 LastError 由上层展示为文本。
    /// </summary>
    public sealed class HidBridgeClient : IDisposable
    {
        // ========= 构造与事件 =========

        public HidBridgeClient()
        {
            // Defaults: 115200 baud and 3000 ms, which serves as the port read/write timeout and
            // as Cmd's overall deadline; a scale of 1 means no calibration.
            BaudRate = 115200;
            ReadTimeoutMs = 3000;
            ScaleX = 1.0;
            ScaleY = 1.0;
            MoveStep = 4;
            IntervalMs = 20;
            // Mode is "usb" until Handshake reads the board's mode, so before any handshake Zero
            // succeeds without sending anything and Close marks the client as zeroed.
            Mode = "usb";
            // "?" stays in place when the INFO reply has fewer than seven fields, and
            // DiscoverBoard treats that as "no board".
            Firmware = "?";
        }

        public override string ToString()
        {
            // The invariant culture keeps '.' as the decimal mark, so a scale of 1.5 prints as
            // "1.5" on every system locale.
            return string.Format(CultureInfo.InvariantCulture,
                "HID[{0} {1} {2} {3}x{4} scale={5:0.##}/{6:0.##} step={7}]",
                PortName, Firmware, Mode, ScreenWidth, ScreenHeight, ScaleX, ScaleY, MoveStep);
        }

        /// <summary>串口名，例如 COM3</summary>
        public string PortName { get; set; }
        /// <summary>
        /// BaudRate is only read when Open creates the port. ReadTimeoutMs sets the port timeouts
        /// at that moment, and Cmd also reads it on every call as its deadline.
        /// </summary>
        public int BaudRate { get; set; }
        public int ReadTimeoutMs { get; set; }

        // ---- 标定与目标设备屏幕 ----
        public int ScreenWidth { get; set; }
        /// <summary>
        /// Together with ScreenWidth these are the clamp bounds (0..size-1). They are filled from a
        /// profile, from SetScreenSize, or from the INFO reply when the width is still unset.
        /// </summary>
        public int ScreenHeight { get; set; }
        /// <summary>
        /// Scale and offset describe ui = cmd * Scale + Offset and are applied only in ble mode by
        /// ToCommand.
        /// </summary>
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        /// <summary>
        /// MoveStep is the largest per-axis delta of one relative MOVE in ble mode.
        /// ValidateCalibration keeps it within 1..127, but only when a profile is loaded; the
        /// setter itself does not check it.
        /// </summary>
        public int MoveStep { get; set; }
        /// <summary>
        /// This is the minimum duration of each ble MOVE step, and it includes the command round
        /// trip.
        /// </summary>
        public int IntervalMs { get; set; }

        // ---- 只读状态 ----
        public string Firmware { get; private set; }
        public string Mode { get; private set; }                       // "ble" 或 "usb"
        /// <summary>
        /// After a handshake or Close this is always true in usb mode. In ble mode it is true only
        /// after a ZERO, or when INFO reports the board as zeroed.
        /// </summary>
        public bool IsZeroed { get; private set; }
        /// <summary>
        /// The check runs under _gate, so it cannot see _port halfway through Open or Close.
        /// </summary>
        public bool IsOpen { get { lock (_gate) { return _port != null && _port.IsOpen; } } }
        /// <summary>
        /// VirtualX/VirtualY hold the tracked cursor in command coordinates (after ToCommand), not
        /// in UI coordinates. They are meaningful only while _hasVirtual is true.
        /// </summary>
        public int VirtualX { get; private set; }
        public int VirtualY { get; private set; }
        /// <summary>
        /// Only failures write this value and nothing clears it, so after a later success it can
        /// still describe an older failure.
        /// </summary>
        public string LastError { get; private set; }

        // ========= 配置 =========

        /// <summary>
        /// 从 JSON 文件加载标定值。失败返回 false（非致命）。
        /// </summary>
        public bool LoadProfile(string jsonPath)
        {
            try
            {
                // A missing file or empty path returns false without touching LastError.
                if (string.IsNullOrWhiteSpace(jsonPath) || !File.Exists(jsonPath)) return false;
                var cfg = JObject.Parse(File.ReadAllText(jsonPath, System.Text.Encoding.UTF8));
                // "screen" must be an array of at least two numbers; any other shape is ignored.
                // Absent keys keep their current values.
                var screen = cfg["screen"] as JArray;
                if (screen != null && screen.Count >= 2)
                {
                    ScreenWidth = (int)screen[0];
                    ScreenHeight = (int)screen[1];
                }
                if (cfg["scale_x"] != null) ScaleX = (double)cfg["scale_x"];
                if (cfg["scale_y"] != null) ScaleY = (double)cfg["scale_y"];
                if (cfg["offset_x"] != null) OffsetX = (int)cfg["offset_x"];
                if (cfg["offset_y"] != null) OffsetY = (int)cfg["offset_y"];
                if (cfg["move_step"] != null) MoveStep = (int)cfg["move_step"];
                // Fractional values are rounded to even: 12.5 becomes 12 and 13.5 becomes 14.
                if (cfg["interval_ms"] != null) IntervalMs = (int)Math.Round((double)cfg["interval_ms"]);
                // Validation runs only after every field is assigned. A value of the wrong type
                // throws partway through, which returns false but keeps the fields already
                // assigned.
                ValidateCalibration();
                return true;
            }
            catch (Exception ex)
            {
                LastError = "读取 profile 失败: " + ex.Message;
                return false;
            }
        }

        /// <summary>标定字段异常时回到安全值（避免 1/ScaleX 之类的崩溃）</summary>
        private void ValidateCalibration()
        {
            // NaN needs its own test because NaN <= 0 is false.
            if (double.IsNaN(ScaleX) || double.IsInfinity(ScaleX) || ScaleX <= 0) ScaleX = 1.0;
            if (double.IsNaN(ScaleY) || double.IsInfinity(ScaleY) || ScaleY <= 0) ScaleY = 1.0;
            // Examples: a profile step of 0 becomes 1, and 200 becomes 127.
            if (MoveStep < 1) MoveStep = 1;
            if (MoveStep > 127) MoveStep = 127;
            if (IntervalMs < 0) IntervalMs = 0;
        }

        // ========= 串口与握手 =========

        /// <summary>空闲端口全量扫描：依次试开 + 握手（每口 timeout 比常规短）</summary>
        public static string DiscoverBoard(int perPortTimeoutMs = 500)
        {
            // Each port is probed by a fresh client using the short timeout. Open does the
            // handshake, and a port counts as found only if INFO also reported a firmware field.
            foreach (var p in AvailablePorts())
            {
                var c = new HidBridgeClient { PortName = p, ReadTimeoutMs = perPortTimeoutMs };
                try
                {
                    // A board whose INFO reply is too short still opens, but Firmware stays "?",
                    // so it is skipped here, unlike in FindFreeBoard.
                    if (c.Open() && !string.IsNullOrEmpty(c.Firmware) && c.Firmware != "?")
                    {
                        c.Close();
                        return p;
                    }
                }
                catch { }
                finally { c.Close(); }
            }
            return null;
        }

        /// <summary>打开串口 + 握手。已打开视为成功；任何失败清理句柄并返回 false</summary>
        public bool Open()
        {
            lock (_gate)
            {
                // After Dispose, Open refuses without setting LastError.
                if (_disposed) return false;
                // An already open port returns true without repeating the handshake or SETSCREEN.
                if (_port != null && _port.IsOpen) return true;
                if (string.IsNullOrWhiteSpace(PortName))
                {
                    LastError = "未配置 HID 串口名（如 COM3）";
                    return false;
                }
                try
                {
                    // NewLine "\n" matches the terminator that Cmd writes and that ReadLine waits
                    // for.
                    _port = new SerialPort(PortName, BaudRate)
                    {
                        ReadTimeout = ReadTimeoutMs,
                        WriteTimeout = ReadTimeoutMs,
                        NewLine = "\n",
                        DtrEnable = false,
                        RtsEnable = false,
                    };
                    _port.Open();
                    // Bytes that arrived before opening are dropped so they cannot be read as the
                    // INFO answer.
                    _port.DiscardInBuffer();
                }
                catch (Exception ex)
                {
                    // 常见诊断后缀：占用 / 不存在
                    string extra = string.Empty;
                    string m = ex.Message ?? string.Empty;
                    // Exception messages depend on the system language, so both Chinese and
                    // English fragments are matched to choose the hint.
                    if (m.Contains("拒绝") || m.Contains("denied") || m.Contains("Access"))
                        extra = "（串口被其它程序占用：请关闭 VS Code / PlatformIO 的串口监视器、串口调试工具，或直接拔插一次板子释放句柄）";
                    else if (m.Contains("不存在") || m.Contains("not exist") || m.Contains("找不到"))
                        extra = "（串口不存在：确认板子已插好，或用 AvailablePorts() 看当前可用口）";
                    LastError = "打开串口 " + PortName + " 失败: " + m + extra;
                    // Clearing _port makes IsOpen false, so the next Open starts over.
                    _port = null;
                    return false;
                }
            }
            // Handshake runs outside the lock, and Cmd takes _gate for each command. A failed
            // handshake closes the port again, so the next Open retries it.
            if (!Handshake()) { Close(); return false; }
            // 握手完成后若有保存的目标设备尺寸，立即应用（无弹窗，失败不影响使用）
            if (ScreenWidth > 0 && ScreenHeight > 0)
            {
                // The SETSCREEN reply is not checked. When the size came from INFO, this sends the
                // board's own size back to it.
                Cmd(string.Format("SETSCREEN {0} {1}", ScreenWidth, ScreenHeight));
            }
            return true;
        }

        /// <summary>发送 INFO 并解析固件/模式/归零状态（usb 模式等价于已归零）</summary>
        private bool Handshake()
        {
            // Cmd takes _gate itself, so Handshake needs no lock of its own.
            string r = Cmd("INFO");
            if (string.IsNullOrEmpty(r) || !r.StartsWith("INFO", StringComparison.Ordinal))
            {
                LastError = "INFO 应答异常: " + r;
                return false;
            }
            // Token layout: [1] firmware, [3] mode, [4] [5] width and height, [6] zero flag; token
            // [2] is not read. For example, "INFO fw x ble 1080 2340 0" gives ble, 1080x2340 (if
            // no size was set) and not zeroed.
            string[] t = r.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // A shorter reply that still starts with INFO succeeds but keeps the previous
            // Firmware, Mode and IsZeroed.
            if (t.Length >= 7)
            {
                Firmware = t[1];
                Mode = t[3];
                int w, h;
                if (int.TryParse(t[4], out w) && int.TryParse(t[5], out h))
                {
                    // A saved or configured width takes precedence, and then both dimensions from
                    // INFO are ignored.
                    if (ScreenWidth <= 0) { ScreenWidth = w; ScreenHeight = h; }
                }
                IsZeroed = (t[6] == "1") || Mode == "usb";
            }
            if (Mode == "usb")
            {
                // usb 模式无需 ZERO
                IsZeroed = true;
                // Absolute coordinates need no tracked origin. MoveTo in usb mode sets the virtual
                // position after each MOVE.
                _hasVirtual = false;
            }
            else
            {
                // When the board says it is zeroed, the client assumes the cursor is at the
                // origin.
                _hasVirtual = IsZeroed;
                if (IsZeroed) { VirtualX = 0; VirtualY = 0; }
            }
            return true;
        }

        public void Close()
        {
            lock (_gate)
            {
                if (_port == null) return;
                try { if (_port.IsOpen) _port.Close(); } catch { }
                try { _port.Dispose(); } catch { }
                _port = null;
            }
            // The reset runs outside the lock. In ble mode a reopened port needs a new ZERO unless
            // INFO reports the board as zeroed.
            IsZeroed = Mode == "usb";
            _hasVirtual = false;
        }

        public void Dispose()
        {
            // The flag is set before Close, so any later Open returns false.
            _disposed = true;
            Close();
        }

        // ========= 协议通道（无弹窗） =========

        /// <summary>发送一行命令并读取应答。失败返回 null 并写 LastError</summary>
        private string Cmd(string line)
        {
            lock (_gate)
            {
                if (_port == null || !_port.IsOpen)
                {
                    LastError = "串口未打开";
                    return null;
                }
                try
                {
                    // This drops a late reply to an earlier timed-out command so it is not taken
                    // as this command's answer.
                    _port.DiscardInBuffer();
                    _port.Write(line + "\n");
                    // 跳过日志行直到拿到业务应答。
                    DateTime deadline = DateTime.UtcNow.AddMilliseconds(ReadTimeoutMs);
                    while (DateTime.UtcNow < deadline)
                    {
                        string resp;
                        try { resp = _port.ReadLine(); }
                        catch (TimeoutException) { break; }
                        if (resp == null) continue;
                        resp = resp.Trim();
                        if (resp.Length == 0) continue;
                        bool isDebugLog = false;
                        // Lines starting with "[" or with a level letter followed by a space or
                        // parenthesis are treated as logs. "I (120) boot" is skipped and "MOVED 4
                        // 4" is returned; a real reply with one of these prefixes would also be
                        // skipped.
                        foreach (var prefix in LogLinePrefixes)
                        {
                            if (resp.StartsWith(prefix, StringComparison.Ordinal))
                            {
                                isDebugLog = true; break;
                            }
                        }
                        if (isDebugLog) continue;
                        return resp;
                    }
                    LastError = "命令超时: " + line;
                    return null;
                }
                catch (Exception ex)
                {
                    LastError = "串口通信失败: " + ex.Message;
                    // Close runs while _gate is held, which works because C# locks are reentrant.
                    // The next public action reopens through Open.
                    try { Close(); } catch { }
                    return null;
                }
            }
        }

        private static bool IsOk(string r)
        {
            // Any non-null reply that does not start with "ERR" counts as success, including
            // unexpected text.
            return r != null && !r.StartsWith("ERR", StringComparison.Ordinal);
        }

        // ========= 坐标辅助 =========

        private int ClampX(int x) { return x < 0 ? 0 : (x > ScreenWidth - 1 ? ScreenWidth - 1 : x); }
        /// <summary>
        /// With ScreenHeight 2340, y = -5 gives 0 and y = 3000 gives 2339; ClampX above behaves the
        /// same way with ScreenWidth.
        /// </summary>
        private int ClampY(int y) { return y < 0 ? 0 : (y > ScreenHeight - 1 ? ScreenHeight - 1 : y); }

        /// <summary>UI 坐标 → 桥板命令坐标（usb 直通或 BLE 反解标定）</summary>
        private void ToCommand(int x, int y, out int cx, out int cy)
        {
            // Clamping happens in UI coordinates before calibration is undone; usb mode returns
            // these clamped values unchanged.
            cx = ClampX(x);
            cy = ClampY(y);
            if (Mode != "ble") return;
            // Inverse of ui = cmd * Scale + Offset: x=540, OffsetX=20 and ScaleX=2.0 give 260. An
            // axis with scale 1 (within 1e-4) and offset 0 is left as it is.
            if (Math.Abs(ScaleX - 1.0) > 1e-4 || OffsetX != 0) cx = (int)Math.Round((cx - OffsetX) / ScaleX);
            if (Math.Abs(ScaleY - 1.0) > 1e-4 || OffsetY != 0) cy = (int)Math.Round((cy - OffsetY) / ScaleY);
        }

        // ========= 基础指令 =========

        /// <summary>把板子上报光标位置重置为 (0,0)。usb 模式无需 ZERO，直接成功。</summary>
        public bool Zero()
        {
            // In usb mode nothing is sent to the board.
            if (Mode == "usb") { IsZeroed = true; return true; }
            string r = Cmd("ZERO");
            // Only a reply starting with ZEROED counts; it places the tracked cursor at the
            // origin.
            if (r != null && r.StartsWith("ZEROED", StringComparison.Ordinal))
            {
                VirtualX = 0; VirtualY = 0;
                _hasVirtual = true; IsZeroed = true;
                return true;
            }
            // On a timeout r is null, so this message has no reply text and replaces Cmd's own
            // message.
            LastError = "归零失败: " + r;
            return false;
        }

        public bool SetScreenSize(int w, int h)
        {
            // The size is stored even if the port is closed or the board rejects it, so clamping
            // uses it either way; this method never opens the port.
            ScreenWidth = w; ScreenHeight = h;
            return IsOk(Cmd(string.Format("SETSCREEN {0} {1}", w, h)));
        }

        /// <summary>
        /// 把指针（手指）移动到目标 (x,y) —— 不按键，相当于"悬停/移动手指"。BLE 用相对移动。
        /// 成功返回 true；失败写 LastError 且返回 false。
        /// </summary>
        public bool MoveTo(int x, int y)
        {
            // The first action on a closed client opens it, including the handshake.
            if (!IsOpen && !Open()) return false;
            int tx, ty;
            ToCommand(x, y, out tx, out ty);
            if (Mode == "usb")
            {
                // Usb mode sends one absolute MOVE and records it, so later code sees a known
                // position.
                if (!IsOk(Cmd(string.Format("MOVE {0} {1}", tx, ty)))) return false;
                _hasVirtual = true; VirtualX = tx; VirtualY = ty;
                return true;
            }
            // Relative moves need a known origin, so a ZERO is sent first when there is none.
            if (!_hasVirtual && !Zero()) return false;

            // The guard is far above real needs: with MoveStep 1, a 2339-pixel move takes 2339
            // iterations.
            int itersGuard = 0;
            while (VirtualX != tx || VirtualY != ty)
            {
                if (++itersGuard > 20000) { LastError = "移动步数异常"; return false; }
                int remX = tx - VirtualX, remY = ty - VirtualY;
                // Example, from (0,0) to (10,-3) with MoveStep 4: the steps are (4,-3), (4,0),
                // (2,0), which is three MOVE commands.
                int dx = Clamp(remX, MoveStep), dy = Clamp(remY, MoveStep);
                // The stopwatch covers the round trip, so the sleep only fills the rest: with
                // IntervalMs 20 and a reply after 8 ms, it sleeps 12 ms. The pause also happens
                // before a failed reply is checked.
                var swMove = Stopwatch.StartNew();
                string resp = Cmd(string.Format("MOVE {0} {1}", dx, dy));
                if (IntervalMs > 0)
                {
                    int remain = IntervalMs - (int)swMove.ElapsedMilliseconds;
                    if (remain > 0) Thread.Sleep(remain);
                }
                if (resp == null || !resp.StartsWith("MOVED", StringComparison.Ordinal))
                {
                    LastError = "MOVE 失败: " + resp;
                    // After a failed step the board position is unknown, so the next MoveTo zeroes
                    // again.
                    _hasVirtual = false; IsZeroed = false;
                    return false;
                }
                // The tracked position advances only after the board confirms MOVED.
                VirtualX += dx;
                VirtualY += dy;
                if (VirtualX == tx && VirtualY == ty) break;
            }
            return true;
        }

        /// <summary>
        /// 从当前位置移动到 (x,y) 并按下再抬起 —— 一次完整点击。
        /// 成功返回 true；失败写 LastError 且返回 false。
        /// </summary>
        public bool Tap(int x, int y)
        {
            if (!IsOpen && !Open()) return false;
            if (Mode == "usb")
            {
                // HID 绝对坐标：单条命令即可
                return IsOk(Cmd(string.Format("TOUCH {0} {1}", ClampX(x), ClampY(y))));
            }
            // In ble mode Down moves to (x,y) and presses.
            if (!Down(x, y)) return false;
            // Up runs in finally so the button is released even if a move throws. Both moves and
            // the release must succeed.
            bool ok = false;
            // "&" rather than "&&" makes the move back to (x,y) run even when the 2-pixel nudge
            // fails.
            try { ok = MoveDrag(x + 2, y + 2) & MoveDrag(x, y); }
            finally { ok = Up() && ok; }
            return ok;
        }

        /// <summary>按下左键 —— 开始一次可拖动的长按</summary>
        public bool Down(int x, int y)
        {
            if (!IsOpen && !Open()) return false;
            if (Mode == "usb")
            {
                // 让 Down 自己带位置，保证目标点正确命中
                return IsOk(Cmd(string.Format("DOWN {0} {1}", ClampX(x), ClampY(y))));
            }
            if (!MoveTo(x, y)) return false;
            // The press happens where MoveTo left the cursor, so this command carries no
            // coordinates.
            return IsOk(Cmd("DOWN 1"));
        }

        /// <summary>拖动：保持按键，把指针移到 (x,y)，用于在 Down 与 Up 之间移动</summary>
        public bool MoveDrag(int x, int y)
        {
            return MoveTo(x, y);
        }

        public bool Up()
        {
            // Up does not open the port: on a closed port it returns false without setting
            // LastError.
            if (!IsOpen) return false;
            return IsOk(Cmd("UP"));
        }

        public bool Swipe(int x1, int y1, int x2, int y2, int milliseconds)
        {
            if (!IsOpen && !Open()) return false;
            if (Mode == "usb")
            {
                // In usb mode the board runs the whole swipe, including its duration.
                return IsOk(Cmd(string.Format("SWIPE {0} {1} {2} {3} {4}",
                    ClampX(x1), ClampY(y1), ClampX(x2), ClampY(y2), milliseconds)));
            }
            if (!Down(x1, y1)) return false;
            try
            {
                const int steps = 20;
                // The gesture is cut into 20 steps; 300 ms gives 15 ms pauses and 50 ms gives the
                // 4 ms minimum. MoveTo's own pacing comes on top of that.
                int step = Math.Max(4, milliseconds / steps);
                for (int s = 1; s <= steps; s++)
                {
                    // Integer interpolation: from x1 = 0 to x2 = 1000, step 1 is 50 and step 20
                    // lands exactly on 1000.
                    int ix = x1 + (x2 - x1) * s / steps;
                    int iy = y1 + (y2 - y1) * s / steps;
                    if (!MoveDrag(ix, iy)) return false;
                    Thread.Sleep(step);
                }
            }
            finally { Up(); }
            return true;
        }

        /// <summary>
        /// 点按键：name 为 HOME/POWER/BACK/APPS，或裸 Consumer Usage 十六进制（如 0x9201）。
        /// </summary>
        public bool Key(string name)
        {
            if (!IsOpen && !Open()) return false;
            // The name is sent exactly as given.
            return IsOk(Cmd("KEY " + name));
        }

        /// <summary>输入文本（转义 \ 换行 制表符后发送）</summary>
        public bool Text(string text)
        {
            if (string.IsNullOrEmpty(text)) return true;
            if (!IsOpen && !Open()) return false;
            // Backslashes are escaped first so the escapes added afterwards are not doubled: a, \,
            // b, newline becomes "a\\b\n". A carriage return is not escaped.
            string enc = text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\t", "\\t");
            return IsOk(Cmd("TEXT " + enc));
        }

        /// <summary>按下再抬起一个原始 HID Consumer Usage</summary>
        public bool Press(string hexCode)
        {
            if (!IsOpen && !Open()) return false;
            return IsOk(Cmd("PRESS " + hexCode));
        }

        /// <summary>读取电量；通信失败返回 null</summary>
        public string Battery()
        {
            string r = Cmd("BATT");
            if (r == null) return null;
            // Removes the word "BATT" wherever it appears: "BATT 87" gives "87". This method does
            // not open the port.
            return r.Replace("BATT", "").Trim();
        }

        // ========= 脚本解释器（动作序列） =========

        /// <summary>
        /// 执行动作脚本（多行文本）。每行可以是：
        ///   # 注释 / 空行                 —— 跳过
        ///   screen <w> <h>                —— 设置目标屏分辨率
        ///   zero                          —— 重置光标到 (0,0)
        ///   move   <x> <y>                —— 移动指针（不按键）
        ///   tap    <x> <y>                —— 按下+抬起（一次点击）
        ///   down   <x> <y>                —— 按下左键（长按/拖动起点）
        ///   drag   <x> <y>                —— 拖动到坐标（保持按键）
        ///   up                            —— 抬起左键
        ///   swipe  <x1> <y1> <x2> <y2> [ms] —— 滑动
        ///   key    HOME/POWER/BACK/APPS   —— 系统按键
        ///   press  0x0022                 —— 原始 Consumer Usage
        ///   text   <文本>                  —— 输入文本（支持 \n \t 转义）
        ///   sleep  <毫秒>                  —— 本地等待
        /// 返回 (成功数 / 失败数)。
        /// </summary>
        public KeyValuePair<int, int> RunScript(string scriptText)
        {
            int ok = 0, fail = 0;
            if (string.IsNullOrEmpty(scriptText)) return new KeyValuePair<int, int>(0, 0);
            // A lone "\r" left at a line end is removed by the Trim below.
            string[] lines = scriptText.Replace("\r\n", "\n").Split('\n');
            foreach (var raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                // Only the first space ends the command word: "tap\t1 2" yields the unknown
                // command "tap\t1".
                int sp = line.IndexOf(' ');
                string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
                // arg keeps its inner spacing for text, key and press, while parts splits it on
                // spaces and tabs.
                string arg = sp < 0 ? string.Empty : line.Substring(sp + 1).Trim();
                string[] parts = arg.Length == 0 ? new string[0]
                    : arg.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                bool good = false;
                try
                {
                    switch (cmd)
                    {
                        case "screen":
                            // Too few arguments leave good false, so the line counts as a failure
                            // without a LastError message. A non-number makes int.Parse throw,
                            // which the catch below reports.
                            if (parts.Length >= 2) good = SetScreenSize(int.Parse(parts[0]), int.Parse(parts[1]));
                            break;
                        case "zero":
                            good = Zero();
                            break;
                        case "move":
                            if (parts.Length >= 2) good = MoveTo(int.Parse(parts[0]), int.Parse(parts[1]));
                            break;
                        case "tap":
                            if (parts.Length >= 2) good = Tap(int.Parse(parts[0]), int.Parse(parts[1]));
                            break;
                        case "down":
                            if (parts.Length >= 2) good = Down(int.Parse(parts[0]), int.Parse(parts[1]));
                            break;
                        case "drag":
                            if (parts.Length >= 2) good = MoveDrag(int.Parse(parts[0]), int.Parse(parts[1]));
                            break;
                        case "up":
                            good = Up();
                            break;
                        case "swipe":
                            if (parts.Length >= 4)
                            {
                                // The swipe lasts 300 ms when no duration is given.
                                int dur = parts.Length >= 5 ? int.Parse(parts[4]) : 300;
                                good = Swipe(int.Parse(parts[0]), int.Parse(parts[1]),
                                             int.Parse(parts[2]), int.Parse(parts[3]), dur);
                            }
                            break;
                        case "key":
                            good = Key(arg);
                            break;
                        case "press":
                            good = Press(arg);
                            break;
                        case "text":
                            good = Text(arg);
                            break;
                        case "sleep":
                            // The number blocks the calling thread. A value that is not a number
                            // throws and is counted as a failure.
                            Thread.Sleep(int.Parse(arg));
                            good = true;
                            break;
                        default:
                            LastError = "脚本未知命令: " + cmd;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    LastError = cmd + " 执行异常: " + ex.Message;
                    good = false;
                }
                // Every non-blank, non-comment line is counted exactly once, and the script keeps
                // going after a failure.
                if (good) ok++; else fail++;
            }
            return new KeyValuePair<int, int>(ok, fail);
        }

        /// <summary>
        /// 扫描当前未被调用方占用的空闲 COM 口，试开 + 握手，
        /// 返回第一个握手成功的口名；找不到返回 null。用于"正在运行时插第二块板"场景
        /// </summary>
        public static string FindFreeBoard(IEnumerable<string> usedPorts, int perPortTimeoutMs = 400)
        {
            // Names in use are compared case-insensitively, and a null list counts as empty.
            var used = new HashSet<string>(usedPorts ?? Enumerable.Empty<string>(),
                                            StringComparer.OrdinalIgnoreCase);
            foreach (var p in AvailablePorts())
            {
                if (used.Contains(p)) continue;
                var c = new HidBridgeClient { PortName = p, ReadTimeoutMs = perPortTimeoutMs };
                try
                {
                    // Unlike DiscoverBoard, any successful Open counts here, even when Firmware
                    // stayed "?". The finally block closes the probe before the name is returned.
                    if (c.Open())
                    {
                        // 握手已在 Open() 里完成
                        return p;
                    }
                }
                catch { }
                finally { c.Close(); }
            }
            return null;
        }

        /// <summary>
        /// 枚举当前可用串口名（升序、不区分大小写去重）。
        /// 使用 SerialPort.GetPortNames() 静态方法（每次重新枚举系统端口）。
        /// </summary>
        public static string[] AvailablePorts()
        {
            try
            {
                // Blank names are dropped, duplicates differing only in case are merged, and any
                // enumeration error gives an empty array.
                return SerialPort.GetPortNames()
                                 .Where(x => !string.IsNullOrWhiteSpace(x))
                                 .Distinct(StringComparer.OrdinalIgnoreCase)
                                 .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                                 .ToArray();
            }
            catch { return new string[0]; }
        }

        // ========= 实现细节 =========

        private bool _disposed;

        /// <summary>
        /// True only while VirtualX/VirtualY are believed to match the board's cursor.
        /// </summary>
        private bool _hasVirtual;

        /// <summary>
        /// _gate guards _port. Open, Close, Cmd and IsOpen take it.
        /// </summary>
        private readonly object _gate = new object();

        /// <summary>
        /// Symmetric limit: Clamp(10,4) = 4, Clamp(-10,4) = -4, Clamp(3,4) = 3.
        /// </summary>
        private static int Clamp(int value, int max)
        {
            return value > max ? max : (value < -max ? -max : value);
        }

        /// <summary>
        /// Null whenever the port is closed or failed to open.
        /// </summary>
        private SerialPort _port;

        /// <summary>
        /// Prefixes of board log lines that Cmd skips while waiting for a reply.
        /// </summary>
        private static readonly string[] LogLinePrefixes = new[] { "[", "W ", "E ", "I ", "D ", "V ", "W(", "E(", "I(", "W (", "E (", "I (" };
    }
}
