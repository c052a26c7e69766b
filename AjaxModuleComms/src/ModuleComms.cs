/*
 * Relays alarm-system updates and commands through one static hub: each public method wraps its
 * arguments in an event-args object and raises the matching static event, so the handlers run
 * synchronously on the caller's thread. Because the events are static, a subscriber stays attached
 * until it unsubscribes, and every subscriber sees every call. A call with no subscribers does
 * nothing, and an exception thrown by a handler propagates back to the method's caller.
 */
using System;
using Crestron.SimplSharp; // For Base Class

namespace AjaxModuleComms
{
    #region Event Argument Classes

    public class NightModeStateEventArgs : EventArgs
    {
        public bool State { get; set; }
    }
    public class NightStateEventArgs : EventArgs
    {
        public ushort State { get; set; }
    }

    /// <summary>
    /// ReportingId and State here hide the inherited pair. Code that reads the object through a
    /// ZoneStateEventArgs reference sees the base properties, which the methods below never set, so
    /// they stay 0.
    /// </summary>
    public class AreaStateEventArgs : ZoneStateEventArgs
    {
        public ushort ReportingId { get; set; }
        public ushort State { get; set; }
    }

    /// <summary>
    /// Hides the inherited ReportingId and State in the same way as AreaStateEventArgs.
    /// </summary>
    public class AlarmStateEventArgs : ZoneStateEventArgs
    {
        public ushort ReportingId { get; set; }
        public ushort State { get; set; }
    }

    public class AreaNameEventArgs : EventArgs
    {
        public ushort ReportingId { get; set; }
        public SimplSharpString Name { get; set; }
    }

    public class ZoneNameEventArgs : EventArgs
    {
        public ushort ReportingId { get; set; }
        public SimplSharpString Name { get; set; }
    }

    public class ZoneStateEventArgs : EventArgs
    {
        public ushort ReportingId { get; set; }
        public ushort State { get; set; }
    }

    public class SPlusEventArgs : EventArgs
    {
        public ushort ReportingId { get; set; }
    }

    #endregion
    public static class ModuleComms
    {
        #region Delegates

        public delegate void SystemNightModeHandler(NightModeStateEventArgs e);
        public delegate void NightStateEventHandler(NightStateEventArgs e);
        public delegate void AlarmStateEventHandler(AlarmStateEventArgs e);
        public delegate void AreaStateEventHandler(AreaStateEventArgs e);

        public delegate void AreaNameEventHandler(AreaNameEventArgs e);
        public delegate void ZoneNameEventHandler(ZoneNameEventArgs e);
        public delegate void ZoneStateEventHandler(ZoneStateEventArgs e);
        public delegate void ZonePollEventHandler(SPlusEventArgs e);
        public delegate void AreaPollEventHandler(SPlusEventArgs e);
        public delegate void ZoneBypassEventHandler(SPlusEventArgs e);
        public delegate void ZoneUnBypassEventHandler(SPlusEventArgs e);

        #endregion

        #region Events

        public static event SystemNightModeHandler systemNightMode;
        public static event NightStateEventHandler nightStateEvent;
        public static event AlarmStateEventHandler alarmStateEvent;
        public static event AreaStateEventHandler areaStateEvent;
        public static event AreaNameEventHandler areaNameEvent;

        public static event ZoneStateEventHandler zoneStateEvent;
        public static event ZoneNameEventHandler zoneNameEvent;
        public static event ZonePollEventHandler zonePollEvent;
        public static event AreaPollEventHandler areaPollEvent;
        public static event ZoneBypassEventHandler zoneBypassEvent;
        public static event ZoneUnBypassEventHandler zoneUnBypassEvent;

        #endregion
        #region Constructors

        /// <summary>
        /// Has an empty body, so calling it sets nothing up. The static events can be subscribed to
        /// and raised whether or not it is called.
        /// </summary>
        public static void Init()
        {
        }
        #endregion

        #region Methods Shared

        /// <summary>
        /// The two night-mode methods raise systemNightMode with a bool. UpdateNightState raises
        /// the separate nightStateEvent with 1 or 0, so subscribers to one never receive the other.
        /// </summary>
        public static void EnableNightMode()
        {
            systemNightMode?.Invoke(new NightModeStateEventArgs { State = true });
        }

        public static void DisableNightMode()
        {
            systemNightMode?.Invoke(new NightModeStateEventArgs { State = false });
        }


        /// <summary>
        /// AreaPoll is the same apart from raising areaPollEvent, so the two polls differ only in
        /// which subscribers receive the id.
        /// </summary>
        public static void Poll(UInt16 reportingId)
        {
            zonePollEvent?.Invoke(new SPlusEventArgs { ReportingId = reportingId });
        }

        public static void AreaPoll(UInt16 reportingId)
        {
            areaPollEvent?.Invoke(new SPlusEventArgs { ReportingId = reportingId });
        }

        public static void Bypass(UInt16 reportingId)
        {
            zoneBypassEvent?.Invoke(new SPlusEventArgs { ReportingId = reportingId });
        }

        public static void UnBypass(UInt16 reportingId)
        {
            zoneUnBypassEvent?.Invoke(new SPlusEventArgs { ReportingId = reportingId });
        }

        /// <summary>
        /// Convert.ToUInt16 throws OverflowException for a reportingId below 0 or above 65535,
        /// before any handler runs. For example, 42 passes through as 42, while 70000 throws.
        /// </summary>
        public static void UpdateName(int reportingId, string zoneName)
        {
            zoneNameEvent?.Invoke(new ZoneNameEventArgs { ReportingId = Convert.ToUInt16(reportingId), Name=zoneName });
        }

        /// <summary>
        /// The same range rule applies to both index and zoneState. For example, index 3 with state
        /// -1 throws while converting the state, and no event is raised.
        /// </summary>
        public static void UpdateState(int index, int zoneState)
        {
            zoneStateEvent?.Invoke(new ZoneStateEventArgs { ReportingId = Convert.ToUInt16(index), State = Convert.ToUInt16(zoneState) });
        }

        public static void UpdateAreaState(int index, int areaState)
        {
            areaStateEvent?.Invoke(new AreaStateEventArgs { ReportingId = Convert.ToUInt16(index), State = Convert.ToUInt16(areaState) });
        }

        public static void UpdateAlarmState(int index, int alarmState)
        {
            alarmStateEvent?.Invoke(new AlarmStateEventArgs { ReportingId = Convert.ToUInt16(index), State = Convert.ToUInt16(alarmState) });
        }

        public static void UpdateAreaName(int reportingId, string areaName)
        {
            areaNameEvent?.Invoke(new AreaNameEventArgs { ReportingId = Convert.ToUInt16(reportingId), Name = areaName });
        }

        /// <summary>
        /// Maps the flag to the ushort State that NightStateEventArgs carries: true becomes 1 and
        /// false becomes 0.
        /// </summary>
        public static void UpdateNightState(bool nightState)
        {
            if (nightState)
            {
                nightStateEvent?.Invoke(new NightStateEventArgs { State = 1 });
            }
            else
            {
                nightStateEvent?.Invoke(new NightStateEventArgs { State = 0 });
            }
        }
        #endregion

    }
}
