using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalvaTro.Util;
using ElfControl.Entitys;
using ElfControl.Servers.Interfaces;
using ElfControl.Servers.TouchSprite;
using Newtonsoft.Json;

namespace ElfControl.Servers.TouchElf {
    /// <summary>
    /// Uploads a script folder to the device and starts it, skipping files whose sign marker in
    /// /res already matches.
    /// </summary>
    public class TouchElfRunLuaServer {
        private readonly IAPIElfControl          _control;
        private static readonly     string       ConfigName        = "zk.config";
        /// <summary>
        /// Skipped by name even though .json files are otherwise uploaded.
        /// </summary>
        private static readonly     List<string> IgnoreUploadList = new() { "script.json" };

        public TouchElfRunLuaServer(IAPIElfControl control) {
            _control = control;
        }

        public async Task<bool> RunScript(string luaDir, Dictionary<string, object> config, ShowUICfg showUiCfg,CancellationToken cancellationToken = default) {
            // Null becomes an empty object, so the string overload gets "{}" rather than "null",
            // which it treats as no config.
            config ??= new Dictionary<string, object>();
            ElfConfigServer.InsertConfigValue(config);
            return await RunScript(luaDir, JsonConvert.SerializeObject(config), showUiCfg, cancellationToken);
        }

        public async Task<bool> RunScript(string luaDir, string config, ShowUICfg showUiCfg, CancellationToken cancellationToken) {
            if (!Directory.Exists(luaDir)) return false;
            var files = new List<LuaFile>();
            // Only the top level of luaDir is read. The extension test is case-sensitive, so
            // ".LUA" is left out.
            foreach (var file in Directory.GetFiles(luaDir)) {
                var extension = Path.GetExtension(file);
                if (IgnoreUploadList.Contains(Path.GetFileName(file))) {
                    continue;
                }
                if (extension == ".e3" ||
                    extension == ".tep" ||
                    extension == ".tepe" ||
                    extension == ".lua" ||
                    extension == ".json" ||
                    extension == ".so" ||
                    extension == ".txt" ||
                    extension == ".jpg"||
                    extension == ".png"
                ) {
                
                    files.Add(new LuaFile(file));
                }
            }
            cancellationToken.ThrowIfCancellationRequested();
            return await RunScript(files.ToArray(), config, showUiCfg, cancellationToken);
        }

        public async Task<bool> RunLuaContentAsync(string content,CancellationToken cancellationToken = default) {
            if (string.IsNullOrWhiteSpace(content)) return false;
            // A running script is stopped first so the temp file can be replaced and started.
            if (_control.Status == LuaStatus.Run) {
                await _control.StopLuaAsync(0, true,cancellationToken);
            }

            // Appended before wrapping, so text without its own main gets the cleanup as the last
            // statement of the generated main.
            content += " os.execute(\"rm -f /var/touchelf/scripts/temp.lua\")";
            if (!content.Contains("function main()")) {
                content = $"function main() {content} end";
            }
            cancellationToken.ThrowIfCancellationRequested();
            if (!await _control.UploadFile(Encoding.UTF8.GetBytes(content), "temp.lua", "", "/scripts",10000,cancellationToken)) {
                return false;
            }
            cancellationToken.ThrowIfCancellationRequested();
            if (!await _control.SetLuaPath("temp.lua",cancellationToken)) {
                return false;
            }

            await _control.RunLua(null, null,cancellationToken);
            return true;

        }

        public async Task<bool> RunScript(LuaFile[] luaFiles, Dictionary<string, object> config, ShowUICfg showUiCfg, CancellationToken cancellationToken) {
            return await RunScript(luaFiles, JsonConvert.SerializeObject(config), showUiCfg, cancellationToken);
        }
         
