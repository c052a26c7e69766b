using Ajax.Library.DTO.Camera;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Ajax.Library.Service.Abstract
{
    /// <summary>
    /// Camera reads only, sent over this service's client with the headers currently set on it.
    /// </summary>
    public class CameraService : IHardwareService, ICameraService
    {

        public async Task<CamerasResponseDTO> GetAllCamerasByUserIdAndHubId(string userId, string hubId)
        {
            CamerasResponseDTO result = new CamerasResponseDTO();

            var uri = string.Format(Constant.HardwareEndpoints.GetAllCamerasByUserIdAndHubIdEndpoint,userId, hubId);

            HttpResponseMessage response = await _client.GetAsync(uri);

            // The body is parsed as a JSON array whatever the status code. An object-shaped error
            // body makes DeserializeObject throw.
            result.Detail = JsonConvert.DeserializeObject<List<CameraDetailResponseDTO>>(await response.Content.ReadAsStringAsync());
            result.StatusCode = ((int)response.StatusCode);
            return result;
        }
        /// <summary>
        /// Este endpoint se utiliza para obtener la información de la cámara proporcionada en los parámetros.
        /// </summary>
        /// <param name="userId"> Clave Única Global del Usuario </param>
        /// <param name="hubId"> Ingrese el hub de la que desea consultar.</param>
        /// <param name="cameraId">Ingrese el identificador único de la cámara.</param>
        public async Task<CamerasResponseDTO> GetCameraByUserIdAndHubId(string userId, string hubId, string cameraId)
        { 
            CamerasResponseDTO result = new CamerasResponseDTO();

            var uri = string.Format(Constant.HardwareEndpoints.GetCameraByUserIdAndHubIdEndpoint, userId, hubId, cameraId);

            HttpResponseMessage response = await _client.GetAsync(uri);

            // The single camera is wrapped in Detail so it has the same shape as the list result.
            result.Detail.Add(JsonConvert.DeserializeObject<CameraDetailResponseDTO>(await response.Content.ReadAsStringAsync()));
            result.StatusCode = ((int)response.StatusCode);
            return result;
        }


    }
}
