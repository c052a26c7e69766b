using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace AjaxSecurity.Diagnostics
{
    public class TroubleshootReport
    {
        public List<TroubleshootCheck> Checks { get; set; } = new List<TroubleshootCheck>();
    }

    public class TroubleshootCheck
    {
        public string Name { get; set; }

        /// <summary>Written to JSON by name ("Pass", "Warn", "Fail", "Skip").</summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public CheckStatus Status { get; set; }

        /// <summary>What was found and what to do about it, in one line.</summary>
        public string Detail { get; set; }
    }
}
