/*
 * Looks up a user by username and phone, with the same signature as IUserService.FindUser.
 */
using Ajax.Library.DTO.User;
using System.Net.Http;
using System.Threading.Tasks;

namespace Ajax.Library.Service.Abstract
{
    public interface IProService
    {
        Task<FindUserResponseDTO> FindUser(string username, string phone);
    }
}
