/*
 * Checks the area, zone and auth rules directly on their classes, without the running driver or
 * the cloud. Areas are built on a Protocol subclass that raises intrusion alarms by group string.
 * Their state and alarm events are recorded as strings, in the order they fire. The auth tests
 * pair AjaxAuthManager with a client whose session is always expired and whose login always
 * throws. Every result there therefore comes from the manager's own refresh, restore and sign-in
 * branches and from the file it may write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AjaxSecurity;
using AjaxSecurity.Auth;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Events;
using Xunit;
using static Tests.AjaxDriver.DriverHost;

namespace Tests.AjaxDriver
{
    /// <summary>The rules behind the licence gate, through the parts that hold them.</summary>
    [Collection("Cloud")]
    public class AreaAndZoneRuleTests
    {
        /// <summary>
        /// Built with no connection, so the tests can raise area alarms straight through
        /// OnAlarmChangeArea.
        /// </summary>
        private class Protocol : AjaxProtocol
        {
            public Protocol() : base(null, new LCBaseTransport(), 1) { }
            public void Alarm(string group, bool state) => OnAlarmChangeArea(new SecuritySystemAlarmArgs { EventType = SecuritySystemAlarmType.Intrusion, State = state, areaIndex = group });
        }

        /// <summary>
        /// Records an insert by its new item and a remove by its old item, so each entry reads as
        /// the action followed by the state or the alarm index.
        /// </summary>
        private static AjaxSystemArea Area(Protocol protocol, List<string> seen)
        {
            var area = new AjaxSystemArea("Ground floor", 0, 1, null, null, null, protocol, null, "1111", ArmingPin);
            area.SecuritysystemAreaStateChangedEvent += (s, e) => seen.Add(e.ChangedAction + " " + (e.ChangedAction == ListChangedAction.Insert ? e.NewItem : e.OldItem));
            area.SecuritysystemAlarmStateChangedEvent += (s, e) => seen.Add(e.ChangedAction + " alarm " + e.Index);
            return area;
        }

        [Fact]
        public void AreaArmingAndNightMode_ListEachStateOnce_DisarmClearsBoth()
        {
            var seen = new List<string>();
            var area = Area(new Protocol(), seen);

            // Traced: the second Arm adds nothing, and night mode adds PartiallyArmed. Disarm
            // removes both states. Night mode on and then off adds and removes PartiallyArmed
            // again, and TroubleAcknowledge changes no state.
            area.UpdateArmingState(SecuritySystemCommandType.Arm);
            area.UpdateArmingState(SecuritySystemCommandType.Arm);
            area.NightModeEnabled();
            area.UpdateArmingState(SecuritySystemCommandType.Disarm);
            area.NightModeEnabled();
            area.NightModeDisabled();
            area.UpdateArmingState(SecuritySystemCommandType.TroubleAcknowledge);

            Assert.Equal(new[] { "Insert Armed", "Insert PartiallyArmed", "Remove Armed", "Remove PartiallyArmed", "Insert PartiallyArmed", "Remove PartiallyArmed" }, seen);
        }

        [Fact]
        public void AreaKeepsOnlyItsGroupsAlarms_UntilDisposed()
        {
            var seen = new List<string>();
            var protocol = new Protocol();
            // The area is index 0 in group 1, so its alarm events carry index 0 whatever group
            // string raised them.
            var area = Area(protocol, seen);

            // "0001" matches group 1 and "2" is ignored. The first clear of "1" removes the alarm,
            // and the repeat finds nothing to remove. After Dispose the area no longer hears the
            // protocol.
            protocol.Alarm("0001", true);
            protocol.Alarm("2", true);
            protocol.Alarm("1", false);
            protocol.Alarm("1", false);
            area.Dispose();
            protocol.Alarm("1", true);

            Assert.Equal(new[] { "Insert alarm 0", "Remove alarm 0" }, seen);
        }

        [Fact]
        public void ZoneListsAStateOnce_ClearingOneNotListedDoesNothing()
        {
            // Traced: Connected and then Armed are listed, and the second Armed is not repeated.
            // Clearing Bypassed, which was never listed, does nothing, and clearing Connected
            // leaves only Armed.
            var zone = new AjaxZone("Front door", 3, 0, null, null, "1111");

            zone.UpdateActiveState(SecuritySystemZoneState.Connected, true);
            zone.UpdateActiveState(SecuritySystemZoneState.Armed, true);
            zone.UpdateActiveState(SecuritySystemZoneState.Armed, true);
            zone.UpdateActiveState(SecuritySystemZoneState.Bypassed, false);
            zone.UpdateActiveState(SecuritySystemZoneState.Connected, false);

            Assert.Equal(new[] { SecuritySystemZoneState.Armed }, zone.GetActiveStates());
        }
    }

    /// <summary>AjaxAuthManager's refresh and restore branches with a client that fails.</summary>
    public class AuthManagerRuleTests : IDisposable
    {
        /// <summary>
        /// Every token property reads the one Tokens field, which is null until set, and
        /// IsSessionExpired is always true, so no refresh can produce a live session.
        /// </summary>
        private class FailingClient : IAjaxAuthClient
        {
            public bool Throws = true;
            public int Refreshes;
            public string Tokens;
            public string SessionToken => Tokens;
            public string RefreshToken => Tokens;
            public string UserId => Tokens;
            public bool IsSessionExpired => true;
            public Task LoginAsync(string login, string password, string totp) => throw new InvalidOperationException("WRONG_CREDENTIALS");
            public Task RefreshAsync(string userId, string refreshToken)
            {
                Refreshes++;
                if (Throws) throw new InvalidOperationException("REFRESH_TOKEN_INVALID");
                return Task.CompletedTask;
            }
            public void Reset() { }
        }

        /// <summary>
        /// Each test gets its own class instance and so its own temp file; Dispose deletes it, and
        /// File.Delete does not throw when the file is missing.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "ajax-auth-" + Guid.NewGuid().ToString("N") + ".json");
        private readonly FailingClient _client = new FailingClient();
        private readonly AjaxAuthManager _auth;

        public AuthManagerRuleTests()
        {
            _auth = new AjaxAuthManager(_client, new AjaxAuthStore(_file));
        }

        public void Dispose() => File.Delete(_file);

        /// <summary>
        /// Writes a session through a separate store on the same file, as a previous run would have
        /// left it.
        /// </summary>
        private void Saved() => new AjaxAuthStore(_file).Save(new AjaxAuthState { RefreshToken = "r1", UserId = "u1", Login = "demo@example.com" });

        [Fact]
        public async Task RestoreWithoutASavedSession_CallsNoCloud()
        {
            Assert.False(await _auth.RestoreAsync());
            // With no saved file the manager returns before making any refresh call.
            Assert.Equal(0, _client.Refreshes);
        }

        [Fact]
        public async Task RestoreWhoseRefreshFails_IsNotSignedIn_KeepsTheLoginAndTheFile()
        {
            Saved();

            Assert.False(await _auth.RestoreAsync());
            Assert.False(_auth.IsAuthenticated);
            Assert.Equal("demo@example.com", _auth.Login);
            // The failed refresh leaves the saved refresh token on disk for a later restore.
            Assert.Equal("r1", new AjaxAuthStore(_file).Load().RefreshToken);
        }

        [Fact]
        public async Task RefreshThatReturnsNoTokens_IsNotASession()
        {
            Saved();
            _client.Throws = false;

            // The refresh succeeds but leaves null tokens and an expired session, so the manager
            // still reports no session after exactly one refresh.
            Assert.False(await _auth.EnsureSessionAsync());
            Assert.Equal(1, _client.Refreshes);

            // A refused refresh keeps the old tokens, still expired.
            _client.Tokens = "old";
            Assert.False(await _auth.EnsureSessionAsync());
        }

        [Fact]
        public async Task SignInThatFails_WritesNothing()
        {
            // LoginAsync throws, so the manager returns false and never creates the session file.
            Assert.False(await _auth.SignInAsync("demo@example.com", "wrong", " "));
            Assert.False(File.Exists(_file));
        }
    }
}
