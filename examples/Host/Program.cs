// The start of the driver: does what the Crestron host does with it. Creates AjaxSecuritySystem,
// Initialize(), passes each user attribute, Connect(), prints the driver's and the keypad's events
// and reads typed lines until "quit" or the end of input, then Dispose().
// Arguments: <hub id> [arming pin] [device pin] [SIA port] [licence key]; the driver's defaults
// where it has them. Settings: AJAX_API_URL, CRESTRON_ROOT, CRESTRON_RUNTIME, CWS_PORT (see README).
// Lines: a registered console command (LCDAJAX ...), areas, cmd <command index> <area index> <pin>,
// key <n>, quit; in the SIMPL runtime also zonepoll <id>, areapoll <id>, bypass <SIA id>,
// unbypass <SIA id>, night on|off.
using System;
using System.Collections.Generic;
using System.Linq;
using AjaxModuleComms;
using AjaxSecurity;
using Crestron.SimplSharp;
using Crestron.RAD.DeviceTypes.SecuritySystem;

public static class Program
{
    /// <summary>
    /// Returns 1 when no arguments are given, because the hub id in args[0] is the only required
    /// argument. Otherwise it returns 0 once the input loop ends on "quit" or at the end of input.
    /// </summary>
    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("Usage: Host <hub id> [arming pin] [device pin] [SIA port] [licence key]");
            return 1;
        }
        // Keys are the AjaxAttributes names, so they match the attribute ids the driver reports. A
        // position past the given arguments maps to null. For example, "Host H1 1234" fills the
        // hub id and arming pin and leaves device pin, SIA port and licence key null, so those
        // attributes keep the driver's own data.
        var given = new Dictionary<string, string>
        {
            { AjaxAttributes.HubId.ToString(), args[0] },
            { AjaxAttributes.ArmingPin.ToString(), args.Length > 1 ? args[1] : null },
            { AjaxAttributes.DevicePin.ToString(), args.Length > 2 ? args[2] : null },
            { AjaxAttributes.SiaListenPort.ToString(), args.Length > 3 ? args[3] : null },
            { AjaxAttributes.LicenceKey.ToString(), args.Length > 4 ? args[4] : null }
        };
        // Read once, this decides whether the ModuleComms events are wired and whether the
        // zonepoll, areapoll, bypass, unbypass and night lines are accepted.
        var simpl = CrestronEnvironment.RuntimeEnvironment == eRuntimeEnvironment.SIMPL;

        // Every handler is attached before Initialize and Connect, so events raised while those
        // run are printed too.
        var driver = new AjaxSecuritySystem();
        driver.SecuritysystemStateChangedEvent += (s, e) => Console.WriteLine($"[host] state {e.ChangedAction} {e.NewItem}");
        driver.SecuritysystemAlarmStateChangedEvent += (s, e) => Console.WriteLine($"[host] alarm {e.ChangedAction} {e.NewItem}");
        driver.SecuritySystemErrorChanged += (s, e) => Console.WriteLine($"[host] error {e.ChangedAction} {e.NewItem}");
        // NewItem is null-conditional, so a change that carries no item prints blanks instead of
        // throwing.
        driver.SecuritySystemAreaListChanged += (s, e) => Console.WriteLine($"[host] area {e.ChangedAction} {e.NewItem?.Index} {e.NewItem?.Name}");
        driver.SecuritySystemZoneListChanged += (s, e) => Console.WriteLine($"[host] zone {e.ChangedAction} {e.NewItem?.Index} {e.NewItem?.Name}");
        driver.SecuritySystemCommandResult += (s, e) => Console.WriteLine("[host] command result " + Describe(e.CommandResult));
        driver.GetEmulatedKeypad().SecuritysystemKeypadTextChanged += (s, e) => Console.WriteLine("[host] keypad text: " + e.KeypadText);
        if (simpl)
        {
            ModuleComms.zoneNameEvent += e => Console.WriteLine($"[simpl] zone name {e.ReportingId} {(string)e.Name}");
            ModuleComms.areaNameEvent += e => Console.WriteLine($"[simpl] area name {e.ReportingId} {(string)e.Name}");
            ModuleComms.nightStateEvent += e => Console.WriteLine($"[simpl] night state {e.State}");
        }

        // Initialize runs before the attribute loop, and both run before Connect, so Connect works
        // with the values set here.
        driver.Initialize();
        foreach (var attribute in driver.UserAttributes)
        {
            string value;
            // Every attribute the driver lists is set exactly once. It gets the argument when one
            // was given and is not null, and otherwise its current Data, which leaves it
            // unchanged. Attributes missing from the dictionary fall through to Data as well.
            driver.SetUserAttribute(attribute.Id, given.TryGetValue(attribute.Id, out value) && value != null ? value : attribute.Data);
        }
        driver.Connect();
        Console.WriteLine($"[host] ready, instance {driver._instanceId}; type a line (areas, cmd, key, quit, LCDAJAX ...)");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so extra spaces do not shift word positions: "cmd  0 2
            // 1234" still yields four words. Blank lines are skipped.
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // Only the first word is lowercased. The later words, such as "on" and "off", must
            // match exactly.
            var word = words[0].ToLowerInvariant();
            if (word == "quit") break;
            try
            {
                // The whole line goes to the console command table first. A registered command
                // therefore takes precedence over the host's own words, which are only checked
                // when RunCommand returns false.
                if (CrestronConsole.RunCommand(line)) continue;
                if (word == "areas") ListAreas(driver);
                else if (word == "cmd" && words.Length == 4)
                    Console.WriteLine("[host] SendAreaCommand: " + Describe(driver.SendAreaCommand(new List<int> { int.Parse(words[2]) }, int.Parse(words[1]), words[3])));
                else if (word == "key" && words.Length == 2) driver.GetEmulatedKeypad().TriggerFunctionButton(int.Parse(words[1]));
                else if (simpl && word == "zonepoll" && words.Length == 2) ModuleComms.Poll(ushort.Parse(words[1]));
                else if (simpl && word == "areapoll" && words.Length == 2) ModuleComms.AreaPoll(ushort.Parse(words[1]));
                else if (simpl && word == "bypass" && words.Length == 2) ModuleComms.Bypass(ushort.Parse(words[1]));
                else if (simpl && word == "unbypass" && words.Length == 2) ModuleComms.UnBypass(ushort.Parse(words[1]));
                else if (simpl && word == "night" && words.Length == 2 && words[1] == "on") ModuleComms.EnableNightMode();
                else if (simpl && word == "night" && words.Length == 2 && words[1] == "off") ModuleComms.DisableNightMode();
                else Console.WriteLine("[host] unknown line: " + line);
            }
            catch (FormatException)
            {
                // A non-numeric argument to cmd, key or a SIMPL line ends up here. The loop then
                // goes on to read the next line.
                Console.WriteLine("[host] numbers expected: " + line);
            }
        }
        // Reached on "quit" or when ReadLine returns null at the end of input.
        driver.Dispose();
        Console.WriteLine("[host] disposed");
        return 0;
    }

    /// <summary>
    /// Zones are fetched once. Each zone is printed under the area whose Index equals its
    /// AreaIndex, so a zone whose AreaIndex matches no area is not printed.
    /// </summary>
    private static void ListAreas(AjaxSecuritySystem driver)
    {
        var zones = driver.GetAllZones();
        foreach (var area in driver.GetAreas())
        {
            Console.WriteLine($"[host] area {area.Index} \"{area.Name}\": {string.Join(", ", area.GetActiveStates())}");
            foreach (var zone in zones.Where(z => z.AreaIndex == area.Index))
                Console.WriteLine($"[host]   zone {zone.Index} \"{zone.Name}\": {string.Join(", ", zone.GetActiveStates())}");
        }
    }

    private static string Describe(SecuritySystemOperationalResult result)
    {
        // A null result prints "none"; otherwise the target areas are listed with commas between
        // them.
        return result == null ? "none" : $"{result.CommandType} areas {string.Join(",", result.TargetComponentId)}: {result.Result}";
    }
}
