/*
 * Runs a local HTTP service that lets clients use loaded AI models for four jobs: detection on a
 * device screenshot, detection on a posted base64 image, OCR, and template matching against a
 * device screenshot. Static Start builds one instance, which fills a method-to-path-to-handler
 * table and registers one listener prefix per path on the configured port. It then begins
 * accepting requests asynchronously. Each accepted context re-arms the accept, is dispatched by
 * HTTP method and exact absolute path, and is answered with HTTP 200 and a JSON body whose code
 * field carries the outcome. The static flag makes repeated Start or Stop calls no-ops.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Entitys;
using ElfControl.Extensions;
using Newtonsoft.Json;

namespace ElfControl.Servers;

public class AIHttpListenerServer
{
    /// <summary>
    /// Set only after the listener started without throwing. Start returns early while it is true,
    /// and Stop clears it.
    /// </summary>
    private static bool _isInit;

    private static HttpListener _httpListener;

    /// <summary>
    /// The outer key is the HTTP method ("GET" or "POST") and the inner key is the exact URL path.
    /// The instance Start must create both inner dictionaries before AddUrl indexes into them, or
    /// AddUrl throws KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, Func<IMyRequest, Task<IMyHttpResponse>>>> _httpInfos =
        new Dictionary<string, Dictionary<string, Func<IMyRequest, Task<IMyHttpResponse>>>>();

    public static void Start()
    {
        if (_isInit) return;

        try
        {
            _httpListener = new HttpListener();
            // If registering prefixes or starting the listener throws (for example because the
            // port is taken), the flag stays false, so a later Start can try again.
            new AIHttpListenerServer().Start(_httpListener, ElfControl.Extensions.Extensions.GetUserConfig().AIHttpPort);
            _isInit = true;
        }
        catch (Exception e)
        {
            DispatcherHelper.Invoke(() =>
            {
                RuntimeData.SendNotification(new ZdfFlatUI.NotifiactionModel()
                {
                    Title = "警告",
                    Content = $"AI引擎Http服务启动失败，端口号为{ElfControl.Extensions.Extensions.GetUserConfig().AIHttpPort}",
                    NotifiactionType =ZdfFlatUI.EnumPromptType.Danger
                });
            });
        }
    }

    public static void Stop()
    {
        if (!_isInit) return;

        try
        {
            // Any exception from stopping is swallowed, so the flag is always reset and a new
            // listener is built on the next Start.
            _httpListener.Stop();
        }
        catch (Exception e)
        {
        }

        _isInit = false;
    }

    private void AddUrl()
    {
        // Health check that answers code 0 with data "ok".
        _httpInfos["GET"]["/api/test"] = (_) => Task.FromResult<IMyHttpResponse>(new MyHttpResponse<string>("ok"));


        _httpInfos["GET"]["/api/detect"] = async (_) =>
        {
            var request = (MyGetRequest)_;
            // The device is chosen by the "id" query value, or by the caller's IP when there is no
            // id. If none is found, the 502 tuple is returned as the reply.
            var (ok, code, msg) = TryGetElfInfo(request, out var elfInfo);

            if (ok)
            {
                if (!request.Query.ContainsKey("name"))
                {
                    return new MyHttpResponse(-1, $"name参数错误");
                }

                var name = request.Query["name"];

                var ai = RuntimeData.AIYOLOs.FirstOrDefault(x => x.IsLoaded && x.Name == name);

                if (ai is null)
                {
                    return new MyHttpResponse(-1, $"{name}模型不存在或加载失败");
                }

                // "dir" defaults to 0 (ScreenDirection value 0), and any parsed integer is cast
                // straight to ScreenDirection.
                int direction = 0;

                if (request.Query.ContainsKey("dir"))
                {
                    if (!int.TryParse(request.Query["dir"], out direction))
                    {
                        return new MyHttpResponse(-1, $"dir参数错误");
                    }
                }

                var bytes = await elfInfo.Control.GetSnapshotImageAsync((ScreenDirection)direction);

                if (bytes is not { Length: > 0 })
                {
                    // A null or empty snapshot is reported with code 10 rather than -1.
                    return new MyHttpResponse(10, "获取截图失败");
                }

                var img = (Bitmap)bytes.ToImage();

                // A null detection result becomes an empty array, so "data" always serializes as a
                // JSON array.
                var data = await ai.DetectAsync(img) ?? Array.Empty<YOLO.DetectData>();

                img.Dispose();

                return new MyHttpResponse<YOLO.DetectData[]>(data);
            }

            return new MyHttpResponse(code, msg);
        };

        // Needs no device: the request body is the image as base64 text, and "name" picks the
        // model.
        _httpInfos["POST"]["/api/detectImg"] = async (_) =>
        {
            var request = (MyPostRequest)_;

            if (!request.Query.ContainsKey("name"))
            {
                return new MyHttpResponse(-1, $"name参数错误");
            }

            var name = request.Query["name"];

            var ai = RuntimeData.AIYOLOs.FirstOrDefault(x => x.IsLoaded && x.Name == name);

            if (ai is null)
            {
                return new MyHttpResponse(-1, $"{name}模型不存在或加载失败");
            }

            if (string.IsNullOrEmpty(request.Body))
            {
                return new MyHttpResponse(-1, "图片参数错误");
            }

            var bitmap = request.Body.Base64ToImage();

            if (bitmap is null)
            {
                return new MyHttpResponse(-1, "图片参数错误");
            }

            var data = await ai.DetectAsync(bitmap) ?? Array.Empty<YOLO.DetectData>();

            bitmap.Dispose();

            return new MyHttpResponse<YOLO.DetectData[]>(data);
        };

        _httpInfos["POST"]["/api/ocr"] = async (_) =>
        {
            var request = (MyPostRequest)_;
            
            // Picks the first loaded model of type OCR and ignores any "name" value. The base64
            // body is passed on as text without being decoded here.
            var ai = RuntimeData.AIYOLOs.FirstOrDefault(x => x.IsLoaded && x.Type == AIType.OCR);

            if (ai is null)
            {
                return new MyHttpResponse(-1, $"模型不存在或加载失败");
            }

            if (string.IsNullOrEmpty(request.Body))
            {
                return new MyHttpResponse(-1, "图片参数错误");
            }

            var data = await ai.DetectOCR64Async(request.Body);

            return new MyHttpResponse<string>(data);
        };


        // The body is the template image, which is searched for in a screenshot of the resolved
        // device.
        _httpInfos["POST"]["/api/matching"] = async (_) =>
        {
            var request = (MyPostRequest)_;
            var (ok, code, msg) = TryGetElfInfo(request, out var elfInfo);

            if (ok)
            {
                if (string.IsNullOrEmpty(request.Body))
                {
                    return new MyHttpResponse(-1, "图片参数错误");
                }

                var temp = request.Body.Base64ToImage();

                if (temp is null)
                {
                    return new MyHttpResponse(-1, "图片参数错误");
                }

                int direction = 0;

                if (request.Query.ContainsKey("dir"))
                {
                    if (!int.TryParse(request.Query["dir"], out direction))
                    {
                        return new MyHttpResponse(-1, $"dir参数错误");
                    }
                }

                var thresh = 0.9;


                if (request.Query.ContainsKey("thresh"))
                {
                    // "thresh" defaults to 0.9 and is parsed with the current culture's number
                    // format.
                    if (!double.TryParse(request.Query["thresh"], out thresh))
                    {
                        return new MyHttpResponse(-1, $"thresh参数错误");
                    }
                }

                int rotate = 0;

                if (request.Query.ContainsKey("rotate"))
                {
                    // Only rotate=1 turns rotation on; any other integer, such as 2, means no
                    // rotation.
                    if (!int.TryParse(request.Query["rotate"], out rotate))
                    {
                        return new MyHttpResponse(-1, $"rotate参数错误");
                    }
                }

                var bytes = await elfInfo.Control.GetSnapshotImageAsync((ScreenDirection)direction);

                if (bytes is not { Length: > 0 })
                {
                    return new MyHttpResponse(10, "获取截图失败");
                }

                var img = (Bitmap)bytes.ToImage();

                // Matching runs synchronously on the thread that handles this request.
                var data = YOLO.PyramidMatching(img, temp, thresh, rotate == 1);

                img.Dispose();

                temp.Dispose();

                return new MyHttpResponse<YOLO.DetectData[]>(data);
            }

            return new MyHttpResponse(code, msg);
        };
    }

    /// <summary>
    /// An "id" query value takes priority over the caller's address. Returns (false, 502, "设备不存在")
    /// with info left null when no device matches, and (true, 0, "") otherwise.
    /// </summary>
    private (bool ok, int code, string msg) TryGetElfInfo(IMyRequest request, out ElfInfo info)
    {
        info = null;

        ElfInfo elfInfo;

        if (request.Query.ContainsKey("id"))
        {
            var id = request.Query["id"];
            elfInfo = RuntimeData.ElfInfos.FirstOrDefault(x => x.DeviceId == id);
        }
        else
        {
            // A null remote endpoint gives a null ip, which matches only a device whose Ip is
            // null.
            var ip = request.Context.RemoteEndPoint?.Address.ToString();
            elfInfo = RuntimeData.ElfInfos.FirstOrDefault(x => x.Ip == ip);
        }

        if (elfInfo is null)
        {
            return (false, 502, "设备不存在");
        }

        info = elfInfo;

        return (true, 0, "");
    }

    public void Start(HttpListener listener, int port)
    {
        _httpInfos["GET"] = new Dictionary<string, Func<IMyRequest, Task<IMyHttpResponse>>>();
        _httpInfos["POST"] = new Dictionary<string, Func<IMyRequest, Task<IMyHttpResponse>>>();
        AddUrl();


        foreach (var info in _httpInfos)
        {
            foreach (var item in info.Value)
            {
                listener.Prefixes.Add($"http://+:{port}{item.Key}/");
            }
        }

        listener.Start();
        // Only one accept is pending at a time. Each callback queues the next one.
        listener.BeginGetContext(new AsyncCallback(GetContextCallBack), listener);
    }

    /// <summary>
    /// Declared async void, so the outer catch is what keeps an exception here from going
    /// unobserved on the thread pool.
    /// </summary>
    private async void GetContextCallBack(IAsyncResult ar)
    {
        try
        {
            // After Stop, IsListening is false, so the callback ends without calling EndGetContext
            // or re-arming.
            if (ar.AsyncState is HttpListener { IsListening: true } listener)
            {
                var context = listener.EndGetContext(ar);
                // Re-arming before handling lets new requests be accepted while this one awaits
                // its handler, so handlers can run concurrently.
                listener.BeginGetContext(new AsyncCallback(GetContextCallBack), listener);
                IMyHttpResponse responseData = null;

                HttpListenerRequest request = context.Request;

                // A handler, query or body failure leaves responseData null, so the request is
                // still answered below.
                try
                {
                    if (_httpInfos.ContainsKey(request.HttpMethod))
                    {
                        var routes = _httpInfos[request.HttpMethod];

                        // Paths are compared exactly, so a trailing slash or a different letter
                        // case misses the route and gets the 500 reply.
                        if (routes.ContainsKey(request.Url.AbsolutePath))
                        {
                            if (request.HttpMethod == "GET")
                            {
                                responseData =
                                    await routes[request.Url.AbsolutePath](new MyGetRequest()
                                        { Context = request, Query = ParseQueryString(request.Url) });
                            }
                            else if (request.HttpMethod == "POST")
                            {
                                //post 请求数据
                                Stream stream = request.InputStream;
                                // The body is always decoded as UTF-8, whatever charset the
                                // request declares.
                                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                                var content = await reader.ReadToEndAsync();
                                responseData =
                                    await routes[request.Url.AbsolutePath](new MyPostRequest()
                                        { Query = ParseQueryString(request.Url), Context = request, Body = content });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                var response = context.Response;

                // The HTTP status is always 200; callers must read the JSON "code" to tell success
                // from failure.
                response.StatusCode = 200;
                response.ContentType = "application/json;charset=UTF-8";
                response.ContentEncoding = Encoding.UTF8;
                response.AppendHeader("Content-Type", "application/json;charset=UTF-8");

                string responseString = JsonConvert.SerializeObject(responseData ?? new MyHttpResponse(500, "服务异常"),
                    new JsonSerializerSettings()
                    {
                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                    });

                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);

                // The length is set before anything is written to the output stream.
                response.ContentLength64 = buffer.Length;

                var output = response.OutputStream;

                await response.OutputStream.WriteAsync(buffer, 0, buffer.Length);

                output.Close();
                response.Close();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// uri.Query starts with "?", which Substring(1) drops. Each pair splits on its first "=" only,
    /// so "a=b=c" gives a → "b=c", and a key with no "=" maps to "". If a key repeats, the last
    /// value wins, and an empty query yields an empty dictionary.
    /// </summary>
    private Dictionary<string, string> ParseQueryString(Uri uri)
    {
        var dic = new Dictionary<string, string>();

        string queryString = uri.Query;
        if (queryString.Length > 0)
        {
            foreach (string kv in queryString.Substring(1).Split('&'))
            {
                string[] segments = kv.Split(new[] { '=' }, 2);
                dic[System.Web.HttpUtility.UrlDecode(segments[0])] =
                    segments.Length > 1 ? System.Web.HttpUtility.UrlDecode(segments[1]) : "";
            }
        }

        return dic;
    }

    public class MyGetRequest : IMyRequest
    {
        public HttpListenerRequest Context { get; set; }
        public Dictionary<string, string> Query { get; set; }
    }

    public class MyPostRequest : IMyRequest
    {
        public HttpListenerRequest Context { get; set; }

        public Dictionary<string, string> Query { get; set; }
        public string Body { get; set; }
    }

    /// <summary>
    /// Reply that carries only a code and a message, used for errors and for status results.
    /// </summary>
    public class MyHttpResponse : IMyHttpResponse
    {
        public MyHttpResponse(int code, string msg)
        {
            this.code = code;
            this.msg = msg;
        }

        public int code { get; set; }
        public string msg { get; set; }
    }

    /// <summary>
    /// Success reply: code is always 0 and msg is "".
    /// </summary>
    public class MyHttpResponse<T> : IMyHttpResponse
    {
        public MyHttpResponse(T data)
        {
            this.code = 0;
            this.data = data;
            this.msg = "";
        }

        public int code { get; set; }
        public string msg { get; set; }
        public T data { get; set; }
    }

    public interface IMyRequest
    {
        HttpListenerRequest Context { get; set; }
        Dictionary<string, string> Query { get; set; }
    }

    /// <summary>
    /// Only code is exposed, but JsonConvert serializes the runtime type, so msg and data still
    /// appear in the output.
    /// </summary>
    public interface IMyHttpResponse
    {
        int code { get; set; }
    }
}
