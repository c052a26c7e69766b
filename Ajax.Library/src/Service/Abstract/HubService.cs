using Ajax.Library.DTO.Hub;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Ajax.Library.Service.Abstract
{
    /// <summary>
    /// Hub reads and hub-level commands. Every request goes over this service's client with
    /// whatever default headers it holds at that moment.
    /// </summary>
    public class HubService : IHardwareService, IHubService
    {
        public async Task<UserHubResponseDTO> GetUserHubsById(string userId)
        {
            UserHubResponseDTO result = new UserHubResponseDTO();

            var listUri = string.Format(Constant.HardwareEndpoints.GetUserHubsByIdEndpoint, userId);

            HttpResponseMessage listResponse = await _client.GetAsync(listUri);

            List<UserHubSummaryDetailResponseDTO> hubSummaries = JsonConvert.DeserializeObject<List<UserHubSummaryDetailResponseDTO>>(await listResponse.Content.ReadAsStringAsync()) ?? new List<UserHubSummaryDetailResponseDTO>();

            // One list request, then one detail request per hub, sent one after another: 3 hubs
            // cost 4 requests. Detail keeps the order of the summary list.
            foreach (var hubSummary in hubSummaries)
            {
                var detailUri = string.Format(Constant.HardwareEndpoints.GetUserHubByUserIdAndHubIdEndpoint, userId, hubSummary.hubId);

                HttpResponseMessage detailResponse = await _client.GetAsync(detailUri);

                result.Detail.Add(JsonConvert.DeserializeObject<UserHubDetailResponseDTO>(await detailResponse.Content.ReadAsStringAsync()));
            }
            // StatusCode reflects only the list request. Each per-hub reply is added as parsed,
            // whatever its own status.
            result.StatusCode = (int)listResponse.StatusCode;

            return result;
        }

        /// <summary>
        /// Usado para consultar los HUBs de un usuario, mediante su identificador Global
        /// </summary>
        /// <param name="userId"> Clave Única Global del Usuario </param>
        /// <param name="hubId">Seleccione el Hub al que está interesado en consulta | Seleccione todos los HUB's mediante el valor 'ALL</param>
        public async Task<UserHubResponseDTO> GetUserHubDetailByUserIdAndHubId(string userId, string hubId)
        {
            UserHubResponseDTO result = new UserHubResponseDTO();

            var uri = string.Format(Constant.HardwareEndpoints.GetUserHubByUserIdAndHubIdEndpoint, userId, hubId);

            HttpResponseMessage response = await _client.GetAsync(uri);

            // The single reply is wrapped in Detail so the result has the same shape as
            // GetUserHubsById.
            result.Detail.Add(JsonConvert.DeserializeObject<UserHubDetailResponseDTO>(await response.Content.ReadAsStringAsync()));

            result.StatusCode = (int)response.StatusCode;
            return result;
        }

        public async Task<GetArmingCommandResponseDTO> GetArmingCommandByUserIdAndHubId(string token, string userId, string hubId)
        {
            GetArmingCommandResponseDTO result = new GetArmingCommandResponseDTO();

            // This reads the same endpoint that the arming PUT writes to. The token goes on this
            // request alone; an empty token sends none.
            var request = new HttpRequestMessage(HttpMethod.Get, string.Format(Constant.HardwareEndpoints.ArmingCommandByUserIdAndHubIdEndpoint, userId, hubId));
            if (!string.IsNullOrEmpty(token))
                request.Headers.Add("token", token);

            HttpResponseMessage response = await _client.SendAsync(request);

            result = JsonConvert.DeserializeObject<GetArmingCommandResponseDTO>(await response.Content.ReadAsStringAsync()) ?? result;

            result.StatusCode = (int)response.StatusCode;

            return result;
        }

        public async Task<ArmingCommandResponseDTO> ArmingCommandByUserIdAndHubId(ArmingCommandRequestDTO request, string userId, string hubId)
        {

            StringContent dataContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

            ArmingCommandResponseDTO result = new ArmingCommandResponseDTO();

            HttpResponseMessage response = await _client.PutAsync(string.Format(Constant.HardwareEndpoints.ArmingCommandByUserIdAndHubIdEndpoint, userId, hubId),
                dataContent);

            // Only 202 Accepted is parsed. For any other status the result carries just the status
            // code.
            if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
            {
                result = JsonConvert.DeserializeObject<ArmingCommandResponseDTO>(await response.Content.ReadAsStringAsync());
            }

            result.StatusCode = (int)response.StatusCode;

            return result;
        }

        /// <summary>
        /// Endpoint usado para enviar una alerta de pánico al centro de seguridad.
        /// </summary>
        /// <param name="userId">Clave Única Global del Usuario</param>
        /// <param name="hubId">Ingrese el hub de la cual está interesado consultar. | Puede seleccionar todos los Hub's mediante el valor 'ALL'</param>
        public async Task<PanicCommandResponseDTO> PanicCommandByUserIdAndHubId(PanicCommandRequestDTO request, string userId, string hubId)
        {
            StringContent dataContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

            PanicCommandResponseDTO result = new PanicCommandResponseDTO();

            HttpResponseMessage response = await _client.PutAsync(string.Format(Constant.HardwareEndpoints.PanicCommandByUserIdAndHubIdEndpoint, userId, hubId),
                dataContent);

            // Panic expects 200 OK, unlike arming's 202. Any other status returns only the code.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                result = JsonConvert.DeserializeObject<PanicCommandResponseDTO>(await response.Content.ReadAsStringAsync());
            }
            result.StatusCode = (int)response.StatusCode;
            return result;
        }



    }
}
