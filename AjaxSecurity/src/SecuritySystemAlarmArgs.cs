using System;
using Crestron.RAD.Common.Enums;

namespace AjaxSecurity
{
    /// <summary>
    /// An alarm for one Ajax group. areaIndex holds the group as the SIA frame gives it, so it is
    /// a string; each area compares it with its own GroupId.
    /// </summary>
    public class SecuritySystemAlarmArgs : EventArgs
    {
        public SecuritySystemAlarmType EventType { get; set; }
        public bool State { get; set; }
        public string areaIndex { get; set; }
    }
}
