/*
 * Holds application-wide static state that the UI binds to: the server address and ports, the
 * current user, and observable collections of scripts, groups, devices and AI models. The static
 * constructor resolves the server IP synchronously on first access to any member. AppInit needs
 * CurrentUser to be set. It loads each collection for that account from its provider, keeps Index
 * and Sort values contiguous and persisted through CollectionChanged handlers, starts background
 * model loading and the HTTP listeners, and subscribes to UI events. Other members schedule the
 * device expiry check and add or remove notifications through a lazily created notifier on the
 * dispatcher.
 */
using GalvaTro.Models.Datas;
using GalvaTro.Models.Users;
using GalvaTro.Util;
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.Providers;
using ElfControl.Servers;
using ElfControl.Servers.EasyClick;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZdfFlatUI;

namespace ElfControl
{
    /// <summary>
    /// 界面绑定数据
    /// </summary>
    public static class RuntimeData
    {
        static RuntimeData()
        {
            using var watch = WatchHelper.BeginWatch(1, "GetServerIp");
            Ip = IpServer.GetServerIp().GetAwaiter().GetResult();
        }
        /// <summary>
        /// 软件名称
        /// </summary>
        public static string SoftName => "跨屏中控平台[AI]";
        /// <summary>
        /// 版本信息
        /// </summary>
        public static string Version { get; set; }
        /// <summary>
        /// TCP服务器端口
        /// </summary>
        public static int TcpPort => 9006;
        /// <summary>
        /// API服务器端口
        /// </summary>
        public static int ApiPort => 9005;
        /// <summary>
        /// HTTP请求地址
        /// </summary>
        public static string ApiHttp => "http://" + (Ip == "127.0.0.1" ? $"{Extensions.Extensions.GetUserConfig().LocalIp}:{ApiPort}" : $"{Ip}:{ApiPort}");
        /// <summary>
        /// 获取内网服务IP
        /// </summary>
        public static string ApiIp => Ip == "127.0.0.1" ? Extensions.Extensions.GetUserConfig().LocalIp?? "" : Ip;
        /// <summary>
        /// 系统时间
        /// </summary>
        public static DateTime SystemTime { get; set; }
        /// <summary>
        /// 是否开启同控
        /// </summary>
        public static bool SyncControl = false;
        /// <summary>
        /// 当前用户
        /// </summary>
        public static UserData CurrentUser { get; set; }

        /// <summary>
        /// 是否首次显示免责声明
        /// </summary>
        public static bool IsShowDisclaimer { get; set; }
        /// <summary>
        /// 当前软件类型
        /// </summary>
        public static SoftType SoftType { get; set; }
        public static SoftInfo SoftInfo { get; set; }
        public static string MainControlIp = string.Empty;
        /// <summary>
        /// These collections stay null until AppInit assigns them, so reading them earlier throws
        /// NullReferenceException.
        /// </summary>
        public static ObservableCollection<GroupInfo> GroupInfos = null!;
        public static ObservableCollection<ConfigPlan> ConfigPlans = null!;
        public static ObservableCollection<ElfScript> Scripts = null!;
        public static ObservableCollection<ElfInfo> ElfInfos = null!;
        public static ObservableCollection<AIYOLO> AIYOLOs = null!;
        public static List<string> SelectedElfIds = new List<string>();

        /// <summary>
        /// 软件是否允许使用AI
        /// </summary>
        public static bool AllowUseAI => CurrentUser.AllowCount >= AllowUseAICount;
        /// <summary>
        /// AllowUseAI compares CurrentUser.AllowCount against this value, so 49 denies AI and 50
        /// allows it. The string below is computed once at type initialization and does not follow
        /// later changes to this field.
        /// </summary>
        public static int AllowUseAICount = 50;
        public static string AllowUseAICountStr = AllowUseAICount.ToString();
        #region 方法

