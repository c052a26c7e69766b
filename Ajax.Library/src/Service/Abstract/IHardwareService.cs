using System;
using System.Net.Http;

namespace Ajax.Library.Service.Abstract
{
    public abstract class IHardwareService
    {
        private static readonly HttpMessageHandler _handler = new HttpClientHandler();

        public HttpClient _client = new HttpClient(_handler, false);

        public IHardwareService SetUrl(string baseUrl)
        {
            // Each service has its own client over one shared handler, so its base URL and
            // headers are its own. A later call on the same service keeps the first base URL and
            // wipes the headers set so far.
            if (_client.BaseAddress == null)
            {
                _client.BaseAddress = new Uri(baseUrl);
            }
            else
            {
                _client.DefaultRequestHeaders.Clear();
            }

            return this;
        }

        public IHardwareService SetApiKey(string apiKey)
        {
            _client.DefaultRequestHeaders.Add("x-api-key", apiKey);

            return this;
        }

        public IHardwareService SetSessionToken(string token)
        {
            _client.DefaultRequestHeaders.Remove("x-session-token");
            _client.DefaultRequestHeaders.Add("x-session-token", token);

            return this;
        }
    }
}
