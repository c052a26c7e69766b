/*
 * Reads a hub's groups by user or by company and sends group arming commands, using this service's
 * client with its current headers. The list calls replace Detail with the parsed array, which is
 * null when the body is empty. The arming call treats only 202 Accepted as success and returns the
 * parsed reply. Any other status returns a fresh DTO holding the raw body, the status and a fixed
 * marker in token.
 */
using Ajax.Library.Constant;
using Ajax.Library.DTO.Device;
using Ajax.Library.DTO.Group;
using Ajax.Library.Service.Abstract;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Ajax.Library.Service.Concrete
{
    public class GroupService : IHardwareService, IGroupService
    {
        public async Task<GroupResponseDTO> GetAllGroupsByUserIdAndHubId(string userId, string hubId)
        {
            GroupResponseDTO result = new GroupResponseDTO();

            var uri = string.Format(HardwareEndpoints.GetAllGroupsByUserIdAndHubIdEndpoint, userId, hubId);

            HttpResponseMessage response = await _client.GetAsync(uri);

            // Replaces Detail wholesale with the parsed list; an empty body leaves it null.
            result.Detail = JsonConvert.DeserializeObject<List<GroupDetailResponseDTO>>(await response.Content.ReadAsStringAsync());
            result.StatusCode = (int)response.StatusCode;
            return result;
        }

        public async Task<GroupResponseDTO> GetAllGroupsByCompanyIdAndHubId(string companyId, string hubId)
        {
            GroupResponseDTO result = new GroupResponseDTO();

            var uri = string.Format(HardwareEndpoints.GetAllGroupsByCompanyIdAndHubIdEndpoint, companyId, hubId);

            HttpResponseMessage response = await _client.GetAsync(uri);

            result.Detail = JsonConvert.DeserializeObject<List<GroupDetailResponseDTO>>(await response.Content.ReadAsStringAsync());
            result.StatusCode = (int)response.StatusCode;
            return result;
        }

        public async Task<GroupArmingCommandResponseDTO> ArmingCommandByUserIdAndHubId(GroupArmingCommandRequestDTO request, string userId, string hubId, string groupId)
        {
            StringContent dataContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

            GroupArmingCommandResponseDTO result = new GroupArmingCommandResponseDTO();

            // PUT with the request as UTF-8 JSON; groupId is the third format argument after
            // userId and hubId.
            HttpResponseMessage response = await _client.PutAsync(string.Format(HardwareEndpoints.GroupArmingCommandByUserIdAndHubIdEndpoint, userId, hubId, groupId),
                dataContent);

            // Both branches below replace result, so this assignment does not reach the caller.
            result.StatusCode = (int)response.StatusCode;

            // The body is read once up front so that either branch can use it.
            var respuesta = await response.Content.ReadAsStringAsync();

            // Only 202 Accepted counts as success; its parsed body becomes the result, with the status.
            if (response.StatusCode == HttpStatusCode.Accepted)
            {
                result = JsonConvert.DeserializeObject<GroupArmingCommandResponseDTO>(respuesta);
                // Needed because the parsed object replaced the one stamped above.
                result.StatusCode = (int)response.StatusCode;
            }
            else
            {
                // On failure the raw body stays in Content for the caller, and token holds the
                // fixed text "arm failed" rather than a session token.
                result = new GroupArmingCommandResponseDTO
                {
                    Content = respuesta,
                    StatusCode = (int)response.StatusCode,
                    token = "arm failed"

                };
            }

            return result;
        }
    }
}
