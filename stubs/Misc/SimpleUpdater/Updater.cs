// Stand-in for FSLib.App.SimpleUpdater (not served on this machine). The real library checks an
// update server's xml, downloads the new version and installs it. This stand-in only fetches
// the xml with HttpClient in the background and does nothing with it: no download, no install.
// A missing or failing server is swallowed, so the caller never sees an error from it.
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace FSLib.App.SimpleUpdater
{
    public class Updater
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// Starts a background check of <paramref name="templateUrl"/> with <paramref name="xmlFileName"/>:
        /// "{0}" in the url is replaced by the file name, otherwise the name is appended after "/".
        /// Returns false (no check) for an empty url.
        /// </summary>
        public static bool CheckUpdateSimple(string templateUrl, string xmlFileName)
        {
            if (string.IsNullOrWhiteSpace(templateUrl)) return false;
            Task.Run(async () =>
            {
                var url = templateUrl;
                try
                {
                    url = templateUrl.Contains("{0}")
                        ? string.Format(templateUrl, xmlFileName)
                        : templateUrl.TrimEnd('/') + "/" + xmlFileName;
                    var xml = await Http.GetStringAsync(url);
                    Debug.WriteLine($"SimpleUpdater stand-in: fetched {url} ({xml.Length} chars); nothing is installed.");
                }
                catch (Exception e)
                {
                    Debug.WriteLine($"SimpleUpdater stand-in: {url} failed: {e.Message}");
                }
            });
            return true;
        }
    }
}
