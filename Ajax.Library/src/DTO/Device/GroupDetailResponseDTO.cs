/*
 * One security group as returned by the group endpoints: name, state, whether bulk arm and disarm
 * include it, its images, and its two-stage arming settings.
 */
namespace Ajax.Library.DTO.Device
{
    public class GroupDetailResponseDTO
    {
        public string id { get; set; }
        public ImageUrls imageUrls { get; set; }
        public string groupName { get; set; }
        public bool bulkArmInvolved { get; set; }
        public bool bulkDisarmInvolved { get; set; }
        public string state { get; set; }
        public TwoStageArming twoStageArming { get; set; }
    }

    public class ImageUrls
    {
        public string small { get; set; }
        public string medium { get; set; }
        public string big { get; set; }
    }

    /// <summary>
    /// Two-stage arming flag, with separate states for arming started from the application and
    /// arming started from a device.
    /// </summary>
    public class TwoStageArming
    {
        public bool enabled { get; set; }
        public string applicationTriggeredArmingState { get; set; }
        public string deviceTriggeredArmingState { get; set; }
    }
}
