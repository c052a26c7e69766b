/*
 * Body for linking a new device to a hub: target room and group, display name, QR code and binding
 * type.
 */
using Ajax.Library.DTO.Base;

namespace Ajax.Library.DTO.Device
{
    public class LinkDeviceRequestDTO : RequestDTO
    {
        public string roomId { get; set; }
        public string groupId { get; set; }
        public string deviceName { get; set; }
        public string deviceQrCode { get; set; }
        public string deviceBindingType { get; set; }
    }
}
