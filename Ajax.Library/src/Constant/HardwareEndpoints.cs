/*
 * Central table of relative REST paths for the hardware API, grouped by resource. Each member is a
 * static, expression-bodied property that returns a fixed literal, so the class holds no state and
 * needs no instance. Paths with placeholders are templates. Callers fill {0}, {1} and {2} with
 * string.Format, as UserService does with UserByIdEndpoint, and some callers add query strings
 * themselves.
 */
namespace Ajax.Library.Constant
{
    public class HardwareEndpoints
    {
        //Auth
        public static string LoginEndpoint => "login";
        public static string RefreshTokenEndpoint => "refresh";

        //Device
        public static string GetAllCamerasByUserIdAndHubIdEndpoint => "user/{0}/hubs/{1}/cameras";
        public static string GetCameraByUserIdAndHubIdEndpoint => "user/{0}/hubs/{1}/cameras/{2}";
        public static string GetAllDevicesByUserIdAndHubIdEndpoint => "user/{0}/hubs/{1}/devices";
        public static string GetDeviceByUserIdAndHubIdEndpoint => "user/{0}/hubs/{1}/devices/{2}";

        public static string GetAllDevicesByCompanyIdAndHubIdEndpoint => "company/{0}/hubs/{1}/devices";
        public static string GetDeviceByCompanyIdAndHubIdEndpoint => "company/{0}/hubs/{1}/devices/{2}";

        /// <summary>
        /// Same text as GetAllDevicesByUserIdAndHubIdEndpoint, so editing one path leaves the other
        /// unchanged.
        /// </summary>
        public static string LinkDeviceByUserIdAndHubIdEndpoint => "user/{0}/hubs/{1}/devices";
        public static string SendCommandByUserIdAndHubIdEndpoint => "user/{0}/hubs/{1}/devices/{2}/command";
        public static string GetAllGroupsByUserIdAndHubIdEndpoint => "user/{0}/hubs/{1}/groups";
        public static string GetAllGroupsByCompanyIdAndHubIdEndpoint => "company/{0}/hubs/{1}/groups";
        public static string GroupArmingCommandByUserIdAndHubIdEndpoint => "user/{0}/hubs/{1}/groups/{2}/commands/arming";

        //Hub
        public static string GetUserHubsByIdEndpoint => "user/{0}/hubs";
        public static string GetUserHubByUserIdAndHubIdEndpoint => "user/{0}/hubs/{1}";
        public static string ArmingCommandByUserIdAndHubIdEndpoint => "user/{0}/hubs/{1}/commands/arming";
        public static string PanicCommandByUserIdAndHubIdEndpoint => "user/{0}/hubs/{1}/commands/panic";
        public static string FindProUserEndpoint => "pro";
        
        //Room
        public static string GetAllRoomsByUserIdAndHubIdEndpoint => "user/{0}/hubs/{1}/rooms";
        public static string GetRoomByUserIdAndHubIdEndpoint => "user/{0}/hubs/{1}/rooms/{2}";
        public static string GetAllRoomsByCompanyIdAndHubIdEndpoint => "company/{0}/hubs/{1}/rooms";
        public static string GetRoomByCompanyIdAndHubIdEndpoint => "company/{0}/hubs/{1}/rooms/{2}";

        //User
        public static string FindUserEndpoint => "user";
        public static string UserByIdEndpoint => "user/{0}";
    }
}
