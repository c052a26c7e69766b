using System.Threading.Tasks;
using Ajax.Library;
using Ajax.Library.DTO.Auth;
using Ajax.Utility;

namespace AjaxSecurity.Auth
{
    /// <summary>
    /// <see cref="IAjaxAuthClient"/> backed by the SELLEVAN <c>Ajax.Library.Hardware</c> class. Keeps
    /// the same <see cref="Hardware"/> instance alive, because other cloud operations
    /// use its <c>AuthData</c> — a fresh instance would strand that token.
    /// </summary>
    public class HardwareAjaxAuthClient : IAjaxAuthClient
    {
        private readonly string _url;
        private readonly string _apiKey;
        /// <summary>
        /// Created lazily; it is null before first use and again after Reset.
        /// </summary>
        private Hardware _api;

        public HardwareAjaxAuthClient(string url, string apiKey)
        {
            _url = url;
            _apiKey = apiKey;
        }

        /// <summary>The shared Hardware instance — other cloud operations authenticate through this one.</summary>
        public Hardware Api
        {
            get
            {
                // The first access builds the instance, so callers always get a non-null Hardware.
                EnsureApi();
                return _api;
            }
        }

        /// <summary>
        /// With no instance or no AuthData, the three tokens read as null and the session reads as
        /// expired.
        /// </summary>
        public string SessionToken => _api?.AuthData?.TokenKey;

        public string RefreshToken => _api?.AuthData?.RefreshTokenKey;

        public string UserId => _api?.AuthData?.UserID;

        public bool IsSessionExpired => _api?.AuthData == null || _api.AuthData.IsTokenExpired;

        public async Task LoginAsync(string login, string password, string totp)
        {
            EnsureApi();
            await _api.Login(new TokenRequestDTO
            {
                login = login,
                passwordHash = password,
                userRole = AjaxUserTypes.User.ToString(),
                totp = totp
            });
        }

        public async Task RefreshAsync(string userId, string refreshToken)
        {
            EnsureApi();
            // Seeds AuthData before the call so the instance holds the user id and refresh token
            // that the refresh needs, even on a freshly built instance.
            _api.AuthData.RefreshTokenKey = refreshToken;
            _api.AuthData.UserID = userId;
            await _api.RefreshToken(new RefreshTokenRequestDTO
            {
                userId = userId,
                refreshToken = refreshToken
            });
        }

        public void Reset()
        {
            // Drops the whole instance, and the next access builds a new one. Code still holding
            // the old Api reference keeps the old object.
            _api = null;
        }

        private void EnsureApi()
        {
            if (_api == null)
            {
                _api = new Hardware(_url, _apiKey);
            }
        }
    }
}
