/*
 * Body of a device command: the command text and the target device type.
 */
using Ajax.Library.DTO.Base;

namespace Ajax.Library.DTO.Device
{
    public class CommandDeviceRequestDTO : RequestDTO
    {
        public string command { get; set; }
        public string deviceType { get; set; }
    }
}
