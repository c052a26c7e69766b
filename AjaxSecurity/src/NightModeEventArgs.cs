using System;

namespace AjaxSecurity
{
    /// <summary>
    /// A true State means night mode is on.
    /// </summary>
    public class NightModeEventArgs : EventArgs
    {
        public bool State { get; set; }
    }
}
