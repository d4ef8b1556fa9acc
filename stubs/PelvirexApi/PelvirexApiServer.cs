// Stand-in for the app's API server behind PelvirexAPI.ApiUrl / ApiUrl2, which can't be reached from here: an HttpListener on
// 127.0.0.1 that checks the ts / t / s headers the way PelvirexService makes them, looks the request's TypeID up in
// ServiceList.json beside it, and answers a ResponseBody whose ResponseData is AES-encrypted as DecryptAES256_STD reads it.
// It makes its own token, salt, key and IV at start; PointApp sets the app's values to them.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using dalvolia.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelvirexApi
{
    public class PelvirexApiServer : IDisposable
    {
        public const string ServiceListPath = "/app/api/app/standard/v1/ServiceList";
        public const string WrongSignature = "9001";
        public const string UnknownType = "9002";

        readonly HttpListener listener = new HttpListener();
        readonly JObject lists = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServiceList.json")));

        public PelvirexApiServer()
        {
            Url = $"http://127.0.0.1:{FreePort()}";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        public string Token { get; } = Guid.NewGuid().ToString("N");

        public string SaltKey { get; } = Guid.NewGuid().ToString("N");

        public string Key { get; } = Guid.NewGuid().ToString("N");

        public string IV { get; } = Guid.NewGuid().ToString("N").Substring(0, 16);

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Points the app at this server: its address, token, salt, and key and IV as Base64 of their text.
        /// </summary>
        public void PointApp()
        {
            PelvirexAPI.ApiUrl = Url;
            PelvirexAPI.ApiUrl2 = Url;
            PelvirexAPI.ApiToken = Token;
            PelvirexAPI.ApiSaltKey = SaltKey;
            PelvirexAPI.ApiKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(Key));
            PelvirexAPI.ApiIV = Convert.ToBase64String(Encoding.UTF8.GetBytes(IV));
        }

        async Task Serve()
        {
            while (listener.IsListening)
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
                using (var response = context.Response)
                {
                    if (context.Request.Url.AbsolutePath != ServiceListPath)
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = await reader.ReadToEndAsync();
                    }
                    var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Answer(context.Request.Headers, body)));
                    response.ContentType = "application/json";
                    await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                }
            }
        }

        ResponseBody Answer(NameValueCollection headers, string body)
        {
            var encryptedRequest = PelvirexAPI.EncryptAES256_STD(body.Replace(" ", "").Replace("\r\n", "").Replace("\t", ""), Key, IV);
            if (headers["t"] != Token || headers["s"] != PelvirexAPI.EncryptSHA512_X2(headers["ts"] + Token + SaltKey + encryptedRequest))
            {
                return new ResponseBody { ResponseNo = WrongSignature, ResponseNa = "簽章錯誤" };
            }
            JToken list = null;
            try
            {
                var typeId = (string)JObject.Parse(body).SelectToken("RequestData.TypeID");
                list = typeId == null ? null : lists[typeId];
            }
            catch (JsonException) { }
            if (list == null)
            {
                return new ResponseBody { ResponseNo = UnknownType, ResponseNa = "查無資料" };
            }
            return new ResponseBody { ResponseNo = "0000", ResponseData = PelvirexAPI.EncryptAES256_STD(list.ToString(Formatting.None), Key, IV) };
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
