using GalvaTro.Models.Base;
using GalvaTro.Models.Datas;
using GalvaTro.Util;
using ElfControl.Extensions;
using FSLib.App.SimpleUpdater;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Threading.Tasks;
using ZdfFlatUI;

namespace ElfControl.Servers
{
    public class SoftUpdateServer
    {
        public static event Action<GameVersion> NewVersionEvent;

        public static GameVersion GameVersion { get; private set; }

        public static bool HasNewVersion { get; private set; }


        public static void Init()
        {
            TimerServer.AddSecAction(() =>
            {
                Task.Run(async () =>
                {
                    GameVersion = await GetVersion();
                    if (GameVersion != null)
                    {
                        Console.WriteLine(VersionHelper.VersionToValue(GameVersion.Version));
                        Console.WriteLine(VersionHelper.VersionToValue(RuntimeData.Version));
                        if (VersionHelper.VersionToValue(GameVersion.Version) > VersionHelper.VersionToValue(RuntimeData.Version))
                        {
                            HasNewVersion = true;
                            NewVersionEvent?.Invoke(GameVersion);
                        }
                        else
                        {
                            HasNewVersion = false;
                        }
                    }
                });
            }, 600);
        }

        private static async Task<GameVersion> GetVersion()
        {
            try
            {
                RestClient client = RestClientFactory.GetBaseClient(1000);
                RestRequest request = new RestRequest("http://" + RuntimeData.Ip + ":9005/config/getVersion/1");
                var response = await client.ExecuteAsync(request);
                if (!string.IsNullOrWhiteSpace(response.Content))
                {
                    Res<GameVersion> gameVersion = JsonConvert.DeserializeObject<Res<GameVersion>>(response.Content);
                    return gameVersion?.Data;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        public static void Update()
        {
            try
            {
                Updater.CheckUpdateSimple(GameVersion.Url, "update_c.xml");
            }
            catch (Exception e)
            {
                ZMessageBox.Show(e.Message);
            }
        }

        public static async void UpdateIf(bool saveData)
        {
            GameVersion = await GetVersion();
            if (GameVersion != null)
            {
                if (VersionHelper.VersionToValue(GameVersion.Version) != VersionHelper.VersionToValue(RuntimeData.Version))
                {
                    Update();
                    if (saveData)
                    {
                        Extensions.Extensions.SaveUserConfig();
                    }
                }
            }
        }
    }
}
