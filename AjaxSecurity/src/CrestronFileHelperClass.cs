/*
 * Works out where licences, configuration, logs and web content live, according to the platform
 * the program runs on. A static constructor fills every readonly field once, before the class is
 * first used. It picks one of three path sets: server, SIMPL# Pro, and all other runtimes. Some
 * values are format templates with a {0} slot that callers fill in before use.
 */
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;

namespace AjaxSecurity
{
    public static class CrestronFileHelperClass
    {
        public static readonly string LicenceFolder;
        public static readonly string BaseSellevanPath;
        public static readonly string BaseSellevanConfigPath;
        public static readonly string BaseWebPath;
        public static readonly string BaseWebRoute;
        public static readonly string BaseAssetPath;
        public static readonly string BaseComponentsPath;
        /// <summary>
        /// Holds a {0} slot in every branch, so it must be passed through string.Format before it
        /// is used as a folder.
        /// </summary>
        public static readonly string BaseLogPathTemplate;

        /// <summary>
        /// Runs once, on first access. In the two lower branches a null RoomId is joined by string
        /// concatenation, so it adds nothing to those paths.
        /// </summary>
        static CrestronFileHelperClass()
        {
            // The platform is checked before the runtime, so a server build takes this branch
            // whatever its runtime environment.
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                LicenceFolder = Path.Combine(Directory.GetApplicationRootDirectory(), "user/Data/ThirdParty/SELLEVAN/Licenses");
                BaseSellevanPath = Path.Combine(Directory.GetApplicationRootDirectory(), "user/Data/ThirdParty/SELLEVAN");
                BaseSellevanConfigPath = Path.Combine(Directory.GetApplicationRootDirectory(), "user/Data/ThirdParty/SELLEVAN/Config");
                BaseLogPathTemplate = Path.Combine(Directory.GetApplicationRootDirectory(), "user/Data/ThirdParty/SELLEVAN/{0}/Logs");

                //Note: This is the base path for the Server
                BaseWebPath = Path.Combine(Directory.GetApplicationRootDirectory(), "html/");
                // A null RoomId falls back to "", so the route is then just the application root.
                BaseWebRoute = Path.Combine(Directory.GetApplicationRootDirectory(), InitialParametersClass.RoomId ?? "");
                // A fixed absolute path that is not joined to the application root.
                BaseAssetPath = "/opt/crestron/virtualcontrol/webui/sellevan";
                BaseComponentsPath = Path.Combine(Directory.GetApplicationRootDirectory(), "html/sellevan");
            }
            else
          if (CrestronEnvironment.RuntimeEnvironment == eRuntimeEnvironment.SimplSharpPro)
            {
                LicenceFolder = Path.Combine(Directory.GetApplicationRootDirectory(), "/user/" + InitialParametersClass.RoomId + "/Data/ThirdParty/SELLEVAN/Licenses");
                BaseSellevanPath = Path.Combine(Directory.GetApplicationRootDirectory(), "/user/" + InitialParametersClass.RoomId + "/Data/ThirdParty/SELLEVAN");
                // In this branch the config path is a template with a {0} slot, whereas the server
                // branch gives a fixed folder. Callers must supply the argument here.
                BaseSellevanConfigPath = Path.Combine(Directory.GetApplicationRootDirectory(), "/user/" + InitialParametersClass.RoomId + "/Data/ThirdParty/SELLEVAN/{0}/Config");
                BaseWebPath = Path.Combine(Directory.GetApplicationRootDirectory(), "/html/sellevan/" + InitialParametersClass.RoomId + "/"); //Note: this is the base path for both the processor and CP4/4N
                BaseWebRoute = Path.Combine(Directory.GetApplicationRootDirectory(), "/sellevan/" + InitialParametersClass.RoomId + "/"); //Note: this is the base path for both the precessor and CP4/4N
                BaseAssetPath = Path.Combine(Directory.GetApplicationRootDirectory(), "/html/VirtualControl/config/settings/sellevan");
                BaseComponentsPath = Path.Combine(Directory.GetApplicationRootDirectory(), "/html/sellevan/" + InitialParametersClass.RoomId);
                // Built from GetApplicationDirectory, unlike the other paths in this branch, which
                // use GetApplicationRootDirectory.
                BaseLogPathTemplate = Path.Combine(Directory.GetApplicationDirectory(), "/user/" + InitialParametersClass.RoomId + "/Data/ThirdParty/SELLEVAN/{0}/Logs");

            }
            else
            {
                // A plain literal with no room id and no root prefix, so every room shares this
                // folder.
                LicenceFolder = "/user/Data/ThirdParty/SELLEVAN/licence/";
                /*we set the base path on the user folder, because on a CP4 in particular, writing in the OS folder
                (Where the program is stored) Can cause the universal program to be deleted*/

                BaseSellevanPath = Path.Combine(Directory.GetApplicationRootDirectory(), "/user/" + InitialParametersClass.RoomId + "/Data/ThirdParty/SELLEVAN/" + InitialParametersClass.RoomId);
                // No room id appears here, so rooms are told apart only by the {0} value the
                // caller supplies.
                BaseSellevanConfigPath = Path.Combine(Directory.GetApplicationRootDirectory(), "/user/Data/ThirdParty/SELLEVAN/{0}/Configs");
                BaseWebPath = Path.Combine(Directory.GetApplicationRootDirectory(), "/html/lcddrivers/");
                BaseWebRoute = Path.Combine(Directory.GetApplicationRootDirectory(), "/lcddrivers/");
                BaseAssetPath = Path.Combine(Directory.GetApplicationRootDirectory(), "/html/VirtualControl/config/settings/sellevan");
                BaseComponentsPath = Path.Combine(Directory.GetApplicationRootDirectory(), "/html/lcddrivers/");
                BaseLogPathTemplate = Path.Combine(Directory.GetApplicationDirectory(), "/user/Data/ThirdParty/SELLEVAN/{0}/Logs");
            }
        }

    }


}
