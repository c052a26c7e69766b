/*
 * Plain settable values with no logic of their own. AjaxTroubleshooter reads every one of them to
 * pick each check's status and fill in its text.
 */
namespace AjaxSecurity.Diagnostics
{
    /// <summary>
    /// The driver's state at one moment, read by the troubleshooter.
    /// </summary>
    public class DiagnosticsSnapshot
    {
        public bool Licensed { get; set; }

        /// <summary>
        /// Read only when Licensed is false, to tell an empty key from an inactive one.
        /// </summary>
        public string LicenceKey { get; set; }

        public bool CloudAuthenticated { get; set; }

        public bool HubReachable { get; set; }

        public string HubId { get; set; }

        public bool ListenerRunning { get; set; }

        public string ListenPort { get; set; }

        public bool ConfigPresent { get; set; }

        public int AreaCount { get; set; }

        public int ZoneCount { get; set; }

        public bool CmsConnected { get; set; }

        public string CmsLastReason { get; set; }

        public string CmsSince { get; set; }
    }
}
