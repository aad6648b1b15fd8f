using System;
using System.IO;
using ElfControl.Entitys;
using GalvaTro.Util.Extensions;
using Newtonsoft.Json;

namespace ElfControl.Extensions
{
    /// <summary>
    /// Settings of the program: user settings (UserConfig.json) and login settings (AppConfig.json)
    /// beside the executable, read once on first use and written back by the Save calls.
    /// The object the methods are called on only makes the call short (this.GetUserConfig(), 1.SaveUserConfig()).
    /// </summary>
    public static class Extensions
    {
        private static readonly object Lock = new object();
        private static UserConfig _userConfig;
        private static AppConfig _appConfig;

        public static string UserConfigFile { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserConfig.json");
        public static string AppConfigFile { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppConfig.json");

        public static UserConfig GetUserConfig(this object obj) { return GetUserConfig(); }

        public static UserConfig GetUserConfig()
        {
            lock (Lock) return _userConfig ??= Load<UserConfig>(UserConfigFile);
        }

        public static void SaveUserConfig(this object obj) { SaveUserConfig(); }

        public static void SaveUserConfig()
        {
            lock (Lock) Save(UserConfigFile, GetUserConfig());
        }

        public static AppConfig GetAppConfig(this object obj) { return GetAppConfig(); }

        public static AppConfig GetAppConfig()
        {
            lock (Lock) return _appConfig ??= Load<AppConfig>(AppConfigFile);
        }

        public static void SaveAppConfig(this object obj) { SaveAppConfig(); }

        public static void SaveAppConfig()
        {
            lock (Lock) Save(AppConfigFile, GetAppConfig());
        }

        private static T Load<T>(string file) where T : new()
        {
            try
            {
                if (File.Exists(file)) return JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) ?? new T();
            }
            catch (Exception e)
            {
                typeof(Extensions).LogError(e, $"读取配置失败 {file}");
            }
            return new T();
        }

        private static void Save(string file, object config)
        {
            var dir = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(file, JsonConvert.SerializeObject(config, Formatting.Indented));
        }
    }
}
