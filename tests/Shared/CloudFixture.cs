using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Ajax.Library;
using Ajax.Library.DTO.Auth;
using AjaxCloud;
using Ajax.Utility;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One cloud stand-in for the whole run, on a free port with a copy of the sample state.
    /// AJAX_API_URL points at it before any test of the "Cloud" collection runs, and CRESTRON_ROOT
    /// and CWS_PORT are set for the driver's tests.
    /// </summary>
    public class CloudFixture : IDisposable
    {
        public const string Login = "demo@example.com";
        public const string Password = "demo-password";
        public const string UserId = "5B7E1C2A9D3F4E60";
        public const string HubId = "0001A2B3";
        public const string CompanyId = "7001";
        public const string ApiKey = "test-api-key";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ajax-cloud-" + Guid.NewGuid().ToString("N"));

        public CloudFixture()
        {
            Directory.CreateDirectory(_folder);
            StateFile = Path.Combine(_folder, "state.json");
            Server = new AjaxCloudServer(FreePort(), StateFile).Start();
            Environment.SetEnvironmentVariable("AJAX_API_URL", Server.BaseUrl);
            // Read once per process by the driver's file paths and the CWS stand-in.
            Root = Path.Combine(_folder, "root");
            Environment.SetEnvironmentVariable("CRESTRON_ROOT", Root);
            Environment.SetEnvironmentVariable("CWS_PORT", FreePort().ToString());
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private AjaxCloudServer Server { get; }
        public string StateFile { get; }
        /// <summary>The Crestron stand-in's application root (CRESTRON_ROOT).</summary>
        public string Root { get; }

        /// <summary>Puts the sample state back, undoing what earlier commands changed.</summary>
        public void ResetState()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "sample-state.json"), StateFile, true);
        }

        /// <summary>A Hardware signed in as the sample user.</summary>
        public async Task<Hardware> SignInAsync()
        {
            var api = new Hardware(Server.BaseUrl, ApiKey);
            await api.Login(new TokenRequestDTO { login = Login, passwordHash = Password, userRole = AjaxUserTypes.User.ToString() });
            return api;
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(_folder, true);
        }
    }

    [CollectionDefinition("Cloud")]
    public class CloudCollection : ICollectionFixture<CloudFixture>
    {
    }
}
