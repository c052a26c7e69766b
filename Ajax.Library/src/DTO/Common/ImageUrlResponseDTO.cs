/*
 * Image URLs in three sizes for a room or a user picture.
 */
namespace Ajax.Library.DTO.Common
{
    public class ImageUrlResponseDTO
    {
        public string small { get; set; }
        public string medium { get; set; }
        public string big { get; set; }
    }
}
