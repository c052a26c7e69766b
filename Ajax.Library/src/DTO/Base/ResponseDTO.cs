/*
 * Base for every response. Services set StatusCode from the HTTP reply after deserializing the
 * body.
 */
namespace Ajax.Library.DTO.Base
{
    public class ResponseDTO
    {
        public int StatusCode { get; set; }
        public ErrorMessage ErrorMessage { get; set; }
        public string Content { get; set; }
    }
}
