// Stand-in for the Crestron SimplSharp framework (CrestronConsole, CrestronEnvironment, InitialParametersClass,
// CrestronEthernetHelper, CTimer, ErrorLog, SimplSharpString, CType): a plain host on this machine.
// Settings: CRESTRON_RUNTIME (SimplSharpPro, the default, or SIMPL), CRESTRON_ROOM_ID (default "1"),
// CRESTRON_CONTROLLER (default this machine's name), CRESTRON_FIRMWARE (default this machine's OS version),
// CRESTRON_SERIAL (default this machine's name).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Crestron.SimplSharp
{
    public delegate void ConsoleCommandFunction(string parameters);

    public enum ConsoleAccessLevelEnum
    {
        AccessOperator
    }

    public static class CrestronConsole
    {
        private static readonly Dictionary<string, ConsoleCommandFunction> Commands =
            new Dictionary<string, ConsoleCommandFunction>(StringComparer.OrdinalIgnoreCase);

        public static void PrintLine(string message)
        {
            Console.WriteLine(message);
        }

        public static void PrintLine(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        /// <summary>
        /// Keeps the command under its name; adding a name again replaces the kept command.
        /// </summary>
        public static bool AddNewConsoleCommand(ConsoleCommandFunction handler, string name, string help, ConsoleAccessLevelEnum level)
        {
            lock (Commands)
            {
                Commands[name] = handler;
            }
            return true;
        }

        /// <summary>
        /// Runs a typed console line "NAME args" through the command kept under NAME (any case),
        /// giving it the rest of the line. Returns false when no command has that name.
        /// </summary>
        public static bool RunCommand(string line)
        {
            var text = (line ?? "").Trim();
            var space = text.IndexOf(' ');
            var name = space < 0 ? text : text.Substring(0, space);
            var parameters = space < 0 ? "" : text.Substring(space + 1).Trim();

            ConsoleCommandFunction handler;
            lock (Commands)
            {
                if (!Commands.TryGetValue(name, out handler))
                {
                    return false;
                }
            }
            handler(parameters);
            return true;
        }
    }

    public enum eDevicePlatform
    {
        Server
    }

    public enum eRuntimeEnvironment
    {
        SimplSharpPro,
        SIMPL
    }

    /// <summary>
    /// Memory of this machine in kilobytes, as /proc/meminfo tells it (MemTotal, MemAvailable).
    /// </summary>
    public class MemoryInfo
    {
        public uint TotalRamSize
        {
            get { return Read("MemTotal:"); }
        }

        public uint RamFree
        {
            get { return Read("MemAvailable:"); }
        }

        private static uint Read(string field)
        {
            var line = System.IO.File.ReadLines("/proc/meminfo").First(l => l.StartsWith(field));
            return uint.Parse(line.Substring(field.Length).Trim().Split(' ')[0]);
        }
    }

    public class ControlSystemInfo
    {
        public string SerialNumber
        {
            get { return Environment.GetEnvironmentVariable("CRESTRON_SERIAL") ?? Environment.MachineName; }
        }
    }

    public static class CrestronEnvironment
    {
        /// <summary>
        /// Always a server: the driver's paths all fall under the application root directory.
        /// </summary>
        public static eDevicePlatform DevicePlatform
        {
            get { return eDevicePlatform.Server; }
        }

        public static eRuntimeEnvironment RuntimeEnvironment
        {
            get
            {
                return string.Equals(Environment.GetEnvironmentVariable("CRESTRON_RUNTIME"), "SIMPL", StringComparison.OrdinalIgnoreCase)
                    ? eRuntimeEnvironment.SIMPL
                    : eRuntimeEnvironment.SimplSharpPro;
            }
        }

        public static MemoryInfo MemoryInfo { get; } = new MemoryInfo();

        public static ControlSystemInfo SystemInfo { get; } = new ControlSystemInfo();
    }

    public static class InitialParametersClass
    {
        public static string RoomId
        {
            get { return Environment.GetEnvironmentVariable("CRESTRON_ROOM_ID") ?? "1"; }
        }

        public static string ControllerPromptName
        {
            get { return Environment.GetEnvironmentVariable("CRESTRON_CONTROLLER") ?? Environment.MachineName; }
        }

        public static string FirmwareVersion
        {
            get { return Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE") ?? Environment.OSVersion.VersionString; }
        }
    }

    public enum EthernetAdapterType
    {
        EthernetLANAdapter
    }

    public static class CrestronEthernetHelper
    {
        public enum ETHERNET_PARAMETER_TO_GET
        {
            GET_CURRENT_IP_ADDRESS,
            GET_MAC_ADDRESS,
            GET_DNS_INFO
        }

        /// <summary>
        /// This machine has one adapter here, number 0.
        /// </summary>
        public static short GetAdapterdIdForSpecifiedAdapterType(EthernetAdapterType adapterType)
        {
            return 0;
        }

        /// <summary>
        /// The IP address is always 127.0.0.1; the MAC and DNS servers are those of this machine's
        /// working network interfaces ("None" when it has no DNS server).
        /// </summary>
        public static string GetEthernetParameter(ETHERNET_PARAMETER_TO_GET parameter, short adapterId)
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .ToList();

            switch (parameter)
            {
                case ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS:
                    return "127.0.0.1";
                case ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS:
                    var bytes = interfaces.Select(n => n.GetPhysicalAddress().GetAddressBytes()).FirstOrDefault(b => b.Length > 0);
                    return bytes == null ? "00:00:00:00:00:00" : string.Join(":", bytes.Select(b => b.ToString("x2")));
                case ETHERNET_PARAMETER_TO_GET.GET_DNS_INFO:
                    var servers = interfaces.SelectMany(n => n.GetIPProperties().DnsAddresses)
                        .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                        .Select(a => a.ToString())
                        .Distinct()
                        .ToList();
                    return servers.Count == 0 ? "None" : string.Join(",", servers);
                default:
                    return "Invalid Value";
            }
        }
    }

    public delegate void CTimerCallbackFunction(object userSpecific);

    /// <summary>
    /// Calls back after the due time, then every period (milliseconds), on a pool thread.
    /// </summary>
    public class CTimer : IDisposable
    {
        private readonly Timer _timer;

        public CTimer(CTimerCallbackFunction callbackFunction, object callbackObject, long dueTime, long repeatPeriod)
        {
            _timer = new Timer(state => callbackFunction(state), callbackObject, dueTime, repeatPeriod);
        }

        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }

    /// <summary>
    /// The processor's error log: each entry is one line on standard error.
    /// </summary>
    public static class ErrorLog
    {
        public static void Notice(string message)
        {
            Console.Error.WriteLine("Notice: " + message);
        }

        public static void Error(string message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void Exception(string message, Exception ex)
        {
            Console.Error.WriteLine("Error: " + message + Environment.NewLine + ex);
        }
    }

    public class SimplSharpString
    {
        private readonly string _value;

        public SimplSharpString(string value)
        {
            _value = value;
        }

        public static implicit operator SimplSharpString(string value)
        {
            return new SimplSharpString(value);
        }

        public static implicit operator string(SimplSharpString value)
        {
            return value == null ? null : value._value;
        }
    }
}

namespace Crestron.SimplSharp.Reflection
{
    public class CType
    {
        public static implicit operator CType(Type type)
        {
            return new CType();
        }
    }
}
