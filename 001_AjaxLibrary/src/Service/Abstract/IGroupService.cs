using Ajax.Library.DTO.Device;
using Ajax.Library.DTO.Group;
using System.Threading.Tasks;

namespace Ajax.Library.Service.Abstract
{
    /// <summary>
    /// Group listing and group arming.
    /// </summary>
    public interface IGroupService
    {
        Task<GroupResponseDTO> GetAllGroupsByUserIdAndHubId(string userId, string hubId);
        Task<GroupResponseDTO> GetAllGroupsByCompanyIdAndHubId(string companyId, string hubId);
        Task<GroupArmingCommandResponseDTO> ArmingCommandByUserIdAndHubId(GroupArmingCommandRequestDTO request, string userId, string hubId, string groupId);
    }
}
