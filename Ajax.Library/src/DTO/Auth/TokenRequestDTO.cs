/*
 * Login request body for IAuthService.Login, with properties named exactly as they are serialized.
 */
using Ajax.Library.DTO.Base;
using Newtonsoft.Json;

namespace Ajax.Library.DTO.Auth
{
    public class TokenRequestDTO : RequestDTO
    {
        public string login { get; set; }
        public string passwordHash { get; set; }
        public string userRole { get; set; }

        /// <summary>
        /// A null totp is left out of the JSON entirely rather than sent as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string totp { get; set; }
    }
}
