using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Events;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.DeviceTypes.SecuritySystem;
using Sellevan.Logging.Abstractions;

namespace AjaxSecurity
{
    /// <summary>
    /// One Ajax group as a Crestron area. Index is the area's place in the protocol's list, GroupId
    /// the Ajax group id as a number (00000001 becomes 1). The available states, alarm types,
    /// commands and the device pin are taken as the protocol passes them; nothing here reads them.
    /// </summary>
    public class AjaxSystemArea : ISecuritySystemArea, IDisposable
    {
        #region Private members
        private readonly AjaxProtocol _protocol;
        private readonly ILog _log;
        private readonly string _armingPin;
        private readonly List<SecuritySystemState> _activeStates = new List<SecuritySystemState>();
        private readonly List<SecuritySystemAlarmType> _activeAlarms = new List<SecuritySystemAlarmType>();
        #endregion

        public AjaxSystemArea(string name, int index, int groupId,
            ReadOnlyCollection<SecuritySystemState> states,
            ReadOnlyCollection<SecuritySystemAlarmType> alarmTypes,
            ReadOnlyCollection<SecuritySystemAreaCommand> commands,
            AjaxProtocol protocol, ILog log, string devicePin, string armingPin)
        {
            Name = name;
            Index = index;
            GroupId = groupId;
            _protocol = protocol;
            _log = log;
            _armingPin = armingPin;
            _protocol.AlarmChangeArea += OnAlarmChangeArea;
        }

        public int Index { get; private set; }
        public string Name { get; private set; }
        public int GroupId { get; private set; }

        /// <summary>
        /// Raised on each change of the active states (Armed, PartiallyArmed), with Insert or Remove.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<SecuritySystemState>> SecuritysystemAreaStateChangedEvent;
        /// <summary>
        /// Raised on each change of the active alarms of this area's group, with Insert or Remove.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<SecuritySystemAlarmType>> SecuritysystemAlarmStateChangedEvent;
        public event EventHandler<ListChangedEventArgs<ISecuritySystemZone>> ZoneListChangedEvent;

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public IEnumerable<SecuritySystemState> GetActiveStates()
        {
            return _activeStates;
        }

        /// <summary>
        /// A password other than the arming pin fails here and sends nothing. Otherwise the command
        /// goes to the protocol for this area's Ajax group.
        /// </summary>
        public SecuritySystemOperationalResult SendAreaCommand(int commandIndex, string password)
        {
            if (password != _armingPin)
            {
                _log.Event(LogEventLevel.Warning, $"Area {Name}: wrong pin for command {commandIndex}");
                return new SecuritySystemOperationalResult(1)
                {
                    CommandType = SecuritySystemCommandType.Unknown,
                    TargetComponentId = new List<int> { Index },
                    Result = SecuritySystemOperationalResultCode.CommandFailed
                };
            }

            return _protocol.ExecuteSecurityCommands(commandIndex, new List<int> { GroupId }, password).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Arming state reported by the panel: Arm sets Armed, ArmNight sets PartiallyArmed, Disarm
        /// clears both. Other commands change nothing.
        /// </summary>
        public void UpdateArmingState(SecuritySystemCommandType command)
        {
            switch (command)
            {
                case SecuritySystemCommandType.Arm:
                    UpdateState(SecuritySystemState.Armed, true);
                    break;
                case SecuritySystemCommandType.ArmNight:
                    UpdateState(SecuritySystemState.PartiallyArmed, true);
                    break;
                case SecuritySystemCommandType.Disarm:
                    UpdateState(SecuritySystemState.Armed, false);
                    UpdateState(SecuritySystemState.PartiallyArmed, false);
                    break;
            }
        }

        public void NightModeEnabled()
        {
            UpdateState(SecuritySystemState.PartiallyArmed, true);
        }

        public void NightModeDisabled()
        {
            UpdateState(SecuritySystemState.PartiallyArmed, false);
        }

        public void Dispose()
        {
            _protocol.AlarmChangeArea -= OnAlarmChangeArea;
        }

        #region Private methods

        private void UpdateState(SecuritySystemState state, bool active)
        {
            var args = ChangeList(_activeStates, state, active);
            if (args != null)
            {
                SecuritysystemAreaStateChangedEvent?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Keeps only the alarms whose group is this area's. The group comes as the SIA frame gives
        /// it, so "1" and "0001" both match GroupId 1.
        /// </summary>
        private void OnAlarmChangeArea(object sender, SecuritySystemAlarmArgs e)
        {
            if (!int.TryParse(e.areaIndex, out var group) || group != GroupId)
            {
                return;
            }

            var args = ChangeList(_activeAlarms, e.EventType, e.State);
            if (args != null)
            {
                SecuritysystemAlarmStateChangedEvent?.Invoke(this, args);
            }
        }

        /// <summary>
        /// An item is listed once. Adding a listed item or removing one not listed changes nothing
        /// and gives null. Insert carries the new item's position, Remove the position it had.
        /// </summary>
        private static ListChangedEventArgs<T> ChangeList<T>(List<T> list, T item, bool active)
        {
            if (active)
            {
                if (list.Contains(item))
                {
                    return null;
                }
                list.Add(item);
                return new ListChangedEventArgs<T>(ListChangedAction.Insert, default(T), item, list.Count - 1);
            }

            var index = list.IndexOf(item);
            if (index < 0)
            {
                return null;
            }
            list.RemoveAt(index);
            return new ListChangedEventArgs<T>(ListChangedAction.Remove, item, default(T), index);
        }

        #endregion
    }
}
