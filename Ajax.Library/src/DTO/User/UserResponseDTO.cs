/*
 * Profile of one user as returned by UserService.GetUserById: phone, first name, language,
 * agreement version, login, attached company id and image URLs.
 */
using Ajax.Library.DTO.Base;
using Ajax.Library.DTO.Common;

namespace Ajax.Library.DTO.User
{
    public class UserResponseDTO : ResponseDTO
    {
        public string phone { get; set; }
        public string firstName { get; set; }
        public string language { get; set; }
        public int agreementVersion { get; set; }
        public string login { get; set; }
        public string attachedCompanyId { get; set; }
        public ImageUrlResponseDTO ImageUrls { get; set; }
    }
}