        /// <summary>
        /// 应用初始化
        /// </summary>
        public static Task AppInit()
        {
            Console.SetOut(new ConsoleLogTextWriter());
            // CurrentUser must already be set; every query below filters on this account.
            var account = CurrentUser.Account;
            using (WatchHelper.BeginWatch(1, "Init Scripts"))
            {
                // Scripts are ordered by their stored Index and then renumbered from 1. Any later
                // add, remove or move renumbers them again.
                Scripts = new ObservableCollection<ElfScript>(SingleInstance<ElfScriptProvider>.Instance.FindAll(x => x.Account == account).OrderBy(x => x.Index).ToList());
                RefreshScriptsIndex();
                Scripts.CollectionChanged += (s, e) => { RefreshScriptsIndex(); };
            }

            using (WatchHelper.BeginWatch(1, "Init Groups"))
            {
                List<GroupInfo> groupInfos = SingleInstance<GroupProvider>.Instance.FindAll(x => x.Account == account).OrderBy(x => x.Sort).ToList();
                // When the account has no groups, the local function assigns GroupInfos directly
                // to the three in-memory defaults, and the InitScript and sort pinning below do
                // not run.
                if (groupInfos.Count == 0)
                {
                    getGroupInfos();
                }
                else
                {
                    // If no System group exists, the defaults are added to the database and the
                    // full list is reloaded, so existing custom groups are kept alongside them.
                    if (groupInfos.Find(x => x.Type == GroupType.System) == null)
                    {
                        groupInfos = getGroupInfos();
                    }
                    groupInfos.ForEach(e => e.InitScript());//从脚本中映射status的属性和方法
                    // The sorts are pinned regardless of stored values: "all devices" at -100,
                    // "ungrouped" at -99 and the Add entry at 9999999. This places the two System
                    // groups first and the Add entry last.
                    var add = groupInfos.Find(x => x.Type == GroupType.Add);
                    if (add != null) add.Sort = 9999999;
                    var all = groupInfos.Find(x => x.Type == GroupType.System && x.Name == "全部设备");
                    if (all != null) all.Sort = -100;
                    var unGroup = groupInfos.Find(x => x.Type == GroupType.System && x.Name == "未分组设备");
                    if (unGroup != null) unGroup.Sort = -99;
                    GroupInfos = new ObservableCollection<GroupInfo>(groupInfos.OrderBy(x => x.Sort));
                }
                // After any change, each Custom group gets its list position as Sort, and only
                // changed groups are written back. For example, a custom group moved to position 3
                // is saved with Sort 3. System and Add groups keep their pinned values.
                GroupInfos.CollectionChanged += (s, e) =>
                {
                    for (int i = 0; i < GroupInfos.Count; i++)
                    {
                        var data = GroupInfos[i];
                        if (data.Type == GroupType.Custom && data.Sort != i)
                        {
                            data.Sort = i;
                            SingleInstance<GroupProvider>.Instance.Update(data);//刷新到数据库
                        }
                    }
                };
            }

            ConfigPlans = new ObservableCollection<ConfigPlan>();

            List<ElfInfo> elfInfos;
            using (WatchHelper.BeginWatch(1, "Init ElfInfos"))
            {
                // Devices with a blank IP are skipped, and only the first AllowCount devices in
                // provider order are loaded. With AllowCount 10 and 15 stored devices, the last 5
                // are left out; an AllowCount of 0 gives an empty collection.
                elfInfos = SingleInstance<ElfInfoProvider>.Instance.FindAll(x => x.Account == account && !string.IsNullOrWhiteSpace(x.Ip)).Take(CurrentUser.AllowCount).ToList();
                elfInfos.ForEach(e =>
                {
                    if (!string.IsNullOrWhiteSpace(e.Auth))
                    {
                        // The stored auth string is handed to the device's control object only
                        // when it is not blank, and then the device's group membership is
                        // initialized.
                        e.Control.SetAuth(e.Auth);
                    }
                    e.InitGroup();
                });
                ElfInfos = new ObservableCollection<ElfInfo>(elfInfos);
            }

            // On an OS version below 6.0, AIYOLOs is never assigned and stays null.
            var min = new Version(6, 0, 0, 0);
            var current = Environment.OSVersion.Version;
            //系统版本不低于6.0时才加载YOLO模型
            if (current >= min)
            {
                AIYOLOs = new ObservableCollection<AIYOLO>(SingleInstance<AIYOLOProvider>.Instance.FindAll(x => x.Account == account).OrderBy(x => x.Index).ToList());
                //没有OCR[系统预设]则Insert(0)
                if (AIYOLOs.All(x => x.Type != AIType.OCR))
                {
                    // The preset is inserted at position 0, so the index refresh that follows
                    // gives it Index 1 and shifts the others up by one.
                    AIYOLOs.Insert(0, new AIYOLO()
                    {
                        Account = account,
                        Name = "OCR文字识别[系统预设]",
                        YOLOVersion = 0,
                        Type = AIType.OCR
                    });
                }
                RefreshAIYOLOIndex();
                AIYOLOs.CollectionChanged += (s, e) => { RefreshAIYOLOIndex(); };
                //延迟新线程加载YOLO模型文件
                if (AIYOLOs.Count > 0 && AllowUseAI)
                {
                    // Loading starts on a pool thread after a 2 second delay and iterates a ToList
                    // snapshot, so changes to the collection during loading do not break the
                    // enumeration.
                    Task.Run(() =>
                    {
                        Thread.Sleep(2000);
                        foreach (var item in AIYOLOs.ToList())
                        {
                            item.LoadModel(false);
                        }
                    });
                }
            }

            using (WatchHelper.BeginWatch(1, "Init AutoUpdateServer"))
            {
                ElfAutoUpdateServer.Init();
            }
            using (WatchHelper.BeginWatch(1, "Init TimerTaskServer"))
            {
                ElfTimerTaskServer.Init();
            }

            // The EasyClick listener is started only when a SoftTypeChangedEvent with EasyClick
            // arrives, not during AppInit; the handler runs on the UI thread.
            WpfExtensionMethods.GetEvent<SoftTypeChangedEvent>(1).Subscribe(e =>
            {
                if (e == SoftType.EasyClick)
                {
                    //初始化EasyClick软件连接服务器
                    EasyClickHttpListenerServer.Init();
                }
            }, ThreadOption.UIThread);

            WpfExtensionMethods.GetEvent<TapCoordsEvent>(1).Subscribe(item =>
            {
                // A device matches only when both its IP and the current SoftType match; tap
                // (120,45) sets Coords to "(120,45)".
                var ipInfo = ElfInfos.FirstOrDefault(x => x.Ip == item.Ip&&x.SoftType==RuntimeData.SoftType);
                if (ipInfo != null && ipInfo.Ip == item.Ip)
                {
                    ipInfo.Coords = $"({item.X},{item.Y})";
                }
            }, ThreadOption.UIThread);

            // The AI listener starts only when the user config enables it and AllowUseAI holds,
            // while the general listener always starts.
            if (Extensions.Extensions.GetUserConfig(1).IsAIHttpOpen && AllowUseAI)
                AIHttpListenerServer.Start();
            HttpListenerServer.Start();

            // All work above runs synchronously, so an already completed task is returned.
            return Task.CompletedTask;

            // Writes the three default groups to the provider, then reloads every group for the
            // account sorted by Sort. GroupInfos is also set to the unsaved in-memory defaults.
            List<GroupInfo> getGroupInfos()
            {
                GroupInfos = new ObservableCollection<GroupInfo>
                {
                    new GroupInfo
                    {
                        Sort = -100,
                        Name = "全部设备",
                        Type=GroupType.System,
                        Account=account
                    },new GroupInfo
                    {
                        Sort = -99,
                        Name = "未分组设备",
                        Type=GroupType.System,
                        Account=account
                    },
                    new GroupInfo
                    {
                        Sort=9999999,
                        Type=GroupType.Add,
                        Account=account
                    }
                };
                foreach (var item in GroupInfos)
                {
                    SingleInstance<GroupProvider>.Instance.Add(item);
                }
                return SingleInstance<GroupProvider>.Instance.FindAll(x => x.Account == account).OrderBy(x => x.Sort).ToList();
            }
        }

