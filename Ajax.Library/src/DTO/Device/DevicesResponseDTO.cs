/*
 * Device list response whose constructor starts Detail as an empty list, so readers need no null
 * check on a response that is never filled.
 */
using Ajax.Library.DTO.Base;
using System.Collections.Generic;

namespace Ajax.Library.DTO.Device
{
    public class DevicesResponseDTO : ResponseDTO
    {
        public readonly Dictionary<string, int[]> _colorRanges;
        public DevicesResponseDTO()
        {
            Detail = new List<DeviceDetailResponseDTO>();
        }

        public List<DeviceDetailResponseDTO> Detail { get; set; }
    }
}
