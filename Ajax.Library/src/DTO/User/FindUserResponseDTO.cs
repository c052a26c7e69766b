/*
 * User lookup result: the matched user id and its confirmed flag.
 */
using Ajax.Library.DTO.Base;

namespace Ajax.Library.DTO.User
{
    public class FindUserResponseDTO : ResponseDTO
    {
        public string userId { get; set; }
        public bool confirmed { get; set; }
    }
}
