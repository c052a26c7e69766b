/*
 * One camera as returned by the camera endpoints: its room, name, service type, stream URL, DVR
 * flag, parent camera, and two flags for stream access by the current user and by any user.
 */
namespace Ajax.Library.DTO.Camera
{
    public class CameraDetailResponseDTO
    {
        public string id { get; set; }
        public string roomId { get; set; }
        public string name { get; set; }
        public string serviceType { get; set; }
        public string streamDataUrl { get; set; }
        public bool dvr { get; set; }
        public string parentCameraId { get; set; }
        public bool streamAccessDeniedToCurrentUser { get; set; }
        public bool streamAvailableToAnyUser { get; set; }
    }
}
