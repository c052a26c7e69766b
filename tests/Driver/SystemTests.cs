/*
 * Continues the ordered DriverJobs tests once the driver is signed in. They check what the driver
 * built from the cloud, its diagnostics routes, the SIA listener, area commands, the emulated
 * keypad and the SIMPL module calls. Each test calls SignedIn first, so it still works after a
 * sign-out. Each reads the hub back from the fixture's state file to confirm that commands stopped
 * by the licence gate never reached the cloud. Tests that subscribe to driver events or capture
 * the console undo both in finally blocks, because the driver and the console are shared by every
 * later test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using AjaxSecurity;
using AjaxSecurity.Diagnostics;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.SecuritySystem;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.AjaxDriver.DriverHost;
using Comms = AjaxModuleComms.ModuleComms;

namespace Tests.AjaxDriver
{
    public partial class DriverJobs
    {
        /// <summary>
        /// Parsed afresh on each read, so it shows the fixture's state after the driver's commands.
        /// </summary>
        private JToken Hub => JObject.Parse(File.ReadAllText(_cloud.StateFile))["hubs"][0];

        [Fact]
        public void D3_AreasAndZonesMatchTheCloud_SiaDataWritten()
        {
            SignedIn();
            var hub = Hub;

            // Areas follow the cloud groups in order, with group ids 1 and 2.
            Assert.Equal(hub["groups"].Select(g => (string)g["groupName"]), Driver.GetAreas().Select(a => a.Name));
            Assert.Equal(new[] { 1, 2 }, Driver.GetAreas().Select(a => ((AjaxSystemArea)a).GroupId));
            // Each entry is index, trimmed name and area index, so the first two zones fall in
            // area 0 and the next two in area 1.
            Assert.Equal(new[] { "3 Front door 0", "4 Kitchen motion 0", "5 Bedroom window 1", "6 Landing motion 1" },
                Driver.GetAllZones().Select(z => z.Index + " " + z.Name.Trim() + " " + z.AreaIndex));
            // Zone 5 comes from the cloud as faulted, while zone 3 is only connected.
            Assert.Equal(new[] { SecuritySystemZoneState.Faulted }, Driver.GetAllZones().Single(z => z.Index == 5).GetActiveStates());
            Assert.Equal(new[] { SecuritySystemZoneState.Connected }, Driver.GetAllZones().Single(z => z.Index == 3).GetActiveStates());
            var saved = JObject.Parse(File.ReadAllText(Path.Combine(ConfigFolder, "SiaData.json")))["Devices"];
            // SiaData.json lists every cloud device in the same order, and the socket gets SIA id
            // 0.
            Assert.Equal(hub["devices"].Select(d => (string)d["id"]), saved.Select(d => (string)d["DeviceId"]));
            Assert.Equal(0, (int)saved.Single(d => (string)d["DeviceType"] == "Socket")["DeviceSiaId"]);
        }

        [Fact]
        public void D4_DiagnosticsRoutes_AndTheTroubleshootersFirstChecks()
        {
            SignedIn();

            Assert.Equal("2.7.0.0", (string)Data("version")["version"]);
            Assert.Contains(Data("installation-report")["Steps"], s => (string)s["Title"] == "Connecting to Cloud Server" && (bool)s["Successful"]);
            Assert.True((bool)Data("connection-report")["ListenerRunning"]);
            var checks = Data("troubleshoot")["Checks"];
            // Only the first four checks are compared; the third one names the configured hub in
            // its detail.
            Assert.Equal(new[] { CheckStatus.Fail, CheckStatus.Pass, CheckStatus.Pass, CheckStatus.Pass },
                checks.Take(4).Select(c => c["Status"].ToObject<CheckStatus>()));
            Assert.Contains(CloudFixture.HubId, (string)checks[2]["Detail"]);
        }

        [Fact]
        public void D5_SiaFrames_AckNak_ConnectionReported_StateUnchangedBehindTheGate()
        {
            SignedIn();
            var zone = Driver.GetAllZones().Single(z => z.Index == 3);
            string console = Console(() =>
            {
                using (var client = new TcpClient("127.0.0.1", SiaPort))
                {
                    var stream = client.GetStream();
                    // A five-second read timeout makes a missing reply fail the test instead of
                    // blocking it.
                    stream.ReadTimeout = 5000;
                    // Writes one frame as ASCII, one byte per character, and returns whatever a
                    // single Read brings back, up to 256 bytes.
                    Func<string, string> send = frame =>
                    {
                        stream.Write(Encoding.ASCII.GetBytes(frame), 0, frame.Length);
                        var buffer = new byte[256];
                        return Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                    };
                    // The CRCs (CC5B for the alarm, 24B1 for its ACK) worked out apart from the parser.
                    const string alarm = "003D\"SIA-DCS\"0007L0#000123[#000123|Nri1/BA03]_10:00:00,01-01-2025\r";

                    // The frame with the worked-out CRC gets this exact ACK; the same frame behind
                    // the CC5C prefix fails its check and gets a NAK.
                    Assert.Equal("\n24B10014\"ACK\"0007L0#000123[]\r", send("\nCC5B" + alarm));
                    Assert.Contains("\"NAK\"", send("\nCC5C" + alarm));
                    // The report shows the connection while the client is open; once the using
                    // block closes it, the next wait sees it dropped.
                    WaitFor(() => (bool)Data("connection-report")["Connected"]);
                }
                WaitFor(() => !(bool)Data("connection-report")["Connected"]);
            });

            Assert.Contains("Licence is not activated", console);
            // The second recent entry records the accepted connection.
            Assert.StartsWith("Connected from", (string)Data("connection-report")["Recent"][1]["Reason"]);
            // The alarm was acknowledged, but zone 3 and area 0 keep their earlier states because
            // the licence gate stopped it.
            Assert.Equal(new[] { SecuritySystemZoneState.Connected }, zone.GetActiveStates());
            Assert.Empty(Driver.GetArea(0).GetActiveStates());
        }

        [Fact]
        public void D6_AreaCommands_RightPinEndsAtTheLicenceGate_WrongPinFailsAtTheArea()
        {
            SignedIn();
            var results = new List<SecuritySystemOperationalResultCode>();
            // Collects the result code of every command result event the driver raises while this
            // handler is subscribed.
            EventHandler<SecuritySystemCommandResultEventArgs> seen = (s, e) => results.Add(e.CommandResult.Result);
            Driver.SecuritySystemCommandResult += seen;
            string console;
            SecuritySystemOperationalResult wrong;
            try
            {
                console = Console(() =>
                {
                    // Both commands carry the right PIN for area 0, so they pass the area and fail
                    // at the licence gate, which writes its message to the console.
                    Driver.SendAreaCommand(new List<int> { 0 }, 2, ArmingPin);
                    Driver.SendAreaCommand(new List<int> { 0 }, 1, ArmingPin);
                });
                Assert.NotEmpty(results);
                Assert.All(results, r => Assert.Equal(SecuritySystemOperationalResultCode.CommandFailed, r));
                results.Clear();
                // The wrong PIN fails in the area itself: the call returns CommandFailed and
                // raises no result event, which is why the list is cleared first.
                wrong = Driver.SendAreaCommand(new List<int> { 1 }, 2, "0000");
            }
            finally
            {
                Driver.SecuritySystemCommandResult -= seen;
            }

            Assert.Contains("not been activated", console);
            Assert.Equal(SecuritySystemOperationalResultCode.CommandFailed, wrong.Result);
            Assert.Empty(results);
            // Every cloud group is still disarmed, so no command reached the cloud.
            Assert.All(Hub["groups"], g => Assert.Equal("DISARMED", (string)g["state"]));
        }

        [Fact]
        public void D7_Keypad_NightModeButtons_AreaArmingReachesTheText()
        {
            SignedIn();
            var keypad = Driver.GetEmulatedKeypad();
            var texts = new List<string>();
            EventHandler<SecuritySystemKeypadTextChangedEventArgs> text = (s, e) => texts.Add(e.KeypadText);
            keypad.SecuritysystemKeypadTextChanged += text;

            // Function button 4 lights the first LED and button 5 turns it off; each press also
            // changes the keypad text.
            keypad.TriggerFunctionButton(4);
            Assert.Equal(SecuritySystemKeypadIndicatorStateType.On, keypad.Leds[0].State.State);
            keypad.TriggerFunctionButton(5);
            Assert.Equal(SecuritySystemKeypadIndicatorStateType.Off, keypad.Leds[0].State.State);
            var area = (AjaxSystemArea)Driver.GetArea(0);
            // This sets the area's state directly rather than sending a command, and the system
            // states then include Armed until the disarm below.
            area.UpdateArmingState(SecuritySystemCommandType.Arm);
            Assert.Contains(SecuritySystemState.Armed, Driver.GetCurrentSystemStates());
            area.UpdateArmingState(SecuritySystemCommandType.Disarm);
            keypad.SecuritysystemKeypadTextChanged -= text;

            // Four text changes in order, one for each of the four steps above.
            Assert.Equal(new[] { "Night Mode Enabled", "Night Mode Disabled", "Armed", "Armed" }, texts);
            Assert.Empty(Driver.GetCurrentSystemStates());
        }

        [Fact]
        public void D9_SimplProgram_PollsGetTheNames_BypassAndNightModeEndAtTheGate()
        {
            SignedIn();
            var names = new List<string>();
            var failed = 0;
            Comms.ZoneNameEventHandler zoneName = e => names.Add(e.ReportingId + " " + ((string)e.Name).Trim());
            Comms.AreaNameEventHandler areaName = e => names.Add("area " + e.ReportingId + " " + e.Name);
            EventHandler<SecuritySystemCommandResultEventArgs> result = (s, e) => failed += e.CommandResult.Result == SecuritySystemOperationalResultCode.CommandFailed ? 1 : 0;
            // This variable puts the driver on its SIMPL module path; it is cleared in finally so
            // later tests run as before.
            Environment.SetEnvironmentVariable("CRESTRON_RUNTIME", "SIMPL");
            Comms.zoneNameEvent += zoneName;
            Comms.areaNameEvent += areaName;
            Driver.SecuritySystemCommandResult += result;
            try
            {
                // Signing in again after the variable is set rebuilds the areas and zones while
                // the module path is on.
                SignIn();
                // Polls until names arrive, clearing the list on each try so it holds the zone
                // names of a single poll.
                WaitFor(() =>
                {
                    names.Clear();
                    Comms.Poll(0);
                    return names.Count > 0;
                });
                Comms.AreaPoll(0);
                // Bypassing zone 3 and enabling night mode both end at the licence gate, which
                // gives the two failed results counted below.
                Comms.Bypass(3);
                Comms.EnableNightMode();
            }
            finally
            {
                Environment.SetEnvironmentVariable("CRESTRON_RUNTIME", null);
                Comms.zoneNameEvent -= zoneName;
                Comms.areaNameEvent -= areaName;
                Driver.SecuritySystemCommandResult -= result;
            }

            Assert.Equal(new[] { "3 Front door", "4 Kitchen motion", "5 Bedroom window", "6 Landing motion" }, names.Take(4));
            // Area names follow the zone names, so skipping the zone count leaves just the two
            // areas.
            Assert.Equal(new[] { "area 1 Ground floor", "area 2 First floor" }, names.Skip(Driver.GetAllZones().Count()));
            Assert.Equal(2, failed);
            // The cloud shows the first device not bypassed and the hub disarmed, so neither
            // command got through.
            Assert.False((bool)Hub["devices"][0]["bypassed"]);
            Assert.Equal("DISARMED", (string)Hub["state"]);
        }
    }
}
