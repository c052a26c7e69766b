using System.Collections.Generic;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Sellevan.Logging.Abstractions;

namespace AjaxSecurity
{
    /// <summary>
    /// One Ajax device as a Crestron zone. Index is the device's SIA id, AreaIndex the Index of the
    /// area it sits in. The log, protocol and device pin are taken as the protocol passes them;
    /// nothing here reads them (bypass goes through the protocol by SIA id).
    /// </summary>
    public class AjaxZone : ISecuritySystemZone
    {
        private readonly List<SecuritySystemZoneState> _activeStates = new List<SecuritySystemZoneState>();

        public AjaxZone(string name, int index, int areaIndex, ILog log, AjaxProtocol protocol, string devicePin)
        {
            Name = name;
            Index = index;
            AreaIndex = areaIndex;
        }

        public int Index { get; private set; }
        public string Name { get; private set; }
        public int AreaIndex { get; private set; }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public IEnumerable<SecuritySystemZoneState> GetActiveStates()
        {
            return _activeStates;
        }

        /// <summary>
        /// A state is listed once; clearing a state not listed does nothing.
        /// </summary>
        public void UpdateActiveState(SecuritySystemZoneState state, bool active)
        {
            if (!active)
            {
                _activeStates.Remove(state);
            }
            else if (!_activeStates.Contains(state))
            {
                _activeStates.Add(state);
            }
        }
    }
}
