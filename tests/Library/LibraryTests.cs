/*
 * Exercises the Ajax library's Hardware client and its services against the cloud fixture; each
 * test signs in afresh and takes the services it needs. Use follows the driver's steps:
 * Hardware.Call gives a service, whose session token is then set from the client's current auth
 * data. Tests that arm, link or switch devices change the fixture's state, and Dispose resets it
 * after each test, so every test starts from the same sample hub. One test runs against a local
 * listener that answers every request with 502 and no body. DevicePowerTests checks a device's
 * power figures with no network at all.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Ajax.Library;
using Ajax.Library.DTO.Auth;
using Ajax.Library.DTO.Device;
using Ajax.Library.DTO.Group;
using Ajax.Library.DTO.Hub;
using Ajax.Library.Service.Abstract;
using Ajax.Library.Service.Concrete;
using Ajax.Utility;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.CloudFixture;

namespace Tests
{
    /// <summary>Library jobs L1..L7 against the cloud stand-in; each test puts the sample state back.</summary>
    [Collection("Cloud")]
    public class LibraryTests : IDisposable
    {
        private readonly CloudFixture _cloud;

        public LibraryTests(CloudFixture cloud)
        {
            _cloud = cloud;
        }

        /// <summary>
        /// xUnit disposes a fresh instance after each test, so the reset runs once per test.
        /// </summary>
        public void Dispose()
        {
            _cloud.ResetState();
        }

        /// <summary>A service as the driver gets it: Call, then the session token.</summary>
        private static async Task<T> Use<T>(Hardware api) where T : IHardwareService, new()
        {
            // The service from Call gets the client's token as it stands after Call returns.
            var service = await api.Call<T>();
            service.SetSessionToken(api.AuthData.TokenKey);
            return service;
        }

        [Fact]
        public async Task L1_SignIn_Refresh_AndRefreshOfASessionOlderThan15Minutes()
        {
            var api = await _cloud.SignInAsync();
            Assert.Equal(UserId, api.AuthData.UserID);
            var signedIn = api.AuthData.TokenKey;

            // A refresh must issue a new session token.
            await api.RefreshToken(new RefreshTokenRequestDTO { userId = UserId, refreshToken = api.AuthData.RefreshTokenKey });
            var refreshed = api.AuthData.TokenKey;
            Assert.False(string.IsNullOrEmpty(refreshed));
            Assert.NotEqual(signedIn, refreshed);

            // Backdating the token by 16 minutes makes the next request refresh it first, so the
            // key has changed by the time the hubs come back.
            api.AuthData.TokenDate = DateTime.Now.AddMinutes(-16);
            var hubs = await (await Use<HubService>(api)).GetUserHubsById(UserId);
            Assert.NotEqual(refreshed, api.AuthData.TokenKey);
            Assert.Equal(200, hubs.StatusCode);

            // A refused refresh keeps the session; a refused login leaves none.
            refreshed = api.AuthData.TokenKey;
            // The refused refresh leaves the current token untouched.
            await api.RefreshToken(new RefreshTokenRequestDTO { userId = UserId, refreshToken = "stale" });
            Assert.Equal(refreshed, api.AuthData.TokenKey);
            // A new client whose login is refused is left with an expired token, not with the
            // other client's session.
            var refused = new Hardware(Environment.GetEnvironmentVariable("AJAX_API_URL"), ApiKey);
            await refused.Login(new TokenRequestDTO { login = Login, passwordHash = "wrong", userRole = AjaxUserTypes.User.ToString() });
            Assert.True(refused.AuthData.IsTokenExpired);
        }

        [Fact]
        public async Task L2_Hubs_OneHub_ArmingAndItsStatus_Panic()
        {
            var hubs = await Use<HubService>(await _cloud.SignInAsync());
            Assert.Equal("Home hub", Assert.Single((await hubs.GetUserHubsById(UserId)).Detail).name);

            // An accepted arm returns 202 with a token, which is then used to ask for that
            // command's status.
            var arm = await hubs.ArmingCommandByUserIdAndHubId(new ArmingCommandRequestDTO { command = AjaxArmCommand.Arm.ToString(), ignoreProblems = true }, UserId, HubId);
            Assert.Equal(202, arm.StatusCode);
            Assert.Equal("ARMED", (await hubs.GetArmingCommandByUserIdAndHubId(arm.token, UserId, HubId)).status);
            // The token went with that request alone.
            Assert.Equal(404, (await hubs.GetArmingCommandByUserIdAndHubId(null, UserId, HubId)).StatusCode);
            Assert.Equal("ARMED", (await hubs.GetUserHubDetailByUserIdAndHubId(UserId, HubId)).Detail[0].state);

            // Panic with a location is accepted with 200 and gets its own token.
            var panic = await hubs.PanicCommandByUserIdAndHubId(new PanicCommandRequestDTO { location = new Location { latitude = 50.45, longitude = 30.52 } }, UserId, HubId);
            Assert.Equal(200, panic.StatusCode);
            Assert.False(string.IsNullOrEmpty(panic.token));
        }

        [Fact]
        public async Task L3_Groups_ByUserAndCompany_ArmingAcceptedAndRefused()
        {
            var groups = await Use<GroupService>(await _cloud.SignInAsync());
            // Groups come back in id order, and the company route sees the same two.
            Assert.Equal(new[] { "00000001", "00000002" }, (await groups.GetAllGroupsByUserIdAndHubId(UserId, HubId)).Detail.Select(g => g.id));
            Assert.Equal(2, (await groups.GetAllGroupsByCompanyIdAndHubId(CompanyId, HubId)).Detail.Count);

            // Night mode on group 2 is accepted and then shows as NIGHT_MODE in the second group.
            var accepted = await groups.ArmingCommandByUserIdAndHubId(new GroupArmingCommandRequestDTO { command = AjaxArmCommand.NightModeOn.ToString() }, UserId, HubId, "00000002");
            Assert.Equal(202, accepted.StatusCode);
            Assert.NotEqual("arm failed", accepted.token);
            Assert.Equal("NIGHT_MODE", (await groups.GetAllGroupsByUserIdAndHubId(UserId, HubId)).Detail[1].state);

            // An unknown group gives 404, the "arm failed" token and the cloud's error code in the
            // content.
            var refused = await groups.ArmingCommandByUserIdAndHubId(new GroupArmingCommandRequestDTO { command = "Arm" }, UserId, HubId, "00000009");
            Assert.Equal(404, refused.StatusCode);
            Assert.Equal("arm failed", refused.token);
            Assert.Contains("GROUP_NOT_FOUND", refused.Content);
        }

        [Fact]
        public async Task L4_Devices_ByUserAndCompany_OneDevice_Sockets_Link_Command()
        {
            var devices = await Use<DeviceService>(await _cloud.SignInAsync());
            // Both routes see the five sample devices.
            Assert.Equal(5, (await devices.GetAllDevicesByUserIdAndHubId(UserId, HubId)).Detail.Count);
            Assert.Equal(5, (await devices.GetAllDevicesByCompanyIdAndHubId(CompanyId, HubId)).Detail.Count);
            Assert.Equal("Front door {3}", (await devices.GetDeviceByCompanyIdAndHubId(CompanyId, HubId, "30A1B201")).Detail[0].deviceName);
            Assert.True((await devices.GetDeviceByUserIdAndHubId(UserId, HubId, "30A1B205")).Detail[0].isActive);

            // The sample hub has one socket; 575 W at 2.5 A works out to 230 V.
            var socket = Assert.Single((await devices.GetSocketDevicesByUserIdAndHubId(UserId, HubId)).Detail);
            Assert.Equal(575m, socket.PowerWatt);
            Assert.Equal("2.5 A", socket.CurrentAmperString);

            // Linking adds a device, which is read back here by the id the link returned.
            var link = new LinkDeviceRequestDTO { deviceName = "Garage door {7}", deviceQrCode = "QR-0007", groupId = "00000002", roomId = "00000011" };
            var linked = (await devices.LinkDeviceByUserIdAndHubId(link, UserId, HubId)).Detail[0];
            Assert.Equal("Garage door {7}", (await devices.GetDeviceByUserIdAndHubId(UserId, HubId, linked.id)).Detail[0].deviceName);

            // SWITCH_OFF returns 204 with no content and makes the socket inactive.
            var off = await devices.SendCommandByUserIdAndHubId(new CommandDeviceRequestDTO { command = "SWITCH_OFF", deviceType = "Socket" }, UserId, HubId, "30A1B205");
            Assert.Equal(204, off.StatusCode);
            Assert.False((await devices.GetDeviceByUserIdAndHubId(UserId, HubId, "30A1B205")).Detail[0].isActive);
            // Bypass is sent by its AjaxCommandTypes name to the front door device and also
            // returns 204.
            var bypass = await devices.SendCommandByUserIdAndHubId(new CommandDeviceRequestDTO { command = AjaxCommandTypes.BypassOn.ToString(), deviceType = "DoorProtect" }, UserId, HubId, "30A1B201");
            Assert.Equal(204, bypass.StatusCode);
        }

        [Fact]
        public async Task L5_Rooms_ByUserAndCompany()
        {
            // Three rooms are seen through both routes, and one is fetched by id from each.
            var rooms = await Use<RoomService>(await _cloud.SignInAsync());
            Assert.Equal(3, (await rooms.GetAllRoomsByUserIdAndHubId(UserId, HubId)).Detail.Count);
            Assert.Equal("Kitchen", (await rooms.GetRoomByUserIdAndHubId(UserId, HubId, "00000012")).Detail[0].roomName);
            Assert.Equal(3, (await rooms.GetAllRoomsByCompanyIdAndHubId(CompanyId, HubId)).Detail.Count);
            Assert.Equal("Hall", (await rooms.GetRoomByCompanyIdAndHubId(CompanyId, HubId, "00000011")).Detail[0].roomName);
        }

        [Fact]
        public async Task L6_Cameras()
        {
            // Two cameras are listed, and one is fetched by id.
            var cameras = await Use<CameraService>(await _cloud.SignInAsync());
            Assert.Equal(2, (await cameras.GetAllCamerasByUserIdAndHubId(UserId, HubId)).Detail.Count);
            Assert.Equal("Kitchen camera", (await cameras.GetCameraByUserIdAndHubId(UserId, HubId, "C0000002")).Detail[0].name);
        }

        [Fact]
        public async Task L7_FindUser_BothServices_UserById()
        {
            var api = await _cloud.SignInAsync();
            // Both services find the same user: the user service by login and phone, the Pro
            // service by login alone.
            Assert.Equal(UserId, (await (await Use<UserService>(api)).FindUser(Login, "+380501234567")).userId);
            Assert.Equal(UserId, (await (await Use<ProService>(api)).FindUser(Login, null)).userId);
            var user = await (await Use<UserService>(api)).GetUserById(UserId);
            Assert.Equal(Login, user.login);
            Assert.Equal(CompanyId, user.attachedCompanyId);
        }

        [Fact]
        public async Task SocketFilter_HubWithoutSockets_Is400()
        {
            // Removes every socket from the fixture's state file; Dispose restores the state
            // afterwards.
            var state = JObject.Parse(File.ReadAllText(_cloud.StateFile));
            state["hubs"][0]["devices"].Where(d => (string)d["deviceType"] == "Socket").ToList().ForEach(d => d.Remove());
            File.WriteAllText(_cloud.StateFile, state.ToString());

            // With no socket to return, the filter gives 400 and an empty Detail list rather than
            // null.
            var sockets = await (await Use<DeviceService>(await _cloud.SignInAsync())).GetSocketDevicesByUserIdAndHubId(UserId, HubId);
            Assert.Equal(400, sockets.StatusCode);
            Assert.Empty(sockets.Detail);
        }

        [Fact]
        public async Task CallCarriesItsOwnSessionToken_AndNoOtherOne()
        {
            var api = await _cloud.SignInAsync();
            // Call carries the session token of its own client, so no SetSessionToken is needed
            // here.
            Assert.Equal(Login, (await (await api.Call<UserService>()).GetUserById(UserId)).login);

            // A client that never logged in gets 401 and no user, so a token does not pass from
            // one client to another.
            var user = await (await new Hardware(Environment.GetEnvironmentVariable("AJAX_API_URL"), ApiKey).Call<UserService>()).GetUserById(UserId);
            Assert.Equal(401, user.StatusCode);
            Assert.Null(user.login);
        }

        [Fact]
        public async Task ErrorWithAnEmptyBody_GivesItsStatus()
        {
            // Listens on a free local port and answers every request with 502 and an empty body.
            var listener = new HttpListener();
            var url = "http://127.0.0.1:" + FreePort() + "/api/";
            listener.Prefixes.Add(url);
            listener.Start();
            _ = Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    // Once the listener closes, GetContext throws; the catch ends that pass
                    // quietly, and IsListening then stops the loop.
                    try { var context = listener.GetContext(); context.Response.StatusCode = 502; context.Response.Close(); }
                    catch (Exception) { }
                }
            });
            try
            {
                var api = new Hardware(url, ApiKey);
                // The login request also gets 502, so the calls below are made without a session.
                await api.Login(new TokenRequestDTO { login = Login, passwordHash = Password });
                // Each call reports the 502 status even though there is no body to parse.
                Assert.Equal(502, (await (await api.Call<ProService>()).FindUser(Login, null)).StatusCode);
                Assert.Equal(502, (await (await api.Call<UserService>()).GetUserById(UserId)).StatusCode);
                var hubs = await api.Call<HubService>();
                // The hub list comes back empty rather than null.
                Assert.Empty((await hubs.GetUserHubsById(UserId)).Detail);
                Assert.Equal(502, (await hubs.GetArmingCommandByUserIdAndHubId("token", UserId, HubId)).StatusCode);
            }
            finally
            {
                listener.Close();
            }
        }
    }

    public class DevicePowerTests
    {
        [Fact]
        public void PowerFiguresAndColourBands_AtTheirEdges()
        {
            // With no current the power is zero and the band is blue.
            var none = new DeviceDetailResponseDTO { currentMilliAmpers = 0, voltageVolts = 230 };
            Assert.Equal("#blue", none.ColorOfPower);
            Assert.Equal(0, none.PowerKiloWatt);

            // 2198 mA at 250 V is 549.5 W, shown as 0.55 kW after rounding, in the yellow band.
            var half = new DeviceDetailResponseDTO { currentMilliAmpers = 2198, voltageVolts = 250 };
            Assert.Equal(549.5m, half.PowerWatt);
            Assert.Equal("#yellow", half.ColorOfPower);
            Assert.Equal(0.55m, half.PowerKiloWatt);

            // 20000 mA at 230 V is 4600 W, which is reported as 115 percent and gets no colour
            // band.
            var over = new DeviceDetailResponseDTO { currentMilliAmpers = 20000, voltageVolts = 230 };
            Assert.Equal(string.Empty, over.ColorOfPower);
            Assert.Equal(115, over.PowerPercent);
        }
    }
}
