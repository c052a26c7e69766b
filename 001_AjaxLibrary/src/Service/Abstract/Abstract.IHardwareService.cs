using System;
using System.Net.Http;

namespace Ajax.Library.Service.Abstract
{
    public abstract class IHardwareService
    {
        public static HttpClient _client = new HttpClient();

        public IHardwareService SetUrl(string baseUrl)
        {
            // Every service shares this one static client. Only the first base URL is ever
            // applied, and every later call wipes all default headers, session tokens included.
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
            _client.DefaultRequestHeaders.Add("x-session-token", token);

            return this;
        }
    }
}
