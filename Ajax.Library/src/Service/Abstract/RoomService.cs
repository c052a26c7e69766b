/*
 * Reads rooms for a hub, either the whole list or one room, keyed by company or by user. Each
 * request uses this service's client with its current headers. List calls replace Detail with the
 * parsed array, while single-room calls append one parsed room to a Detail that must already
 * exist. The status is copied from the HTTP response and never gates the parse.
 */
using Ajax.Library.DTO.Room;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Ajax.Library.Service.Abstract
{
    public class RoomService : IHardwareService, IRoomService
    {
        public async Task<RoomsResponseDTO> GetAllRoomsByCompanyIdAndHubId(string companyId, string hubId)
        {
            RoomsResponseDTO result = new RoomsResponseDTO();

            // companyId and hubId fill the template's first two format slots as given, without
            // URL-encoding.
            var uri = string.Format(Constant.HardwareEndpoints.GetAllRoomsByCompanyIdAndHubIdEndpoint, companyId, hubId);

            HttpResponseMessage response = await _client.GetAsync(uri);

            // An empty body deserializes to null, so Detail can come back null.
            result.Detail = JsonConvert.DeserializeObject<List<RoomDetailResponseDTO>>(await response.Content.ReadAsStringAsync());
            result.StatusCode = ((int)response.StatusCode);
            return result;
        }

        public async Task<RoomsResponseDTO> GetAllRoomsByUserIdAndHubId(string userId, string hubId)
        {
            RoomsResponseDTO result = new RoomsResponseDTO();

            var uri = string.Format(Constant.HardwareEndpoints.GetAllRoomsByUserIdAndHubIdEndpoint, userId, hubId);

            HttpResponseMessage response = await _client.GetAsync(uri);

            result.Detail = JsonConvert.DeserializeObject<List<RoomDetailResponseDTO>>(await response.Content.ReadAsStringAsync());
            result.StatusCode = ((int)response.StatusCode);
            return result;
        }

        public async Task<RoomsResponseDTO> GetRoomByCompanyIdAndHubId(string companyId, string hubId, string roomId)
        {
            RoomsResponseDTO result = new RoomsResponseDTO();

            // roomId is the third format argument after companyId and hubId.
            var uri = string.Format(Constant.HardwareEndpoints.GetRoomByCompanyIdAndHubIdEndpoint, companyId, hubId, roomId);

            HttpResponseMessage response = await _client.GetAsync(uri);

            // An empty body appends a null entry, so Detail holds one element either way.
            result.Detail.Add(JsonConvert.DeserializeObject<RoomDetailResponseDTO>(await response.Content.ReadAsStringAsync()));
            result.StatusCode = ((int)response.StatusCode);
            return result;

        }

        public async Task<RoomsResponseDTO> GetRoomByUserIdAndHubId(string userId, string hubId, string roomId)
        {
            RoomsResponseDTO result = new RoomsResponseDTO();

            var uri = string.Format(Constant.HardwareEndpoints.GetRoomByUserIdAndHubIdEndpoint, userId, hubId, roomId);

            HttpResponseMessage response = await _client.GetAsync(uri);

            // Same shape as the company lookup, keyed by userId instead.
            result.Detail.Add(JsonConvert.DeserializeObject<RoomDetailResponseDTO>(await response.Content.ReadAsStringAsync()));

            result.StatusCode = ((int)response.StatusCode);

            return result;
        }
    }
}
