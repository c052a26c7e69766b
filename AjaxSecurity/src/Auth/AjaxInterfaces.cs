using System.Threading.Tasks;
using AjaxSecurity.Cws;
using AjaxSecurity.Diagnostics;
using AjaxSecurity.InstallReport;

namespace AjaxSecurity.Auth
{
    /// <summary>Narrow abstraction over the Ajax cloud session, so auth logic is testable.</summary>
    public interface IAjaxAuthClient
    {
        /// <summary>Short-lived access token.</summary>
        string SessionToken { get; }

        /// <summary>Long-lived refresh token — the only secret that survives a restart (persist it, never the password).</summary>
        string RefreshToken { get; }

        /// <summary>Ajax user id, needed to mint a fresh session token from the refresh token.</summary>
        string UserId { get; }

        /// <summary>True when the access token is missing or expired.</summary>
        bool IsSessionExpired { get; }

        /// <summary>Login with an email + password and an optional 2FA code (null when not needed).</summary>
        Task LoginAsync(string login, string password, string totp);

        /// <summary>
        /// Silent session restore: mint a fresh access token from the long-lived refresh token,
        /// with no credentials and no 2FA prompt.
        /// </summary>
        Task RefreshAsync(string userId, string refreshToken);

        /// <summary>Drop the in-memory session (sign-out).</summary>
        void Reset();
    }
}

namespace AjaxSecurity.Cws
{
    /// <summary>Narrow view of the driver the HTTP API reads; lets the endpoints be exercised in isolation.</summary>
    public interface IDiagnosticsHost
    {
        /// <summary>
        /// Returned by the version endpoint inside data as {"version": …}.
        /// </summary>
        string DriverVersion { get; }

        /// <summary>
        /// The result is serialised to JSON by Newtonsoft, so its public members form the
        /// endpoint's data.
        /// </summary>
        InstallationReport GetInstallationReport();

        /// <summary>
        /// Serialised as-is into the connection-report data; any exception it throws becomes a 500
        /// reply.
        /// </summary>
        ConnectionStatus GetConnectionStatus();

        /// <summary>One-click troubleshooting checks.</summary>
        TroubleshootReport RunTroubleshooter();
    }

    /// <summary>Narrow view of the driver's Ajax sign-in surface for the HTTP API.</summary>
    public interface IAuthHost
    {
        bool IsAuthenticated { get; }

        string AuthLogin { get; }

        /// <summary>Sign in with an email + password and optional 2FA code; true on success.</summary>
        bool SignIn(string login, string password, string totp);

        /// <summary>Sign out of the Ajax cloud and forget the stored session.</summary>
        void SignOut();
    }
}
