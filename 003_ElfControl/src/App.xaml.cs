/*
 * Starts a Prism WPF application that relaunches itself elevated when not running as administrator
 * and lets only one instance run through a named mutex. Before Prism builds the container, it
 * prepares the data folder, database path, version string, certificate and HTTP connection limit.
 * The global exception handlers are attached only once Startup fires, and they save app and user
 * config before logging a fatal entry. In OnInitialized the login dialog runs modally while
 * MainWindow points at it. Only a successful login lets Prism's base initialization show the shell
 * and start the update and TCP servers; any other outcome kills the process.
 */
using GalvaTro.DbBase;
using GalvaTro.Util.Extensions;
using ElfControl.Extensions;
using ElfControl.Servers;
using ElfControl.Views;
using Prism.Ioc;
using Prism.Unity;
using System;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Diagnostics;
using System.Reflection;

namespace ElfControl
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// 主程序是否唯一启动
        /// </summary>
        public static Mutex Mutex;

        public App()
        {
            // The elevation check runs before the mutex is created, so a non-elevated launch exits
            // without owning the name, and the elevated relaunch it spawned can still get
            // createdNew == true.
            CheckAdministrator();
            // The named mutex is kept in a static field so it stays owned for the whole process
            // lifetime; a second instance gets createdNew == false and exits at once.
            Mutex = new Mutex(true, "ElfControl", out bool createdNew);
            if (!createdNew)
            {
                Environment.Exit(0);
                return;
            }

            InitEvent();

            ShortCutHelper.Create();
            // The relative path resolves against the current working directory; the default
            // Windows file system treats this folder and the "Data" folder in the database path
            // below as the same folder.
            if (!Directory.Exists("data"))
            {
                Directory.CreateDirectory("data");
            }
            LiteDbConfig.DbFile = @"Data\elf.db";
            RuntimeData.Version = "V" + ResourceAssembly.GetName().Version?.ToString();
            CertificateInstall.Install();
            // Raises the per-host limit on concurrent connections for ServicePointManager-based
            // HTTP calls to 20.
            ServicePointManager.DefaultConnectionLimit = 20;
        }

        private void InitEvent()
        {
            // The handlers are attached inside Startup, so an exception thrown earlier in the
            // constructor is not seen by any of them.
            this.Startup += (s,e) =>
            {
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                this.DispatcherUnhandledException += Application_DispatcherUnhandledException;
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            };
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            SaveData();
            this.LogFatal($"捕获线程内未处理异常 {e.Exception.Message}", e);
            // Marking the exception observed stops it from escalating when the faulted task is
            // finalized.
            e.SetObserved();
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // A COM exception with this specific error code is marked handled and skipped without
            // saving config or logging.
            if (e.Exception is System.Runtime.InteropServices.COMException comException && comException.ErrorCode == -2147221040)
            {
                e.Handled = true;
                return;
            }
            SaveData();
            this.LogFatal($"UI线程未捕获异常处理事件 {e.Exception.Message}", e);
            // Setting Handled keeps the application running after a UI-thread exception instead of
            // terminating it.
            e.Handled = true;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            SaveData();
            // This event cannot be cancelled, and ExceptionObject is typed object, so it is logged
            // through ToString with a null guard.
            this.LogFatal($"非UI线程未捕获异常处理事件 {e.ExceptionObject?.ToString()}", e);
        }
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Registers the two views so regions can navigate to them by name.
            containerRegistry.RegisterForNavigation<UCHome>();
            containerRegistry.RegisterForNavigation<UCBottom>();
        }
        protected override Window CreateShell()
        {
            // The shell is resolved through the container so its constructor dependencies are
            // injected, and it is stored as MainWindow so Login can save and restore it.
            var win = Container.Resolve<Shell>();
            this.MainWindow = win;
            return win;
        }

        protected override void OnInitialized()
        {
            //硬件加速的模式设置为仅软件渲染
            //解决 标签滚动文字有残影的BUG、使UI看上去更加丝滑
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            // The base call, which shows the shell in Prism, and Init run only inside the success
            // branch of the login callback.
            Login(arg => {
                if (arg)
                {
                    base.OnInitialized();
                    Init();
                }
                else
                {
                    Process.GetCurrentProcess().Kill();
                }
            });
        }
        /// <summary>
        /// The login dialog temporarily becomes MainWindow. GoAction restores the shell, closes the
        /// dialog and reports IsLogged to the callback. Closing the dialog any other way leaves
        /// isLogin false, and the process is killed after ShowDialog returns.
        /// </summary>
        private void Login(Action<bool> callBack)
        {
            var mainWin = this.MainWindow;

            var loginWin = Container.Resolve<WinLogin>();
            this.MainWindow = loginWin;
            bool isLogin = false;
            loginWin.GoAction += () =>
            {
                this.MainWindow = mainWin;
                // Assigning DialogResult closes the modal window, which lets ShowDialog return.
                loginWin.DialogResult = true;
                callBack.Invoke(loginWin.IsLogged);
                isLogin = true;
            };
            loginWin.ShowDialog();

            if (!isLogin)
            {
                Process.GetCurrentProcess().Kill();
            }
        }

        private void Init()
        {
            // The update server is initialized before the TCP server singleton.
            SoftUpdateServer.Init();
            TCPServer.Instance.Init();
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        public static void SaveData()
        {
            Extensions.Extensions.SaveAppConfig(1);
            Extensions.Extensions.SaveUserConfig();
        }

        /// <summary>
        /// The relaunch uses the "runas" verb, which requires UseShellExecute and brings up the
        /// elevation prompt. If the prompt is declined, Process.Start throws and the exception is
        /// ignored. The finally block exits the current process in both cases.
        /// </summary>
        private void CheckAdministrator()
        {
            //判断管理员运行
            WindowsIdentity current = WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(current);
            bool IsAdmin = windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);

            //如果不是管理员，重启
            if (!IsAdmin)
            {
                ProcessStartInfo processInfo = new ProcessStartInfo(Environment.ProcessPath);
                processInfo.UseShellExecute = true;
                processInfo.Verb = "runas";
                try
                {
                    Process.Start(processInfo);
                }
                catch (Exception) { }
                finally
                {
                    Environment.Exit(0);
                }
            }
        }
    }
}
