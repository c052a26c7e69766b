/*
 * One room: its id, display name, and image URLs in three sizes.
 */
using Ajax.Library.DTO.Common;

namespace Ajax.Library.DTO.Room
{
    public class RoomDetailResponseDTO
    {
        public string id { get; set; }
        public ImageUrlResponseDTO imageUrls { get; set; }
        public string roomName { get; set; }
    }
}
