using Ajax.Library.DTO.Device;
using Ajax.Library.DTO.Group;
using System.Threading.Tasks;

namespace Ajax.Library.Service.Abstract
{
    /// <summary>
    /// Group reads and group arming. The GroupService implementation puts the ids into the endpoint
    /// templates with string.Format, so a null id becomes an empty path segment instead of raising
    /// an error. Ids go into the path in the order of the parameters: user or company, then hub,
    /// then group.
    /// </summary>
    public interface IGroupService
    {
        /// <summary>
        /// Debe retornar los grupos por la IdUsuario y Idhub
        /// </summary>
        /// <param name="userId">Clave Única Global del Usuario</param>
        /// <param name="hubId">Seleccione el hub la cual está interesado en consulta | Puede seleccionar Todos todos los HUB's mediante el valor 'ALL'</param>
        Task<GroupResponseDTO> GetAllGroupsByUserIdAndHubId(string userId, string hubId);

        /// <summary>
        /// Debe retornar los grupos por la IdCompany y Idhub
        /// </summary>
        /// <param name="companyId">Clave Única Global de la Compañía del usuario</param>
        /// <param name="hubId">Seleccione el hub la cual está interesado en consulta | Puede seleccionar Todos todos los HUB's mediante el valor 'ALL'</param>
        Task<GroupResponseDTO> GetAllGroupsByCompanyIdAndHubId(string companyId, string hubId);

        /// <summary>
        /// Debe enviar ordenes de armado y desarmado al sistema de seguridad de un grupo.
        /// Si el grupo a armar tuviese una zona en estado violado el sistema retornará la
        /// acción “NIGHT_MODE.” En caso no tuviese ninguna violación entonces retornará "ARM"
        /// En el caso que el grupo a armar estuviese desarmado retornará “DISARM”
        /// </summary>
        /// <param name="userId">Clave Única Global del Usuario</param>
        /// <param name="hubId">Seleccione el hub de donde desea enviar su comando.</param>
        /// <param name="request">Dto Request Body</param>
        /// <param name="groupId"> Seleccionar el identificador único del Grupo</param>
        Task<GroupArmingCommandResponseDTO> ArmingCommandByUserIdAndHubId(GroupArmingCommandRequestDTO request, string userId, string hubId, string groupId);
    }
}
