/*
 * Mirrors a remote device's screen in an Image: each Render call fetches snapshot bytes through
 * Arg.Control, rotates them to the current ScreenDirection, optionally runs AI detection and draws
 * its boxes, and then sets Source on the dispatcher thread. In Control mode the Loaded handler
 * starts a thread-pool loop that calls Render until Dispose clears _isRun, and mouse down, move,
 * up and leave are forwarded as device inputs. In other modes Render runs once on load and again
 * when WinVisible turns true. GetFrame reads the user's quality setting, changes Arg.Control.Scale
 * as a side effect and returns the frame rate used for the sleeps between frames. Arg must be
 * assigned before the control loads and before any mouse event, because the handlers read it
 * directly.
 */
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Entitys;
using ElfControl.Extensions;
using InputType = ElfControl.Entitys.InputType;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZdfFlatUI;
using Brush = System.Drawing.Brush;
using Brushes = System.Drawing.Brushes;
using Image = System.Windows.Controls.Image;
using Pen = System.Drawing.Pen;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace ElfControl.Controls;

/// <summary>
/// echelon镜像的自定义控件
/// </summary>
public class ElfImage : Image, IDisposable
{
    public ElfImageArg Arg { get; set; }

    /// <summary>
    /// 显示方向,屏幕方向
    /// </summary>
    public ScreenDirection ScreenDirection { get; set; }

    /// <summary>
    /// When set and IsLoaded is true, every rendered frame goes through detection and box drawing
    /// instead of the plain decode path.
    /// </summary>
    public AIYOLO AI { get; set; }
    /// <summary>
    /// The Control-mode loop tests this flag before each frame, so after Dispose clears it the loop
    /// ends once the current Render returns.
    /// </summary>
    private bool _isRun = true;
    private bool _winVisible = true;
    public bool WinVisible
    {
        get => _winVisible;
        set
        {
            // Only a false-to-true change in View mode starts an immediate Render, which is not
            // awaited. Every other assignment just stores the value, and Render checks it before
            // fetching a snapshot, so a hidden view fetches nothing.
            if (value != _winVisible && value && Arg?.Mode == ImageMode.View)
            {
                _winVisible = true;
                Render();
            }
            else
            {
                _winVisible = value;
            }
        }
    }

    public ElfImage()
    {
        // In the designer no handlers are attached, so the control neither renders nor forwards
        // input there.
        if (WpfExtensionMethods.IsInDesignMode(this)) return;
        this.SizeChanged += EifImage_SizeChanged;
        this.Loaded += EifImage_Loaded;
        this.MouseDown += EifImage_MouseDown;
        this.MouseMove += EifImage_MouseMove;
        this.MouseUp += EifImage_MouseUp;
        this.MouseLeave += EifImage_MouseLeave;
    }

    private void EifImage_Loaded(object sender, RoutedEventArgs e)
    {
        // WPF can raise Loaded again when the element re-enters the tree, so unsubscribing keeps a
        // second render loop from starting.
        this.Loaded -= EifImage_Loaded;
        RunThread();
    }

    private void EifImage_MouseLeave(object sender, MouseEventArgs e)
    {
        // Leaving the control sends a release at the exit point, so a press that is dragged out
        // does not stay active on the device.
        if (Arg.Mode != ImageMode.Control) return;
        var position = e.MouseDevice.GetPosition(this);
        this.Arg.Control.MouseOption(InputType.up, ScreenDirection, (int)position.X, (int)position.Y);
    }

