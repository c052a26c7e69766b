/*
 * Turns a DiagnosticsSnapshot into a TroubleshootReport without reading anything else, so equal
 * snapshots give equal reports. Every branch adds exactly one check, so a report always holds
 * seven checks in this order: licence, cloud sign-in, hub, SIA listener, SIA config, areas and
 * zones, and alarm hub connection. Sign-in gates the hub and area checks, and the listener gates
 * the alarm hub check. The licence result gates nothing.
 */
namespace AjaxSecurity.Diagnostics
{
    /// <summary>
    /// One-click troubleshooter: one check a topic of the snapshot, in the order a fault is
    /// looked for. A check whose prerequisite failed is Skip.
    /// </summary>
    public static class AjaxTroubleshooter
    {
        /// <summary>
        /// The snapshot is only read here. A null snapshot throws at the first property access.
        /// </summary>
        public static TroubleshootReport Run(DiagnosticsSnapshot s)
        {
            var report = new TroubleshootReport();

            if (s.Licensed)
            {
                report.Checks.Add(Check("Licence", CheckStatus.Pass, "Licence is active."));
            }
            else if (string.IsNullOrEmpty(s.LicenceKey))
            {
                // When Licensed is false, a null or empty key is told apart from a key that is set
                // but not active, which gets the text below.
                report.Checks.Add(Check("Licence", CheckStatus.Fail, "No licence key is set. Enter your Licence Key in the driver settings."));
            }
            else
            {
                report.Checks.Add(Check("Licence", CheckStatus.Fail, "The licence key is not active. Check the key in the driver settings and that the processor can reach the licence server."));
            }

            // Sign-in is checked on its own. A failure here also turns the hub check and the areas
            // check into Skip.
            report.Checks.Add(s.CloudAuthenticated
                ? Check("Ajax cloud sign-in", CheckStatus.Pass, "Signed in to the Ajax cloud.")
                : Check("Ajax cloud sign-in", CheckStatus.Fail, "Not signed in to the Ajax cloud. Open 'Sign in to Ajax' and sign in with your email, password and 2FA code."));

            if (!s.CloudAuthenticated)
            {
                report.Checks.Add(Check("Hub reachable", CheckStatus.Skip, "Needs an Ajax cloud sign-in first."));
            }
            else
            {
                report.Checks.Add(s.HubReachable
                    ? Check("Hub reachable", CheckStatus.Pass, "Hub " + s.HubId + " is reachable through the Ajax cloud.")
                    : Check("Hub reachable", CheckStatus.Fail, "Hub " + s.HubId + " is not reachable. Check the Ajax Hub ID setting and that this account has access to the hub."));
            }

            report.Checks.Add(s.ListenerRunning
                ? Check("SIA listener", CheckStatus.Pass, "SIA receiver is listening on port " + s.ListenPort + ".")
                : Check("SIA listener", CheckStatus.Fail, "SIA receiver is not listening on port " + s.ListenPort + ". Check that no other program uses the port, then reconnect the driver."));

            // A missing SiaData.json is only Warn, because the text expects it to be written
            // later. It gates no other check.
            report.Checks.Add(s.ConfigPresent
                ? Check("SIA config", CheckStatus.Pass, "SIA device config (SiaData.json) is loaded.")
                : Check("SIA config", CheckStatus.Warn, "No SIA device config loaded. It is written once the areas and zones are built from the Ajax cloud."));

            // Both sign-in and a reachable hub are needed. If sign-in failed, the hub check above
            // is already Skip rather than Fail.
            if (!s.CloudAuthenticated || !s.HubReachable)
            {
                report.Checks.Add(Check("Areas and zones", CheckStatus.Skip, "Needs a reachable hub first."));
            }
            else
            {
                // Both counts must be above zero. For example, 2 areas and 0 zones is a Fail, and
                // its text still reports both counts.
                report.Checks.Add(s.AreaCount > 0 && s.ZoneCount > 0
                    ? Check("Areas and zones", CheckStatus.Pass, "Found " + s.AreaCount + " areas and " + s.ZoneCount + " zones.")
                    : Check("Areas and zones", CheckStatus.Fail, "Found " + s.AreaCount + " areas and " + s.ZoneCount + " zones. Enable group mode on the hub and give each device a SIA id ({n} in its name or in SiaData.json)."));
            }

            if (!s.ListenerRunning)
            {
                report.Checks.Add(Check("Alarm hub connection", CheckStatus.Skip, "Needs the SIA listener running first."));
            }
            else if (s.CmsConnected)
            {
                // CmsSince and CmsLastReason are inserted as given, so the text reads "... since
                // <time> (<reason>).".
                report.Checks.Add(Check("Alarm hub connection", CheckStatus.Pass, "Alarm hub is connected to the SIA receiver since " + s.CmsSince + " (" + s.CmsLastReason + ")."));
            }
            else
            {
                // A running listener with no hub connected is Warn, not Fail. An empty
                // CmsLastReason is read as the hub never having connected.
                report.Checks.Add(Check("Alarm hub connection", CheckStatus.Warn,
                    (string.IsNullOrEmpty(s.CmsLastReason) ? "Alarm hub has not connected yet." : "Alarm hub is not connected: " + s.CmsLastReason + " at " + s.CmsSince + ".")
                    + " Set the hub's monitoring station (SIA) address to this processor and port " + s.ListenPort + "."));
            }

            return report;
        }

        private static TroubleshootCheck Check(string name, CheckStatus status, string detail)
        {
            return new TroubleshootCheck { Name = name, Status = status, Detail = detail };
        }
    }
}
