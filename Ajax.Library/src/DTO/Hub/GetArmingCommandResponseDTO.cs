/*
 * Status text returned by IHubService.GetArmingCommandByUserIdAndHubId, which looks up an arming
 * command by token.
 */
using Ajax.Library.DTO.Base;

namespace Ajax.Library.DTO.Hub
{
    public class GetArmingCommandResponseDTO : ResponseDTO
    {
        public string status { get; set; }
    }
}
