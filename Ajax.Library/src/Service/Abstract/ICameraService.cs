/*
 * Camera queries for a user's hub. Fetching a single camera still returns the list-shaped
 * CamerasResponseDTO.
 */
using Ajax.Library.DTO.Camera;
using System.Threading.Tasks;

namespace Ajax.Library.Service.Abstract
{
    public interface ICameraService
    {
        Task<CamerasResponseDTO> GetAllCamerasByUserIdAndHubId(string userId, string hubId);
        Task<CamerasResponseDTO> GetCameraByUserIdAndHubId(string userId, string hubId, string cameraId);
    }
}
