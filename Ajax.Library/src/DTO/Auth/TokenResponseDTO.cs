/*
 * Login result: session token, user id and refresh token alongside the common response status
 * fields.
 */
using Ajax.Library.DTO.Base;

namespace Ajax.Library.DTO.Auth
{
    public class TokenResponseDTO : ResponseDTO
    {
        public string sessionToken { get; set; }
        public string userId { get; set; }
        public string refreshToken { get; set; }
    }
}
