/*
 * Hub list response for a user; the constructor starts Detail as an empty list.
 */
using Ajax.Library.DTO.Base;
using Ajax.Library.DTO.Common;
using System.Collections.Generic;

namespace Ajax.Library.DTO.Hub
{
    public class UserHubResponseDTO : ResponseDTO
    {
        public UserHubResponseDTO()
        {
            Detail = new List<UserHubDetailResponseDTO>();
        }

        public List<UserHubDetailResponseDTO> Detail { get; set; }
    }

    /// <summary>
    /// One hub entry: id, color, name and state. IHubService returns this list shape both for all
    /// of a user's hubs and for a single hub's detail.
    /// </summary>
    public class UserHubDetailResponseDTO
    {
        public string id { get; set; }
        public string color { get; set; }
        public string name { get; set; }
        public string state { get; set; }
    }
}
