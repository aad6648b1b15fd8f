// Stand-in for the device engine's open API that grants authorisation tokens to denied devices
// (ElfAuthServer); the real licence host cannot be had. On 127.0.0.1 it reads each request and
// always refuses it: it never hands out a token.
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Device
{
    public class AuthServerStandIn : HttpStandIn
    {
        public ConcurrentQueue<JObject> Requests { get; } = new ConcurrentQueue<JObject>();

        public AuthServerStandIn(int port) : base(port)
        {
        }

        protected override byte[] Respond(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                Requests.Enqueue(JObject.Parse(reader.ReadToEnd()));
            }
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { status = 403, auth = (string)null }));
        }
    }
}
