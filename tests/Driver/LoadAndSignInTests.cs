/*
 * Drives the one shared driver through its first jobs against the cloud fixture: connecting,
 * sign-in from the console and from the web, and a restart. The tests run in ordinal name order,
 * so D1 and the two D2 tests come before the D3 to D9 tests of the same partial class. The restart
 * test sorts after every D-prefixed name, so it runs last. Each test reads or changes the same
 * driver and its session file, so later tests depend on the sign-in state that earlier ones leave
 * behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AjaxSecurity;
using AjaxSecurity.InstallReport;
using Crestron.SimplSharp;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.AjaxDriver.DriverHost;

namespace Tests.AjaxDriver
{
    /// <summary>
    /// The driver's jobs through AjaxSecuritySystem as the host joins it, against the cloud and CWS
    /// stand-ins. One driver serves them all (see <see cref="DriverHost"/>), in name order.
    /// </summary>
    [Collection("Cloud")]
    [TestCaseOrderer("Tests.AjaxDriver.ByName", "Tests")]
    public partial class DriverJobs
    {
        private readonly CloudFixture _cloud;

        /// <summary>
        /// The collection fixture is shared by every test in the Cloud collection; its Root holds
        /// the settings folder the driver writes into.
        /// </summary>
        public DriverJobs(CloudFixture cloud)
        {
            _cloud = cloud;
        }

        [Fact]
        public void D1_Connect_SavesInstanceId_StartsSiaListener_WritesReport_LicenceRefused()
        {
            // Reading Driver starts the driver on first use, so the instance id and the listener
            // exist from here on.
            var driver = Driver;

            var settings = JObject.Parse(File.ReadAllText(Path.Combine(_cloud.Root, "settings", "AjaxSecuritySystem.json")));
            Assert.StartsWith("SELLEVAN_IID_", driver._instanceId);
            Assert.Equal(driver._instanceId, (string)settings["LCDINSTANCEID"]);
            using (var client = new TcpClient())
            {
                // A successful connect is the only check that the SIA listener accepts TCP on the
                // port given to the driver.
                client.Connect(IPAddress.Loopback, SiaPort);
            }
            string logs = string.Format(CrestronFileHelperClass.BaseLogPathTemplate, driver.ProductId), report = null;
            // Waits until the product's log folder holds its installation report and the report
            // has reached its licensing step; SingleOrDefault keeps report null until that one
            // file exists.
            WaitFor(() => Directory.Exists(logs) && (report = Directory.GetFiles(logs, "InstallationReport_*.html").SingleOrDefault()) != null && File.ReadAllText(report).Contains("Licensing"));
            var licence = (ChecklistStep)driver.IReport.Steps.First(s => s.Title == "Licensing");
            Assert.False(licence.Successful);
            Assert.Contains(licence.Items, i => i.Description.Contains("Refused"));
            var tools = (ChecklistStep)driver.IReport.Steps.First(s => s.Title == "SELLEVAN Tools");
            // The tools link is built from the instance id and component instance 2, so it changes
            // whenever a new instance id is saved.
            Assert.Contains(tools.Items, i => i.Link == "https://127.0.0.1/VirtualControl/config/settings/sellevan/assets/SELLEVAN.ConfigUploader/index.html?apiHost=127.0.0.1&apiPath=cws/" + driver._instanceId + "&componentInstanceID=2");
            // The component page is served from the CWS host root, so the path is cut at "/cws/"
            // before the page path is appended.
            WaitFor(() => Http.GetAsync(Cws.Substring(0, Cws.IndexOf("/cws/")) + "/Components/SELLEVAN.AjaxSecurity/index.html").Result.IsSuccessStatusCode);
        }

        [Fact]
        public void D2_ConsoleLine_SignsInAndListsTheHubs()
        {
            string signIn = null;
            // Console sign-in rebuilds the areas and zones, so it runs inside Rebuild, which waits
            // for that rebuild's report before the hubs are listed.
            Rebuild(() => signIn = Console(() => CrestronConsole.RunCommand("LCDAJAX " + CloudFixture.Login + " " + CloudFixture.Password)));
            // With no arguments the same command lists the hubs of the signed-in account.
            string hubs = Console(() => CrestronConsole.RunCommand("LCDAJAX"));

            Assert.Contains("Ajax sign-in successful", signIn);
            Assert.Contains("Hub : " + CloudFixture.HubId + " Hub Name : Home hub", hubs);
        }

        [Fact]
        public void D2_WebSignIn_WrongPassword401NoFile_ThenSignedInWithRefreshTokenOnly()
        {
            // Signing out first removes the session file left by the console sign-in, so the file
            // check below shows that the failed sign-in wrote nothing.
            Post("auth/signout").EnsureSuccessStatusCode();
            Assert.Equal(HttpStatusCode.Unauthorized, Post("auth/signin", new { login = CloudFixture.Login, password = "wrong" }).StatusCode);
            Assert.False(File.Exists(AuthFile));

            SignIn();

            // The saved session holds the user id and a refresh token, and the assertions below
            // check that the password appears nowhere in it.
            var saved = JObject.Parse(File.ReadAllText(AuthFile));
            Assert.Equal(CloudFixture.UserId, (string)saved["UserId"]);
            Assert.False(string.IsNullOrEmpty((string)saved["RefreshToken"]));
            Assert.DoesNotContain(CloudFixture.Password, saved.ToString());
            Assert.Equal(CloudFixture.Login, (string)Data("auth/status")["login"]);
        }

        [Fact]
        public void Restart_NewDriverFindsInstanceId_RestoresSession_SignOutClearsIt()
        {
            SignedIn();
            string instanceId = Driver._instanceId;

            // Restart disposes the driver and starts a new one on the same folder, which must find
            // the saved instance id and restore the session from the auth file.
            var driver = Restart();

            Assert.Equal(instanceId, driver._instanceId);
            Assert.True((bool)Data("auth/status")["signedIn"]);
            // Two areas show that the restored session rebuilt them without a new sign-in.
            Assert.Equal(2, driver.GetAreas().Count());
            // Signing out here leaves the driver signed out at the end of the run.
            Post("auth/signout").EnsureSuccessStatusCode();
            Assert.False(File.Exists(AuthFile));
            Assert.False((bool)Data("auth/status")["signedIn"]);
        }
    }
}
