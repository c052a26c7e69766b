/*
 * Hub arming reply that carries a token alongside the common response fields.
 */
using Ajax.Library.DTO.Base;

namespace Ajax.Library.DTO.Hub
{
    public class ArmingCommandResponseDTO : ResponseDTO
    {
        public string token { get; set; }
    }
}
