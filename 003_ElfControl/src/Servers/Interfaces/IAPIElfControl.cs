/*
 * Describes one device controller reached by ip and port: screen geometry and snapshot capture,
 * script upload, run and stop, file transfer and listing, input injection, and device commands
 * such as reboot and home. Most async methods take an optional CancellationToken so callers can
 * await and cancel them. The synchronous methods are Init, CreateUiShowConfig,
 * GenerateScriptActions, SocketClose, SetAuth and SetDirection.
 */
using ElfControl.Entitys;
using ElfControl.Servers.TouchSprite;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElfControl.Servers.Interfaces
{
    public interface IAPIElfControl
    {
        double Scale { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        /// <summary>
        /// Status and RefreshStateTime have no setters, so only the implementation changes them;
        /// GetStatus also returns a LuaStatus, fetched asynchronously.
        /// </summary>
        LuaStatus Status { get; }
        LockRunType LockRun { get; set; }
        System.DateTime LockRunTime { get; set; }
        LuaFile TempMainFile { get; set; }

        double Quality { get; set; }
        System.DateTime RefreshStateTime { get; }
        /// <summary>
        /// These are ints, separate from the double Width and Height above.
        /// </summary>
        int IphoneWidth { get; set; }
        int IphoneHeight { get; set; }

        bool IsRecording { get; set; }
        void Init(string ip, int port);

        /// <summary>
        /// Both snapshot methods return the image as a byte array; a null direction means no
        /// ScreenDirection is passed to the call.
        /// </summary>
        Task<byte[]> GetSnapshotImageAsync(ScreenDirection? direction = null, CancellationToken cancellationToken = default);
        Task<byte[]> GetSnapshotFullImageAsync(ScreenDirection? direction = null, CancellationToken cancellationToken = default);

        Task<bool> SetLuaPath(string path, CancellationToken cancellationToken = default);

        /// <summary>
        /// Builds a ShowUICfg from UI content and a config dictionary, the same two types that
        /// RunAsync takes.
        /// </summary>
        ShowUICfg CreateUiShowConfig(string uiContent, Dictionary<string, object> config);

        Task RunLua(string path = null, string name = null, CancellationToken cancellationToken = default);

        Task RunAsync(string luaDir, Dictionary<string, object> config, ShowUICfg showUiCfg,
            CancellationToken cancellationToken = default);

        Task<bool> RunLuaContentAsync(string content, CancellationToken cancellationToken = default);
        Task StopLuaAsync(int mode = 0, bool isCancelForeRun = true, CancellationToken cancellationToken = default);

        Task Reboot(CancellationToken cancellationToken = default);

        Task Repair(CancellationToken cancellationToken = default);
        Task ClearFile(CancellationToken cancellationToken = default);
        Task Logout(CancellationToken cancellationToken = default);

        Task<string> GetDeviceId(CancellationToken cancellationToken = default);

        Task Home(CancellationToken cancellationToken = default);

        Task<LuaStatus> GetStatus(ElfInfo elfInfo, int timeout = 4000, CancellationToken cancellationToken = default);
        /// <summary>
        /// File methods address a file by root, path and file name; GetFileList defaults the path
        /// to "/".
        /// </summary>
        Task<byte[]> GetFileBytes(string root, string path, string file, int timeout = 1500, CancellationToken cancellationToken = default);
        Task<EifFilesDto> GetFileList(string root, string path = "/", CancellationToken cancellationToken = default);

        Task<bool> RemoveFile(string root, string path, string file, CancellationToken cancellationToken = default);

        /// <summary>
        /// Three UploadFile overloads: from a local filename, from bytes with only a name, and from
        /// bytes with a root and a path that defaults to "/".
        /// </summary>
        Task<bool> UploadFile(string filename, string root, string path, int timeout = 10000,
            CancellationToken cancellationToken = default);

        Task<bool> UploadFile(byte[] allBytes, string name, CancellationToken cancellationToken = default);

        Task<bool> UploadFile(byte[] allBytes, string name, string root,
            string path = "/", int timeout = 10000, CancellationToken cancellationToken = default);

        Task<bool> UploadVirtualFile(string name, string root = "lua", string path = "/",
            CancellationToken cancellationToken = default);

        /// <summary>
        /// The parameters line up with the fields of SyncAction apart from ip: input type,
        /// direction, coordinates, state and text, so one SyncAction can fill one call.
        /// </summary>
        Task MouseOption(InputType type, ScreenDirection direction, int x = 0, int y = 0, int state = 0,
            string text = "", CancellationToken cancellationToken = default);

        Task SyncSend(EifInputDto input, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the same List&lt;ScriptAction&gt; type that RunScriptActions takes along with a
        /// screen direction.
        /// </summary>
        List<ScriptAction> GenerateScriptActions();

        Task RunScriptActions(List<ScriptAction> actions, ScreenDirection direction,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns a nullable bool, so callers must handle a third, null outcome besides true and
        /// false; okAction is passed in as a callback.
        /// </summary>
        Task<bool?> CheckConnect(System.Action okAction, CancellationToken cancellationToken = default);

        void SocketClose();
        void SetAuth(string auth);
        Task<bool> CreateDirectory(string path, int timeout = 10000, CancellationToken cancellationToken = default);

        /// <summary>
        /// UploadConfigFile accepts the config as a dictionary or as a string, and the last
        /// overload also names the target file.
        /// </summary>
        Task UploadConfigFile(Dictionary<string, object> config, CancellationToken cancellationToken = default);
        Task UploadConfigFile(string config, CancellationToken cancellationToken = default);
        Task UploadConfigFile(string config, string file, CancellationToken cancellationToken = default);
        /// <summary>
        /// EncryptScript has two forms: one returns a string and bytes for a single name, the other
        /// takes a script directory and a save directory and returns a bool; neither takes a
        /// CancellationToken.
        /// </summary>
        Task<(string, byte[])> EncryptScript(string name);
        Task<bool> EncryptScript(string luaDir, string saveDir);

        Task StartAutoEnv(CancellationToken cancellationToken = default);
        void SetDirection(ScreenDirection screenDirection);
    }
}
