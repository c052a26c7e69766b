/*
 * Reads devices from the hardware API, either as a list or one at a time, keyed by company or by
 * user plus hub, and also links devices and sends commands. Each request uses this service's
 * client with whatever headers it holds. List calls replace Detail with the parsed array, and
 * single-device calls add one parsed entry to Detail. GetSocketDevicesByUserIdAndHubId chains the
 * calls: one list fetch, then one detail fetch per socket, so three sockets cost four requests. No
 * method checks the status before parsing; StatusCode only carries it back.
 */
using Ajax.Library.DTO.Base;
using Ajax.Library.DTO.Device;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Ajax.Library.Service.Abstract
{
    public class DeviceService : IHardwareService, IDeviceService
    {
        public async Task<DevicesResponseDTO> GetAllDevicesByCompanyIdAndHubId(string companyId, string hubId)
        {
            DevicesResponseDTO result = new DevicesResponseDTO();

            var uri = string.Format(Constant.HardwareEndpoints.GetAllDevicesByCompanyIdAndHubIdEndpoint, companyId, hubId);

            HttpResponseMessage response = await _client.GetAsync(uri);

            // Replaces Detail wholesale; an empty body deserializes to null, leaving Detail null.
            result.Detail = JsonConvert.DeserializeObject<List<DeviceDetailResponseDTO>>(await response.Content.ReadAsStringAsync());
            result.StatusCode = (int)response.StatusCode;
            return result;
        }
        public async Task<DevicesResponseDTO> GetAllDevicesByUserIdAndHubId(string userId, string hubId)
        {
            // Public entry that delegates to the private fetch, which
            // GetSocketDevicesByUserIdAndHubId also calls directly.
            return await ObtainAllDevicesByUserIdAndHubId(userId, hubId);
        }

        private async Task<DevicesResponseDTO> ObtainAllDevicesByUserIdAndHubId(string userId, string hubId)
        {
            DevicesResponseDTO result = new DevicesResponseDTO();

            var uri = string.Format(Constant.HardwareEndpoints.GetAllDevicesByUserIdAndHubIdEndpoint, userId, hubId);

            HttpResponseMessage response = await _client.GetAsync(uri);

            result.Detail = JsonConvert.DeserializeObject<List<DeviceDetailResponseDTO>>(await response.Content.ReadAsStringAsync());
            result.StatusCode = (int)response.StatusCode;
            return result;
        }

        public async Task<DevicesResponseDTO> GetSocketDevicesByUserIdAndHubId(string userId, string hubId)
        {
            DevicesResponseDTO socketResult = new DevicesResponseDTO();

            var allDevicesResult = await ObtainAllDevicesByUserIdAndHubId(userId, hubId);

            // Detail must be non-null here, so the list reply has to parse to an array; the match
            // on "Socket" is exact and case-sensitive.
            var socketDevices = allDevicesResult.Detail.Where(x => x.deviceType == "Socket").ToList();

            foreach (var device in socketDevices)
            {
                // Awaited inside the loop, so detail requests go out one after another, not in
                // parallel.
                var serviceResult = await this.GetDeviceByUserIdAndHubId(userId, hubId, device.id);
                // FirstOrDefault picks the single entry GetDeviceByUserIdAndHubId added to its own
                // result.
                socketResult.Detail.Add(serviceResult.Detail.FirstOrDefault());
            }
            // The status reflects only whether any socket came back, not the HTTP codes: two
            // sockets give 200, and no sockets give 400 even when the list call returned 200.
            socketResult.StatusCode = socketResult.Detail.Count > 0 ? (int)System.Net.HttpStatusCode.OK : (int)System.Net.HttpStatusCode.BadRequest;

            return socketResult;
        }


        public async Task<DevicesResponseDTO> GetDeviceByCompanyIdAndHubId(string companyId, string hubId, string deviceId)
        {
            DevicesResponseDTO result = new DevicesResponseDTO();

            var uri = string.Format(Constant.HardwareEndpoints.GetDeviceByCompanyIdAndHubIdEndpoint, companyId, hubId, deviceId);

            HttpResponseMessage response = await _client.GetAsync(uri);

            // An empty body adds a null entry, so Detail holds one element either way.
            result.Detail.Add(JsonConvert.DeserializeObject<DeviceDetailResponseDTO>(await response.Content.ReadAsStringAsync()));
            result.StatusCode = (int)response.StatusCode;
            return result;
        }

        public async Task<DevicesResponseDTO> GetDeviceByUserIdAndHubId(string userId, string hubId, string deviceId)
        {
            DevicesResponseDTO result = new DevicesResponseDTO();

            var uri = string.Format(Constant.HardwareEndpoints.GetDeviceByUserIdAndHubIdEndpoint, userId, hubId, deviceId);

            HttpResponseMessage response = await _client.GetAsync(uri);

            DeviceDetailResponseDTO device = JsonConvert.DeserializeObject<DeviceDetailResponseDTO>(await response.Content.ReadAsStringAsync());

            // isActive is derived locally: true when any switchState entry equals "SWITCHED_ON"
            // exactly, so ["SWITCHED_OFF","SWITCHED_ON"] gives true and an empty array gives
            // false; both the parsed device and switchState must be non-null.
            device.isActive = device.switchState.Any(x=> x == "SWITCHED_ON");

            result.Detail.Add(device);
            result.StatusCode = (int)response.StatusCode;
            return result;
        }

        /// <summary>
        /// Este endpoint se utiliza para vincular un dispositivo a un hub
        /// </summary>
        /// <param name="userId">Clave Única Global del Usuario</param>
        /// <param name="hubId">Ingrese el hub del cual quiere vincular el dispositivo.</param>
        public async Task<DevicesResponseDTO> LinkDeviceByUserIdAndHubId(LinkDeviceRequestDTO request, string userId, string hubId)
        {
            StringContent dataContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            DevicesResponseDTO result = new DevicesResponseDTO();
            var uri = string.Format(Constant.HardwareEndpoints.LinkDeviceByUserIdAndHubIdEndpoint, userId, hubId);
            HttpResponseMessage response = await _client.PostAsync(uri, dataContent);
            // The link reply is read as a single device and appended to Detail.
            result.Detail.Add(JsonConvert.DeserializeObject<DeviceDetailResponseDTO>(await response.Content.ReadAsStringAsync()));
            result.StatusCode = ((int)response.StatusCode);
            return result;
        }

        /// <summary>
        /// Este endpoint es usado para enviar comandos a un dispositivo en especifíco
        /// </summary>
        /// <param name="request">Comando que se va a enviar al dispositivo</param>
        /// <param name="userId">Clave Única Global del Usuario</param>
        /// <param name="hubId">Seleccione el Hub de donde será enviado el comando.</param>
        /// <param name="deviceId"> Seleccione el Dispositivo al que será enviado el comando.</param>
        public async Task<ResponseDTO> SendCommandByUserIdAndHubId(
            CommandDeviceRequestDTO request, 
            string userId, 
            string hubId, 
            string deviceId)
        {
            StringContent dataContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            ResponseDTO result = new ResponseDTO();
            var uri = string.Format(Constant.HardwareEndpoints.SendCommandByUserIdAndHubIdEndpoint, userId, hubId, deviceId);
            HttpResponseMessage response = await _client.PostAsync(uri, dataContent);
            // The command reply is kept as the raw body string in Content, unparsed.
            result.Content = await response.Content.ReadAsStringAsync();
            result.StatusCode = ((int)response.StatusCode);
            return result;
        }
    }
}
