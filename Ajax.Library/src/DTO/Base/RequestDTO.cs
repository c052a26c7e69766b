/*
 * Empty base shared by the request bodies; it adds no serialized fields.
 */
namespace Ajax.Library.DTO.Base
{
    public class RequestDTO
    {
    }
}
