using System;
using System.Threading;
using System.Threading.Tasks;

namespace AjaxSecurity.Auth
{
    /// <summary>
    /// Owns the user-facing Ajax cloud session: sign-in with e-mail, password and an
    /// optional 2FA code; restore on the next start from the persisted refresh token; sign-out.
    /// The password is consumed by the client and never stored —
    /// only the refresh token + user id, via the injected <see cref="AjaxAuthStore"/>.
    /// </summary>
    public class AjaxAuthManager
    {
        private readonly IAjaxAuthClient _client;
        private readonly AjaxAuthStore _store;
        private readonly Action<string> _log;
        /// <summary>
        /// Serialises only the store write in Persist; IsAuthenticated and Login are set outside
        /// this lock.
        /// </summary>
        private readonly object _gate = new object();
        private readonly SemaphoreSlim _refreshGate = new SemaphoreSlim(1, 1);

        public AjaxAuthManager(IAjaxAuthClient client, AjaxAuthStore store, Action<string> log = null)
        {
            _client = client;
            _store = store;
            // A null log becomes a no-op, so every later _log call needs no null check.
            _log = log ?? (_ => { });
        }

        /// <summary>True while a valid (possibly just-refreshed) Ajax session is held.</summary>
        public bool IsAuthenticated { get; private set; }

        /// <summary>E-mail the current session belongs to, or null.</summary>
        public string Login { get; private set; }

        /// <summary>
        /// Never throws for missing credentials, a client failure or an empty reply; all of these
        /// return false. Only success persists the session and sets Login.
        /// </summary>
        public async Task<bool> SignInAsync(string login, string password, string totp)
        {
            if (string.IsNullOrWhiteSpace(login) || string.IsNullOrWhiteSpace(password))
            {
                _log("Sign-in rejected: missing email or password.");
                return false;
            }

            try
            {
                // A blank 2FA code is passed as null and any other code is trimmed, which matches
                // the client contract of null when not needed.
                await _client.LoginAsync(login, password, string.IsNullOrWhiteSpace(totp) ? null : totp.Trim());
            }
            catch (Exception ex)
            {
                _log("Sign-in failed: " + ex.Message);
                IsAuthenticated = false;
                return false;
            }

            // Both tokens are required, because without the refresh token the session could not be
            // restored after a restart.
            if (string.IsNullOrEmpty(_client.SessionToken) || string.IsNullOrEmpty(_client.RefreshToken))
            {
                _log("Sign-in failed: the Ajax cloud did not return tokens (check email, password and 2FA code).");
                IsAuthenticated = false;
                return false;
            }

            Persist(login);
            IsAuthenticated = true;
            Login = login;
            _log("Signed in to the Ajax cloud.");
            return true;
        }

        /// <summary>
        /// Make sure a fresh session exists before a cloud call: reuse the in-memory token while it
        /// is alive, otherwise refresh with the persisted (or in-memory) refresh token.
        /// Returns false when no session could be established — callers must skip the cloud call.
        /// </summary>
        public async Task<bool> EnsureSessionAsync()
        {
            // One refresh at a time: the restore at start and the first build both come here, and the
            // second must find the first one's session rather than spend the rotated refresh token again.
            await _refreshGate.WaitAsync();
            try
            {
                return await RefreshIfNeededAsync();
            }
            finally
            {
                _refreshGate.Release();
            }
        }

        private async Task<bool> RefreshIfNeededAsync()
        {
            // Fast path: while the in-memory token is alive there is no store read and no network
            // call.
            if (!string.IsNullOrEmpty(_client.SessionToken) && !_client.IsSessionExpired)
            {
                return true;
            }

            var stored = _store.Load();
            // The client's own values win because they are the latest it holds. The stored ones
            // cover the first call after a restart, when the client is still empty.
            var refresh = !string.IsNullOrEmpty(_client.RefreshToken) ? _client.RefreshToken : stored?.RefreshToken;
            var userId = !string.IsNullOrEmpty(_client.UserId) ? _client.UserId : stored?.UserId;
            if (string.IsNullOrEmpty(refresh) || string.IsNullOrEmpty(userId))
            {
                IsAuthenticated = false;
                return false;
            }

            try
            {
                await _client.RefreshAsync(userId, refresh);
            }
            catch (Exception ex)
            {
                _log("Session refresh failed: " + ex.Message);
                IsAuthenticated = false;
                return false;
            }

            // A refused refresh keeps the old tokens, so the session is still expired.
            if (string.IsNullOrEmpty(_client.SessionToken) || string.IsNullOrEmpty(_client.RefreshToken) || _client.IsSessionExpired)
            {
                _log("Session refresh returned no tokens — re-sign-in required.");
                IsAuthenticated = false;
                return false;
            }

            // Re-persists after every refresh so the stored refresh token matches the client's. A
            // null Login falls back to the stored e-mail.
            Persist(Login ?? stored?.Login);
            IsAuthenticated = true;
            return true;
        }

        /// <summary>Silent restore at start-up from the persisted refresh token. No credentials, no 2FA.</summary>
        public async Task<bool> RestoreAsync()
        {
            var stored = _store.Load();
            // Looks only at the store, not at client state; both the refresh token and the user id
            // must be present.
            if (stored == null || string.IsNullOrEmpty(stored.RefreshToken) || string.IsNullOrEmpty(stored.UserId))
            {
                IsAuthenticated = false;
                return false;
            }

            // Set before the refresh so Persist keeps the e-mail; it stays set even when the
            // restore fails.
            Login = stored.Login;
            var ok = await EnsureSessionAsync();
            _log(ok ? "Restored Ajax session from the stored refresh token." : "Could not restore the Ajax session — re-sign-in required.");
            return ok;
        }

        public void SignOut()
        {
            // With the store cleared and the client reset, no refresh token remains anywhere, so
            // EnsureSessionAsync returns false until the next sign-in.
            _store.Clear();
            _client.Reset();
            IsAuthenticated = false;
            Login = null;
            _log("Signed out of the Ajax cloud.");
        }

        private void Persist(string login)
        {
            lock (_gate)
            {
                _store.Save(new AjaxAuthState
                {
                    RefreshToken = _client.RefreshToken,
                    UserId = _client.UserId,
                    Login = login,
                    SignedInAtUtc = DateTime.UtcNow
                });
            }

            // A null or empty login keeps the previous Login value rather than blanking it.
            if (!string.IsNullOrEmpty(login))
            {
                Login = login;
            }
        }
    }
}
