using System.Collections.Generic;

namespace AjaxSecurity.Diagnostics
{
    /// <summary>
    /// The CMS connection as the SIA listener sees it, for the connection-report endpoint.
    /// Times are "u" formatted strings.
    /// </summary>
    public class ConnectionStatus
    {
        public bool Connected { get; set; }

        public string Since { get; set; }

        public string LastReason { get; set; }

        public bool ListenerRunning { get; set; }

        public string ListenPort { get; set; }

        /// <summary>Newest first.</summary>
        public List<ConnectionEvent> Recent { get; set; }
    }

    public class ConnectionEvent
    {
        public string Time { get; set; }

        public bool Connected { get; set; }

        public string Reason { get; set; }
    }
}
