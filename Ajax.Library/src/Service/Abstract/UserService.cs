/*
 * Implements user lookups over HTTP through _client. Each method builds a relative path from
 * HardwareEndpoints and sends a GET. It then deserializes the body with Json.NET and writes the
 * HTTP status onto the result, whether or not the call succeeded.
 */
using Ajax.Library.Constant;
using Ajax.Library.DTO.Base;
using Ajax.Library.DTO.User;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Web;

namespace Ajax.Library.Service.Abstract
{
    public class UserService : IHardwareService, IUserService
    {
        public UserService()
        {
        }

        public async Task<FindUserResponseDTO> FindUser(string username, string phone)
        {
            var result = new FindUserResponseDTO();
            var url = HardwareEndpoints.FindUserEndpoint + "?login=" + HttpUtility.UrlEncode(username);
            if (!string.IsNullOrEmpty(phone))
            {
                url += "&phone=" + HttpUtility.UrlEncode(phone);
            }

            var response = await _client.GetAsync(
           url);
            var jsonResult = await response.Content.ReadAsStringAsync();
            // An empty or JSON null body deserializes to null, so the blank result is kept and
            // still receives the status code.
            result = JsonConvert.DeserializeObject<FindUserResponseDTO>(jsonResult) ?? result;
            result.StatusCode = (int)response.StatusCode;
            return result;
        }

        public async Task<UserResponseDTO> GetUserById(string userId)
        {
            var result = new UserResponseDTO();
            var response = await _client.GetAsync(string.Format(
            HardwareEndpoints.UserByIdEndpoint, userId));
            var jsonResult = await response.Content.ReadAsStringAsync();
            result = JsonConvert.DeserializeObject<UserResponseDTO>(jsonResult) ?? result;
            result.StatusCode = (int)response.StatusCode;
            return result;
        }
    }
}
