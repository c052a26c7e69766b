/*
 * Group arming reply that carries a token alongside the common response fields.
 */
using Ajax.Library.DTO.Base;

namespace Ajax.Library.DTO.Group
{
    public class GroupArmingCommandResponseDTO : ResponseDTO
    {
        public string token { get; set; }
    }
}