        public static void CheckDeviceExpiration()
        {
            // Runs the check on a 12 hour span. It warns when any device-number entry with a
            // positive Number expires within 3 days, including entries already past expiry, whose
            // day difference is negative. For example, 2.5 days left triggers the warning.
            DateTimeHelper.RunSpan("CheckDeviceExpiration", () =>
            {
                if (CurrentUser.DeviceNumberInfos.Any(x=>x.Number>0 && (x.ExpirationTime-DateTime.Now).TotalDays <= 3))
                {
                    DispatcherHelper.Invoke(() =>
                    {
                        var model = new NotifiactionModel()
                        {
                            Title = "温馨提示",
                            Content = "部分设备即将到期，请及时处理",
                            NotifiactionType = EnumPromptType.Warn
                        };
                        SendNotification(model);
                    });
                }                
            },TimeSpan.FromHours(12),true);
        }

        /// <summary>
        /// Renumbers scripts 1..n in collection order and writes only the items whose Index
        /// changed; stored indexes 2, 5 and 9 become 1, 2 and 3 with three updates.
        /// </summary>
        public static void RefreshScriptsIndex()
        {
            int i = 1;
            foreach (var item in Scripts)
            {
                if (item.Index != i)
                {
                    item.Index = i;
                    SingleInstance<ElfScriptProvider>.Instance.Update(item);
                }
                i++;
            }
        }

        /// <summary>
        /// Applies the same 1-based renumbering to AI models, persisting only items whose Index
        /// changed.
        /// </summary>
        public static void RefreshAIYOLOIndex()
        {
            int i = 1;
            foreach (var item in AIYOLOs)
            {
                if (item.Index != i)
                {
                    item.Index = i;
                    SingleInstance<AIYOLOProvider>.Instance.Update(item);
                }
                i++;
            }
        }


        /// <summary>
        /// 应用结束前触发
        /// </summary>
        public static void AppExit()
        {
            // Renumbers the scripts once more before exit so their stored Index values match the
            // final order.
            RefreshScriptsIndex();
        }

        private static Notifiaction _notification = null!;

        /// <summary>
        /// The notifier is created on first use by either Send or Remove on the calling thread.
        /// Adding and removing entries then go through the dispatcher.
        /// </summary>
        public static void SendNotification(NotifiactionModel model)
        {
            if (_notification == null)
            {
                _notification = new Notifiaction();
            }
            DispatcherHelper.Invoke(() =>
            {
                _notification.AddNotifiaction(model);
            });
        }

        public static void RemoveNotification(NotifiactionModel model)
        {
            if (_notification == null)
            {
                _notification = new Notifiaction();
            }
            DispatcherHelper.Invoke(() =>
            {
                _notification.RemoveNotification(model);
            });
        }

        /// <summary>
        /// 服务器IP
        /// </summary>
        public static string Ip = "127.0.0.1";
        #endregion

        /// <summary>
        /// 是否禁用配置
        /// </summary>
        public static bool IsInquiryNotConfig = true;
        /// <summary>
        /// 是否执行历史运行记录
        /// </summary>
        public static bool IsInquiryRunLast = true;
    }
}
