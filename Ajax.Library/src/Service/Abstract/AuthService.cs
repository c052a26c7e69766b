/*
 * Posts login and refresh-token requests as UTF-8 JSON and turns each reply into a response DTO
 * stamped with the HTTP status, which Hardware reads to store or keep its session tokens.
 */
using Ajax.Library.DTO.Auth;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Ajax.Library.Service.Abstract
{
    public class AuthService : IHardwareService, IAuthService
    {
        public async Task<TokenResponseDTO> Login(TokenRequestDTO request)
        {
            StringContent dataContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

            // When called through Hardware, the only header on the client is the api key.
            HttpResponseMessage response = await _client.PostAsync(Constant.HardwareEndpoints.LoginEndpoint, dataContent);

            // An empty or "null" body deserializes to null, so a blank DTO stands in and the
            // caller sees empty tokens with only StatusCode set.
            TokenResponseDTO result = JsonConvert.DeserializeObject<TokenResponseDTO>(await response.Content.ReadAsStringAsync()) ?? new TokenResponseDTO();

            // Set after parsing, so the HTTP status overwrites any StatusCode the body carried.
            result.StatusCode = (int)response.StatusCode;

            return result;
        }

        public async Task<RefreshTokenResponseDTO> RefreshToken(RefreshTokenRequestDTO request)
        {
            StringContent dataContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

            HttpResponseMessage response = await _client.PostAsync(Constant.HardwareEndpoints.RefreshTokenEndpoint, dataContent);

            // Same fallback as login, so a refused refresh still returns an object rather than
            // null.
            RefreshTokenResponseDTO result = JsonConvert.DeserializeObject<RefreshTokenResponseDTO>(await response.Content.ReadAsStringAsync()) ?? new RefreshTokenResponseDTO();

            result.StatusCode = (int)response.StatusCode;
            return result;
        }
    }
}
