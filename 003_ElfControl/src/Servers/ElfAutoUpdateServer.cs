/*
 * Sets up three recurring jobs with TimerServer when Init is called: one restarts lock-run devices
 * and keeps scripts current, one refreshes the stored local IP, and one writes and prunes
 * configuration backups. The script job reads RuntimeData.ElfInfos and RuntimeData.Scripts. For
 * network scripts it asks ElfSourceUpdateServer for version data and resources; for local scripts
 * it fingerprints the folder with GetFolderMd5. When a script changes, it calls RunScript, which
 * walks the groups bound to that script, reloads their settings and restarts devices running an
 * older version. The IP and backup jobs read their switch from the user config on every tick, so
 * changing the setting takes effect without calling Init again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalvaTro.Models.Datas;
using GalvaTro.Util;
using GalvaTro.Util.Extensions;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.Providers;

namespace ElfControl.Servers
{
    public static class ElfAutoUpdateServer
    {
        /// <summary>
        /// Each job only schedules work. The script check runs on the thread pool through Task.Run,
        /// so the timer callback returns without waiting for the network calls inside it.
        /// </summary>
        public static void Init()
        {
            Console.WriteLine(@"启动脚本自动更新服务");
            TimerServer.AddSecAction(() =>
            {
                // A null or empty ElfInfos skips the whole tick, including the script update check
                // below, because both sit inside this branch.
                if (RuntimeData.ElfInfos?.Count > 0)
                {
                    Task.Run(async () =>
                    {
                        //检测锁死运行
                        foreach (var elfInfo in RuntimeData.ElfInfos
                                     .Where(x => x.IsConnect && x.LuaStatus != LuaStatus.Run &&
                                                 x.Control.LockRun != LockRunType.None && x.Group?.Script != null))
                        {
                            // The query already excludes None, so this test only rate-limits. A
                            // device whose last attempt was at most 100 seconds ago is skipped: a
                            // LockRunTime 90 s old waits, while one 101 s old is run again.
                            if (elfInfo.Control.LockRun != LockRunType.None &&
                                (DateTime.Now - elfInfo.Control.LockRunTime).TotalSeconds <= 100)
                            {
                                continue;
                            }

                            // LockOnce is cleared before the call, so such a device gets one more
                            // start attempt and Run receives None. Other non-None values stay set
                            // and are retried after each 100-second window.
                            if (elfInfo.Control.LockRun == LockRunType.LockOnce)
                            {
                                elfInfo.Control.LockRun = LockRunType.None;
                            }

                            await elfInfo.Run(elfInfo.Control.LockRun);
                            // The timestamp is written after Run completes, so the 100-second
                            // window counts from the end of the attempt.
                            elfInfo.Control.LockRunTime = DateTime.Now;
                        }

                        //检测脚本更新
                        if (RuntimeData.Scripts?.Count > 0)
                        {
                            // A copy is iterated, so changes to RuntimeData.Scripts during the
                            // awaits below do not affect this loop.
                            var scripts = RuntimeData.Scripts.ToList();
                            foreach (var script in scripts)
                            {
                                if (script.Type == ElfScriptType.NetWork)
                                {
                                    // Network scripts with a blank Folder are not checked at all,
                                    // not even for the auto-update restart.
                                    if (!string.IsNullOrWhiteSpace(script.Folder))
                                    {
                                        // isUpdate forces a download when the local copy is
                                        // missing, meaning the folder is absent or has no
                                        // top-level files. This holds even if the version matches
                                        // and auto-update is off.
                                        bool isUpdate = !Directory.Exists(script.Folder) ||
                                                        Directory.GetFiles(script.Folder).Length == 0;
                                        
                                        
                                        //网络下载
                                        var info = await ElfSourceUpdateServer.GetUpdateInfo(script.ModuleId ?? script.Url);
                                        // The lookup key is ModuleId, or Url when ModuleId is
                                        // null. A script counts as changed when the server version
                                        // differs in either direction, not only when it is newer,
                                        // or when isUpdate holds. A null info falls through to the
                                        // else branch, just like an unchanged version.
                                        if (info != null && (info.Version != script.Version || isUpdate))
                                        {
                                            // NewVersion and Desc are recorded even if no download
                                            // follows, for example when auto-update is off.
                                            script.NewVersion = info.Version;
                                            script.Desc= info.Desc;
                                            Console.WriteLine(@"发现新版本：" + script.Name + @" " + script.NewVersion);
                                            //开启了自动更新
                                            if (script.IsAutoUpdate || isUpdate)
                                            {
                                                Console.WriteLine(@"开始更新：" + script.Name + @" " + script.NewVersion);
                                                // UIContent is replaced only when the server returns
                                                // UI content; a null result keeps the previous
                                                // value.
                                                var uiCon = await ElfSourceUpdateServer.GetUiContent(info);
                                                if (uiCon !=null)
                                                {
                                                    script.UIContent = await ElfSourceUpdateServer.GetUiContent(info);
                                                }
                                                
                                                // A non-empty download result counts as success;
                                                // only then are Version, Name and Desc committed and
                                                // devices restarted. On failure NewVersion stays set
                                                // while Version keeps the old value, so the next
                                                // tick sees the same difference and tries again.
                                                if (ElfSourceUpdateServer.DownloadRes(info).Result.Length != 0)
                                                {
                                                    script.Version = script.NewVersion;
                                                    script.Name = info.Name;
                                                    script.Desc = info.Desc;
                                                    Console.WriteLine(@"更新成功：" + script.Name + @" " + script.NewVersion);
                                                    await RunScript(script);
                                                }
                                                else
                                                {
                                                    Console.WriteLine(@"更新失败，资源问题：" + script.Name + @" " +
                                                                      script.NewVersion);
                                                }
                                            }

                                            // The script is persisted whenever a difference was
                                            // found, even when auto-update is off or the download
                                            // failed, so the recorded NewVersion and Desc are
                                            // saved.
                                            SingleInstance<ElfScriptProvider>.Instance.Update(script);
                                        }
                                        else if (script.IsAutoUpdate)
                                        {
                                            // With no new version, an auto-update script still
                                            // goes through RunScript, which restarts only devices
                                            // whose LuaVersion differs from script.Version.
                                            await RunScript(script);
                                        }

                                    }
                                }
                                else if (script.IsAutoUpdate)
                                {
                                    Console.WriteLine(@"检测文件更新：" + script.Name + @" " + script.Url);
                                    //本地文件
                                    var md5 = GetFolderMd5(script.Folder);
                                    // Local auto-update scripts are fingerprinted on every tick.
                                    // The first tick compares against whatever FileMd5 was loaded
                                    // with the script. The new hash is kept only in memory,
                                    // because this branch does not pass the script to
                                    // ElfScriptProvider. A missing folder yields null.
                                    if (md5 != script.FileMd5 )
                                    {
                                        script.FileMd5 = md5;
                                        
                                        Console.WriteLine(@"发现新版本：" + script.Name);
                                        await RunScript(script);
                                    }
                                }
                            }
                        }
                    });
                }
            }, 120, 0);

            //检测localIp
            TimerServer.AddSecAction(() =>
            {
                if (Extensions.Extensions.GetUserConfig().AutoResetIp)
                {
                    var localIp = LocalIpHelper.GetLocalIPAddress();
                    // Only a well-formed address that differs from the stored one is saved and
                    // published as ResetIpEvent. A blank or invalid lookup result leaves the
                    // config as it is.
                    if (!string.IsNullOrWhiteSpace(localIp) && localIp.IsIP() &&
                        Extensions.Extensions.GetUserConfig().LocalIp != localIp)
                    {
                        Extensions.Extensions.GetUserConfig().LocalIp = localIp;
                        Global.EventAggregator.GetEvent<ResetIpEvent>().Publish(localIp);
                    }
                }
            }, 3600, 3600);

            //开启自动备份
            TimerServer.AddSecAction(() =>
            {
                if (Extensions.Extensions.GetUserConfig().IsAutoBackup)
                {
                    try
                    {
                        if (!Directory.Exists("backup"))
                        {
                            Directory.CreateDirectory("backup");
                        }

                        // File names carry the time to the second in the same format that is
                        // parsed back below, so two backups in the same second would share a name.
                        var path = Path.Combine("backup", $"{DateTime.Now:yyyyMMddHHmmss}.data");
                        BackupConfigHelper.Backup(path);

                        //查询所有文件
                        var files = Directory.GetFiles("backup");
                        // Pruning starts only once the folder holds 15 or more files of any kind.
                        // With exactly 15 dated files, the Skip below leaves nothing to delete.
                        if (files.Length < 15)
                        {
                            return;
                        }

                        var times = new List<DateTime>();

                        foreach (var file in files)
                        {
                            var name = Path.GetFileNameWithoutExtension(file);
                            // Files whose names do not parse as yyyyMMddHHmmss are left out of
                            // pruning and never deleted, though they still count toward the 15
                            // above.
                            if (DateTime.TryParseExact(name, "yyyyMMddHHmmss",
                                    System.Globalization.CultureInfo.InvariantCulture,
                                    System.Globalization.DateTimeStyles.None, out var time))
                            {
                                times.Add(time);
                            }
                        }

                        times = times.OrderByDescending(x => x).ToList();
                        // Sorted newest first, the first 15 are kept and the rest deleted. For
                        // example, 18 dated backups leave the 3 oldest after Skip(15); their paths
                        // are rebuilt from the parsed time with the .data extension.
                        times = times.Skip(15).ToList();

                        foreach (var time in times)
                        {
                            var file = Path.Combine("backup", $"{time:yyyyMMddHHmmss}.data");
                            File.Delete(file);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any IO error ends this run's backup or pruning and is only written to
                        // the console.
                        Console.WriteLine(e);
                    }
                }
            }, 12 * 3600, 0);
        }

        /// <summary>
        /// Restarts devices after a script change. For each group bound to the script, it reloads
        /// the group settings and every config plan of the script; the plans are reloaded once per
        /// such group. It then restarts the connected devices in that group whose Lua status is
        /// Run.
        /// </summary>
        private static async Task RunScript(ElfScript script)
        {
            //运行设备
            foreach (var groupInfo in RuntimeData.GroupInfos.Where(x => x.ScriptId == script.Id))
            {
                //加载分组设置
                groupInfo.RefreshGroupConfig();

                foreach (var plan in RuntimeData.ConfigPlans.Where(x => x.ScriptId == script.Id))
                {
                    plan.RefreshConfig();
                }

                foreach (var elfInfo in RuntimeData.ElfInfos.Where(x =>
                             x.GroupId == groupInfo.Id && x.IsConnect && x.LuaStatus == LuaStatus.Run))
                {
                    // Network scripts restart only devices whose LuaVersion differs from
                    // script.Version. Local scripts have no version change to detect, so every
                    // running device in the group is restarted.
                    if (elfInfo.LuaVersion != script.Version || script.Type == ElfScriptType.Local)
                    {
                        // LuaVersion is recorded before stopping, so it already holds the target
                        // version even if the stop or restart below throws.
                        elfInfo.LuaVersion = script.Version;
                        Console.WriteLine(@"版本更新-重新运行脚本: " + (elfInfo.DevAlias ?? elfInfo.DevName));
                        // The stop is awaited and followed by a one-second pause before Run is
                        // called with LockOnce.
                        await elfInfo.Control.StopLuaAsync();
                        await Task.Delay(1000);
                        await elfInfo.Run(LockRunType.LockOnce);
                    }
                }
            }
        }

        /// <summary>
        /// Folds the hashes of the folder's top-level files into one chained MD5. Each step hashes
        /// the previous result joined with the next file's hash, so files A then B give Md5(Md5(hA)
        /// + hB). The value depends on the order Directory.GetFiles returns and ignores subfolders.
        /// </summary>
        public static string GetFolderMd5(string folder)
        {
            // A blank or missing folder returns null, while an existing folder with no files
            // returns the initial value unchanged, so the two cases compare unequal.
            if (string.IsNullOrWhiteSpace(folder)) return null;
            if (!Directory.Exists(folder)) return null;
            string result = "";
            var files = Directory.GetFiles(folder);
            foreach (var file in files)
            {
                result = (result + file.GetMD5HashFromFile()).Md5();
            }

            return result;
        }
    }
}
