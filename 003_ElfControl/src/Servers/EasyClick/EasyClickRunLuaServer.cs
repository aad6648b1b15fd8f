using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElfControl.Servers.TouchSprite;

namespace ElfControl.Servers.EasyClick
{
    /// <summary>
    /// 中控 EasyClick 脚本引擎：the hub starts a packed .iec script by path; it has no upload or
    /// run-text call.
    /// </summary>
    public class EasyClickRunLuaServer
    {
        private readonly EasyClickControlSocket _control;

        public EasyClickRunLuaServer(EasyClickControlSocket control)
        {
            _control = control;
        }

        /// <summary>
        /// Starts the first .iec file of the script folder.
        /// </summary>
        public async Task<bool> RunScript(string luaDir, Dictionary<string, object> config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken = default)
        {
            if (!Directory.Exists(luaDir)) return false;
            var iec = Directory.GetFiles(luaDir, "*.iec").FirstOrDefault();
            if (iec == null) return false;
            await _control.RunLua(iec, Path.GetFileNameWithoutExtension(iec), cancellationToken);
            return true;
        }

        public Task<bool> RunLuaContentAsync(string content, CancellationToken cancellationToken = default)
        {
            Console.WriteLine("[EasyClick] RunLuaContent 不支持（中控 API 无此能力）");
            return Task.FromResult(false);
        }
    }
}
