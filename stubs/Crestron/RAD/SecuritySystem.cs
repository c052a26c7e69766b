// Stand-in for the Crestron RAD security-system device type (Crestron.RAD.DeviceTypes.SecuritySystem and the
// enums, interfaces and list events it uses): written from the driver's calls, with only the members it uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Events;
using Crestron.RAD.DeviceTypes.SecuritySystem;

namespace Crestron.RAD.Common.Enums
{
    public enum SecuritySystemState
    {
        Unknown,
        Armed,
        Disarmed,
        PartiallyArmed,
        TroubleAlarm,
        ReadyToArm,
        ReadyToBypass,
        NotReady
    }

    public enum SecuritySystemAlarmType
    {
        Unknown,
        General,
        Intrusion,
        Fire,
        Panic,
        Medical,
        Police,
        Burglary,
        ImmediateSecurity
    }

    public enum SecuritySystemError
    {
    }

    public enum SecuritySystemZoneState
    {
        Connected,
        Armed,
        Bypassed,
        Faulted,
        Tampered,
        LowBattery
    }

    public enum SecuritySystemCommandType
    {
        Unknown,
        Arm,
        ArmAway,
        ArmNight,
        ArmNightInstant,
        PartialArm,
        Disarm,
        TroubleAcknowledge
    }

    public enum SecuritySystemOperationalResultCode
    {
        Successful,
        CommandFailed
    }

    public enum SecuritySystemCapabilities
    {
        AreaStatus,
        AreaCommands,
        Keypad
    }
}

namespace Crestron.RAD.Common.Events
{
    public enum ListChangedAction
    {
        Insert,
        Remove,
        Added,
        Removed
    }

    /// <summary>
    /// One change of a list: what happened, the item before and after, and its position.
    /// </summary>
    public class ListChangedEventArgs<T> : EventArgs
    {
        public ListChangedAction ChangedAction { get; private set; }
        public T OldItem { get; private set; }
        public T NewItem { get; private set; }
        public int Index { get; private set; }

        public ListChangedEventArgs(ListChangedAction action, T oldValue, T newValue, int index)
        {
            ChangedAction = action;
            OldItem = oldValue;
            NewItem = newValue;
            Index = index;
        }
    }

    public class ValueEventArgs<T> : EventArgs
    {
        public T Value { get; private set; }

        public ValueEventArgs(T value)
        {
            Value = value;
        }
    }
}

namespace Crestron.RAD.Common.Interfaces
{
    /// <summary>
    /// What the host asks of a security-system driver.
    /// </summary>
    public interface ISecuritySystem
    {
        event EventHandler<ListChangedEventArgs<SecuritySystemAlarmType>> SecuritysystemAlarmStateChangedEvent;
        event EventHandler<ListChangedEventArgs<ISecuritySystemArea>> SecuritySystemAreaListChanged;
        event EventHandler<SecuritySystemCommandResultEventArgs> SecuritySystemCommandResult;
        event EventHandler<ListChangedEventArgs<SecuritySystemError>> SecuritySystemErrorChanged;
        event EventHandler<ListChangedEventArgs<SecuritySystemState>> SecuritysystemStateChangedEvent;
        event EventHandler<ListChangedEventArgs<ISecuritySystemZone>> SecuritySystemZoneListChanged;

        void BypassZone(int areaIndex, int zoneIndex, string password);
        IEnumerable<SecuritySystemError> GetActiveErrors();
        IEnumerable<ISecuritySystemZone> GetAllZones();
        ISecuritySystemArea GetArea(int index);
        IEnumerable<ISecuritySystemArea> GetAreas();
        ReadOnlyCollection<SecuritySystemAreaCommand> GetAvailableAreaCommands();
        ReadOnlyCollection<SecuritySystemAlarmType> GetAvailableSystemAlarms();
        ReadOnlyCollection<SecuritySystemState> GetAvailableSystemStates();
        ReadOnlyCollection<SecuritySystemCapabilities> GetCapabilities();
        IEnumerable<SecuritySystemAlarmType> GetCurrentSystemAlarms();
        IEnumerable<SecuritySystemState> GetCurrentSystemStates();
        IEmulatedSecuritySystemKeypad GetEmulatedKeypad();
        SecuritySystemOperationalResult SendAreaCommand(List<int> areaIndexes, int commandIndex, string password);
    }

    public interface ISecuritySystemArea
    {
        int Index { get; }
        string Name { get; }
        IEnumerable<SecuritySystemState> GetActiveStates();
        SecuritySystemOperationalResult SendAreaCommand(int commandIndex, string password);
    }

    public interface ISecuritySystemZone
    {
        int Index { get; }
        string Name { get; }
        int AreaIndex { get; }
        IEnumerable<SecuritySystemZoneState> GetActiveStates();
    }
}

namespace Crestron.RAD.DeviceTypes.SecuritySystem
{
    public class SecuritySystemAreaCommand
    {
        public int Index { get; private set; }
        public SecuritySystemCommandType CommandType { get; private set; }

        public SecuritySystemAreaCommand(int index, SecuritySystemCommandType commandType, bool requiresPassword)
        {
            Index = index;
            CommandType = commandType;
        }
    }

    public class SecuritySystemOperationalResult
    {
        public SecuritySystemCommandType CommandType { get; set; }
        public List<int> TargetComponentId { get; set; }
        public SecuritySystemOperationalResultCode Result { get; set; }

        public SecuritySystemOperationalResult(int id)
        {
        }
    }

    public class SecuritySystemCommandResultEventArgs : EventArgs
    {
        public SecuritySystemOperationalResult CommandResult { get; set; }
    }

    public class SecuritySystemAlarm
    {
        public SecuritySystemAlarmType AlarmType { get; private set; }
        public bool AlarmActive { get; private set; }

        public SecuritySystemAlarm(SecuritySystemAlarmType alarmType, bool alarmActive)
        {
            AlarmType = alarmType;
            AlarmActive = alarmActive;
        }
    }

    public class SecuritySystemStateArgs : EventArgs
    {
        public SecuritySystemState EventType { get; set; }
        public bool State { get; set; }
    }

    public class SecuritySystemAlarmStateArgs : EventArgs
    {
        public SecuritySystemAlarm Alarm { get; set; }
        public bool State { get; set; }
    }

    public class SecuritySystemErrorStateArgs : EventArgs
    {
        public SecuritySystemError Error { get; set; }
        public bool State { get; set; }
    }
}
