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
                AuthData.TokenDate = DateTime.Now;
            }
        }

        public async Task RefreshToken(RefreshTokenRequestDTO request) {
            var service = await CallInternal<AuthService>();
            // The session token has to be set after CallInternal, because CallInternal resets the
            // shared default headers.
            service.SetSessionToken(AuthData.TokenKey);
            var result = await service.RefreshToken(request);
            if (result != null) {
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

            // The refresh runs before the service is built and replaces the tokens stored in
            // AuthData.
            if (AuthData.IsTokenExpired) {
                await RefreshToken(new RefreshTokenRequestDTO {
                    refreshToken = AuthData.RefreshTokenKey,
                    userId = AuthData.UserID
                });
            }

            return await CallInternal<T>();
        }

        /// <summary>
        /// Each call makes a new service but reuses the shared client. The api key is added again
        /// after the header reset in SetUrl, and no session token carries over from an earlier
        /// call.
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
