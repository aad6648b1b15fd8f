using GalvaTro.Models.Datas;
using GalvaTro.Util.Extensions;
using GalvaTro.Wpf.Util;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Providers;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ElfControl.Servers
{
    public static class ElfUdpServer
    {
        private static readonly Dictionary<string, DateTime> ClearStatusDictionary = new Dictionary<string, DateTime>();

        static Thread _receiveThread;

        public static void StartListener()
        {
            if (_receiveThread == null)
            {
                _receiveThread = new Thread(Receive);
                _receiveThread.IsBackground = true;
                _receiveThread.Start();

                TimerServer.AddSecAction(() =>
                {
                    lock (ClearStatusDictionary)
                    {
                        if (ClearStatusDictionary.Count > 0)
                        {
                            List<string> removeIds = new List<string>();
                            foreach (KeyValuePair<string, DateTime> kv in ClearStatusDictionary.Where(x => DateTime.Now >= x.Value))
                            {
                                ElfInfo info = RuntimeData.ElfInfos.FirstOrDefault(x => x.Id == kv.Key);
                                if (info != null)
                                {
                                    info.UserStatus = string.Empty;
                                }

                                removeIds.Add(kv.Key);
                            }

                            foreach (string key in removeIds)
                            {
                                ClearStatusDictionary.Remove(key);
                            }
                        }
                    }
                });
            }
        }

        static void Receive()
        {
            try
            {
                UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Any, 9979));
                IPEndPoint remoteEp = new IPEndPoint(IPAddress.Any, 0);
                while (true)
                {
                    byte[] bytes = listener.Receive(ref remoteEp);
                    try
                    {
                        string json = Encoding.UTF8.GetString(bytes);
                        string ip = remoteEp.Address.ToString();
                        ElfInfo info = RuntimeData.ElfInfos.FirstOrDefault(x => x.Ip == ip && x.SoftType == RuntimeData.SoftType);
                        if (info != null)
                        {
                            Handle(info, json);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public static void Handle(ElfInfo info, string json)
        {
            try
            {
                if (json.StartsWith("{"))
                {
                    UdpDTO dto = JsonConvert.DeserializeObject<UdpDTO>(json);
                    if (dto != null)
                        Handle(info, dto.id, json);
                }
                else
                {
                    List<string[]> list = JsonConvert.DeserializeObject<List<string[]>>(json);
                    if (list != null)
                    {
                        foreach (string[] arr in list)
                        {
                            Handle(info, arr[0], arr[1]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private static T Json2Dto<T>(string json)
            where T : class
        {
            if (json.StartsWith("{") && json.Contains("\"id\""))
            {
                UdpDTO<T> dto = JsonConvert.DeserializeObject<UdpDTO<T>>(json);
                return dto?.data;
            }
            else if (typeof(T) == typeof(string))
            {
                return json as T;
            }
            else
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
        }

        public static void Handle(ElfInfo info, string id, string json)
        {
            switch (id)
            {
                case "battery":
                    UdpBattery battery = Json2Dto<UdpBattery>(json);
                    DispatcherHelper.Invoke(d =>
                    {
                        info.IsCharging = d.charging == 1;
                        info.BatteryLevel = d.level;
                        info.BatteryTime = DateTime.Now;
                    }, battery);
                    break;
                case "log":
                    string logContent = Json2Dto<string>(json);
                    ElfLogServer.Add(new ElfLog()
                    {
                        Time = DateTime.Now,
                        Name = info.DevName,
                        Alias = info.DevAlias,
                        Content = logContent,
                    });
                    break;
                case "notifiaction":
                    UdpNotifiaction notification = Json2Dto<UdpNotifiaction>(json);
                    DispatcherHelper.Invoke(() =>
                    {
                        RuntimeData.SendNotification(new ZdfFlatUI.NotifiactionModel()
                        {
                            Title = (notification.title ?? "提示") + "（" + (info.DevAlias ?? info.DevName) + "）",
                            Content = notification.content ?? "无内容消息",
                            NotifiactionType = (ZdfFlatUI.EnumPromptType)notification.type,
                        });
                    });
                    break;
                case "osversion":
                    string osversion = Json2Dto<string>(json);
                    if (info.SysVer != osversion)
                    {
                        info.SysVer = osversion;
                        SingleInstance<ElfInfoProvider>.Instance.Update(info);
                    }

                    break;
                case "devicename":
                    string newName = Json2Dto<string>(json);
                    if (info.DevName != newName)
                    {
                        info.DevName = newName;
                        SingleInstance<ElfInfoProvider>.Instance.Update(info);
                    }

                    break;
                case "userStatus":
                    string userStatus = Json2Dto<string>(json);
                    if (info.UserStatus != userStatus)
                    {
                        info.UserStatus = userStatus;
                        SingleInstance<ElfInfoProvider>.Instance.Update(info);
                    }

                    break;
                case "userStatusEx":
                    UdpStateEx state = Json2Dto<UdpStateEx>(json);
                    info.UserStatus = state.msg;
                    SingleInstance<ElfInfoProvider>.Instance.Update(info);
                    if (state.expireSec > 0)
                    {
                        lock (ClearStatusDictionary)
                        {
                            ClearStatusDictionary[info.Id] = DateTime.Now.AddSeconds(state.expireSec);
                        }
                    }

                    break;
                case "groupInfo":
                    string groupName = info.Group?.Name ?? "";
                    var elfInfoEx = new { groupName = groupName, scriptName = info.Group?.Script?.Name ?? "" };
                    info.Control.UploadConfigFile(JsonConvert.SerializeObject(elfInfoEx), json);
                    break;
                case "moveGroupRun":
                    string targetGroupName = Json2Dto<string>(json);
                    Task.Run(async () =>
                    {
                        await info.Control.StopLuaAsync();
                        if (info.Group != null && info.Group.Name != targetGroupName)
                        {
                            GroupInfo targetGroup = RuntimeData.GroupInfos.FirstOrDefault(x => x.Name == targetGroupName);
                            if (targetGroup?.Script != null)
                            {
                                await info.MoveGroup(targetGroup, true);
                            }
                        }

                        await info.Run(LockRunType.None);
                    });


                    break;
            }
        }
    }

    public class UdpDTO
    {
        public string id { get; set; }
    }

    public class UdpDTO<T>
    {
        public string id { get; set; }

        public T data { get; set; }
    }

    public class UdpNotifiaction
    {
        public string title { get; set; }
        public string content { get; set; }
        public int type { get; set; }
    }

    public class UdpBattery
    {
        public int charging { get; set; }
        public int level { get; set; }
    }

    public class UdpStateEx
    {
        public string msg { get; set; }
        public int expireSec { get; set; }
    }
}
