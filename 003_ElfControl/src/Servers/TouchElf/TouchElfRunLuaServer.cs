/*
 * Pushes a local script folder to a device through IAPIElfControl and starts it. The folder
 * overload filters files by extension. The file-array overload then uploads scripts that are new
 * or whose marker in /res no longer matches, writes the JSON settings to /res and optional UI text
 * to /var/ui, points the device at the chosen main file and runs it. Change detection depends on
 * marker entries in /res, which are found by the file name with its dots removed used as a prefix.
 * IsNeedUpdate reads and prunes these markers, and UploadVirtualFile writes a new one after each
 * upload. RunLuaContentAsync and EncryptScript use the same upload calls to run ad-hoc text and to
 * fetch an encrypted build of the main file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GalvaTro.Util;
using GalvaTro.Util.Extensions;
using ElfControl.Entitys;
using ElfControl.Servers.Interfaces;
using ElfControl.Servers.TouchSprite;
using Newtonsoft.Json;

namespace ElfControl.Servers.TouchElf
{
    public class TouchElfRunLuaServer
    {
        private readonly IAPIElfControl _control;
        /// <summary>
        /// Name of the settings file on the device; with its dots removed, its marker prefix is
        /// "zkconfig".
        /// </summary>
        private static readonly string ConfigName = "zk.config";

        /// <summary>
        /// Exact file names skipped when a folder is collected, even though .json files are
        /// otherwise sent.
        /// </summary>
        private static readonly List<string> IgnoreUploadList = new List<string>()
        {
            "script.json"
        };

        public TouchElfRunLuaServer(IAPIElfControl control)
        {
            _control = control;
        }

        public async Task<bool> RunScript(string luaDir, Dictionary<string, object> config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken = default)
        {
            // A null dictionary becomes an empty one, so the serialized settings are an object
            // rather than the text "null", which the upload step treats as no settings.
            if (config == null)
            {
                config = new Dictionary<string, object>();
            }

            ElfConfigServer.InsertConfigValue(config);
            return await RunScript(luaDir, JsonConvert.SerializeObject(config), showUiCfg, cancellationToken);
        }

        public async Task<bool> RunScript(string luaDir, string config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken)
        {
            //读取文件
            if (!Directory.Exists(luaDir)) return false;
            List<LuaFile> files = new List<LuaFile>();
            // Only top-level files are taken, and extensions are compared case-sensitively, so a
            // file named "MAIN.LUA" is left out.
            foreach (var file in Directory.GetFiles(luaDir))
            {
                var extension = Path.GetExtension(file);
                if (IgnoreUploadList.Contains(Path.GetFileName(file)))
                {
                    continue;
                }

                if (extension == ".e3" || extension == ".tep"
                                       || extension == ".tepe"
                                       || extension == ".lua"
                                       || extension == ".json"
                                       || extension == ".so"
                                       || extension == ".txt"
                                       || extension == ".jpg"
                                       || extension == ".png")
                {
                    files.Add(new LuaFile(file));
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            return await RunScript(files.ToArray(), config, showUiCfg, cancellationToken);
        }

        public async Task<bool> RunLuaContentAsync(string content, CancellationToken cancellationToken = default)
        {
            
            if (string.IsNullOrWhiteSpace(content))return false;
            
            if (_control.Status == LuaStatus.Run)
            {
                await _control.StopLuaAsync(0, true, cancellationToken);
            }

            // The delete command is appended before the wrapping, so it ends up inside main. For
            // example, "print(1)" becomes "function main() print(1) os.execute(...) end", and the
            // temp file deletes itself once it has run.
            content += " os.execute(\"rm -f /var/touchelf/scripts/temp.lua\")";
            if (!content.Contains("function main()"))
            {
                content = "function main() " + content + " end";
            }

            cancellationToken.ThrowIfCancellationRequested();
            if (!await _control.UploadFile(Encoding.UTF8.GetBytes(content), "temp.lua", "", "/scripts", cancellationToken: cancellationToken))
            {
                return false;
            }

            cancellationToken.ThrowIfCancellationRequested();
            // The path is relative here, unlike the full /var/touchelf/scripts path used for
            // folder runs.
            if (!await _control.SetLuaPath("temp.lua", cancellationToken))
            {
                return false;
            }

            await _control.RunLua(cancellationToken: cancellationToken);
            return true;
        }

        public async Task<bool> RunScript(LuaFile[] luaFiles, Dictionary<string, object> config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken)
        {
            return await RunScript(luaFiles, JsonConvert.SerializeObject(config), showUiCfg, cancellationToken);
        }

        public async Task<bool> RunScript(LuaFile[] luaFiles, string config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken)
        {
            // An empty array returns false here, which also keeps the luaFiles[0] fallback in
            // GetMainFile within range.
            if (luaFiles.Length == 0) return false;
            cancellationToken.ThrowIfCancellationRequested();
            // /res is created first because both the marker listing and the config upload use it.
            // If either listing fails, the run aborts before any script is stopped or any file is
            // uploaded.
            await _control.CreateDirectory("/res", cancellationToken: cancellationToken);

            var fileList = await _control.GetFileList("res", "/", cancellationToken);
            if (fileList?.Files == null)
            {
                Console.WriteLine("获取res目录失败");
                return false;
            }

            cancellationToken.ThrowIfCancellationRequested();

            var luaList = await _control.GetFileList("/scripts", "/", cancellationToken).ConfigureAwait(false);
            if (luaList?.Files == null)
            {
                Console.WriteLine("获取scripts目录失败");
                return false;
            }

            cancellationToken.ThrowIfCancellationRequested();
            // The current script is stopped before any file is replaced.
            await _control.StopLuaAsync(0, false, cancellationToken);

            foreach (var luaFile in luaFiles)
            {
                // A single missing local file aborts the whole run, even if earlier files in the
                // array have already been uploaded.
                if (!File.Exists(luaFile.FullName)) return false;
                if (string.IsNullOrWhiteSpace(luaFile.MD5))
                {
                    luaFile.MD5 = MD5Helper.GetMD5HashFromFile(luaFile.FullName);
                }

                // A file that is absent from /scripts is always sent. A file that is present is
                // sent only when its /res marker differs from Sign, and the stale marker is
                // deleted along the way.
                var allowUpload = !luaList.Files.Contains(luaFile.Name);
                if (!allowUpload)
                {
                    allowUpload = await IsNeedUpdate(fileList, luaFile, true);
                }

                cancellationToken.ThrowIfCancellationRequested();
                if (allowUpload)
                {
                    Console.WriteLine("上传:" + luaFile.Name);
                    if (!await _control.UploadFile(File.ReadAllBytes(luaFile.FullName), luaFile.Name,
                        cancellationToken: cancellationToken))
                    {
                        Console.WriteLine("上传文件失败");
                        return false;
                    }
                    // The marker is written only after the file itself has uploaded, so a failed
                    // upload leaves no matching marker and the file is sent again on the next run.
                    if (!await _control.UploadVirtualFile(luaFile.Sign, "", "/res", cancellationToken: cancellationToken))
                    {
                        Console.WriteLine("上传配置失败");
                        return false;
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            var mainFileName = GetMainFile(luaFiles).Name;

            // The "null" check catches what JsonConvert produces when it serializes a null
            // dictionary.
            if (!string.IsNullOrWhiteSpace(config) && config != "null")
            {
                // The marker is "zkconfig" followed by the string's MD5. Identical settings text
                // gives the same MD5, so unchanged settings are not sent again.
                var sign = ConfigName.Replace(".", "") + config.Md5();

                if (await IsNeedUpdate(fileList.Files, ConfigName, sign, true))
                {
                    Console.WriteLine("上传:" + ConfigName);
                    if (!await _control.UploadFile(Encoding.UTF8.GetBytes(config), ConfigName, "", "/res", cancellationToken: cancellationToken))
                    {
                        Console.WriteLine("上传文件失败");
                        return false;
                    }
                    if (!await _control.UploadVirtualFile(sign, "", "/res", cancellationToken:cancellationToken))
                    {
                        Console.WriteLine("上传配置失败");
                        return false;
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    // The UI file is sent only inside the changed-settings branch, so unchanged
                    // settings also skip the UI upload. An empty name falls back to the main
                    // file's name, giving for example "main.lua.ui".
                    if (showUiCfg != null)
                    {
                        if (string.IsNullOrWhiteSpace(showUiCfg.name))
                        {
                            showUiCfg.name = mainFileName;
                        }

                        Console.WriteLine("上传:" + showUiCfg.name + ".ui");
                        if (!await _control.UploadFile(Encoding.UTF8.GetBytes(showUiCfg.content),
                            showUiCfg.name + ".ui", "", "/var/ui", cancellationToken: cancellationToken))
                        {
                            Console.WriteLine("上传文件失败");
                            return false;
                        }
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            if (!await _control.SetLuaPath("/var/touchelf/scripts/" + mainFileName, cancellationToken))
            {
                return false;
            }

            await _control.RunLua(cancellationToken: cancellationToken);
            return true;
        }

        /// <summary>
        /// 上传配置
        /// </summary>    
        public async Task UploadConfigFile(Dictionary<string, object> config, CancellationToken cancellationToken = default)
        {
            await UploadConfigFile(JsonConvert.SerializeObject(config), cancellationToken);
        }

        /// <summary>
        /// Unlike RunScript, this always uploads, writes no marker and ignores whether the upload
        /// succeeded.
        /// </summary>
        public async Task UploadConfigFile(string config, CancellationToken cancellationToken = default)
        {
            await _control.UploadFile(Encoding.UTF8.GetBytes(config), ConfigName, "", "/res", cancellationToken: cancellationToken);
            Console.WriteLine("上传:" + ConfigName);
        }

        public async Task UploadConfigFile(string config,string file, CancellationToken cancellationToken = default)
        {
            await _control.UploadFile(Encoding.UTF8.GetBytes(config), file, "", "/res", cancellationToken: cancellationToken);
            Console.WriteLine("上传:" + file);
        }




        /// <summary>
        /// Chooses the script to run in this order: the first .tepe, .tep or .e3 file, then
        /// main.lua, then a .lua file containing "function main()", then the first .lua file, then
        /// the first file of any kind. Both callers make sure the array is not empty.
        /// </summary>
        private LuaFile GetMainFile(LuaFile[] luaFiles)
        {
            var mainFile = luaFiles.FirstOrDefault(x => x.Extension == ".tepe" || x.Extension == ".tep" || x.Extension == ".e3");
            if (mainFile == null)
            {
                mainFile = luaFiles.FirstOrDefault(x => x.Name == "main.lua") ??
                           GetMainFileNameByReadLua(luaFiles) ??
                           luaFiles.FirstOrDefault(x => x.Extension == ".lua") ?? luaFiles[0];
            }


            return mainFile;
        }

        private LuaFile GetMainFileNameByReadLua(LuaFile[] luaFiles)
        {
            // The file cached on the control by an earlier search is reused only when it is in
            // this array, which saves reading every .lua file again.
            if (_control.TempMainFile != null && luaFiles.Contains(_control.TempMainFile))
            {
                return _control.TempMainFile;
            }
            else
            {
                foreach (var file in luaFiles.Where(x => x.Extension == ".lua"))
                {
                    // The first file whose text contains this exact phrase is cached on the
                    // control for later calls.
                    if (File.ReadAllText(file.FullName).Contains("function main()"))
                    {
                        _control.TempMainFile = file;
                        return file;
                    }
                }

                return null;
            }
        }

        private Task<bool> IsNeedUpdate(EifFilesDto fileList, LuaFile luaFile, bool isDelOld)
        {
            return IsNeedUpdate(fileList.Files, luaFile.Name, luaFile.Sign, isDelOld);
        }

        /// <summary>
        /// Finds the first entry that starts with the dot-free name and has the sign's length (the
        /// MD5 has 32 digits), and only that entry decides the result, so a marker of "a2.lua" is
        /// not taken for "a.lua". An exact match with sign means the file is unchanged and returns
        /// false. Any other match is deleted from /res when isDelOld is set and returns true. No
        /// match, or a null list, also returns true.
        /// </summary>
        private async Task<bool> IsNeedUpdate(List<string> files, string name, string sign, bool isDelOld)
        {
            if (files == null)
            {
                return true;
            }

            foreach (var file in files)
            {
                if (file.StartsWith(name.Replace(".", "")) && file.Length == sign.Length)
                {
                    if (file == sign)
                    {
                        return false;
                    }
                    else if (isDelOld)
                    {
                        await _control.RemoveFile("", "/res", file);
                    }

                    return true;
                }
            }

            return true;
        }

        public async Task<bool> EncryptScript(string luaDir, string saveDir)
        {
            if (!Directory.Exists(luaDir)) return false;
            List<LuaFile> files = new List<LuaFile>();
            foreach (var file in Directory.GetFiles(luaDir))
            {
                var extension = Path.GetExtension(file);
                if (IgnoreUploadList.Contains(Path.GetFileName(file)))
                {
                    continue;
                }

                // Only .lua and .tep files take part, so the main file is the first .tep file, or
                // otherwise follows the .lua rules in GetMainFile.
                if (extension == ".lua" || extension == ".tep")
                {
                    files.Add(new LuaFile(file));
                }
            }

            if (files.Count == 0) return false;
            var mainFile = GetMainFile(files.ToArray());

            var lines = File.ReadAllLines(mainFile.FullName);
            StringBuilder content = new StringBuilder();
            string commentEnd = null;
            foreach (var line in lines)
            {
                // Drops blank lines, lines that start with "--" at column zero, and any line
                // containing "--DELETE". Indented comments stay, because StartsWith sees the
                // leading spaces. A block comment ("--[[" or "--[==[") opened at column zero is
                // dropped up to the line holding its closing "]]" (or "]==]").
                if (commentEnd != null)
                {
                    if (line.Contains(commentEnd)) commentEnd = null;
                    continue;
                }

                if (line.Length == 0 || line.StartsWith("--"))
                {
                    var open = Regex.Match(line, @"^--\[(=*)\[");
                    if (open.Success && !line.Substring(open.Length).Contains("]" + open.Groups[1].Value + "]"))
                        commentEnd = "]" + open.Groups[1].Value + "]";
                    continue;
                }
                if (line.Contains("--DELETE"))
                {
                    continue;
                }

                content.AppendLine(line);
            }

            // The stripped text replaces the main file on the device under its own name before the
            // device is asked to encrypt it; its /res marker is removed, so the next run uploads
            // the real file again.
            if (!await _control.UploadFile(Encoding.UTF8.GetBytes(content.ToString()), mainFile.Name))
            {
                Console.WriteLine("上传文件失败");
                return false;
            }

            await _control.RemoveFile("", "/res", mainFile.Sign);

            var (name, bytes) = await _control.EncryptScript(mainFile.Name);
            // The name returned by the device becomes the file name in saveDir, and any existing
            // file with that name is overwritten.
            if (name != null && bytes != null && bytes.Length > 0)
            {
                var path = Path.Combine(saveDir, name);
                File.WriteAllBytes(path, bytes);
                return true;
            }

            return false;
        }
    }
}
