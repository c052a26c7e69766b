/*
 * Camera list response. The constructor sets Detail to an empty list, so a response that is never
 * filled yields no items rather than null.
 */
using Ajax.Library.DTO.Base;
using System.Collections.Generic;

namespace Ajax.Library.DTO.Camera
{
    public class CamerasResponseDTO : ResponseDTO
    {
        public CamerasResponseDTO()
        {
            Detail = new List<CameraDetailResponseDTO>();
        }

        public List<CameraDetailResponseDTO> Detail { get; set; }
    }
}
