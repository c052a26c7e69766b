/*
 * Device operations on a hub, addressed either through a user id or through a company id. Every
 * read, including a single-device lookup, returns the list-shaped DevicesResponseDTO.
 */
using Ajax.Library.DTO.Base;
using Ajax.Library.DTO.Device;
using System.Threading.Tasks;

namespace Ajax.Library.Service.Abstract
{
    public interface IDeviceService
    {
        Task<DevicesResponseDTO> GetAllDevicesByUserIdAndHubId(string userId, string hubId);
        Task<DevicesResponseDTO> GetDeviceByUserIdAndHubId(string userId, string hubId, string deviceId);
        Task<DevicesResponseDTO> GetSocketDevicesByUserIdAndHubId(string userId, string hubId);
        Task<DevicesResponseDTO> GetAllDevicesByCompanyIdAndHubId(string companyId, string hubId);
        Task<DevicesResponseDTO> GetDeviceByCompanyIdAndHubId(string companyId, string hubId, string deviceId);
        Task<DevicesResponseDTO> LinkDeviceByUserIdAndHubId(LinkDeviceRequestDTO request, string userId, string hubId);
        /// <summary>
        /// Commands return only the base ResponseDTO, so callers get status and error data but no
        /// typed payload.
        /// </summary>
        Task<ResponseDTO> SendCommandByUserIdAndHubId(CommandDeviceRequestDTO request, string userId, string hubId, string deviceId);
    }
}
