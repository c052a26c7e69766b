using System;
using System.Linq;
using AjaxSecurity.Diagnostics;
using AjaxSecurity.InstallReport;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Diagnostics
{
    public class TroubleshooterTests
    {
        [Fact]
        public void FreshDriverChecksInOrderAndSkipsWhatNeedsSignIn()
        {
            // Only the SIA listener is up: no licence, no cloud sign-in and no hub id, so every
            // check that depends on sign-in has nothing to go on.
            var report = AjaxTroubleshooter.Run(new DiagnosticsSnapshot { ListenerRunning = true, ListenPort = "53002" });

            // The seven checks always come in this order, and these tests address them by index (3
            // is the SIA listener, 2 the hub, 5 the areas), so reordering them breaks every test
            // here.
            Assert.Equal(new[] { "Licence", "Ajax cloud sign-in", "Hub reachable", "SIA listener", "SIA config", "Areas and zones", "Alarm hub connection" },
                report.Checks.Select(c => c.Name));
            // Without sign-in, the hub and areas checks are skipped rather than failed. The SIA
            // config and alarm hub connection checks only warn.
            Assert.Equal(new[] { CheckStatus.Fail, CheckStatus.Fail, CheckStatus.Skip, CheckStatus.Pass, CheckStatus.Warn, CheckStatus.Skip, CheckStatus.Warn },
                report.Checks.Select(c => c.Status));
            Assert.Contains("53002", report.Checks[3].Detail);
        }

        [Fact]
        public void UnreachableHubFailsAndSkipsAreas()
        {
            // Signed in with a hub id, but nothing marks the hub as reachable. The hub check
            // fails, and the two checks after it that need the hub are skipped.
            var report = AjaxTroubleshooter.Run(new DiagnosticsSnapshot { CloudAuthenticated = true, HubId = "00A1B2C3" });

            Assert.Equal(CheckStatus.Fail, report.Checks[2].Status);
            Assert.Contains("00A1B2C3", report.Checks[2].Detail);
            Assert.Equal(CheckStatus.Skip, report.Checks[5].Status);
            Assert.Equal(CheckStatus.Skip, report.Checks[6].Status);
        }

        /// <summary>
        /// Every text taken from the report must come out HTML-encoded, attribute values included:
        /// the "&amp;" in the link's href must become "&amp;amp;".
        /// </summary>
        [Fact]
        public void RenderEncodesReportTextAndShowsStepsItemsAndErrors()
        {
            var report = new InstallationReport { ProductId = "PRODUCT", ProgramSystemInfo = new SystemInfo { Hardware = "CP4" } };
            report.AddStep("Licensing", "Licensing <script>alert(1)</script>", "Licensing State");
            report.UpdateStepAdd("Licensing", new ChecklistItem { Description = "Key <b>x</b>", Completed = false, Severity = Severity.Warning, Link = "https://host/a?b=1&c=2" });
            // A step name that was never added is ignored by both calls without throwing, so its
            // item ("lost") never reaches the page.
            report.UpdateStepAdd("NoSuchStep", new ChecklistItem { Description = "lost" });
            report.UpdateStepSuccesful("NoSuchStep");
            // Both the error message and the exception's own message are encoded.
            report.AddError(new ErrorStep { Title = "Setup", Message = "<script>bad()</script>", Exception = new InvalidOperationException("boom <x>"), Severity = Severity.Major });

            var html = InstallReport.Render(report);

            Assert.DoesNotContain("<script>", html);
            Assert.Contains("Licensing &lt;script&gt;alert(1)&lt;/script&gt;", html);
            Assert.Contains("Key &lt;b&gt;x&lt;/b&gt;", html);
            Assert.Contains("Warning", html);
            Assert.Contains("href=\"https://host/a?b=1&amp;c=2\"", html);
            Assert.Contains("&lt;script&gt;bad()&lt;/script&gt;", html);
            Assert.Contains("boom &lt;x&gt;", html);
            Assert.Contains("CP4", html);
            Assert.DoesNotContain("lost", html);
        }

        [Fact]
        public void ReportWithThrownExceptionSerialisesWithItsMessage()
        {
            var report = new InstallationReport { ProductId = "PRODUCT" };
            report.AddStep("SELLEVANTools", "Tools", "notes");
            report.UpdateStepSuccesful("SELLEVANTools");
            try
            {
                throw new InvalidOperationException("write failed");
            }
            catch (Exception e)
            {
                report.AddError(new ErrorStep { Title = "Write Error", Exception = e, Severity = Severity.Minor });
            }

            // The exception is written as its message string, not as an object. The string cast on
            // it below depends on that.
            var json = JObject.Parse(JsonConvert.SerializeObject(report));

            Assert.True((bool)json["Steps"][0]["Successful"]);
            // The error is appended to Steps after the one added step, so it sits at index 1.
            Assert.Equal("write failed", (string)json["Steps"][1]["Exception"]);
        }
    }
}
