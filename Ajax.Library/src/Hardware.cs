using Ajax.Library.DTO.Auth;
using Ajax.Library.DTO.Base;
using Ajax.Library.Service.Abstract;
using Ajax.Library.Service.Concrete;
using System;
using System.Threading.Tasks;

namespace Ajax.Library
{
    public class Hardware
    {
        #region Init

        string _baseUrl;
        string _apiKey;

        public HardwareAuthData AuthData;

        public Hardware(string baseUrl, string apiKey) {
            _baseUrl = baseUrl;
            _apiKey = apiKey;
            AuthData = new HardwareAuthData();
        }

        public async Task Login(TokenRequestDTO request) {
            var result = await (await CallInternal<AuthService>()).Login(request);
            if (result != null) {
                AuthData.TokenKey = result.sessionToken;
                AuthData.RefreshTokenKey = result.refreshToken;
                AuthData.UserID = result.userId;
                // A refused login leaves no session, so it reads as expired rather than fresh.
                AuthData.TokenDate = string.IsNullOrEmpty(result.sessionToken) ? (DateTime?)null : DateTime.Now;
            }
        }

        public async Task RefreshToken(RefreshTokenRequestDTO request) {
            var service = await CallInternal<AuthService>();
            // CallInternal builds the service with the api key alone; the session token goes on it.
            service.SetSessionToken(AuthData.TokenKey);
            var result = await service.RefreshToken(request);
            // A refused refresh keeps the stored tokens, so a later refresh can still succeed.
            if (result != null && !string.IsNullOrEmpty(result.sessionToken)) {
                AuthData.TokenKey = result.sessionToken;
                AuthData.RefreshTokenKey = result.refreshToken;
                AuthData.UserID = result.userId;
                AuthData.TokenDate = DateTime.Now;
            }
        }

        #endregion

        public async Task<T> Call<T>() where T : IHardwareService, new() {
            if (string.IsNullOrEmpty(_apiKey))
                throw new NotImplementedException("Token could not be obtained !");

            // The refresh runs before the service is built and, when it succeeds, replaces the
            // tokens stored in AuthData.
            if (AuthData.IsTokenExpired) {
                await RefreshToken(new RefreshTokenRequestDTO {
                    refreshToken = AuthData.RefreshTokenKey,
                    userId = AuthData.UserID
                });
            }

            var service = await CallInternal<T>();
            service.SetSessionToken(AuthData.TokenKey);
            return service;
        }

        /// <summary>
        /// Each call makes a new service with its own client over the shared handler, holding the
        /// api key alone, so no session token carries over from an earlier call.
        /// </summary>
        private Task<T> CallInternal<T>() where T : IHardwareService, new() {
            var instance = new T();
            instance
                .SetUrl(_baseUrl)
                .SetApiKey(_apiKey);

            return Task.FromResult(instance);
        }
    }
}
