/*
 * Json.NET fills ConfigData through its private constructor when the per-file route reads a config
 * file. Values maps each key to a string, and ValueInfo can carry metadata for keys; both start as
 * empty dictionaries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Sellevan.ConfigManager.Component.Models
{
    public class ConfigData
    {
        [JsonConstructor]
        private ConfigData()
        {
            Values = new Dictionary<string, string>();
            ValueInfo = new Dictionary<string, ConfigValueInfo>();
        }
        public string RoomName { get; set; }
        public Dictionary<string, string> Values { get; set; }
        public Dictionary<string, ConfigValueInfo> ValueInfo { get; set; }


    }

    public class ConfigValueInfo
    {
        public string Type { get; set; }
        public string SupportedValues { get; set; }
        public string Description { get; set; }
        public bool Mandatory { get; set; }
    }
}
