/*
 * Finds a pro user with a single GET by login and an optional phone, and returns the parsed reply
 * with the HTTP status attached.
 */
using Ajax.Library.Constant;
using Ajax.Library.DTO.User;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;

namespace Ajax.Library.Service.Abstract
{
    public class ProService : IHardwareService, IProService
    {
        public async Task<FindUserResponseDTO> FindUser(string username, string phone)
        {
            FindUserResponseDTO result = new FindUserResponseDTO();

            // URL-encoding keeps characters such as & or + from breaking the query; for example,
            // "a+b@x" becomes "a%2bb%40x".
            var encodedUsername = HttpUtility.UrlEncode(username);
            var uri = HardwareEndpoints.FindProUserEndpoint + "?login=" + encodedUsername;

            // Phone is appended only when non-empty; otherwise the query carries login alone.
            if (!string.IsNullOrEmpty(phone))
                uri = uri + "&phone=" + HttpUtility.UrlEncode(phone);

            HttpResponseMessage response = await _client.GetAsync(uri);
            // An empty body keeps the blank DTO, so StatusCode can still be set.
            result = JsonConvert.DeserializeObject<FindUserResponseDTO>(await response.Content.ReadAsStringAsync()) ?? result;
            result.StatusCode = (int)response.StatusCode;
            return result;
        }
    }
}
