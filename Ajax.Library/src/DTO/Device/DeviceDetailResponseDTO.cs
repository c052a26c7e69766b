/*
 * Describes one device from the device endpoints and derives display values for power metering
 * from its raw current and voltage. PowerWatt is the base of the chain: PowerKiloWatt,
 * PowerPercent and ColorOfPower all read it. ColorOfPower then maps the rounded watts onto the
 * _colorRanges bands. CurrentAmperString formats the raw current on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ajax.Library.DTO.Device
{
    public class DeviceDetailResponseDTO
    {
        public string id { get; set; }
        public string deviceType { get; set; }
        public string deviceName { get; set; }
        public string roomId { get; set; }
        public string groupId { get; set; }
        public string color { get; set; }
        public bool online { get; set; }
        public int temperature { get; set; }
        public string signalLevel { get; set; }
        public string firmwareVersion { get; set; }
        public int issuesCount { get; set; }
        public int assignedExtender { get; set; }
        public int cmsDeviceIndex { get; set; }
        public bool nightModeArm { get; set; }
        public int imageId { get; set; }
        public bool verifiesAlarm { get; set; }
        public bool? confirmsAlarm { get; set; }
        public string state { get; set; }
        public string[] switchState { get; set; }
        public bool voltageProtectionEnabled { get; set; }
        public bool currentProtectionEnabled { get; set; }
        public int powerConsumedWattsPerHour { get; set; }
        public int currentMilliAmpers { get; set; }
        public int voltageVolts { get; set; }
        public decimal? PowerWatt
        {
            get
            {
                // Milliamps times volts divided by 1000 gives watts. For example, 2000 mA at 230 V
                // gives 460000 / 1000 = 460. The value always has a number despite the nullable
                // type.
                return (decimal)(currentMilliAmpers * voltageVolts) / 1000;
            }
        }

        public decimal PowerKiloWatt
        {
            get
            {
                // Zero power returns 0 at once. Otherwise watts are divided by 1000 and rounded to
                // two places, so 460 W becomes 0.46.
                if (!PowerWatt.HasValue || PowerWatt.Value == 0)
                    return 0;
                return decimal.Round(PowerWatt.Value / 1000, 2);
            }
        }

        public int? PowerPercent
        {
            get
            {
                if (!PowerWatt.HasValue || PowerWatt.Value == 0)
                    return 0;
                // Percent of a 4000 W scale. Convert.ToInt32 rounds halves to even, so 460 W gives
                // 11.5, which becomes 12.
                return Convert.ToInt32(PowerWatt.Value * 100 / 4000);
            }
        }

        /// <summary>
        /// Inclusive watt bands from 0 to 4000, checked in insertion order. Values below 0 or above
        /// 4000 fall into no band.
        /// </summary>
        private Dictionary<string, int[]> _colorRanges = new Dictionary<string, int[]>
        {
            {"#blue", new int[]{0, 0}},
            {"#green", new int[]{1, 549}},
            {"#yellow", new int[]{550, 1249}},
            {"#orange", new int[]{1250, 1999}},
            {"#pink", new int[]{2000, 2839}},
            {"#red", new int[]{2840, 3679}},
            {"#purple", new int[]{3680, 4000}}
        };

        public string CurrentAmperString
        {
            get
            {
                var amper = $"{currentMilliAmpers} mA";
                // Below 1000 the raw milliamps are shown. From 1000 up the value is converted to
                // amperes and rounded to two places, so 2340 becomes "2.34 A".
                if (currentMilliAmpers >= 1000)
                {
                    var newAmper = (decimal)currentMilliAmpers / 1000;
                    amper = $"{decimal.Round(newAmper, 2)} A";

                }
                return amper;
            }
        }

        public string ColorOfPower
        {
            get
            {
                // Watts are rounded to a whole number before the lookup, so 460 W selects
                // "#green". When no band matches, FirstOrDefault yields a pair with a null Key,
                // and the property returns an empty string.
                int power = Convert.ToInt32(PowerWatt);
                var intervalColor = _colorRanges.FirstOrDefault(
                    x => power >= x.Value[0] && power <= x.Value[1]
                );
                if (string.IsNullOrEmpty(intervalColor.Key))
                    return string.Empty;
                return intervalColor.Key;
            }
        }

        public string contactNormalState { get; set; }
        public string lockupRelayMode { get; set; }
        public int lockupRelayTimeSeconds { get; set; }
        public bool indicationEnabled { get; set; }
        public string indicationBrightness { get; set; }
        public bool isActive { get; set; }
    }
}
