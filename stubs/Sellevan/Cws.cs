// Stand-in for the maker's CWS library (Sellevan.Cws, Sellevan.Crestron.Cws), the layer over the
// processor's Crestron Web Scripting server: a small working web server on 127.0.0.1 (port from the
// CWS_PORT setting, 8090 by default). It sends /cws/<_cwsPath>/<route> to the handler registered for
// the route ({NAME} in a route is matched as the named group NAME) and serves the files under the
// web root (<application root>/html) for every other path, as the processor's web server does.
// The process has one controller (the driver keeps it in a static field), started once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Sellevan.Cws.Interfaces;
using Sellevan.Logging.Abstractions;

namespace Sellevan.Cws.Interfaces
{
    public interface IHttpCwsRequest
    {
        string HttpMethod { get; }
        /// <summary>The match of the request path against the route, with a group per {NAME}.</summary>
        Match match { get; }
        string ContentType { get; }
        Encoding ContentEncoding { get; }
        int StreamRead(byte[] buffer, int offset, int count);
    }

    public interface IHttpCwsResponse
    {
        void SetStatusCode(int statusCode);
        void SetContentType(string contentType);
        void SetContent(string content);
        void AddHeader(string name, string value);
        void StreamWrite(byte[] buffer, int offset, int count);
        /// <summary>Answers 405 Method Not Allowed.</summary>
        void UnsupportedMethodError(string method);
    }

    public interface ICwsController
    {
        void RegisterHandler(string route, Action<IHttpCwsRequest, IHttpCwsResponse> handler);
    }
}

namespace Sellevan.Cws
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ApiStatus
    {
        [EnumMember(Value = "success")]
        Okay,
        [EnumMember(Value = "error")]
        Error
    }

    /// <summary>
    /// The JSend envelope: {"status": ..., "data": ...}.
    /// </summary>
    public class JsendResponse
    {
        [JsonProperty("status")]
        public ApiStatus Status { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }
    }
}

namespace Sellevan.Crestron.Cws
{
    public class CwsController : ICwsController
    {
        /// <summary>The path under /cws/ that this controller's routes hang from.</summary>
        public readonly string _cwsPath;
        private readonly ILog _log;
        private readonly CwsServer _server;

        public CwsController(string instanceId, ILog log)
        {
            _cwsPath = instanceId;
            _log = log;
            int port;
            if (!int.TryParse(Environment.GetEnvironmentVariable("CWS_PORT"), out port))
            {
                port = 8090;
            }
            _server = new CwsServer(port);
        }

        public string BaseUrlIp
        {
            get { return "http://127.0.0.1:" + _server.Port + "/cws/" + _cwsPath + "/"; }
        }

        public void Start()
        {
            _server.Start();
            _log.Event(LogEventLevel.Information, "CWS listening on {BaseUrl}", BaseUrlIp);
        }

        /// <summary>
        /// Throws "An item with the same key has already been added." when the route is already
        /// registered on this path.
        /// </summary>
        public void RegisterHandler(string route, Action<IHttpCwsRequest, IHttpCwsResponse> handler)
        {
            // Literal parts are escaped; each {NAME} becomes a named group of one path segment.
            string pattern = "^/cws/" + Regex.Escape(_cwsPath) + "/"
                + string.Concat(Regex.Split(route, @"(\{\w+\})").Select(part =>
                    Regex.IsMatch(part, @"^\{\w+\}$") ? "(?<" + part.Trim('{', '}') + ">[^/]+)" : Regex.Escape(part)))
                + "/?$";
            _server.Add(pattern, handler);
            _log.Event(LogEventLevel.Debug, "CWS route registered: {Route}", "/cws/" + _cwsPath + "/" + route);
        }
    }

    /// <summary>
    /// The controller's HttpListener on 127.0.0.1.
    /// </summary>
    internal class CwsServer
    {
        private readonly Dictionary<string, Action<IHttpCwsRequest, IHttpCwsResponse>> _routes =
            new Dictionary<string, Action<IHttpCwsRequest, IHttpCwsResponse>>();
        private HttpListener _listener;
        public readonly int Port;

