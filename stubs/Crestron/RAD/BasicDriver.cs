// Stand-in for the Crestron RAD driver base (Crestron.RAD.Common.BasicDriver: ABasicDriver, ABaseDriverProtocol,
// CommandSet; the driver's JSON data; IBasicLogger): what a host needs to load, set up and connect a driver.
// Settings kept by GetSetting/SaveSetting live in <application root>/settings/<driver class>.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.RAD.Common.Enums
{
    public enum UserAttributeType
    {
        Custom,
        Data,
        Flag,
        Text,
        UiLaunchButton
    }

    public enum UserAttributeRequiredForConnectionType
    {
        None,
        BeforeConnect,
        AtConnect,
        AfterConnect
    }

    public enum UserAttributeDataType
    {
        String,
        Boolean
    }

    public enum CommonCommandGroupType
    {
        Simple
    }

    public enum CommandPriority
    {
        General
    }

    public enum StandardCommandsEnum
    {
        KeypadZero,
        KeypadOne,
        KeypadTwo,
        KeypadThree,
        KeypadFour,
        KeypadFive,
        KeypadSix,
        KeypadSeven,
        KeypadEight,
        KeypadNine,
        KeypadPeriod,
        KeypadDash,
        KeypadAsterisk,
        KeypadPound,
        Octothorpe,
        KeypadBackSpace,
        KeypadUpArrow,
        KeypadDownArrow,
        KeypadLeftArrow,
        KeypadRightArrow,
        KeypadEnter,
        KeypadClear,
        KeypadExit,
        KeypadHome,
        KeypadMenu
    }
}

namespace Crestron.RAD.Common.Interfaces
{
    public interface IBasicLogger
    {
        void Log(string message);
    }
}

namespace Crestron.RAD.Common.Helpers
{
    /// <summary>
    /// Reads and writes the driver data's DeviceSupport as an object of feature names to flags.
    /// </summary>
    public class DeviceSupportConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Dictionary<string, bool>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            return token.Type == JTokenType.Object ? token.ToObject<Dictionary<string, bool>>() : null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject.FromObject(value).WriteTo(writer);
        }
    }
}

namespace Crestron.RAD.Common.BasicDriver
{
    /// <summary>
    /// The driver's JSON data: the features it supports.
    /// </summary>
    public class BaseRootObject
    {
        public Dictionary<string, bool> DeviceSupport { get; set; }
    }

    /// <summary>
    /// Received data after the transport has checked it.
    /// </summary>
    public class ValidatedRxData
    {
    }

    public class CommandSet
    {
        public string Command { get; private set; }
        public object[] Parameters { get; private set; }

        /// <summary>
        /// Keeps only the command text and its parameters. The name, command group, queueing flag,
        /// priority and standard command are taken and dropped, where the RAD CommandSet keeps each
        /// of them.
        /// </summary>
        public CommandSet(string name, string command, CommonCommandGroupType commandGroup, object[] parameters, bool isQueueable, CommandPriority priority, StandardCommandsEnum standardCommand)
        {
            Command = command;
            Parameters = parameters;
        }
    }

