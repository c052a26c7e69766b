using System.Collections.Generic;

namespace AjaxSecurity
{
    /// <summary>
    /// The shape of SiaData.json: one entry per Ajax device, written and read with Newtonsoft.
    /// </summary>
    public class DeviceStorage
    {
        public List<DeviceDetailStorageDto> Devices { get; set; } = new List<DeviceDetailStorageDto>();
    }

    /// <summary>
    /// A DeviceSiaId of 0 means the device has no SIA id and makes no zone.
    /// </summary>
    public class DeviceDetailStorageDto
    {
        public string DeviceName { get; set; }
        public string DeviceGroupID { get; set; }
        public string DeviceId { get; set; }
        public string DeviceType { get; set; }
        public int DeviceSiaId { get; set; }
    }
}
