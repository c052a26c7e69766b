using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using AjaxSecurity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Tests.AjaxDriver
{
    /// <summary>
    /// The driver's tests share one driver and run in name order: its CWS routes, config component
    /// and SIA port are process-wide, and the restart, which replaces the driver, comes last.
    /// </summary>
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }

    /// <summary>One driver per run, started as the host starts it, and the helpers its tests share.</summary>
    public static class DriverHost
    {
        public const string ArmingPin = "4321";
        public static readonly int SiaPort = CloudFixture.FreePort();
        public static readonly HttpClient Http = new HttpClient();
        private static AjaxSecuritySystem _driver;

        public static AjaxSecuritySystem Driver => _driver ?? (_driver = Start());

        /// <summary>Create, Initialize, the install screen's attributes, Connect; then waits for the first build.</summary>
        private static AjaxSecuritySystem Start()
        {
            var driver = new AjaxSecuritySystem();
            driver.Initialize();
            driver.SetUserAttribute(AjaxAttributes.HubId.ToString(), CloudFixture.HubId);
            driver.SetUserAttribute(AjaxAttributes.ArmingPin.ToString(), ArmingPin);
            driver.SetUserAttribute(AjaxAttributes.DevicePin.ToString(), "1111");
            driver.SetUserAttribute(AjaxAttributes.SiaListenPort.ToString(), SiaPort.ToString());
            driver.SetUserAttribute(AjaxAttributes.LicenceKey.ToString(), "TEST-LICENCE-KEY");
            driver.Connect();
            WaitFor(() => driver.IReport.InstallationDate != default(DateTime));
            return driver;
        }

        /// <summary>Disposes the driver and starts a new one on the same root folder.</summary>
        public static AjaxSecuritySystem Restart()
        {
            Driver.Dispose();
            return _driver = Start();
        }

        public static string Cws => "http://127.0.0.1:" + Environment.GetEnvironmentVariable("CWS_PORT") + "/cws/" + Driver._instanceId + "/";
        public static string Api => Cws + "SELLEVAN.AjaxSecurity/3/";
        public static string ProductFolder => Path.Combine(CrestronFileHelperClass.BaseSellevanPath, Driver.ProductId);
        public static string ConfigFolder => string.Format(CrestronFileHelperClass.BaseSellevanConfigPath, Driver.ProductId);
        public static string AuthFile => Path.Combine(ProductFolder, "ajax-auth.json");

        public static void WaitFor(Func<bool> done, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end) throw new TimeoutException("Condition not met within " + seconds + " s");
                Thread.Sleep(50);
            }
        }

        public static JToken Data(string route) => JObject.Parse(Http.GetStringAsync(Api + route).Result)["data"];

        public static HttpResponseMessage Post(string route, object body = null)
        {
            return Http.PostAsync(Api + route, new StringContent(JsonConvert.SerializeObject(body ?? new { }), Encoding.UTF8, "application/json")).Result;
        }

        /// <summary>Runs what rebuilds the areas and zones and waits until the rebuild has written its report.</summary>
        public static void Rebuild(Action trigger)
        {
            var before = Driver.IReport.InstallationDate;
            trigger();
            WaitFor(() => Driver.IReport.InstallationDate > before);
        }

        public static void SignIn()
        {
            Rebuild(() => Post("auth/signin", new { login = CloudFixture.Login, password = CloudFixture.Password }).EnsureSuccessStatusCode());
        }

        public static void SignedIn()
        {
            if (!(bool)Data("auth/status")["signedIn"]) SignIn();
        }

        /// <summary>What the console (standard output and error) shows while the action runs.</summary>
        public static string Console(Action action)
        {
            var text = new StringWriter();
            var writer = TextWriter.Synchronized(text);
            TextWriter output = System.Console.Out, error = System.Console.Error;
            System.Console.SetOut(writer);
            System.Console.SetError(writer);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(output);
                System.Console.SetError(error);
            }
            return text.ToString();
        }
    }
}
