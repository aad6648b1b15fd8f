using ElfControl.Entitys;
using ElfControl.Extensions;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ElfControl.Servers
{
    public class ElfSourceUpdateServer
    {
        public static async Task<ElfUpdateInfo> GetUpdateInfo(string value)
        {
            try
            {
                RestClient client = RestClientFactory.GetBaseClient(8000);
                if (value.StartsWith("http:") || value.StartsWith("https:"))
                {
                    RestRequest request = new RestRequest(new Uri(value));
                    var response = await client.ExecuteAsync(request);
                    if (response.Content == null) return null;
                    return JsonConvert.DeserializeObject<ElfUpdateInfo>(response.Content);
                }
                else
                {
                    RestRequest request = new RestRequest(new Uri($"http://{RuntimeData.Ip}:6868/api/SearchScript?key={value}"));
                    var response = await client.ExecuteAsync(request);
                    if (!string.IsNullOrWhiteSpace(response.Content) && response.Content.Contains("resUrl"))
                    {
                        return JsonConvert.DeserializeObject<ElfUpdateInfo>(response.Content);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return null;
        }

        public static async Task<string> GetUiContent(ElfUpdateInfo info)
        {
            if (info == null || string.IsNullOrWhiteSpace(info.UiUrl)) return null;
            return await GetUiContent(info.UiUrl);
        }

        public static async Task<string> GetUiContent(string uiUrl)
        {
            try
            {
                RestClient client = RestClientFactory.GetBaseClient(2000);
                var response = await client.ExecuteAsync(new RestRequest(new Uri(uiUrl)));
                return response.Content;
            }
            catch (Exception)
            {
            }

            return null;
        }

        public static string GetDir(ElfUpdateInfo info)
        {
            string dir = Path.Combine("res", info.ModuleId);
            if (!IsInside("res", dir))
            {
                throw new ArgumentException("Invalid module id.", nameof(info));
            }

            return dir;
        }

        private static bool IsInside(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public static async Task<string[]> DownloadRes(ElfUpdateInfo info)
        {
            if (info == null || string.IsNullOrWhiteSpace(info.ResUrl)) return null;

            string dir;
            try
            {
                dir = GetDir(info);
            }
            catch (ArgumentException)
            {
                return null;
            }

            return await DownloadRes(info, dir);
        }

        public static async Task<string[]> DownloadRes(ElfUpdateInfo info, string dir)
        {
            if (info == null || string.IsNullOrWhiteSpace(info.ResUrl)) return null;

            try
            {
                WebClient client = new WebClient();
                byte[] data = await client.DownloadDataTaskAsync(new Uri(info.ResUrl));

                if (data == null || data.Length == 0)
                {
                    return null;
                }

                string file = Path.Combine(dir, info.ModuleId + ".zip");
                if (!IsInside(dir, file))
                {
                    return null;
                }

                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }

                Directory.CreateDirectory(dir);

                File.WriteAllBytes(file, data);
                ZipFile.ExtractToDirectory(file, dir);
                File.Delete(file);

                return Directory.GetFiles(dir);
            }
            catch (Exception)
            {
            }

            return null;
        }


        public static bool HasRunFile(string[] files)
        {
            if (files == null) return false;
            foreach (string file in files)
            {
                string ext = Path.GetExtension(file);
                if (ext == ".tsp" || ext == ".e3" || ext == ".tep" || ext == ".tepe" || ext == ".iec")
                {
                    return true;
                }

                if (Path.GetFileName(file) == "main.lua")
                {
                    return true;
                }
            }

            return files.Any(x => x.EndsWith(".lua"));
        }
    }
}
