using System;

namespace AjaxSecurity.Auth
{
    /// <summary>
    /// Persisted form of the Ajax cloud session: the session is reconstructed from
    /// the stored REFRESH token + user id, so no e-mail, password or 2FA code ever lands on disk.
    /// </summary>
    public class AjaxAuthState
    {
        /// <summary>The Ajax refresh token — the only secret that survives a restart, store it protected.</summary>
        public string RefreshToken { get; set; }

        /// <summary>The Ajax user id (needed to mint a fresh session token from the refresh token).</summary>
        public string UserId { get; set; }

        /// <summary>The e-mail the session belongs to (display only).</summary>
        public string Login { get; set; }

        /// <summary>UTC timestamp of the successful sign-in.</summary>
        public DateTime SignedInAtUtc { get; set; }
    }
}
