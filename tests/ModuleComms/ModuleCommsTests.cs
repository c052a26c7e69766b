using System;
using System.Collections.Generic;
using AjaxModuleComms;
using Xunit;
using Comms = AjaxModuleComms.ModuleComms;

namespace Tests.ModuleComms
{
    /// <summary>
    /// D9 base: the static events between the driver and a SIMPL Windows program. The events are
    /// static, so each test detaches what it attached, and runs in the driver's collection so no
    /// driver raises them meanwhile.
    /// </summary>
    [Collection("Cloud")]
    public class ModuleCommsTests
    {
        [Fact]
        public void SimplCommandsRaiseTheirEventsWithTheId()
        {
            var seen = new List<string>();
            Comms.ZonePollEventHandler poll = e => seen.Add("poll " + e.ReportingId);
            Comms.AreaPollEventHandler areaPoll = e => seen.Add("areapoll " + e.ReportingId);
            Comms.ZoneBypassEventHandler bypass = e => seen.Add("bypass " + e.ReportingId);
            Comms.ZoneUnBypassEventHandler unBypass = e => seen.Add("unbypass " + e.ReportingId);
            Comms.SystemNightModeHandler night = e => seen.Add("night " + e.State);
            Comms.zonePollEvent += poll;
            Comms.areaPollEvent += areaPoll;
            Comms.zoneBypassEvent += bypass;
            Comms.zoneUnBypassEvent += unBypass;
            Comms.systemNightMode += night;
            try
            {
                Comms.Poll(7);
                Comms.AreaPoll(2);
                Comms.Bypass(12);
                Comms.UnBypass(65535);
                Comms.EnableNightMode();
                Comms.DisableNightMode();
            }
            finally
            {
                Comms.zonePollEvent -= poll;
                Comms.areaPollEvent -= areaPoll;
                Comms.zoneBypassEvent -= bypass;
                Comms.zoneUnBypassEvent -= unBypass;
                Comms.systemNightMode -= night;
            }

            Assert.Equal(new[] { "poll 7", "areapoll 2", "bypass 12", "unbypass 65535", "night True", "night False" }, seen);
        }

        [Fact]
        public void DriverUpdatesReachTheirListeners()
        {
            var seen = new List<string>();
            Comms.ZoneNameEventHandler zoneName = e => seen.Add("zone " + e.ReportingId + " " + e.Name);
            Comms.AreaNameEventHandler areaName = e => seen.Add("area " + e.ReportingId + " " + e.Name);
            Comms.NightStateEventHandler nightState = e => seen.Add("nightstate " + e.State);
            Comms.zoneNameEvent += zoneName;
            Comms.areaNameEvent += areaName;
            Comms.nightStateEvent += nightState;
            try
            {
                Comms.UpdateName(3, "Hall door");
                Comms.UpdateAreaName(1040, "Ground floor");
                Comms.UpdateNightState(true);
                Comms.UpdateNightState(false);
            }
            finally
            {
                Comms.zoneNameEvent -= zoneName;
                Comms.areaNameEvent -= areaName;
                Comms.nightStateEvent -= nightState;
            }

            Assert.Equal(new[] { "zone 3 Hall door", "area 1040 Ground floor", "nightstate 1", "nightstate 0" }, seen);
        }

        [Fact]
        public void IdAbove65535ThrowsBeforeAnyListenerRuns()
        {
            var calls = 0;
            Comms.ZoneNameEventHandler zoneName = e => calls++;
            Comms.zoneNameEvent += zoneName;
            try
            {
                Assert.Throws<OverflowException>(() => Comms.UpdateName(65536, "Too far"));
            }
            finally
            {
                Comms.zoneNameEvent -= zoneName;
            }

            Assert.Equal(0, calls);
        }
    }
}
