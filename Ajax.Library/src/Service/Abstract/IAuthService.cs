/*
 * Auth contract: Login exchanges credentials for tokens, and RefreshToken renews them using a
 * refresh token.
 */
using System.Threading.Tasks;
using Ajax.Library.DTO.Auth;

namespace Ajax.Library.Service.Abstract
{
    public interface IAuthService
    {
        Task<TokenResponseDTO> Login(TokenRequestDTO request);
        Task<RefreshTokenResponseDTO> RefreshToken(RefreshTokenRequestDTO request);
    }
}
