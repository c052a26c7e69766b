/*
 * Room list response. IRoomService returns this shape for both list and single-room lookups, and
 * Detail starts empty.
 */
using Ajax.Library.DTO.Base;
using System.Collections.Generic;

namespace Ajax.Library.DTO.Room
{
    public class RoomsResponseDTO : ResponseDTO
    {
        public RoomsResponseDTO()
        {
            Detail = new List<RoomDetailResponseDTO>();
        }

        public List<RoomDetailResponseDTO> Detail { get; set; }
    }
}
