/*
 * Names the configurable attributes the driver reads, one enum member per setting.
 */
namespace AjaxSecurity
{
    public enum AjaxAttributes
    {
        HubId,
        UserName,
        ArmingPin,
        DevicePin,
        SiaListenPort,
        LicenceKey
    }
}
