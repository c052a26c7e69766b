// Stand-in for the Ajax cloud REST service (the Ajax Systems cloud API that Ajax.Library calls):
// every route of Ajax.Library's HardwareEndpoints over HTTP on 127.0.0.1 under /api/, with the
// users, hubs, groups, devices, rooms and cameras kept in one JSON state file. Sessions and command
// tokens live in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AjaxCloud
{
    public class AjaxCloudServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _stateFile;
        private readonly object _gate = new object();
        private readonly List<Session> _sessions = new List<Session>();
        /// <summary>Status of each arming command, keyed by hub id and token.</summary>
        private readonly Dictionary<string, string> _commands = new Dictionary<string, string>();

        /// <summary>
        /// A missing state file starts as a copy of the sample that ships beside this assembly.
        /// </summary>
        public AjaxCloudServer(int port, string stateFile)
        {
            _stateFile = stateFile;
            if (!File.Exists(stateFile))
                File.Copy(Path.Combine(AppContext.BaseDirectory, "sample-state.json"), stateFile);
            BaseUrl = "http://127.0.0.1:" + port + "/api/";
            _listener.Prefixes.Add(BaseUrl);
        }

        /// <summary>Base address for Ajax.Library's Hardware, such as http://127.0.0.1:5080/api/.</summary>
        public string BaseUrl { get; }

        public AjaxCloudServer Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
            return this;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }

                Reply reply;
                try
                {
                    lock (_gate) reply = Route(context.Request);
                }
                catch (Exception e)
                {
                    reply = Fail(500, "server", null, "INTERNAL_ERROR", e.Message);
                }

                try
                {
                    context.Response.StatusCode = reply.Status;
                    var bytes = reply.Body == null ? new byte[0] : Encoding.UTF8.GetBytes(reply.Body.ToString(Formatting.None));
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception) { }
            }
        }

        private Reply Route(HttpListenerRequest request)
        {
            if (string.IsNullOrEmpty(request.Headers["x-api-key"]))
                return Fail(403, "apiKey", "x-api-key", "API_KEY_MISSING", "The x-api-key header is required.");

            var path = request.Url.AbsolutePath.Substring("/api/".Length).Trim('/');
            var s = path.Split('/');
            var method = request.HttpMethod;
            var body = ReadBody(request);
            var state = JObject.Parse(File.ReadAllText(_stateFile));
            var users = (JArray)state["users"];

            if (method == "POST" && path == "login")
            {
                var user = users.FirstOrDefault(u => (string)u["login"] == (string)body?["login"] && (string)u["passwordHash"] == (string)body?["passwordHash"]);
                if (user == null)
                    return Fail(401, "login", "login", "WRONG_CREDENTIALS", "Wrong login or password.");
                var session = new Session { userId = (string)user["id"] };
                session.NewTokens();
                _sessions.Add(session);
                return new Reply(200, JObject.FromObject(session));
            }

            // The refresh token is the credential here: no session token is needed, as after a restart.
            if (method == "POST" && path == "refresh")
            {
                var refreshed = _sessions.FirstOrDefault(x => x.userId == (string)body?["userId"] && x.refreshToken == (string)body?["refreshToken"]);
                if (refreshed == null)
                    return Fail(401, "refresh", "refreshToken", "REFRESH_TOKEN_INVALID", "Wrong user id or refresh token.");
                refreshed.NewTokens();
                return new Reply(200, JObject.FromObject(refreshed));
            }

            var current = _sessions.FirstOrDefault(x => x.sessionToken != null && x.sessionToken == request.Headers["x-session-token"]);
            if (current == null)
                return Fail(401, "session", "x-session-token", "SESSION_INVALID", "A valid x-session-token header is required.");
            var me = users.First(u => (string)u["id"] == current.userId);

            // User search by login and, when given, phone: user?login=&phone= and pro?login=&phone=.
            if (method == "GET" && (path == "user" || path == "pro"))
            {
                var login = request.QueryString["login"];
                var phone = request.QueryString["phone"];
                var found = users.FirstOrDefault(u => string.Equals((string)u["login"], login, StringComparison.OrdinalIgnoreCase)
                    && (string.IsNullOrEmpty(phone) || (string)u["phone"] == phone));
                if (found == null)
                    return Fail(404, "user", "login", "USER_NOT_FOUND", "No user with this login and phone.");
                return new Reply(200, new JObject { ["userId"] = found["id"], ["confirmed"] = found["confirmed"] });
            }

            if (s.Length < 2 || (s[0] != "user" && s[0] != "company"))
                return Fail(404, "route", null, "NOT_FOUND", "Unknown route " + method + " " + path + ".");

            var byUser = s[0] == "user";
            if (byUser ? s[1] != current.userId : s[1] != (string)me["attachedCompanyId"])
                return Fail(403, s[0], "id", "FORBIDDEN", "The session has no access to " + s[0] + " " + s[1] + ".");

            if (method == "GET" && byUser && s.Length == 2)
            {
                var profile = (JObject)me.DeepClone();
                profile.Remove("passwordHash");
                return new Reply(200, profile);
            }

            var hubs = ((JArray)state["hubs"]).Where(h => byUser
                ? h["users"].Any(b => (string)b["userId"] == current.userId)
                : (string)h["companyId"] == s[1]).ToList();

            if (method == "GET" && byUser && s.Length == 3 && s[2] == "hubs")
                return new Reply(200, new JArray(hubs.Select(h => new JObject { ["hubId"] = h["id"], ["hubBindingRole"] = h["users"].First(b => (string)b["userId"] == current.userId)["hubBindingRole"] })));

            if (s.Length < 4 || s[2] != "hubs")
                return Fail(404, "route", null, "NOT_FOUND", "Unknown route " + method + " " + path + ".");
            var hub = hubs.FirstOrDefault(h => (string)h["id"] == s[3]);
            if (hub == null)
                return Fail(404, "hub", "hubId", "HUB_NOT_FOUND", "No hub " + s[3] + " for this " + s[0] + ".");

            // The route below the hub, with the item id in place of a '*'.
            var rest = string.Join("/", s.Skip(4).Select((x, i) => i == 1 && s[4] != "commands" ? "*" : x));
            var item = s.Length > 5 ? s[5] : null;
            var route = method + " " + rest;
            if (!byUser && route != "GET groups" && route != "GET devices" && route != "GET devices/*" && route != "GET rooms" && route != "GET rooms/*")
                return Fail(404, "route", null, "NOT_FOUND", "Unknown route " + method + " " + path + ".");

            switch (route)
            {
                case "GET ":
                    return new Reply(200, new JObject(((JObject)hub).Properties().Where(p => p.Value.Type != JTokenType.Array)));
                case "GET groups":
                case "GET devices":
                case "GET rooms":
                case "GET cameras":
                    return new Reply(200, hub[rest]);
                case "GET devices/*":
                case "GET rooms/*":
                case "GET cameras/*":
                    var one = Find(hub, s[4], item);
                    return one != null ? new Reply(200, one) : Fail(404, s[4], "id", "NOT_FOUND", "No " + s[4] + " item " + item + ".");
                case "GET commands/arming":
                    string status;
                    if (!_commands.TryGetValue(s[3] + "/" + request.Headers["token"], out status))
                        return Fail(404, "command", "token", "TOKEN_NOT_FOUND", "No command with this token.");
                    return new Reply(200, new JObject { ["status"] = status });
                case "PUT commands/arming":
                case "PUT groups/*/commands/arming":
                    var target = route == "PUT commands/arming" ? hub : Find(hub, "groups", item);
                    if (target == null)
                        return Fail(404, "groups", "id", "GROUP_NOT_FOUND", "No group " + item + ".");
                    var armed = ArmState((string)body?["command"]);
                    if (armed == null)
                        return Fail(400, "command", "command", "WRONG_COMMAND", "Unknown arming command '" + body?["command"] + "'.");
                    target["state"] = armed;
                    // Hub arming takes every group of the hub along.
                    if (target == hub)
                        foreach (var group in hub["groups"])
                            group["state"] = armed;
                    Save(state);
                    return new Reply(202, new JObject { ["token"] = Token(s[3], armed) });
                case "PUT commands/panic":
                    return new Reply(200, new JObject { ["token"] = Guid.NewGuid().ToString("N") });
                case "POST devices":
                    if (string.IsNullOrEmpty((string)body?["deviceName"]) || string.IsNullOrEmpty((string)body?["deviceQrCode"]))
                        return Fail(400, "device", "deviceQrCode", "WRONG_FORMAT", "deviceName and deviceQrCode are required.");
                    if (Find(hub, "groups", (string)body["groupId"]) == null)
                        return Fail(404, "groups", "groupId", "GROUP_NOT_FOUND", "No group " + body["groupId"] + ".");
                    var device = new JObject
                    {
                        ["id"] = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant(),
                        ["deviceName"] = body["deviceName"],
                        ["roomId"] = body["roomId"],
                        ["groupId"] = body["groupId"],
                        ["deviceQrCode"] = body["deviceQrCode"],
                        ["online"] = true,
                        ["switchState"] = new JArray(),
                        ["bypassed"] = false
                    };
                    ((JArray)hub["devices"]).Add(device);
                    Save(state);
                    return new Reply(200, device);
                case "POST devices/*/command":
                    var commanded = Find(hub, "devices", item);
                    if (commanded == null)
                        return Fail(404, "devices", "id", "DEVICE_NOT_FOUND", "No device " + item + ".");
                    var command = ((string)body?["command"] ?? "").Replace("_", "").ToUpperInvariant();
                    var socket = (string)commanded["deviceType"] == "Socket";
                    if (socket && (command == "SWITCHON" || command == "SWITCHOFF"))
                        commanded["switchState"] = new JArray(command == "SWITCHON" ? "SWITCHED_ON" : "SWITCHED_OFF");
                    else if (!socket && (command == "BYPASSON" || command == "BYPASSDISABLE"))
                        commanded["bypassed"] = command == "BYPASSON";
                    else
                        return Fail(400, "command", "command", "WRONG_COMMAND", "Command '" + body?["command"] + "' does not suit a " + commanded["deviceType"] + ".");
                    Save(state);
                    return new Reply(204, null);
            }
            return Fail(404, "route", null, "NOT_FOUND", "Unknown route " + method + " " + path + ".");
        }

        /// <summary>Arm, Disarm, NightModeOn and NightModeOff, in any case and with or without underscores.</summary>
        private static string ArmState(string command)
        {
            switch ((command ?? "").Replace("_", "").ToUpperInvariant())
            {
                case "ARM": return "ARMED";
                case "DISARM": return "DISARMED";
                case "NIGHTMODEON": return "NIGHT_MODE";
                case "NIGHTMODEOFF": return "DISARMED";
                default: return null;
            }
        }

        private string Token(string hubId, string status)
        {
            var token = Guid.NewGuid().ToString("N");
            _commands[hubId + "/" + token] = status;
            return token;
        }

        private static JToken Find(JToken hub, string list, string id)
        {
            return hub[list].FirstOrDefault(x => (string)x["id"] == id);
        }

        private void Save(JObject state)
        {
            File.WriteAllText(_stateFile, state.ToString(Formatting.Indented));
        }

        private static JObject ReadBody(HttpListenerRequest request)
        {
            if (!request.HasEntityBody) return null;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                var text = reader.ReadToEnd();
                return string.IsNullOrWhiteSpace(text) ? null : JObject.Parse(text);
            }
        }

        /// <summary>Error body in the shape of Ajax.Library's ErrorMessage.</summary>
        private static Reply Fail(int status, string resource, string field, string code, string message)
        {
            return new Reply(status, new JObject
            {
                ["message"] = message,
                ["messageId"] = Guid.NewGuid().ToString(),
                ["errors"] = new JArray(new JObject { ["resource"] = resource, ["field"] = field, ["code"] = code, ["message"] = message })
            });
        }

        private class Reply
        {
            public Reply(int status, JToken body) { Status = status; Body = body; }
            public int Status;
            public JToken Body;
        }

        private class Session
        {
            public string sessionToken;
            public string userId;
            public string refreshToken;

            public void NewTokens()
            {
                sessionToken = Guid.NewGuid().ToString("N");
                refreshToken = Guid.NewGuid().ToString("N");
            }
        }
    }
}
