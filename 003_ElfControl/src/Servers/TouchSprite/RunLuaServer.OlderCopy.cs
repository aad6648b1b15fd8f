/*
 * Uploads local script and resource files to a device through IAPIElfControl, then a JSON config,
 * then points the device at a main script and starts it. The directory and dictionary overloads
 * only gather files or serialize the config, then pass them to the LuaFile[]/string overload. To
 * avoid re-uploading unchanged files, each upload is followed by a marker file in the device's
 * config directory, and IsNeedUpdate compares these markers with the current signs. The choice of
 * main file can be cached in _control.TempMainFile, which is shared across calls;
 * RunLuaContentAsync runs raw text as temp.lua instead.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalvaTro.Util;
using GalvaTro.Util.Extensions;
using ElfControl.Entitys;
using ElfControl.Servers.Interfaces;
using Newtonsoft.Json;
using ShowUICfg = ElfControl.ViewModels.TouchSprite.DevelopmentAssistant.ShowUICfg;

namespace ElfControl.Servers.TouchSprite
{
    public class RunLuaServer
    {
        /// <summary>
        /// The config JSON is stored under this name in the config directory, and its marker prefix
        /// is this name without the dot.
        /// </summary>
        private static readonly string ConfigName = "zk.config";
        /// <summary>
        /// Matched against bare file names, not paths, by the directory overload; being static, it
        /// applies to every instance.
        /// </summary>
        private static readonly List<string> IgnoreUploadList = new List<string>();

        /// <summary>
        /// Besides sending commands, the control supplies Status and the cached TempMainFile read
        /// below.
        /// </summary>
        private readonly IAPIElfControl _control;

        public RunLuaServer(IAPIElfControl control)
        {
            _control = control;
        }

        public async Task<bool> RunScript(string luaDir, Dictionary<string, object> config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken = default)
        {
            // A null config becomes an empty dictionary before ElfConfigServer.InsertConfigValue
            // runs on it, so serialization always starts from a dictionary.
            if (config == null)
                config = new Dictionary<string, object>();
            ElfConfigServer.InsertConfigValue(config);
            return await RunScript(luaDir, JsonConvert.SerializeObject(config), showUiCfg, cancellationToken);
        }

        public async Task<bool> RunScript(string luaDir, string config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken)
        {
            // A missing directory fails before any device call is made.
            if (!Directory.Exists(luaDir)) return false;
            var files = new List<LuaFile>();
            // Directory.GetFiles is not recursive, so files in subfolders are never uploaded.
            foreach (var file in Directory.GetFiles(luaDir))
            {
                var extension = Path.GetExtension(file);
                if (IgnoreUploadList.Contains(Path.GetFileName(file))) continue;
                // The comparison is case-sensitive, so a file ending in ".LUA" or ".PNG" is
                // skipped.
                if (extension is ".tsp" or ".lua" or ".json" or ".so" or ".txt" or ".jpg" or ".png")
                    files.Add(new LuaFile(file));
            }

            cancellationToken.ThrowIfCancellationRequested();
            return await RunScript(files.ToArray(), config, showUiCfg, cancellationToken);
        }

        /// <summary>
        /// 上传并运行lua内容
        /// </summary>
        public async Task<bool> RunLuaContentAsync(string content, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(content)) return false;
            // A running script is stopped first so the upload and path change below don't happen
            // while it runs.
            if (_control.Status == LuaStatus.Run) await _control.StopLuaAsync(0, true, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            if (!await _control.UploadFile(Encoding.UTF8.GetBytes(content), "temp.lua", "lua", "/", 10000,
                    cancellationToken))
                return false;
            cancellationToken.ThrowIfCancellationRequested();
            // This absolute path has to match the "lua" directory and name used by the upload
            // above.
            if (!await _control.SetLuaPath("/var/mobile/Media/TouchSprite/lua/temp.lua", cancellationToken))
                return false;
            cancellationToken.ThrowIfCancellationRequested();
            // RunLua's outcome is not inspected; true only means every earlier step succeeded.
            await _control.RunLua(null, null, cancellationToken);
            return true;
        }

        public async Task<bool> RunScript(LuaFile[] luaFiles, Dictionary<string, object> config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken)
        {
            // JsonConvert serializes a null dictionary to the text "null", which the string
            // overload treats as no config.
            return await RunScript(luaFiles, JsonConvert.SerializeObject(config), showUiCfg, cancellationToken);
        }

        public async Task<bool> RunScript(LuaFile[] luaFiles, string config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken)
        {
            // Rejecting an empty array here is what makes luaFiles[0] in GetMainFileName reachable
            // only with at least one file.
            if (luaFiles.Length == 0) return false;

            cancellationToken.ThrowIfCancellationRequested();
            // The config listing is fetched once and reused for every marker check, so markers
            // uploaded during this run are not in it.
            var fileList = await _control.GetFileList("config", "/", cancellationToken);
            if (fileList?.Files == null)
            {
                System.Console.WriteLine("获取config目录失败");
                return false;
            }

            cancellationToken.ThrowIfCancellationRequested();
            // This listing only answers whether a file of the same name already exists in the lua
            // directory.
            var luaList = await _control.GetFileList("lua", "/", cancellationToken);
            if (luaList?.Files == null)
            {
                System.Console.WriteLine("获取lua目录失败");
                return false;
            }

            foreach (var luaFile in luaFiles)
            {
                // A missing local file aborts the run; files uploaded earlier in the loop stay on
                // the device.
                if (!File.Exists(luaFile.FullName)) return false;


                // script.json is also copied to the "res" directory, and it still goes through the
                // normal upload check below.
                if (luaFile.Name == $"script.json")
                {
                    if (!await _control.UploadFile(File.ReadAllBytes(luaFile.FullName), luaFile.Name, "res", "/", 10000,
                            cancellationToken))
                    {
                        System.Console.WriteLine("上传script.json文件失败");
                        return false;
                    }
                }

                // MD5 is filled in only when empty, so a value already on the LuaFile is trusted
                // as is.
                if (string.IsNullOrWhiteSpace(luaFile.MD5))
                    luaFile.MD5 = MD5Helper.GetMD5HashFromFile(luaFile.FullName);

                // A file absent from the lua directory is always uploaded; a present one is
                // re-uploaded only when its marker differs, and the stale marker is deleted.
                var allowUpload = !luaList.Files.Contains(luaFile.Name);
                if (!allowUpload)
                    allowUpload = await IsNeedUpdate(fileList, luaFile, true);

                cancellationToken.ThrowIfCancellationRequested();
                if (allowUpload)
                {
                    System.Console.WriteLine("上传:" + luaFile.Name);
                    if (!await _control.UploadFile(File.ReadAllBytes(luaFile.FullName), luaFile.Name, cancellationToken))
                    {
                        System.Console.WriteLine("上传文件失败");
                        return false;
                    }

                    // The marker is written only after the file upload succeeds, so a failed
                    // upload never leaves a marker claiming the new content.
                    if (!await _control.UploadVirtualFile(luaFile.Sign, "config", "/", cancellationToken))
                    {
                        System.Console.WriteLine("上传配置失败");
                        return false;
                    }
                }
            }

            // An empty, whitespace or "null" config skips the config upload, but the script is
            // still started.
            if (!string.IsNullOrWhiteSpace(config) && config != "null")
            {
                cancellationToken.ThrowIfCancellationRequested();
                // For example, "zkconfig" followed by the config string's MD5, so any change
                // to the JSON text produces a different marker.
                var sign = ConfigName.Replace(".", "") + config.Md5();
                if (await IsNeedUpdate(fileList.Files, ConfigName, sign, true))
                {
                    System.Console.WriteLine("上传:" + ConfigName);
                    if (!await _control.UploadFile(Encoding.UTF8.GetBytes(config), ConfigName, "config", "/", 10000,
                            cancellationToken))
                    {
                        System.Console.WriteLine("上传文件失败");
                        return false;
                    }

                    if (!await _control.UploadVirtualFile(sign, "config", "/", cancellationToken))
                    {
                        System.Console.WriteLine("上传配置失败");
                        return false;
                    }

                    // The .cfg file is uploaded only when the config marker changed, so new
                    // showUiCfg content with an unchanged config is not sent.
                    if (showUiCfg != null)
                    {
                        System.Console.WriteLine("上传:" + showUiCfg.name + ".cfg");
                        if (!await _control.UploadFile(Encoding.UTF8.GetBytes(showUiCfg.content), showUiCfg.name + ".cfg",
                                "config", "/", 10000, cancellationToken))
                        {
                            System.Console.WriteLine("上传文件失败");
                            return false;
                        }
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            // The main file is assumed to sit at the root of the lua directory, where the loop
            // uploaded it.
            if (!await _control.SetLuaPath("/var/mobile/Media/TouchSprite/lua/" + GetMainFileName(luaFiles),
                    cancellationToken)) return false;

            await _control.RunLua(null, null, cancellationToken);
            return true;
        }

        public async Task UploadConfigFile(Dictionary<string, object> config,
            CancellationToken cancellationToken = default)
        {
            await UploadConfigFile(JsonConvert.SerializeObject(config), cancellationToken);
        }

        /// <summary>
        /// This writes no marker, so the old marker stays; a later RunScript whose config text
        /// matches that marker skips the upload and leaves this content in place.
        /// </summary>
        public async Task UploadConfigFile(string config, CancellationToken cancellationToken = default)
        {
            // Failure is only logged; callers get no return value or exception.
            if (!await _control.UploadFile(Encoding.UTF8.GetBytes(config), ConfigName, "config", "/", 10000,
                    cancellationToken))
            {
                System.Console.WriteLine("上传文件失败");
                return;
            }

            System.Console.WriteLine("上传:" + ConfigName);
        }

        /// <summary>
        /// Same as above but under any file name in the config directory, also without a marker.
        /// </summary>
        public async Task UploadConfigFile(string config, string file, CancellationToken cancellationToken = default)
        {
            if (!await _control.UploadFile(Encoding.UTF8.GetBytes(config), file, "config", "/", 10000, cancellationToken))
            {
                System.Console.WriteLine("上传文件失败");
                return;
            }

            System.Console.WriteLine("上传:" + file);
        }

        private string GetMainFileName(LuaFile[] luaFiles)
        {
            // Priority: first .tsp, then main.lua, then a .lua containing "main()", then the first
            // .lua, then the first file; for {a.lua, main.lua} this yields main.lua.
            var mainLuaFile = luaFiles.FirstOrDefault(x => x.Extension == ".tsp") ??
                              luaFiles.FirstOrDefault(x => x.Name == "main.lua") ??
                              GetMainFileByReadLua(luaFiles) ??
                              luaFiles.FirstOrDefault(x => x.Extension == ".lua") ?? luaFiles[0];
            return mainLuaFile.Name;
        }
        //通过读取lua脚本是否存在main()来确定主文件

        private LuaFile GetMainFileByReadLua(LuaFile[] luaFiles)
        {
            // The cached file is reused only when the array contains it by LuaFile's own equality,
            // which avoids re-reading every script.
            if (_control.TempMainFile != null && luaFiles.Contains(_control.TempMainFile))
                return _control.TempMainFile;
            foreach (var luaFile in luaFiles.Where(x => x.Extension == ".lua"))
                if (File.ReadAllText(luaFile.FullName).Contains("main()"))
                {
                    // The match is cached on the control, so it is reused by later calls that pass
                    // the same file set.
                    _control.TempMainFile = luaFile;
                    return luaFile;
                }

            return null;
        }

        private Task<bool> IsNeedUpdate(EifFilesDto fileList, LuaFile luaFile, bool isDelOld)
        {
            // The LuaFile's Sign is the marker text expected in the config directory.
            return IsNeedUpdate(fileList.Files, luaFile.Name, luaFile.Sign, isDelOld);
        }

        /// <summary>
        /// A marker's name starts with the file name with its dots removed and has the sign's
        /// length. Only the first such marker is checked: if it equals the sign, nothing is
        /// uploaded; otherwise the old marker is deleted (when isDelOld) and true is returned.
        /// </summary>
        private async Task<bool> IsNeedUpdate(List<string> files, string name, string sign, bool isDelOld)
        {
            // With no listing there is nothing to compare, so the upload goes ahead.
            if (files == null) return true;
            foreach (var file in files)
                if (file.StartsWith(name.Replace(".", "")) && file.Length == sign.Length)
                {
                    if (file == sign) return false;
                    // The result of RemoveFile is not checked, so a failed delete still allows the
                    // upload.
                    if (isDelOld) await _control.RemoveFile("config", "/", file);
                    return true;
                }

            return true;
        }
    }
}
