using System;
using System.IO;
using Crestron.SimplSharp;
using Sellevan.Cws.Interfaces;
using Sellevan.Crestron.Cws;
using Newtonsoft.Json;

namespace AjaxSecurity.Cws
{
    /// <summary>
    /// Registers the Ajax cloud sign-in endpoints of the module's CWS: status (GET), sign-in and
    /// sign-out (POST). Same envelope as <see cref="DiagnosticsApi"/>:
    /// <c>{"status":"success","data":…}</c> or <c>{"status":"error","data":…}</c>.
    /// The password is passed on to the host and never logged or sent back.
    /// </summary>
    public class AuthApi
    {
        private readonly IAuthHost _host;

        public AuthApi(CwsController controller, IAuthHost host, string routePrefix)
        {
            _host = host;
            SafeRegister(controller, routePrefix + "auth/status", HandleStatus);
            SafeRegister(controller, routePrefix + "auth/signin", HandleSignIn);
            SafeRegister(controller, routePrefix + "auth/signout", HandleSignOut);
        }

        /// <summary>
        /// Any exception from registration is logged and swallowed, so one failing route never
        /// stops the later ones from registering.
        /// </summary>
        private static void SafeRegister(CwsController controller, string url, Action<IHttpCwsRequest, IHttpCwsResponse> handler)
        {
            try
            {
                controller.RegisterHandler(url, handler);
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("[AJAX CWS] route '" + url + "' already registered: " + ex.Message);
            }
        }

        private void HandleStatus(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            if (!IsMethod(request, response, "GET")) return;
            Guard(response, () => RespondSuccess(response, new { signedIn = _host.IsAuthenticated, login = _host.AuthLogin }));
        }

        private void HandleSignIn(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            if (!IsMethod(request, response, "POST")) return;
            Guard(response, () =>
            {
                // An empty body reads as no fields, which the host turns down like any other
                // missing field.
                var body = JsonConvert.DeserializeObject<SignInBody>(ReadBody(request)) ?? new SignInBody();
                if (_host.SignIn(body.login, body.password, body.totp))
                {
                    RespondSuccess(response, new { signedIn = true, login = _host.AuthLogin });
                }
                else
                {
                    Respond(response, 401, "error", "Sign-in failed: check the email, password and 2FA code.");
                }
            });
        }

        private void HandleSignOut(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            if (!IsMethod(request, response, "POST")) return;
            Guard(response, () =>
            {
                _host.SignOut();
                RespondSuccess(response, new { signedIn = false });
            });
        }

        /// <summary>Answers 405 with the error envelope when the request uses another method.</summary>
        private static bool IsMethod(IHttpCwsRequest request, IHttpCwsResponse response, string method)
        {
            if (request.HttpMethod == method) return true;
            Respond(response, 405, "error", "Method " + request.HttpMethod + " not allowed, use " + method + ".");
            return false;
        }

        private static string ReadBody(IHttpCwsRequest request)
        {
            using (var body = new MemoryStream())
            {
                var buffer = new byte[1024];
                int len;
                while ((len = request.StreamRead(buffer, 0, buffer.Length)) > 0)
                {
                    body.Write(buffer, 0, len);
                }
                return request.ContentEncoding.GetString(body.ToArray());
            }
        }

        /// <summary>
        /// Turns any exception from the body into a 500 with an error envelope, so a handler
        /// failure still sends a JSON reply.
        /// </summary>
        private static void Guard(IHttpCwsResponse response, Action body)
        {
            try
            {
                body();
            }
            catch (Exception ex)
            {
                Respond(response, 500, "error", ex.GetBaseException().Message);
            }
        }

        private static void RespondSuccess(IHttpCwsResponse response, object data)
        {
            Respond(response, 200, "success", data);
        }

        private static void Respond(IHttpCwsResponse response, int statusCode, string status, object data)
        {
            response.SetStatusCode(statusCode);
            response.SetContentType("application/json");
            response.SetContent(JsonConvert.SerializeObject(new { status, data }));
        }

        /// <summary>The JSON body of a sign-in request.</summary>
        private class SignInBody
        {
            public string login { get; set; }
            public string password { get; set; }
            public string totp { get; set; }
        }
    }
}
