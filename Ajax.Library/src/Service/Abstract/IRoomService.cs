/*
 * Room queries for a hub, addressed by user id or by company id. Both list and single-room calls
 * return RoomsResponseDTO, and they match the four room paths in HardwareEndpoints.
 */
using Ajax.Library.DTO.Room;
using System.Threading.Tasks;

namespace Ajax.Library.Service.Abstract
{
    public interface IRoomService
    {
        Task<RoomsResponseDTO> GetAllRoomsByUserIdAndHubId(string userId, string hubId);
        Task<RoomsResponseDTO> GetRoomByUserIdAndHubId(string userId, string hubId, string roomId);

        Task<RoomsResponseDTO> GetAllRoomsByCompanyIdAndHubId(string companyId, string hubId);
        Task<RoomsResponseDTO> GetRoomByCompanyIdAndHubId(string companyId, string hubId, string roomId);
    }
}
