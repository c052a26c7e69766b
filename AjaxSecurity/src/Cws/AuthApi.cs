using System.IO;
using Sellevan.Cws.Interfaces;
using Sellevan.Crestron.Cws;
using Newtonsoft.Json;

namespace AjaxSecurity.Cws
{
    /// <summary>
    /// Registers the Ajax cloud sign-in endpoints of the module's CWS: status (GET), sign-in and
    /// sign-out (POST). Same envelope as <see cref="DiagnosticsApi"/>:
    /// <c>{"status":"success","data":…}</c> or <c>{"status":"error","data":…}</c>.
    /// The password is passed on to the host and never logged or sent back. Registration, the
    /// guard and the envelope are <see cref="DiagnosticsApi"/>'s own.
    /// </summary>
    public class AuthApi
    {
        private readonly IAuthHost _host;

        public AuthApi(CwsController controller, IAuthHost host, string routePrefix)
        {
            _host = host;
            DiagnosticsApi.SafeRegister(controller, routePrefix + "auth/status", HandleStatus);
            DiagnosticsApi.SafeRegister(controller, routePrefix + "auth/signin", HandleSignIn);
            DiagnosticsApi.SafeRegister(controller, routePrefix + "auth/signout", HandleSignOut);
        }

        private void HandleStatus(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            if (!IsMethod(request, response, "GET")) return;
            DiagnosticsApi.Guard(response, () => DiagnosticsApi.RespondSuccess(response, new { signedIn = _host.IsAuthenticated, login = _host.AuthLogin }));
        }

        private void HandleSignIn(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            if (!IsMethod(request, response, "POST")) return;
            DiagnosticsApi.Guard(response, () =>
            {
                // An empty body reads as no fields, which the host turns down like any other
                // missing field.
                var body = JsonConvert.DeserializeObject<SignInBody>(ReadBody(request)) ?? new SignInBody();
                if (_host.SignIn(body.login, body.password, body.totp))
                {
                    DiagnosticsApi.RespondSuccess(response, new { signedIn = true, login = _host.AuthLogin });
                }
                else
                {
                    DiagnosticsApi.Respond(response, 401, "error", "Sign-in failed: check the email, password and 2FA code.");
                }
            });
        }

        private void HandleSignOut(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            if (!IsMethod(request, response, "POST")) return;
            DiagnosticsApi.Guard(response, () =>
            {
                _host.SignOut();
                DiagnosticsApi.RespondSuccess(response, new { signedIn = false });
            });
        }

        /// <summary>Answers 405 with the error envelope when the request uses another method.</summary>
        private static bool IsMethod(IHttpCwsRequest request, IHttpCwsResponse response, string method)
        {
            if (request.HttpMethod == method) return true;
            DiagnosticsApi.Respond(response, 405, "error", "Method " + request.HttpMethod + " not allowed, use " + method + ".");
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

        /// <summary>The JSON body of a sign-in request.</summary>
        private class SignInBody
        {
            public string login { get; set; }
            public string password { get; set; }
            public string totp { get; set; }
        }
    }
}
