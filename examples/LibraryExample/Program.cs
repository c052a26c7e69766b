// Example of Ajax.Library: signs in, then lists the user's hubs, each hub's groups and devices,
// and the power figures of each socket.
// Arguments: [base URL] [login] [password]; else AJAX_API_URL, AJAX_LOGIN, AJAX_PASSWORD; else the
// cloud stand-in's defaults (http://127.0.0.1:5080/api/, the user of its sample state).
using System;
using System.Threading.Tasks;
using Ajax.Library;
using Ajax.Library.DTO.Auth;
using Ajax.Library.Service.Abstract;
using Ajax.Library.Service.Concrete;
using Ajax.Utility;

public static class Program
{
    /// <summary>
    /// Returns 1 when sign-in leaves no session token and 0 after every hub has been listed.
    /// </summary>
    public static async Task<int> Main(string[] args)
    {
        var url = Setting(args, 0, "AJAX_API_URL", "http://127.0.0.1:5080/api/");
        // The API key comes only from AJAX_API_KEY or the fixed fallback; unlike the URL and
        // credentials, it cannot be passed as an argument.
        var api = new Hardware(url, Environment.GetEnvironmentVariable("AJAX_API_KEY") ?? "example-api-key");
        await api.Login(new TokenRequestDTO
        {
            login = Setting(args, 1, "AJAX_LOGIN", "demo@example.com"),
            passwordHash = Setting(args, 2, "AJAX_PASSWORD", "demo-password"),
            userRole = AjaxUserTypes.User.ToString()
        });
        // Success is judged by whether Login left a token in AuthData, not by whether Login threw.
        if (string.IsNullOrEmpty(api.AuthData.TokenKey))
        {
            Console.WriteLine("Sign-in to " + url + " failed.");
            return 1;
        }
        var user = api.AuthData.UserID;
        Console.WriteLine("Signed in as user " + user);

        // Each service obtained through Call must be given the session token before its first
        // request. The cast to the interface exposes the query methods.
        var hubs = await ((IHubService)(await api.Call<HubService>()).SetSessionToken(api.AuthData.TokenKey)).GetUserHubsById(user);
        foreach (var hub in hubs.Detail)
        {
            Console.WriteLine($"Hub {hub.id} \"{hub.name}\" {hub.state}");
            var groups = await ((IGroupService)(await api.Call<GroupService>()).SetSessionToken(api.AuthData.TokenKey)).GetAllGroupsByUserIdAndHubId(user, hub.id);
            foreach (var group in groups.Detail)
                Console.WriteLine($"  Group {group.id} \"{group.groupName}\" {group.state}");

            // One device service per hub serves both the device list and the socket list.
            var devices = (IDeviceService)(await api.Call<DeviceService>()).SetSessionToken(api.AuthData.TokenKey);
            foreach (var device in (await devices.GetAllDevicesByUserIdAndHubId(user, hub.id)).Detail)
                Console.WriteLine($"  Device {device.id} \"{device.deviceName}\" {device.deviceType} group {device.groupId} {(device.online ? "online" : "offline")}");
            foreach (var socket in (await devices.GetSocketDevicesByUserIdAndHubId(user, hub.id)).Detail)
                Console.WriteLine($"  Socket \"{socket.deviceName}\" {(socket.isActive ? "on" : "off")}: {socket.CurrentAmperString}, {socket.voltageVolts} V, {socket.PowerWatt} W ({socket.PowerKiloWatt} kW, {socket.PowerPercent}% of 4000 W, {socket.ColorOfPower})");
        }
        return 0;
    }

    /// <summary>
    /// Precedence is the positional argument, then the environment variable, then the fallback.
    /// Because arguments are positional, setting the password by argument requires giving the URL
    /// and login too. With one argument, the URL comes from it and the login from AJAX_LOGIN or its
    /// fallback.
    /// </summary>
    private static string Setting(string[] args, int index, string variable, string fallback)
    {
        if (args.Length > index) return args[index];
        return Environment.GetEnvironmentVariable(variable) ?? fallback;
    }
}