    private void EifImage_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (Arg.Mode != ImageMode.Control) return;
        var position = e.MouseDevice.GetPosition(this);
        this.Arg.Control.MouseOption(InputType.up, ScreenDirection, (int)position.X, (int)position.Y);
    }

    private void EifImage_MouseMove(object sender, MouseEventArgs e)
    {
        // Moves are forwarded whether or not a button is held.
        if (Arg.Mode != ImageMode.Control) return;
        var position = e.MouseDevice.GetPosition(this);
        this.Arg.Control.MouseOption(InputType.move, ScreenDirection, (int)position.X, (int)position.Y);
    }

    private void EifImage_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (Arg.Mode != ImageMode.Control) return;
        // Only a left-button press starts a touch, but MouseUp sends a release for any button.
        if (e.LeftButton != MouseButtonState.Pressed) return;
        var position = e.MouseDevice.GetPosition(this);
        // The coordinates are control-local and truncated to int. MouseOption receives
        // ScreenDirection so that it can map them to the device orientation.
        this.Arg.Control.MouseOption(InputType.down, ScreenDirection, (int)position.X, (int)position.Y);
    }

    private void RunThread()
    {
        // If Arg is still null at load, nothing renders afterwards, because the Loaded handler has
        // already been removed.
        if (Arg == null)
            return;
        // In View mode there is no loop. Later frames come from WinVisible turning true or from
        // outside calls to Render.
        if (Arg.Mode != ImageMode.Control)
        {
            Render();
            return;
        }

        // Frames are paced inside Render, which sleeps 1000 / GetFrame() ms in Control mode. For
        // example, High quality gives 10 fps, so there are about 100 ms between snapshot requests
        // on this pool thread.
        Task.Run(async () =>
        {
            while (_isRun)
            {
                await Render();
            }
        });
    }
    /// <summary>
    /// Used only by the View-mode throttle in Render. A failed snapshot sets it in the future to
    /// delay the next attempt.
    /// </summary>
    DateTime? _lastRenderTime = null;
    /// <summary>
    /// Stores the displayed frame size on the controller, divided by Scale except for EasyClick
    /// devices. For example, a frame 540 px wide at Scale 0.9 gives IphoneWidth 600. It runs inside
    /// the dispatcher callbacks right before Source changes.
    /// </summary>
    private void RenderPre(int width, int height)
    {
        if (Arg.ElfInfo.SoftType == SoftType.EasyClick)
        {
            Arg.Control.IphoneWidth = width;
            Arg.Control.IphoneHeight = height;
        }
        else
        {
            Arg.Control.IphoneWidth = (int)(width / Arg.Control.Scale);
            Arg.Control.IphoneHeight = (int)(height / Arg.Control.Scale);
        }
    }

    /// <summary>
    /// renderSleep 0 means the interval comes from the user config. The interval is used only to
    /// throttle View mode; Control mode paces itself with the sleep at the end.
    /// </summary>
    public async Task Render(int renderSleep = 0)
    {
        if (!Arg.ElfInfo.IsConnect || Arg.ElfInfo.LuaStatus == LuaStatus.Error)
        {
            return;
        }

        if (renderSleep == 0)
        {
            //读取用户设置的间隔
            renderSleep = this.GetUserConfig().RenderSleep;
        }


        //获取上次的渲染时间与当前时间，小于阈值的不渲染
        if (Arg.Mode == ImageMode.View && _lastRenderTime != null)
        {
            // For example, with renderSleep 200 and the last render 150 ms ago, this call is
            // skipped.
            var time = (DateTime.Now - _lastRenderTime.Value).TotalMilliseconds;
            if (time < renderSleep)
            {
                Console.WriteLine("跳过");
                return;
            }
        }

        if (Arg.ElfInfo?.LuaStatus == LuaStatus.Timeout
            || Arg.ElfInfo?.LuaStatus == LuaStatus.Error
            || Arg.ElfInfo?.LuaStatus == LuaStatus.Denied)
        {
            // A timed-out or refused device is polled at the frame rate instead of fetching a
            // snapshot. The sleep blocks whichever thread called Render.
            Thread.Sleep(1000 / GetFrame());
            return;
        }
        else
        {
            if (WinVisible)
            {
                // The time is stamped before the fetch, so the throttle measures from the start of
                // a request and not from its completion.
                _lastRenderTime = DateTime.Now;
                Arg.Control.SetDirection(ScreenDirection);
                var bytes = await Arg.Control.GetSnapshotImageAsync();

                if (bytes != null)
                {
                    //AI
                    if (AI?.IsLoaded == true)
                    {
                        // The detection path decodes to a GDI bitmap and rotates it in place, so
                        // the boxes are drawn in display orientation. HomeDown keeps the bitmap
                        // unrotated.
                        var bitmap = (Bitmap)bytes.ToImage();
                        switch (this.ScreenDirection)
                        {
                            case ScreenDirection.HomeDown:
                                break;
                            case ScreenDirection.HomeRight:
                                bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                                break;
                            case ScreenDirection.HomeLeft:
                                bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                                break;
                        }

                        var predictions = await AI.DetectAsync(bitmap, 0.2);
                        if (predictions != null && predictions.Length > 0)
                        {
                            DrawYoloPrediction(bitmap, predictions, Brushes.DodgerBlue, Brushes.DodgerBlue);
                        }
                        // Source must be set on the UI thread. The bitmap is disposed right after
                        // this call, so the conversion inside must finish before the call returns.
                        GalvaTro.Wpf.Util.DispatcherHelper.Invoke(() =>
                        {
                            var res = (ImageExtension.ToBitmapSource(bitmap));
                            if (res != null)
                            {
                                RenderPre(res.PixelWidth, res.PixelHeight);
                                Source = res;
                            }
                        });
                        bitmap.Dispose();
                    }
                    else
                    {
                        GalvaTro.Wpf.Util.DispatcherHelper.Invoke(() =>
                        {
                            // The plain path rotates while decoding: HomeRight uses 270 and
                            // HomeLeft uses 90, the same as the RotateFlip choices above, and any
                            // other direction is left unrotated.
                            var res = (ScreenDirection == ScreenDirection.HomeRight ?
                                bytes.ToBitmapImage(Rotation.Rotate270) :
                                (ScreenDirection == ScreenDirection.HomeLeft ? bytes.ToBitmapImage(Rotation.Rotate90) : bytes.ToBitmapImage()));
                            if (res != null)
                            {
                                RenderPre(res.PixelWidth, res.PixelHeight);
                                this.Source = res;
                            }
                        });
                    }

                }
                else
                {
                    // After a null snapshot the stamp is moved 5 s ahead, so in View mode the next
                    // render waits 5 s plus renderSleep. With renderSleep 200 that is about 5.2 s.
                    _lastRenderTime = DateTime.Now.AddMilliseconds(5000);
                }
            }
        }

        // Calling GetFrame here both sets the loop's pace and reapplies Scale from the current
        // quality setting before the next frame.
        if (Arg.Mode == ImageMode.Control)//有交互的图片控件情况下,
        {
            Thread.Sleep(1000 / GetFrame());
        }
        else
        {
            // View mode sets Scale back to 0.5 after every render, replacing any value that
            // GetFrame set during this call.
            Arg.Control.Scale = 0.5;
        }
    }

    /// <summary>
    /// Draws directly on the given bitmap. Each prediction gets a 2 px box and a label at its
    /// top-left corner formatted as label and probability with two decimals, such as "label, 0.87".
    /// </summary>
    private void DrawYoloPrediction(Bitmap source, YOLO.DetectData[] predictions,
        Brush boxColor, Brush labelColor)
    {
        if (predictions == null || predictions.Length == 0)
            return;

        Font drawFont = new Font("Arial", 8, System.Drawing.FontStyle.Regular);
        using (var graph = Graphics.FromImage(source))
        {
            foreach (var prediction in predictions)
            {
                graph.DrawRectangle(new Pen(boxColor, 2),
                    new Rectangle(prediction.x, prediction.y, prediction.width, prediction.height));

                graph.DrawString($"{prediction.label}, {prediction.prob:0.00}",
                    drawFont, labelColor, prediction.x, prediction.y);
            }
        }
    }

    /// <summary>
    /// 获取
    /// </summary>
    /// <returns></returns>
    private int GetFrame()
    {
        // Maps the quality setting to frames per second and a Scale: Normal gives 8 and 0.9, High
        // gives 10 and 1, Low gives 5 and 0.7. An unknown value returns 8 and leaves Scale as it
        // was. Callers divide 1000 by the result, so 8 means a 125 ms frame period.
        switch ((ImageQuality)this.GetUserConfig().ImageQuality)
        {
            case ImageQuality.Normal:
                this.Arg.Control.Scale = 0.9;
                return 8;
            case ImageQuality.High:
                this.Arg.Control.Scale = 1;
                return 10;
            case ImageQuality.Low:
                this.Arg.Control.Scale = 0.7;
                return 5;
            default:
                return 8;
        }
    }

    /// <summary>
    /// 显示窗口，设置镜像控制的宽高
    /// </summary>
    private void EifImage_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // A View-mode image that has a ShowWindow does not pass its size to the controller. All
        // other cases copy the actual size into Arg.Control.
        if (Arg.Mode == ImageMode.View && Arg.ElfInfo.ShowWindow != null)
        {
            return;
        }

        Arg.Control.Width = this.ActualHeight;
        Arg.Control.Height = this.ActualWidth;
    }

    /// <summary>
    /// 关闭屏幕
    /// </summary>
    public void Dispose()
    {
        // This assigns Source, so it must run on the UI thread. The render loop stops only after
        // its current frame finishes, and SocketClose is skipped when Arg or Control is null.
        this.MouseDown -= EifImage_MouseDown;
        this.MouseMove -= EifImage_MouseMove;
        this.MouseUp -= EifImage_MouseUp;
        this.MouseLeave -= EifImage_MouseLeave;
        _isRun = false;
        Arg?.Control?.SocketClose();
        Source = null;
        AI = null;
    }

    /// <summary>
    /// 返回桌面
    /// </summary>
    public void GoHome()
    {
        // Home and Multitask are sent without coordinates; only the direction goes with them.
        this.Arg.Control.MouseOption(InputType.Home, ScreenDirection);
    }

    /// <summary>
    /// 显示最近后台窗口
    /// </summary>
    public void GoMultitask()
    {
        this.Arg.Control.MouseOption(InputType.Multitask, ScreenDirection);
    }

    public async Task GoRunAsync()
    {
        // RunLua runs on the thread pool so that the caller's thread is not held while it runs.
        await Task.Run(() => this.Arg.Control.RunLua());
    }

    /// <summary>
    /// 镜像切换显示方向
    /// </summary>
    public void Rotate()
    {
        // Cycles through the enum values 0, 1 and 2 and wraps after 2. The new direction applies
        // to the next Render and the next mouse event.
        var index = (int)ScreenDirection;
        index++;
        if (index >= 3)
        {
            index = 0;
        }
        ScreenDirection = (ScreenDirection)index;
    }

    /// <summary>
    /// 当前窗口截图直出大图
    /// </summary>
    public async Task Snapshot()
    {
        // A ScreenShotDirection of 0 keeps the current direction, and n ≥ 1 selects enum value n −
        // 1. For example, 2 selects value 1.
        var config = this.GetUserConfig();
        var sd = ScreenDirection;
        if (config.ScreenShotDirection >= 1)
        {
            sd = (ScreenDirection)(config.ScreenShotDirection - 1);
        }

        byte[] bytes;
        string file;
        // Format 0 saves the full image as .png, and any other format saves the regular snapshot
        // as .jpg. The name has one-second resolution, so a second shot in the same second
        // overwrites the first.
        if (config.ScreenShotFormat == 0)
        {
            bytes = await Arg.Control.GetSnapshotFullImageAsync(sd);
            file = Path.Combine(config.ScreenShotDir,
                $"{DateTime.Now:yyyyMMddHHmmss}.png");
        }
        else
        {
            bytes = await Arg.Control.GetSnapshotImageAsync(sd);
            file = Path.Combine(config.ScreenShotDir,
                $"{DateTime.Now:yyyyMMddHHmmss}.jpg");
        }

        if (bytes == null)
        {
            ZMessageBox.Show("截图失败", "提示");
            return;
        }
        File.WriteAllBytes(file, bytes);

        if (config.IsScreenShotPopup)
        {
            // Opens Explorer with the new file selected.
            Process.Start("Explorer.exe", "/select,\"" + file + "\"");
        }
    }

    /// <summary>
    /// 刷新所有状态
    /// </summary>
    public void RefreshStatus(int delay)
    {
        // A delay of 0 or less refreshes at once on the caller's thread. Otherwise a pool thread
        // sleeps for delay ms and then refreshes.
        if (delay <= 0)
        {
            RefreshStatus();
        }
        else
        {
            Task.Run(() =>
            {
                Thread.Sleep(delay);
                RefreshStatus();
            });
        }
    }

    private DateTime? _lastGetStatusTime;
    /// <summary>
    /// 刷新所有状态
    /// </summary>
    public async void RefreshStatus()
    {
        // Callers cannot await this method. The requery runs on the UI thread only after GetStatus
        // finishes, so commands re-evaluate CanExecute against the updated status.
        _lastGetStatusTime = DateTime.Now;
        await this.Arg.Control.GetStatus(Arg.ElfInfo);
        DispatcherHelper.Invoke(CommandManager.InvalidateRequerySuggested);
    }
    public void Input(string input)
    {
        this.Arg.ElfInfo.Control.MouseOption(InputType.input, ScreenDirection, text: input);
    }
}