        public async Task<bool> RunScript(LuaFile[] luaFiles, string config, ShowUICfg showUiCfg, CancellationToken cancellationToken) {
            if(luaFiles.Length==0) return false;
            cancellationToken.ThrowIfCancellationRequested();
            // /res holds one marker per uploaded file, named by its sign. Changes are detected
            // against these markers, not file contents.
            await _control.CreateDirectory("/res", 10000, cancellationToken);

        var fileList=   await _control.GetFileList("res", "/", cancellationToken);
            if (fileList?.Files == null) {
                Console.WriteLine("获取res目录失败");
                return false;
            }
            cancellationToken.ThrowIfCancellationRequested();
            var luaList = await _control.GetFileList("/scripts", "/", cancellationToken).ConfigureAwait(false);
            if (luaList?.Files == null) {
                Console.WriteLine("获取scripts目录失败");
                return false;
            }
            cancellationToken.ThrowIfCancellationRequested();
            // The current script is stopped before any of its files are overwritten.
            await _control.StopLuaAsync(0, false,cancellationToken);
            foreach (var luaFile in luaFiles) {
                // A missing local file aborts the run, possibly after earlier files were already
                // uploaded.
                if (!File.Exists(luaFile.FullName)) return false;
                if (string.IsNullOrWhiteSpace(luaFile.MD5)) {
                    luaFile.MD5 = MD5Helper.GetMD5HashFromFile(luaFile.FullName);
                }

                // A file absent from scripts is always uploaded; otherwise its marker decides.
                var allowUpload = !luaList.Files.Contains(luaFile.Name);
                if (!allowUpload) {
                    allowUpload = await IsNeedUpdate(fileList, luaFile, true);
                }
                cancellationToken.ThrowIfCancellationRequested();
                if (allowUpload) {
                    Console.WriteLine("上传:" + luaFile.Name);
                    if (!await _control.UploadFile(File.ReadAllBytes(luaFile.FullName), luaFile.Name,cancellationToken)) {
                        Console.WriteLine("上传文件失败");
                        return false;
                    }

                    // The marker is written only after the file succeeds. A failed upload leaves
                    // no matching marker, so the next run uploads the file again.
                    if (!await _control.UploadVirtualFile(luaFile.Sign, "", "/res",cancellationToken)) {
                        Console.WriteLine("上传配置失败");
                        return false;
                    }
                }
                
              
            }
            cancellationToken.ThrowIfCancellationRequested();
            var mainName = GetMainFile(luaFiles).Name;
            // "null" is what a null dictionary serializes to; in that case neither config nor UI
            // file is uploaded.
            if (!string.IsNullOrWhiteSpace(config) && config != "null") {
                // The sign is the dotless name plus the string hash, e.g. "zkconfig" followed by a
                // possibly negative number.
                var configSign = ConfigName.Replace(".","") + config.GetHashCode();
                if (await IsNeedUpdate(fileList.Files, ConfigName, configSign, true)) {
                    Console.WriteLine("上传:" + ConfigName);
                    if (!await _control.UploadFile(Encoding.UTF8.GetBytes(config), ConfigName, "", "/res", 10000, cancellationToken)) {
                        Console.WriteLine("上传文件失败");
                        return false;
                    }
                    if (!await _control.UploadVirtualFile(configSign, "", "/res",cancellationToken)) {
                        Console.WriteLine("上传配置失败");
                        return false;
                    }
                    
                    cancellationToken.ThrowIfCancellationRequested();

                    // The UI layout goes up only when the config changed. The name assigned here
                    // is written back into the caller's object.
                    if (showUiCfg != null) {
                        if (string.IsNullOrWhiteSpace(showUiCfg.name)) {
                            showUiCfg.name = mainName;
                        }
                        Console.WriteLine("上传:" + showUiCfg.name + ".ui");
                        if (!await _control.UploadFile(Encoding.UTF8.GetBytes(showUiCfg.content), showUiCfg.name + ".ui", "", "/var/ui", 10000, cancellationToken)) {
                            Console.WriteLine("上传文件失败");
                            return false;
                        }
                    }
                }
            }
            cancellationToken.ThrowIfCancellationRequested();
            // The main file is started by its path under /var/touchelf/scripts.
            if (!await _control.SetLuaPath($"/var/touchelf/scripts/{mainName}",cancellationToken)) {
                return false;
            }
            await _control.RunLua(null, null,cancellationToken);
            return true;
        }

        public async Task UploadConfigFile(Dictionary<string, object> config,CancellationToken cancellationToken=default) {
            await UploadConfigFile(JsonConvert.SerializeObject(config), cancellationToken);
        }
        
        /// <summary>
        /// Writes straight to /res without adding or checking a sign marker.
        /// </summary>
        public async Task UploadConfigFile(string config, CancellationToken cancellationToken = default) {
            await _control.UploadFile(Encoding.UTF8.GetBytes(config), ConfigName, "", "/res", 10000, cancellationToken);
            Console.WriteLine("上传:"+ConfigName);
        }

