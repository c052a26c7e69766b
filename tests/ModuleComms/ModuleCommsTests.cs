using System;
using System.Collections.Generic;
using Xunit;
using Comms = AjaxModuleComms.ModuleComms;

namespace Tests.ModuleComms
{
    /// <summary>
    /// The rules ModuleComms itself holds (D9 runs through the driver). The events are
    /// static, so the test detaches what it attached, and runs in the driver's collection so no
    /// driver raises them meanwhile.
    /// </summary>
    [Collection("Cloud")]
    public class ModuleCommsTests
    {
        [Fact]
        public void IdAbove65535ThrowsBeforeAnyListenerRuns_NightStateIsOneOrZero()
        {
            var seen = new List<string>();
            Comms.ZoneNameEventHandler zoneName = e => seen.Add("zone " + e.ReportingId);
            Comms.NightStateEventHandler nightState = e => seen.Add("nightstate " + e.State);
            Comms.zoneNameEvent += zoneName;
            Comms.nightStateEvent += nightState;
            try
            {
                Assert.Throws<OverflowException>(() => Comms.UpdateName(65536, "Too far"));
                Comms.UpdateNightState(true);
                Comms.UpdateNightState(false);
            }
            finally
            {
                Comms.zoneNameEvent -= zoneName;
                Comms.nightStateEvent -= nightState;
            }

            Assert.Equal(new[] { "nightstate 1", "nightstate 0" }, seen);
        }
    }
}
