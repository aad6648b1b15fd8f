// Stand-in for the EasyClick PC connection software (the hub that EasyClickControlSocket.SearchDevices
// asks at 127.0.0.1:8020/devapi/devicenum); the real one cannot be had. It answers on 127.0.0.1 with
// the devices attached to it, which here are none. When the real hub already holds the port, that one
// is left to answer.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace ElfControl.Servers
{
    public static class EasyClickHttpListenerServer
    {
        private static HttpListener _listener;

        public static void Init()
        {
            if (_listener != null) return;
            try
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add("http://127.0.0.1:8020/devapi/");
                _listener.Start();
            }
            catch (Exception)
            {
                _listener = null;
                return;
            }
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    var found = context.Request.Url.AbsolutePath == "/devapi/devicenum";
                    var buffer = Encoding.UTF8.GetBytes(found ? "{\"code\":0,\"data\":[]}" : "{\"code\":404}");
                    context.Response.ContentType = "application/json;charset=UTF-8";
                    await context.Response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
                    context.Response.Close();
                }
            });
        }
    }
}