        public async Task UploadConfigFile(string config, string file,CancellationToken cancellationToken=default) {
            await _control.UploadFile(Encoding.UTF8.GetBytes(config), file, "", "/res", 10000, cancellationToken);
            Console.WriteLine("上传:"+file);
        }
        

        /// <summary>
        /// Priority: first .tepe/.tep/.e3, then main.lua, then a .lua defining "function main()",
        /// then the first .lua, then the first file. The array must be non-empty, since luaFiles[0]
        /// throws otherwise.
        /// </summary>
        private LuaFile GetMainFile(LuaFile[] luaFiles) {
            var file = luaFiles.FirstOrDefault(x =>
                    x.Extension == ".tepe" ||
                    x.Extension == ".tep" ||
                    x.Extension == ".e3") ??
                       luaFiles.FirstOrDefault(x=>x.Name=="main.lua")??

                       this.GetMainFileNameByReadLua(luaFiles)??
                       luaFiles.FirstOrDefault(x => x.Extension == ".lua") ??
                       luaFiles[0];
            return file;
        }
        private LuaFile GetMainFileNameByReadLua(LuaFile[] luaFiles) {
            // The cached choice is reused only while it is among these files. Otherwise each .lua
            // is read in full until one defines main, and that one is cached on the control.
            if (_control.TempMainFile != null && luaFiles.Contains(_control.TempMainFile)) {
                return _control.TempMainFile;
            }
            foreach (var luaFile in luaFiles.Where(x=>x.Extension==".lua")) {
                if (File.ReadAllText(luaFile.FullName).Contains("function main()")) {
                    _control.TempMainFile = luaFile;
                    return luaFile;
                }
            }
            return null;
        }

        private async Task<bool> IsNeedUpdate(EifFilesDto fileList, LuaFile luaFile, bool isDelOld) {
            return await this.IsNeedUpdate(fileList.Files, luaFile.Name, luaFile.Sign, isDelOld);
        }
        /// <summary>
        /// Only the first listed name starting with the dotless file name decides. If it equals
        /// sign, the file is current. Otherwise that marker is removed when isDelOld is set, and an
        /// upload is needed. A null list or no match also means upload.
        /// </summary>
        private async Task<bool> IsNeedUpdate(List<string> files, string name, string sign, bool isDelOld) {
            if (files == null) {
                return true;
            }

            foreach (var file in files) {
                if (file.StartsWith(name.Replace(".",""))) {
                    if (file == sign) {
                        return false;
                    }
                    if (isDelOld) {
                        await _control.RemoveFile("", "/res",file);
                    }
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the main file is sent. Empty lines, lines starting with "--" and lines containing
        /// "--DELETE" are dropped; indented comments and whitespace-only lines are kept.
        /// </summary>
        public async Task<bool> EncryptScript(string luaDir, string saveDir) {
            if (!Directory.Exists(luaDir)) return false;
            var files = new List<LuaFile>();
            foreach (var file in Directory.GetFiles(luaDir)) {
                var extension = Path.GetExtension(file);
                if (IgnoreUploadList.Contains(Path.GetFileName(file))) {
                    continue;
                }
                if (extension == ".lua" ||extension == ".tep"
                ) {
                
                    files.Add(new LuaFile(file));
                }
            }

            if (files.Count == 0) return false;
            var mainFile = this.GetMainFile(files.ToArray());
            var lines = File.ReadAllLines(mainFile.FullName);
            var sb = new StringBuilder();
            foreach (var line in lines) {
                if (line.Length == 0 || line.StartsWith("--")|| line.Contains("--DELETE")) {
                    continue;
                }
                sb.AppendLine(line);
            }

            if (!await _control.UploadFile(Encoding.UTF8.GetBytes(sb.ToString()), mainFile.Name)) {
                Console.WriteLine("上传文件失败");
                return false;
            }
            var (name, bytes) = await _control.EncryptScript(mainFile.Name);
            if (name != null && bytes != null && bytes.Length!=0) {
                var file = Path.Combine(saveDir,name);
                // saveDir must already exist; a file of the same name is overwritten.
                File.WriteAllBytes(file, bytes);
                return true;
            }
            return false;

        }
    }
}
