using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AjaxSecurity.InstallReport
{
    /// <summary>
    /// One entry of a report: a checklist step or an error.
    /// </summary>
    public abstract class InstallationStep
    {
        public string Title { get; set; }
    }

    public class ChecklistStep : InstallationStep
    {
        public bool Successful { get; set; }

        public string Notes { get; set; }

        public List<ChecklistItem> Items { get; set; } = new List<ChecklistItem>();
    }

    public class ChecklistItem
    {
        public string Description { get; set; }

        public bool Completed { get; set; }

        public string Link { get; set; }

        public Severity Severity { get; set; } = Severity.None;
    }

    public class ErrorStep : InstallationStep
    {
        public string Message { get; set; }

        /// <summary>
        /// Kept out of the JSON as an object (its members loop back and do not all serialise);
        /// the JSON "Exception" is its message.
        /// </summary>
        [JsonIgnore]
        public Exception Exception { get; set; }

        [JsonProperty("Exception")]
        private string ExceptionMessage => Exception?.Message;

        public Severity Severity { get; set; }
    }
}
