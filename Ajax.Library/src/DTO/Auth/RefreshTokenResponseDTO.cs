/*
 * Reuses every field of TokenResponseDTO unchanged as the result of a token refresh.
 */
using Ajax.Library.DTO.Base;

namespace Ajax.Library.DTO.Auth
{
    public class RefreshTokenResponseDTO : TokenResponseDTO
    {
    }
}
