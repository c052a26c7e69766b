/*
 * Hub reads plus hub-wide arming and panic commands for one user. Arming and panic replies carry a
 * token. GetArmingCommandByUserIdAndHubId takes a token together with the user and hub ids and
 * returns a status.
 */
using System.Threading.Tasks;
using Ajax.Library.DTO.Hub;

namespace Ajax.Library.Service.Abstract
{
    public interface IHubService
    {
        Task<UserHubResponseDTO> GetUserHubsById(string userId);
        Task<UserHubResponseDTO> GetUserHubDetailByUserIdAndHubId(string userId, string hubId);
        Task<GetArmingCommandResponseDTO> GetArmingCommandByUserIdAndHubId(string token, string userId, string hubId);
        Task<ArmingCommandResponseDTO> ArmingCommandByUserIdAndHubId(ArmingCommandRequestDTO request, string userId, string hubId);
        Task<PanicCommandResponseDTO> PanicCommandByUserIdAndHubId(PanicCommandRequestDTO request, string userId, string hubId);
    }
}
