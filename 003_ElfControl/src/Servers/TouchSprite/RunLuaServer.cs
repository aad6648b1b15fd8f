/*
 * Deploys a local script folder to a device through IAPIElfControl and starts it. Files are chosen
 * by extension and checked against the device's "lua" and "config" listings. A file is uploaded
 * only when it is missing from "lua" or its marker name in "config" differs, and each upload is
 * followed by a new marker; IsNeedUpdate deletes stale markers. The config JSON gets its own
 * "zkconfig" marker and optional UI file, then the main script is chosen, set as the Lua path and
 * run. RunLuaContentAsync skips this sync and runs editor text as temp.lua.
 */
using ElfControl.Entitys;
using ElfControl.Servers.Interfaces;
using Newtonsoft.Json;
using GalvaTro.Util.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ElfControl.Servers.TouchSprite
{
    public class RunLuaServer
    {
        private readonly IAPIElfControl _control;
        /// <summary>
        /// Device name of the settings file. Its marker sign is "zkconfig" followed by the MD5 of
        /// the JSON text.
        /// </summary>
        private static readonly string ConfigName = "zk.config";
        /// <summary>
        /// Static and shared by all instances: file names listed here are skipped when a folder is
        /// collected.
        /// </summary>
        private static readonly List<string> IgnoreUploadList = new List<string>();

        public RunLuaServer(IAPIElfControl control)
        {
            _control = control;
        }

        /// <summary>
        /// 执行LUA脚本目录
        /// </summary>
        /// <param name="luaDir">lua目录</param>
        /// <param name="config">配置数据</param>
        /// <param name="showUiCfg">UI配置</param>
        /// <param name="cancellationToken">取消Token</param>
        /// <returns></returns>
        public async Task<bool> RunScript(string luaDir, Dictionary<string, object> config, ShowUICfg showUiCfg, CancellationToken cancellationToken = default)
        {
            // A null config becomes an empty dictionary and is filled by InsertConfigValue, so it
            // serializes to JSON that does not read "null" and goes through the config upload
            // step.
            if (config == null)
                config = new Dictionary<string, object>();
            ElfConfigServer.InsertConfigValue(config);
            return await RunScript(luaDir, JsonConvert.SerializeObject(config), showUiCfg, cancellationToken);
        }

        /// <summary>
        /// 执行LUA脚本目录
        /// </summary>
        /// <param name="luaDir">lua目录</param>
        /// <param name="config">配置数据</param>
        /// <param name="showUiCfg">UI配置</param>
        /// <param name="cancellationToken">取消Token</param>
        /// <returns></returns>
        public async Task<bool> RunScript(string luaDir, string config, ShowUICfg showUiCfg, CancellationToken cancellationToken)
        {
            if (!Directory.Exists(luaDir))
                return false;
            var files = new List<LuaFile>();
            // Only files directly in luaDir are taken; subfolders are not searched.
            foreach (var file in Directory.GetFiles(luaDir))
            {
                var extension = Path.GetExtension(file);
                if (IgnoreUploadList.Contains(Path.GetFileName(file)))
                    continue;
                // The extension test is case-sensitive, so "MAIN.LUA" is left out.
                if (extension == ".tsp" ||
                    extension == ".lua" ||
                    extension == ".json" ||
                    extension == ".so" ||
                    extension == ".txt" ||
                    extension == ".jpg" ||
                    extension == ".png")
                    files.Add(new LuaFile(file));
            }

            cancellationToken.ThrowIfCancellationRequested();
            return await RunScript(files.ToArray(), config, showUiCfg, cancellationToken);
        }

        /// <summary>
        /// 直接上传 lua 文本内容到设备并执行（用于“仅运行脚本编辑器内容”场景）
        /// </summary>
        public async Task<bool> RunLuaContentAsync(string content, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(content))
                return false;

            // 如果脚本正在执行，先停止
            if (_control.Status == LuaStatus.Run)
            {
                // A running script is stopped first so the new one can replace it.
                await _control.StopLuaAsync(0, true, cancellationToken);
            }

            cancellationToken.ThrowIfCancellationRequested();
            var fileName = "temp.lua";
            if (!await _control.UploadFile(Encoding.UTF8.GetBytes(content), fileName, "lua", "/", 10000, cancellationToken))
            {
                return false;
            }

            cancellationToken.ThrowIfCancellationRequested();
            // This path has to name the file just uploaded as temp.lua.
            var mainPath = "/var/mobile/Media/TouchSprite/lua/" + fileName;
            if (!await _control.SetLuaPath(mainPath, cancellationToken))
            {
                return false;
            }

            cancellationToken.ThrowIfCancellationRequested();
            // RunLua's result is not checked; true means the run was requested.
            await _control.RunLua(null, null, cancellationToken);
            return true;
        }

        /// <summary>
        /// 执行LUA脚本
        /// </summary>
        /// <param name="luaFiles">Lua脚本</param>
        /// <param name="cancellationToken">取消Token</param>
        /// <returns></returns>
        public async Task<bool> RunScript(LuaFile[] luaFiles, Dictionary<string, object> config, ShowUICfg showUiCfg, CancellationToken cancellationToken)
        {
            // Unlike the folder overload, no InsertConfigValue happens here. A null dictionary
            // serializes to "null", which the string overload treats as no config.
            return await RunScript(luaFiles, JsonConvert.SerializeObject(config), showUiCfg, cancellationToken);
        }

        /// <summary>
        /// 执行LUA脚本
        /// </summary>
        /// <param name="luaFiles">Lua脚本</param>
        /// <param name="config">配置数据</param>
        /// <param name="showUiCfg">UI配置</param>
        /// <param name="cancellationToken">取消Token</param>
        /// <returns></returns>
        public async Task<bool> RunScript(LuaFile[] luaFiles, string config, ShowUICfg showUiCfg, CancellationToken cancellationToken)
        {
            if (luaFiles.Length == 0)
                return false;
            cancellationToken.ThrowIfCancellationRequested();

            // Both listings are read once; uploads made later in the loop do not update them.
            var fileList = await _control.GetFileList("config", "/", cancellationToken);
            if (fileList?.Files == null)
            {
                Console.WriteLine("获取config目录失败");
                return false;
            }
            cancellationToken.ThrowIfCancellationRequested();

            var luaList = await _control.GetFileList("lua", "/", cancellationToken);
            if (luaList?.Files == null)
            {
                Console.WriteLine("获取lua目录失败");
                return false;
            }

            foreach (var luaFile in luaFiles)
            {
                // A missing local file stops the run, and files uploaded before it stay on the
                // device.
                if (!File.Exists(luaFile.FullName))
                    return false;

                //需要单独上传script.json
                if (luaFile.Name == "script.json")
                {
                    // script.json goes to "res" on every run, in addition to the normal check
                    // below.
                    var scriptBuf = File.ReadAllBytes(luaFile.FullName);
                    if (!await _control.UploadFile(scriptBuf, luaFile.Name, "res", "/", 10000, cancellationToken))
                    {
                        Console.WriteLine("上传script.json文件失败");
                        return false;
                    }
                }

                if (string.IsNullOrWhiteSpace(luaFile.MD5))
                {
                    // The hash is computed once per LuaFile object and kept on it.
                    luaFile.MD5 = GalvaTro.Util.MD5Helper.GetMD5HashFromFile(luaFile.FullName);
                }

                // A file missing from the lua listing is uploaded without looking at markers.
                var allowUpload = !luaList.Files.Contains(luaFile.Name);
                if (!allowUpload)
                {
                    //如果已存在的文件需要检查md5是否需要更新
                    allowUpload = await IsNeedUpdate(fileList, luaFile, true);
                }

                cancellationToken.ThrowIfCancellationRequested();

                if (allowUpload)
                {
                    //上传文件
                    Console.WriteLine("上传:" + luaFile.Name);
                    if (!await _control.UploadFile(File.ReadAllBytes(luaFile.FullName), luaFile.Name, cancellationToken))
                    {
                        Console.WriteLine("上传文件失败");
                        return false;
                    }

                    //上传虚拟文件
                    if (!await _control.UploadVirtualFile(luaFile.Sign, "config", "/", cancellationToken))
                    {
                        Console.WriteLine("上传配置失败");
                        return false;
                    }
                }
            }

            // "null" is the serialized form of a missing dictionary and is skipped like an empty
            // string.
            if (!string.IsNullOrWhiteSpace(config) && config != "null")
            {
                cancellationToken.ThrowIfCancellationRequested();

                //上传配置
                var sign = ConfigName.Replace(".", "") + config.Md5();
                // The UI .cfg file is uploaded only when the config marker changed.
                if (await IsNeedUpdate(fileList.Files, ConfigName, sign, true))
                {
                    Console.WriteLine("上传:" + ConfigName);
                    if (!await _control.UploadFile(Encoding.UTF8.GetBytes(config), ConfigName, "config", "/", 10000, cancellationToken))
                    {
                        Console.WriteLine("上传文件失败");
                        return false;
                    }
                    if (!await _control.UploadVirtualFile(sign, "config", "/", cancellationToken))
                    {
                        Console.WriteLine("上传配置失败");
                        return false;
                    }
                    // 上传配置窗口
                    if (showUiCfg != null)
                    {
                        Console.WriteLine("上传:" + showUiCfg.name + ".cfg");
                        if (!await _control.UploadFile(Encoding.UTF8.GetBytes(showUiCfg.content), showUiCfg.name + ".cfg", "config", "/", 10000, cancellationToken))
                        {
                            Console.WriteLine("上传文件失败");
                            return false;
                        }
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            // The device path joins the lua folder with the name chosen by GetMainFileName.
            var mainPath = "/var/mobile/Media/TouchSprite/lua/" + GetMainFileName(luaFiles);
            if (!await _control.SetLuaPath(mainPath, cancellationToken))
            {
                return false;
            }

            await _control.RunLua(null, null, cancellationToken);
            return true;
        }

        /// <summary>
        /// 上传配置
        /// </summary>
        /// <param name="config">配置</param>
        /// <param name="cancellationToken">取消Token</param>
        /// <returns></returns>
        public async Task UploadConfigFile(Dictionary<string, object> config, CancellationToken cancellationToken = default)
        {
            // The string overload writes zk.config without a sign marker and does not return the
            // upload result. A later RunScript whose config hash matches the existing marker
            // therefore leaves this content in place.
            await UploadConfigFile(JsonConvert.SerializeObject(config), cancellationToken);
        }

        /// <summary>
        /// 上传配置
        /// </summary>
        /// <param name="config">配置</param>
        /// <param name="cancellationToken">取消Token</param>
        /// <returns></returns>
        public async Task UploadConfigFile(string config, CancellationToken cancellationToken = default)
        {
            //上传配置
            if (!await _control.UploadFile(Encoding.UTF8.GetBytes(config), ConfigName, "config", "/", 10000, cancellationToken))
            {
                // Failure is only logged; callers of this Task cannot detect it.
                Console.WriteLine("上传文件失败");
                return;
            }
            Console.WriteLine("上传:" + ConfigName);
        }

        /// <summary>
        /// 上传配置
        /// </summary>
        /// <param name="config">配置</param>
        /// <param name="file">文件名</param>
        /// <param name="cancellationToken">取消Token</param>
        /// <returns></returns>
        public async Task UploadConfigFile(string config, string file, CancellationToken cancellationToken = default)
        {
            //上传配置
            if (!await _control.UploadFile(Encoding.UTF8.GetBytes(config), file, "config", "/", 10000, cancellationToken))
            {
                Console.WriteLine("上传文件失败");
                return;
            }
            Console.WriteLine("上传:" + file);
        }

        /// <summary>
        /// 获取主脚本名字
        /// </summary>
        /// <param name="luaFiles">Lua脚本</param>
        /// <returns></returns>
        private string GetMainFileName(LuaFile[] luaFiles)
        {
            // Priority: first .tsp, then main.lua, then the cached or "main()"-containing .lua,
            // then the first .lua, then the first file. For example, [a.lua, b.lua containing
            // "main()"] gives b.lua.
            var luaFile =
                luaFiles.FirstOrDefault(x => x.Extension == ".tsp") ??
                luaFiles.FirstOrDefault(x => x.Name == "main.lua") ??
                GetMainFileByReadLua(luaFiles) ??
                luaFiles.FirstOrDefault(x => x.Extension == ".lua") ??
                luaFiles[0];
            return luaFile.Name;
        }

        /// <summary>
        /// 获取主脚本文件
        /// </summary>
        /// <param name="luaFiles">Lua脚本</param>
        /// <returns></returns>
        private LuaFile GetMainFileByReadLua(LuaFile[] luaFiles)
        {
            // TempMainFile is kept on the control object across runs and reused while it is still
            // in the list.
            if (_control.TempMainFile != null && luaFiles.Contains(_control.TempMainFile))
            {
                return _control.TempMainFile;
            }

            foreach (var luaFile in luaFiles.Where(x => x.Extension == ".lua"))
            {
                // This is a plain text search, so a comment mentioning main() also matches; the
                // whole file is read.
                if (File.ReadAllText(luaFile.FullName).Contains("main()"))
                {
                    _control.TempMainFile = luaFile;
                    return luaFile;
                }
            }
            return null;
        }

        /// <summary>
        /// 是否需要跟新文件
        /// </summary>
        /// <param name="fileList">设备文件列表</param>
        /// <param name="luaFile">本地文件</param>
        /// <param name="isDelOld">是否删除旧文件</param>
        /// <returns></returns>
        private Task<bool> IsNeedUpdate(EifFilesDto fileList, LuaFile luaFile, bool isDelOld)
        {
            return IsNeedUpdate(fileList.Files, luaFile.Name, luaFile.Sign, isDelOld);
        }

        /// <summary>
        /// 是否需要更新文件
        /// </summary>
        /// <param name="files">设备文件列表</param>
        /// <param name="name">本地文件名</param>
        /// <param name="sign">本地文件签名</param>
        /// <param name="isDelOld">是否删除旧文件</param>
        /// <returns></returns>
        private async Task<bool> IsNeedUpdate(List<string> files, string name, string sign, bool isDelOld)
        {
            // With no device listing, the file is always uploaded.
            if (files == null)
            {
                return true;
            }
            foreach (var file in files)
            {
                // Markers are the file name without dots followed by a sign, e.g. "a.lua" gives
                // "alua…". The first marker with that prefix and the sign's length (the MD5 has 32
                // digits) decides, so a marker for "alua2.lua" is not taken for "a.lua".
                if (file.StartsWith(name.Replace(".", "")) && file.Length == sign.Length)
                {
                    //旧文件
                    if (file == sign)
                    {
                        //不需要上传文件
                        return false;
                    }

                    // The old marker is removed before the caller uploads. If that upload fails,
                    // no marker remains and the next run uploads again.
                    if (isDelOld)
                    {
                        //删除旧文件
                        await _control.RemoveFile("config", "/", file);
                    }
                    return true;
                }
            }

            // No marker with this name was found, so the file is uploaded.
            return true;
        }
    }
}
