/*
 * Summary response that pairs each hub id with the user's binding role on that hub. Detail starts
 * as an empty list, so a response that is never filled has no entries.
 */
using Ajax.Library.DTO.Base;
using System.Collections.Generic;

namespace Ajax.Library.DTO.Hub
{
    public class UserHubSummaryResponseDTO : ResponseDTO
    {
        public UserHubSummaryResponseDTO()
        {
            Detail = new List<UserHubSummaryDetailResponseDTO>();
        }

        public List<UserHubSummaryDetailResponseDTO> Detail { get; set; }
    }

    public class UserHubSummaryDetailResponseDTO
    {
        public string hubId { get; set; }
        public string hubBindingRole { get; set; }
    }
}
