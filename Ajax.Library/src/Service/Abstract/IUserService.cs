/*
 * Finds a user by login and phone, and fetches a profile by user id; UserService implements both.
 */
using Ajax.Library.DTO.User;
using System.Threading.Tasks;

namespace Ajax.Library.Service.Abstract
{
    public interface IUserService
    {
        Task<FindUserResponseDTO> FindUser(string username, string phone);
        Task<UserResponseDTO> GetUserById(string userId);
    }
}
