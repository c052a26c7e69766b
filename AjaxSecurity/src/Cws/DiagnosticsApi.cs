/*
 * Exposes four read-only JSON endpoints on the module's CWS controller, and each endpoint takes
 * its data from an IDiagnosticsHost. The constructor registers the routes straight away. Each
 * handler runs its host call inside Guard. A normal result goes out as a 200 success envelope, and
 * a thrown exception goes out as a 500 error envelope.
 */
using System;
using Crestron.SimplSharp;
using Sellevan.Cws.Interfaces;
using Sellevan.Crestron.Cws;
using Newtonsoft.Json;

namespace AjaxSecurity.Cws
{
    /// <summary>
    /// Registers the diagnostics endpoints of the module's CWS:
    /// driver version, installation report, connection report and one-click troubleshooter.
    /// All bodies are JSON; the response is <c>{"status":"success","data":…}</c> or
    /// <c>{"status":"error","data":…}</c>.
    /// </summary>
    public class DiagnosticsApi
    {
        private readonly IDiagnosticsHost _host;

        public DiagnosticsApi(CwsController controller, IDiagnosticsHost host, string routePrefix)
        {
            _host = host;
            // Each route is the prefix joined directly to the endpoint name, with no separator
            // added, so a prefix of "/ajax/" yields "/ajax/version".
            SafeRegister(controller, routePrefix + "version", HandleVersion);
            SafeRegister(controller, routePrefix + "installation-report", HandleInstallationReport);
            SafeRegister(controller, routePrefix + "connection-report", HandleConnectionReport);
            SafeRegister(controller, routePrefix + "troubleshoot", HandleTroubleshoot);
        }

        /// <summary>
        /// Any exception from registration is logged to the console as an already-registered route
        /// and then swallowed, so the constructor still goes on to register the remaining routes.
        /// </summary>
        internal static void SafeRegister(CwsController controller, string url, Action<IHttpCwsRequest, IHttpCwsResponse> handler)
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

        private void HandleVersion(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            // The version string is wrapped in an object, so the data field comes out as
            // {"version": …} rather than a bare string.
            Guard(response, () => RespondSuccess(response, new { version = _host.DriverVersion }));
        }

        private void HandleInstallationReport(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            Guard(response, () => RespondSuccess(response, _host.GetInstallationReport()));
        }

        private void HandleConnectionReport(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            Guard(response, () => RespondSuccess(response, _host.GetConnectionStatus()));
        }

        private void HandleTroubleshoot(IHttpCwsRequest request, IHttpCwsResponse response)
        {
            Guard(response, () => RespondSuccess(response, _host.RunTroubleshooter()));
        }

        /// <summary>
        /// The host calls run inside this wrapper, so a failure becomes a 500 response whose data
        /// is the innermost exception's message, since GetBaseException unwraps nested inner
        /// exceptions.
        /// </summary>
        internal static void Guard(IHttpCwsResponse response, Action body)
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

        internal static void RespondSuccess(IHttpCwsResponse response, object data)
        {
            Respond(response, 200, "success", data);
        }

        /// <summary>
        /// The anonymous object's property names, status and data, become the JSON keys of every
        /// response body.
        /// </summary>
        internal static void Respond(IHttpCwsResponse response, int statusCode, string status, object data)
        {
            response.SetStatusCode(statusCode);
            response.SetContentType("application/json");
            response.SetContent(JsonConvert.SerializeObject(new { status, data }));
        }
    }
}
