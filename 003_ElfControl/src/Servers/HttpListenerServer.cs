using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ElfControl.Entitys;
using GalvaTro.Wpf.Util;
using Newtonsoft.Json;
using static ElfControl.Servers.AIHttpListenerServer;

namespace ElfControl.Servers;

/// <summary>
/// The HTTP control port (UserConfig.HttpPort): lists the devices, and runs or stops a script on the
/// device named by the id query (its DeviceId) or, without one, on the device that calls.
/// </summary>
public static class HttpListenerServer
{
    private static HttpListener _httpListener;

    public static void Start()
    {
        if (_httpListener != null) return;
        var port = ElfControl.Extensions.Extensions.GetUserConfig().HttpPort;
        try
        {
            _httpListener = new HttpListener();
            _httpListener.Prefixes.Add($"http://+:{port}/api/");
            _httpListener.Start();
            _ = Task.Run(ListenAsync);
        }
        catch (Exception)
        {
            _httpListener = null;
            DispatcherHelper.Invoke(() => RuntimeData.SendNotification(new ZdfFlatUI.NotifiactionModel
            {
                Title = "警告",
                Content = $"Http控制服务启动失败，端口号为{port}",
                NotifiactionType = ZdfFlatUI.EnumPromptType.Danger
            }));
        }
    }

    private static async Task ListenAsync()
    {
        while (_httpListener is { IsListening: true } listener)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            _ = Task.Run(async () =>
            {
                IMyHttpResponse responseData;
                try
                {
                    responseData = await HandleAsync(context.Request);
                }
                catch (Exception e)
                {
                    responseData = new MyHttpResponse(500, e.Message);
                }
                var buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(responseData));
                context.Response.ContentType = "application/json;charset=UTF-8";
                context.Response.ContentLength64 = buffer.Length;
                await context.Response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
                context.Response.Close();
            });
        }
    }

    private static async Task<IMyHttpResponse> HandleAsync(HttpListenerRequest request)
    {
        var path = request.Url.AbsolutePath;
        if (path == "/api/devices")
        {
            return new MyHttpResponse<object>(RuntimeData.ElfInfos.Where(x => x.SoftType == RuntimeData.SoftType)
                .Select(x => new { id = x.DeviceId, ip = x.Ip, name = x.DevAlias ?? x.DevName, x.IsConnect, status = x.LuaStatus.ToString() })
                .ToList());
        }

        var id = request.QueryString["id"];
        var ip = request.RemoteEndPoint?.Address.ToString();
        var elfInfo = RuntimeData.ElfInfos.FirstOrDefault(x => id != null ? x.DeviceId == id : x.Ip == ip);
        if (elfInfo is null) return new MyHttpResponse(502, "设备不存在");

        switch (path)
        {
            case "/api/runLua":
                string content;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    content = await reader.ReadToEndAsync();
                return new MyHttpResponse<bool>(await elfInfo.Control.RunLuaContentAsync(content));
            case "/api/stopLua":
                await elfInfo.Control.StopLuaAsync();
                return new MyHttpResponse<bool>(true);
            default:
                return new MyHttpResponse(404, "接口不存在");
        }
    }
}
