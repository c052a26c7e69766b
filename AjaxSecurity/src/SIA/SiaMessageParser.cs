using System.Text.RegularExpressions;

namespace AjaxSecurity
{
    public class SiaEvent
    {
        public string Code { get; set; }

        /// <summary>
        /// The area after "ri"; empty when the event names none.
        /// </summary>
        public string Group { get; set; }

        public string DeviceId { get; set; }
    }

    public static class SiaMessageParser
    {
        // SIA-DCS data block of a new event: [#acct|Nri<group>/<code><device>], the account and ri being optional.
        private static readonly Regex EventBlock = new Regex(@"\[(?:#[0-9A-F]+\|)?N(?:ri(?<group>[0-9]+)/?)?(?<code>[A-Z]{2})(?<device>[0-9]*)");

        /// <summary>
        /// The event in the code part of a frame (its data before the timestamp), or null when there is none.
        /// </summary>
        public static SiaEvent ParseEvent(string codePart)
        {
            Match m = EventBlock.Match(codePart);
            if (!m.Success)
                return null;

            return new SiaEvent
            {
                Code = m.Groups["code"].Value,
                Group = m.Groups["group"].Value,
                DeviceId = m.Groups["device"].Value
            };
        }
    }
}