    public class UserAttribute
    {
        public string Id { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// The driver class a host loads. The host lets it build its protocol (the driver's own Initialize),
    /// sets the user attributes (SetUserAttribute, handed on to DeviceProtocol) and then calls Connect.
    /// </summary>
    public abstract class ABasicDriver : IDisposable
    {
        private readonly List<UserAttribute> _userAttributes = new List<UserAttribute>();
        private readonly object _settingsLock = new object();

        public byte Id { get; set; }
        public string DriverID { get; set; }
        public bool Connected { get; set; }
        public bool IsAuthenticated { get; set; }
        public ISerialTransport ConnectionTransport { get; set; }
        public ABaseDriverProtocol DeviceProtocol { get; set; }
        public BaseRootObject DriverData { get; protected set; }

        public abstract CType AbstractClassType { get; }

        /// <summary>
        /// The user attributes in the order added, each with its id and its default data.
        /// </summary>
        public IEnumerable<UserAttribute> UserAttributes
        {
            get { return _userAttributes.ToList(); }
        }

        protected abstract JsonConverter CreateDeviceSupportConverter();

        public abstract void ConvertJsonFileToDriverData(string jsonString);

        public JsonSerializerSettings CreateSerializerSettings()
        {
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(CreateDeviceSupportConverter());
            return settings;
        }

        public void Initialize(BaseRootObject driverData)
        {
            DriverData = driverData;
        }

        protected void AddUserAttribute(UserAttributeType type, string id, string label, string description, bool persistent,
            UserAttributeRequiredForConnectionType requiredForConnection, UserAttributeDataType dataType, string data, string defaultValueLabel = "")
        {
            // Keeps only the id and the default data. The type, label, description, persistence,
            // connection requirement, data type and default label are dropped, where RAD keeps
            // them with the attribute.
            _userAttributes.Add(new UserAttribute
            {
                Id = id,
                Data = data
            });
        }

        protected void RemoveUserAttribute(string id)
        {
            _userAttributes.RemoveAll(a => a.Id == id);
        }

        public void SetUserAttribute(string attributeId, string attributeValue)
        {
            DeviceProtocol?.SetUserAttribute(attributeId, attributeValue);
        }

        private string SettingsFile
        {
            get
            {
                return System.IO.Path.Combine(SimplSharp.CrestronIO.Directory.GetApplicationRootDirectory(), "settings", GetType().Name + ".json");
            }
        }

        private Dictionary<string, object> ReadSettings()
        {
            return System.IO.File.Exists(SettingsFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(SettingsFile))
                : new Dictionary<string, object>();
        }

        /// <summary>
        /// The value kept under the key, or null when none is kept.
        /// </summary>
        public object GetSetting(string key)
        {
            lock (_settingsLock)
            {
                object value;
                return ReadSettings().TryGetValue(key, out value) ? value : null;
            }
        }

        public void SaveSetting(string key, object value)
        {
            lock (_settingsLock)
            {
                var settings = ReadSettings();
                settings[key] = value;
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(SettingsFile));
                System.IO.File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(settings, Formatting.Indented));
            }
        }

        public virtual void Connect()
        {
        }

        public virtual void Reconnect()
        {
            ConnectionTransport?.Stop();
            ConnectionTransport?.Start();
        }

        public void Log(string message)
        {
            CrestronConsole.PrintLine(string.Format("[{0}] {1}", GetType().Name, message));
        }

        protected void InternalCustomLogger(string message)
        {
            Console.Write(message);
        }

        protected void SendRxOut(string message)
        {
            Log("Rx: " + message);
        }

        public virtual void Dispose()
        {
            DeviceProtocol?.Dispose();
            ConnectionTransport?.Stop();
        }
    }

    /// <summary>
    /// The protocol half of a driver: logging, user attributes, connection state and sending
    /// commands through the transport.
    /// </summary>
    public abstract class ABaseDriverProtocol : IDisposable
    {
        public class ProtocolLogger
        {
            private readonly ABaseDriverProtocol _protocol;

            public ProtocolLogger(ABaseDriverProtocol protocol)
            {
                _protocol = protocol;
            }

            public void Warning(string message)
            {
                _protocol.CustomLogger("Warning: " + message + "\n");
            }
        }

        /// <summary>
        /// The id is taken but not kept here, unlike the RAD base protocol, which keeps it.
        /// </summary>
        protected ABaseDriverProtocol(ISerialTransport transport, byte id)
        {
            Transport = transport;
            Logger = new ProtocolLogger(this);
        }

        protected ISerialTransport Transport { get; private set; }
        public bool EnableLogging { get; set; }
        public bool EnableStackTrace { get; set; }
        public Action<string> CustomLogger { get; set; }
        public ProtocolLogger Logger { get; private set; }
        public bool IsConnected { get; private set; }

        public event Action<string> RxOut;

        public virtual void Initialize(object driverData)
        {
        }

        public virtual void SetUserAttribute(string attributeId, string attributeValue)
        {
        }

        public virtual void SetUserAttribute(string attributeId, bool attributeValue)
        {
        }

        protected abstract void ChooseDeconstructMethod(ValidatedRxData validatedData);

        protected virtual void ConnectionChanged(bool connection)
        {
            IsConnected = connection;
            ConnectionChangedEvent(connection);
        }

        protected virtual void ConnectionChangedEvent(bool connection)
        {
        }

        protected void PrepareStringThenSend(CommandSet commandSet)
        {
            // Sends at once through the transport, with no queue and no priority.
            Transport.SendMethod(commandSet.Command, commandSet.Parameters);
        }

        public virtual void Dispose()
        {
        }
    }
}
