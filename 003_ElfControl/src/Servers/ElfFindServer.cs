/*
 * Discovers devices on the local network and registers them in RuntimeData.ElfInfos for the
 * current account. ListenerEifAsync starts a background UDP listener once, then, depending on
 * RuntimeData.SoftType, either broadcasts an announcement or asks EasyClickControlSocket for
 * devices. ScanIp and ARPScan instead build lists of IPs, which TryAddDeviceByIps pings and probes
 * with the socket helper for the active software type. Every path ends in AddElf, which under
 * LockObj either inserts a new device, subject to the user's AllowCount, or refreshes the stored
 * one. It persists through ElfInfoProvider and changes the shared list through DispatcherHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalvaTro.Models.Datas;
using GalvaTro.Util.Extensions;
using DispatcherHelper = GalvaTro.Wpf.Util.DispatcherHelper;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.Providers;
using ElfControl.Servers.EasyClick;
using ElfControl.Servers.TouchElf;
using ElfControl.Servers.TouchSprite;
using Newtonsoft.Json;

namespace ElfControl.Servers
{
    public static class ElfFindServer
    {
        /// <summary>
        /// Local UDP port that Receive binds and that the TouchSprite broadcast carries in its port
        /// field.
        /// </summary>
        private static readonly int Port = 9978;

        /// <summary>
        /// Serializes AddElf, which is reached both from the listener thread and from the
        /// Parallel.ForEach scans, so reports of the same device are matched against the list one
        /// at a time.
        /// </summary>
        private static readonly object LockObj = new object();
        /// <summary>
        /// Created on the first ListenerEifAsync call and reused afterwards; as a background thread
        /// it does not keep the process alive.
        /// </summary>
        private static Thread _receiveThread;

        public static async Task ListenerEifAsync()
        {
            if (_receiveThread == null)
            {
                // Receive loops forever, so this wrapper only catches what escapes it, such as a
                // failure to bind the port. The thread then ends and is not restarted, because
                // _receiveThread stays non-null.
                _receiveThread = new Thread(() => { try { Receive(); } catch (Exception e) { Console.WriteLine(e); } }) {IsBackground = true};
                _receiveThread.Start();
            }

            // Any error in the broadcast or the search is discarded by the empty catch, so the
            // method completes normally even when nothing was sent or found.
            try
            {
                if (RuntimeData.SoftType == SoftType.TouchSprite)
                {
                    // Bound to an ephemeral local port; the port that matters is the one carried
                    // in the payload, not this socket's.
                    using var client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
                    var ips = Extensions.Extensions.GetUserConfig().LocalIp;
                    //发送指定UDP通知
                    foreach (var ip in ips.Split(';'))
                    {
                        if (ip.IsIP())
                        {
                            var buf = Encoding.Default.GetBytes(JsonConvert.SerializeObject(new {tip = ip, port = Port}));
                            await client.SendAsync(buf, buf.Length, new IPEndPoint(IPAddress.Parse("255.255.255.255"),
                                14099));
                        }
                    }

                    Console.WriteLine(@"搜寻局域网内的触动专业版设备...");
                }
                else if (RuntimeData.SoftType == SoftType.EasyClick)
                {
                    // EasyClick devices come from EasyClickControlSocket rather than a broadcast
                    // and are registered with the loopback address and port 8019 instead of a
                    // network IP.
                    var devs = await EasyClickControlSocket.SearchDevices();
                    if (devs != null)
                    {
                        // Entries without a DeviceId are ignored. Devices already stored under
                        // this DeviceId for the current account are skipped here, so AddElf sees
                        // only new ones and existing entries are not refreshed on this path.
                        foreach (var state in devs.Where(x => !string.IsNullOrEmpty(x.DeviceId)))
                        {
                            //检测绑定与分组都是已经存在的设备
                            if (RuntimeData.ElfInfos.Any(x =>
                                    x.DeviceId == state.DeviceId && x.Account == RuntimeData.CurrentUser.Account))
                            {
                                continue;
                            }

                            AddElf(new ElfInfo()
                            {
                                SoftType = SoftType.EasyClick,
                                DeviceId = state.DeviceId,
                                Ip = @"127.0.0.1",
                                Port = 8019,
                                IsConnect = true,
                                OsType = "IOS",
                                ClientType = -1,
                                DevName = state.DeviceName
                            });
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Blocking receive loop for the listener thread. Each datagram is decoded as UTF-8 JSON
        /// into an ElfInfo and handed to AddElf; a malformed packet is logged and the loop goes on
        /// to the next one.
        /// </summary>
        private static void Receive()
        {
            // A bind failure on Port throws out of Receive to the thread wrapper.
            var client = new UdpClient(new IPEndPoint(IPAddress.Any, Port));
            var remoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
            //开启监听
            while (true)
            {
                // remoteIpEndPoint is overwritten with each sender's address but not used
                // afterwards; the device's IP comes from the JSON body.
                var buf = client.Receive(ref remoteIpEndPoint);
                try
                {
                    var json = Encoding.UTF8.GetString(buf);
                    AddElf(JsonConvert.DeserializeObject<ElfInfo>(json));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// Inserts or refreshes one reported device. It returns false only when a new device is
        /// refused because the limit is reached; an already known device always yields true.
        /// </summary>
        private static bool AddElf(ElfInfo elfInfo)
        {
            // PrimaryKeyIndex 0 identifies a device by DeviceId and account. Any other value also
            // requires the IP to match, so the same DeviceId seen at a new IP becomes a second
            // entry.
            var primaryKeyIndex = Extensions.Extensions.GetUserConfig().PrimaryKeyIndex;
            lock (LockObj)
            {
                // Account is overwritten with the current user before matching, so a value carried
                // in the report, for example in UDP JSON, is never kept.
                elfInfo.Account = RuntimeData.CurrentUser.Account;
                var info = primaryKeyIndex == 0
                    ? RuntimeData.ElfInfos.FirstOrDefault(x =>
                        x.DeviceId == elfInfo.DeviceId && x.Account == RuntimeData.CurrentUser.Account)
                    : RuntimeData.ElfInfos.FirstOrDefault(x =>
                        x.Ip == elfInfo.Ip && x.DeviceId == elfInfo.DeviceId && x.Account == RuntimeData.CurrentUser.Account);

                //新设备
                if (info == null)
                {
                    //达到上限提醒
                    if (RuntimeData.ElfInfos.Count >= RuntimeData.CurrentUser.AllowCount)
                    {
                        // The limit counts every entry in ElfInfos, whatever its account: with
                        // AllowCount 10 and 10 entries, the eleventh device is refused. The
                        // warning appears at most once per 8 seconds, tracked in _lastTipTime, so
                        // a scan that reports many devices does not repeat it for each one.
                        if (!_lastTipTime.HasValue || (DateTime.Now - _lastTipTime.Value).TotalSeconds >= 8)
                        {
                            _lastTipTime = DateTime.Now;
                            DispatcherHelper.Invoke(() =>
                            {
                                RuntimeData.SendNotification(new ZdfFlatUI.NotifiactionModel()
                                {
                                    Title = @"警告",
                                    Content = $@"当前设备数量{RuntimeData.CurrentUser.AllowCount}已满，无法继续扫描",
                                    NotifiactionType = ZdfFlatUI.EnumPromptType.Warning
                                });
                            });
                        }

                        return false;
                    }

                    // The list is changed and RefreshGroupEvent published through
                    // DispatcherHelper, so both happen on the dispatcher's thread.
                    DispatcherHelper.Invoke(() =>
                    {
                        elfInfo.IsConnect = true;
                        RuntimeData.ElfInfos.Add(elfInfo);
                        Global.EventAggregator.GetEvent<RefreshGroupEvent>().Publish();
                    });
                    // Persistence runs outside the dispatcher call but still inside LockObj.
                    SingleInstance<ElfInfoProvider>.Instance.Add(elfInfo);
                }
                else
                {
                    // For a known device, only TsVersion, ClientType, Ip and a non-blank DevName
                    // are copied from the report; all other fields keep their stored values.
                    DispatcherHelper.Invoke(() =>
                    {
                        var changed = false;

                        if (info.TsVersion != elfInfo.TsVersion)
                        {
                            changed = true;
                            info.TsVersion = elfInfo.TsVersion;
                        }

                        if (info.ClientType != elfInfo.ClientType)
                        {
                            changed = true;
                            info.ClientType = elfInfo.ClientType;
                        }

                        // Ip can only differ when PrimaryKeyIndex is 0, since the other mode
                        // already matched on Ip.
                        if (info.Ip != elfInfo.Ip)
                        {
                            changed = true;
                            info.Ip = elfInfo.Ip;
                        }

                        // A blank name in the report never erases a stored one.
                        if (!string.IsNullOrWhiteSpace(elfInfo.DevName) && info.DevName != elfInfo.DevName)
                        {
                            changed = true;
                            info.DevName = elfInfo.DevName;
                        }

                        // IsConnect is set on every report but is not by itself a reason to
                        // persist; only a change in the four fields above triggers Update.
                        info.IsConnect = true;

                        if (changed)
                        {
                            SingleInstance<ElfInfoProvider>.Instance.Update(info);
                        }
                    });
                }
            }

            return true;
        }

        /// <summary>
        /// Time of AddElf's last limit warning. It is null until the first warning, which is
        /// therefore shown immediately.
        /// </summary>
        private static DateTime? _lastTipTime;

        /// <summary>
        /// 扫描范围IP设备
        /// </summary>
        /// <returns></returns>
        public static Task<bool> ScanIp(string[] ipList, Action<string> logFunc, CancellationToken token)
        {
            // Runs on the thread pool. A token already cancelled before start cancels the task
            // itself. Cancellation noticed after the expansion stage returns false, but
            // cancellation during TryAddDeviceByIps only stops pinging and the method still
            // returns true.
            return Task.Run(() =>
            {
                try
                {
                    //获取要扫描的IP地址
                    var ips = new List<string>();

                    foreach (var ipTemp in ipList)
                    {
                        // Each pattern has four dot-separated parts, where * is a wildcard. A
                        // pattern with fewer than four parts throws, and the outer catch returns
                        // false, leaving the remaining patterns unprocessed.
                        var ipBody = ipTemp.Split('.');

                        // Wildcards in the first two parts are not expanded, so such patterns are
                        // skipped.
                        if (ipBody[0] == "*" || ipBody[1] == "*")
                        {
                            continue;
                        }

                        //第 3位 为* 代表接下来 1 - 255 全部是
                        if (ipBody[2] == "*")
                        {
                            // A wildcard third part tries subnets 1 to 255 in parallel, pinging
                            // one host in each with a 3-second timeout. An error for a single
                            // subnet is swallowed, and the other subnets go on.
                            Parallel.ForEach(Enumerable.Range(1, 255), (i) =>
                            {
                                if (token.IsCancellationRequested) return;
                                try
                                {
                                    // With * in the fourth part too, host .1 of each subnet is
                                    // pinged, and all 255 hosts of an answering subnet are queued.
                                    // For example, a.b.*.* with only a.b.7.1 answering yields
                                    // a.b.7.1 to a.b.7.255. Subnets whose .1 does not answer are
                                    // skipped entirely.
                                    if (ipBody[3] == "*")
                                    {
                                        logFunc($"扫描：{ipBody[0]}.{ipBody[1]}.{i}.1");
                                        var ping = new Ping();
                                        var reply = ping.Send($"{ipBody[0]}.{ipBody[1]}.{i}.1", 3000);
                                        if (reply?.Status == IPStatus.Success)
                                        {
                                            // ips is shared by the parallel iterations, so
                                            // additions are made under a lock on it.
                                            lock (ips)
                                            {
                                                for (int j = 1; j <= 255; j++)
                                                {
                                                    ips.Add($"{ipBody[0]}.{ipBody[1]}.{i}.{j}");
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A fixed fourth part pings exactly that host in each
                                        // subnet and queues only those that answer.
                                        logFunc($"扫描：{ipBody[0]}.{ipBody[1]}.{i}.{ipBody[3]}");
                                        var ping = new Ping();
                                        var reply = ping.Send($"{ipBody[0]}.{ipBody[1]}.{i}.{ipBody[3]}", 3000);
                                        if (reply?.Status == IPStatus.Success)
                                        {
                                            lock (ips)
                                            {
                                                ips.Add($"{ipBody[0]}.{ipBody[1]}.{i}.{ipBody[3]}");
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            });
                        }
                        else
                        {
                            // With a fixed third part nothing is pinged at this stage: * expands
                            // to hosts 1 to 255, and a full address is queued unchanged, leaving
                            // reachability to TryAddDeviceByIps.
                            if (ipBody[3] == "*")
                            {
                                //添加
                                for (int i = 1; i <= 255; i++)
                                {
                                    ips.Add($"{ipBody[0]}.{ipBody[1]}.{ipBody[2]}.{i}");
                                }
                            }
                            else
                            {
                                ips.Add(ipTemp);
                            }
                        }
                    }

                    if (token.IsCancellationRequested)
                    {
                        return false;
                    }

                    // Hosts already found in the parallel stage are pinged again inside
                    // TryAddDeviceByIps.
                    TryAddDeviceByIps(ips, token, logFunc);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    return false;
                }

                return true;
            }, token);
        }

        /// <summary>
        /// Takes the addresses from IPAddressHelper.GetAllDevicesOnLAN instead of patterns and
        /// passes no log callback.
        /// </summary>
        public static Task ARPScan(System.Threading.CancellationToken token = default)
        {
            return Task.Run(() =>
            {
                var devices = IPAddressHelper.GetAllDevicesOnLAN();
                TryAddDeviceByIps(devices.Keys.Select(x => x.ToString()).ToList(), token);
            }, token);
        }


        /// <summary>
        /// 通过IP扫描新的设备
        /// </summary>
        /// <param name="allIps"></param>
        private static void TryAddDeviceByIps(List<string> allIps, CancellationToken token, Action<string> logFunc = null)
        {
            //检测已经绑定的设备IP排除
            var ips = new List<string>();

            // Only for TouchElf are addresses already stored for that software type dropped before
            // pinging. Other types probe every address again and rely on AddElf to merge known
            // devices.
            if (RuntimeData.SoftType == SoftType.TouchElf)
            {
                foreach (var ip in allIps)
                {
                    if (RuntimeData.ElfInfos
                        .Where(x => x.SoftType == RuntimeData.SoftType)
                        .All(x => x.Ip != ip))
                    {
                        ips.Add(ip);
                    }
                }
            }
            else
            {
                // For other types the caller's list is used as it is, not copied.
                ips = allIps;
            }

            if (ips.Count == 0) return;

            // Set when the over-limit notice is shown. Only the iteration that shows it returns
            // early; later over-limit hosts fall through to probing and are refused by AddElf with
            // its own throttled warning.
            bool isTip = false;

            // Each host is pinged with a 3-second timeout. If it answers and the token is still
            // not cancelled, it is probed with the socket helper for the active software type. The
            // async helpers are waited on synchronously inside the parallel body.
            Parallel.ForEach(ips, x =>
            {
                if (token.IsCancellationRequested) return;
                if (string.IsNullOrWhiteSpace(x)) return;
                logFunc?.Invoke("扫描：" + x);
                var ping = new Ping();
                var reply = ping.Send(x, 3000);
                if (reply?.Status == IPStatus.Success)
                {
                    if (token.IsCancellationRequested) return;

                    //超出总数提醒
                    if (RuntimeData.ElfInfos.Count >= RuntimeData.CurrentUser.AllowCount && !isTip)
                    {
                        isTip = true;
                        DispatcherHelper.Invoke(() =>
                        {
                            RuntimeData.SendNotification(new ZdfFlatUI.NotifiactionModel()
                            {
                                Title = @"通知",
                                Content = "设备数量超出，请立刻增加数量",
                                NotifiactionType = ZdfFlatUI.EnumPromptType.Warning
                            });
                        });

                        return;
                    }

                    try
                    {
                        // The probe depends on RuntimeData.SoftType. Any type other than
                        // TouchSprite and TouchElf, EasyClick included, throws
                        // ArgumentOutOfRangeException, which the catch below logs per host.
                        switch (RuntimeData.SoftType)
                        {
                            case SoftType.TouchSprite:
                                // TouchSprite devices are probed on port 50005, which returns the
                                // device id and the port for later calls. A null id means the host
                                // is not a device, and nothing is added.
                                var (id, port) = ElfControlSocket.GetDeviceByIp(x, 50005).GetAwaiter().GetResult();
                                if (id != null)
                                {
                                    var info = new ElfInfo();
                                    info.SoftType = SoftType.TouchSprite;
                                    info.DeviceId = id;
                                    info.Ip = x;
                                    info.Port = port;
                                    info.IsConnect = true;
                                    info.OsType = "IOS";
                                    info.ClientType = -1;

                                    // The device name is fetched on the port returned by the
                                    // probe, not on 50005.
                                    info.DevName = ElfControlSocket.GetDeviceName(x, port).GetAwaiter().GetResult();

                                    AddElf(info);
                                }

                                break;
                            case SoftType.TouchElf:
                                var tePort = 8000;
                                // TouchElf devices are queried on port 8000; a null status means
                                // no device answered there.
                                var state = TouchElfControlSocket.GetTouchElfStatus(x, tePort).GetAwaiter().GetResult();
                                if (state != null)
                                {
                                    if (AddElf(new ElfInfo()
                                        {
                                            SoftType = SoftType.TouchElf,
                                            DeviceId = state.system.sn,
                                            Ip = x,
                                            Port = tePort,
                                            IsConnect = true,
                                            OsType = "IOS",
                                            SysVer = state.system.os,
                                            ClientType = -1,
                                            DevName = state.system.name,
                                            BatteryLevel = (int) state.system.battery,
                                        }))
                                    {
                                        // SetCloseNotify is called only when AddElf returns true,
                                        // so a device refused because of the limit is skipped
                                        // here.
                                        TouchElfControlSocket.SetCloseNotify(x, tePort).GetAwaiter().GetResult();
                                    }
                                }

                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            });
        }
    }
}