        public CwsServer(int port)
        {
            Port = port;
        }

        public void Add(string pattern, Action<IHttpCwsRequest, IHttpCwsResponse> handler)
        {
            lock (_routes)
            {
                _routes.Add(pattern, handler);
            }
        }

        public void Start()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await _listener.GetContextAsync();
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        private void Serve(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            Action<IHttpCwsRequest, IHttpCwsResponse> handler = null;
            Match match = null;
            lock (_routes)
            {
                foreach (var route in _routes)
                {
                    match = Regex.Match(path, route.Key);
                    if (match.Success)
                    {
                        handler = route.Value;
                        break;
                    }
                }
            }

            var response = new CwsResponse();
            try
            {
                if (handler != null)
                {
                    handler(new CwsRequest(context.Request, match), response);
                }
                else
                {
                    ServeFile(path, response);
                }
            }
            catch (Exception e)
            {
                response.SetStatusCode(500);
                response.SetContentType("text/plain");
                response.SetContent(e.Message);
            }
            response.Send(context.Response);
        }

        /// <summary>
        /// Sends the file under the web root that the path names, or 404.
        /// </summary>
        private static void ServeFile(string path, CwsResponse response)
        {
            string webRoot = Path.Combine(global::Crestron.SimplSharp.CrestronIO.Directory.GetApplicationRootDirectory(), "html");
            string file = Path.Combine(webRoot, Uri.UnescapeDataString(path).TrimStart('/'));
            if (!File.Exists(file))
            {
                response.SetStatusCode(404);
                response.SetContentType("text/plain");
                response.SetContent("Not Found");
                return;
            }
            string contentType;
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".html": contentType = "text/html"; break;
                case ".json": contentType = "application/json"; break;
                default: contentType = "application/octet-stream"; break;
            }
            response.SetContentType(contentType);
            byte[] bytes = File.ReadAllBytes(file);
            response.StreamWrite(bytes, 0, bytes.Length);
        }
    }

    internal class CwsRequest : IHttpCwsRequest
    {
        private readonly HttpListenerRequest _request;

        public CwsRequest(HttpListenerRequest request, Match match)
        {
            _request = request;
            this.match = match;
        }

        public string HttpMethod => _request.HttpMethod;
        public Match match { get; }
        public string ContentType => _request.ContentType;
        public Encoding ContentEncoding => _request.ContentEncoding;

        public int StreamRead(byte[] buffer, int offset, int count)
        {
            return _request.InputStream.Read(buffer, offset, count);
        }
    }

    /// <summary>
    /// Collects status, headers and body while the handler runs, and sends them when it returns.
    /// </summary>
    internal class CwsResponse : IHttpCwsResponse
    {
        private readonly MemoryStream _body = new MemoryStream();
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        private int _statusCode = 200;
        private string _contentType;

        public void SetStatusCode(int statusCode)
        {
            _statusCode = statusCode;
        }

        public void SetContentType(string contentType)
        {
            _contentType = contentType;
        }

        public void SetContent(string content)
        {
            _body.SetLength(0);
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            _body.Write(bytes, 0, bytes.Length);
        }

        public void AddHeader(string name, string value)
        {
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public void StreamWrite(byte[] buffer, int offset, int count)
        {
            _body.Write(buffer, offset, count);
        }

        public void UnsupportedMethodError(string method)
        {
            SetStatusCode(405);
            SetContentType("text/plain");
            SetContent("Method " + method + " is not supported");
        }

        public void Send(HttpListenerResponse response)
        {
            response.StatusCode = _statusCode;
            if (_contentType != null)
            {
                response.ContentType = _contentType;
            }
            foreach (var header in _headers)
            {
                response.AddHeader(header.Key, header.Value);
            }
            response.ContentLength64 = _body.Length;
            _body.Position = 0;
            _body.CopyTo(response.OutputStream);
            response.Close();
        }
    }
}
