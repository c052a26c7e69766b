/*
 * Request body that carries the user id and refresh token for renewing a session.
 */
using Ajax.Library.DTO.Base;

namespace Ajax.Library.DTO.Auth
{
    public class RefreshTokenRequestDTO : RequestDTO
    {
        public string userId { get; set; }
        public string refreshToken { get; set; }
    }
}
