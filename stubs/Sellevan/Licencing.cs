// Stand-in for the maker's licence client (Sellevan.LicencingServer.Client, Sellevan.Licencing.Common,
// Sellevan.Core.Data.Sqlite.Mono): the licence server can't be had here, so this client always
// refuses. Iset stays false whatever key is given; the key is kept and LicensingChanged reports the
// refusal. Nothing is sent and no database is written.
using System;
using System.Threading.Tasks;
using Sellevan.Core.Data.Sqlite.Mono;
using Sellevan.Core.Utils;
using Sellevan.Licencing.Common.Models;
using Sellevan.Logging.Abstractions;

namespace Sellevan.Licencing.Common.Models
{
    public class LicenceValidationResult
    {
        public string LicenceStatus { get; set; }
    }
}

namespace Sellevan.Core.Data.Sqlite.Mono
{
    public class SqliteInstanceCreator
    {
        public SqliteInstanceCreator(string databasePath)
        {
        }
    }
}

namespace Sellevan.LicencingServer.Client
{
    public class SqliteLicenceClientDbFactory
    {
        public SqliteLicenceClientDbFactory(SqliteInstanceCreator instanceCreator)
        {
        }
    }

    public class LicencingServerClient : IDisposable
    {
        private const string Refused = "Refused";
        private readonly ILog _log;
        private readonly string _serverUrl;
        private readonly string _productId;

        public event EventHandler LicensingChanged;

        public LicencingServerClient(IHttpClient httpClient, string serverUrl, ILog log, SqliteLicenceClientDbFactory dbFactory,
            string domain, string productId, string licenceKey)
        {
            _serverUrl = serverUrl;
            _log = log;
            _productId = productId;
            ActiveLicenceKey = licenceKey;
        }

        /// <summary>Always false: the stand-in licence server activates nothing.</summary>
        public bool Iset
        {
            get { return false; }
        }

        public string ActiveLicenceKey { get; private set; }

        /// <summary>
        /// Keeps the key; the licence stays inactive.
        /// </summary>
        public void UpdateLicenceKey(string licenceKey)
        {
            ActiveLicenceKey = licenceKey;
            Refuse();
        }

        public Task<LicenceValidationResult> CheckLicence()
        {
            Refuse();
            return Task.FromResult(new LicenceValidationResult { LicenceStatus = Refused });
        }

        private void Refuse()
        {
            _log.Event(LogEventLevel.Warning, "Licence server {Server} refused key {Key} for {Product}: licence inactive",
                _serverUrl, ActiveLicenceKey ?? "", _productId);
            LicensingChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            // nothing to free: no connection or database is held
        }
    }
}
