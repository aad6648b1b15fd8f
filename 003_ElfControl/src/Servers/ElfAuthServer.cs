/*
 * Asks a remote open API for an auth token. It builds a JSON payload holding the trimmed key, the
 * device ids, a ttl of 3600 and the current timestamp, posts it through the shared RestSharp
 * client, and returns the token only when status is 200 and auth is not blank. PostJsonTaskAsync
 * turns every failure into null: exceptions, missing content and unparsable JSON. That makes null
 * GetAuthAsync's only failure signal.
 */
using ElfControl.Extensions;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using System.Threading.Tasks;

namespace ElfControl.Servers;

public static class ElfAuthServer
{
    /// <summary>
    /// 获取授权令牌，失败则为 null
    /// </summary>
    /// <param name="apiKey">API Key</param>
    /// <param name="devIds">设备ID列表</param>
    public static async Task<string> GetAuthAsync(string apiKey, string[] devIds)
    {
        // apiKey.Trim() runs before any try block, so a null apiKey throws instead of returning
        // null.
        var obj = new
        {
            action = "getAuth",
            apiKey = apiKey.Trim(),
            devIds = devIds,
            ttl = 3600,
            time = DateTimeUtil.DateTimeToTimeStamp(DateTime.Now)
        };

        // ELF_AUTH_URL points the request at another host, e.g. 127.0.0.1 for a stand-in.
        var url = Environment.GetEnvironmentVariable("ELF_AUTH_URL") ?? "http://openapi.touchsprite.com/api/openapi";
        var data = await PostJsonTaskAsync<AuthDto>(new Uri(url), obj, null);

        // A reply such as status 200 with an empty auth still counts as failure.
        if (data != null && data.status == 200 && !string.IsNullOrWhiteSpace(data.auth))
        {
            return data.auth;
        }

        return null;
    }

    /// <summary>
    /// Any supplied headers are copied key by key, and the object is serialized as the JSON body.
    /// </summary>
    private static async Task<T> PostJsonTaskAsync<T>(Uri uri, object obj, WebHeaderCollection header,
        int timeout = 3000)
        where T : class
    {
        try
        {
            var client = ElfControl.Extensions.RestClientFactory.GetBaseClient();

            var request = new RestRequest(uri, Method.Post);

            if (header != null)
            {
                foreach (var h in header.AllKeys)
                {
                    request.AddHeader(h, header[h]);
                }
            }

            request.AddJsonBody(obj, "application/json");

            var response = await client.ExecuteAsync(request);

            // A response with no content, such as a failed connection, yields null before any
            // parsing is tried.
            if (response.Content is null) return null;

            try
            {
                return JsonConvert.DeserializeObject<T>(response.Content);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        catch (WebException ex)
        {
            Console.WriteLine(ex.Message);
            return null;
        }
        catch (Exception exception)
        {
            return null;
        }
    }


    /// <summary>
    /// Only status and auth are read here; the other fields are just deserialized.
    /// </summary>
    private class AuthDto
    {
        public int status { get; set; }
        public string auth { get; set; }
        public int valid { get; set; }
        public int remainder_token { get; set; }
        public int time { get; set; }
    }
}
