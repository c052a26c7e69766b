/*
 * Runs a Crestron security-system driver that reaches an alarm hub through an AjaxProtocol object
 * and reports it through ISecuritySystem. Initialize builds the transport and protocol and
 * subscribes to the protocol's eight events. Connect then loads or creates a persisted instance id
 * and, once the protocol reports all connection properties set, builds the logger, starts a daily
 * system-info timer, runs the protocol's cloud setup and wires the keypad. After that, protocol
 * events reach the handlers at the end, which keep the active state, alarm and error lists as sets
 * and re-raise changes as list events. Area and zone queries read the protocol's live collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using Crestron.SimplSharp;
using Crestron;
using Ajax.Library;
using Crestron.SimplSharp.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Crestron.RAD.Common;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Events;
using Crestron.RAD.Common.Helpers;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.DeviceTypes.SecuritySystem;
using Sellevan.Logging;
using Sellevan.Logging.Abstractions;
using Sellevan.LicencingServer.Client;
using Sellevan.Licencing.Common;
using System.Reflection;
using System.Timers;
using AjaxSecurity.InstallReport;
using Timer = System.Timers.Timer;

namespace AjaxSecurity
{
    [Obfuscation(Feature = "all", ApplyToMembers = true)]
    public class AjaxSecuritySystem : ABasicDriver, ISecuritySystem, IBasicLogger
	{
		#region Private members
        /// <summary>
        /// Filled by Connect from the persisted "LCDINSTANCEID" setting, or a new GUID-based id on
        /// first load, and handed to the logger as the InstanceId key-value pair.
        /// </summary>
        public string _instanceId;

        private ILog _log;
        private readonly List<SecuritySystemError> _currentlyActiveErrors = new List<SecuritySystemError>();
        private readonly List<SecuritySystemCapabilities> _capabilityList = new List<SecuritySystemCapabilities>()
        {
            SecuritySystemCapabilities.AreaStatus,
            SecuritySystemCapabilities.AreaCommands,
            SecuritySystemCapabilities.Keypad
        };
        private readonly List<SecuritySystemAlarmType> _currentlyActiveAlarms = new List<SecuritySystemAlarmType>();
        private readonly List<SecuritySystemState> _currentlyActiveStates = new List<SecuritySystemState>();
        private readonly ReadOnlyCollection<SecuritySystemAreaCommand> _availableAreaCommands;
        private readonly ReadOnlyCollection<SecuritySystemAlarmType> _availableAlarms;
        private readonly ReadOnlyCollection<SecuritySystemState> _availableStates;
        /// <summary>
        /// Set by Dispose and checked by the daily timer callback, so a tick after disposal does
        /// nothing.
        /// </summary>
        private bool IsDisposed;
        /// <summary>
        /// Recreated by each Connect_Ajax run; the previous timer is disposed first so repeated
        /// connects don't leave extra daily timers running.
        /// </summary>
        private Timer logtimer;
        /// <summary>
        /// Reused as the report product id, the log folder name, the Seq API key and the SKU log
        /// property.
        /// </summary>
        public string ProductId = "LCDCHOMEAJAXSECURITY";
        private AjaxProtocol _ajaxProtocol;
        private IEmulatedSecuritySystemKeypad _securitySystemKeypad;
        /// <summary>
        /// Created in the constructor; Connect_Ajax adds its steps and records its failure here.
        /// </summary>
        public InstallationReport IReport;
	    #endregion

		/// <summary>
		/// Only builds fixed data: report system info, the advertised states, alarms and area
		/// commands, the keypad and the user attributes. Nothing touches the protocol, which does
		/// not exist until Initialize runs.
		/// </summary>
		public AjaxSecuritySystem()
        {

            IReport = new InstallationReport();
            IReport.ProductId = ProductId;
            IReport.ProgramSystemInfo = new SystemInfo()
            {
                Runtime = CrestronEnvironment.RuntimeEnvironment == eRuntimeEnvironment.SIMPL ? "Simpl Windows" : "CrestronHome/AvFramework",
                ProgramSlot = InitialParametersClass.RoomId,
                DevicePlatform = CrestronEnvironment.DevicePlatform.ToString(),
                Hardware = InitialParametersClass.ControllerPromptName,
              
            };

            // Only Armed and Disarmed are advertised, but _currentlyActiveStates can still hold
            // any state the protocol reports through OnProtocolStateChanged.
            var states = new List<SecuritySystemState>();
            states.Add(SecuritySystemState.Armed);
            states.Add(SecuritySystemState.Disarmed);
            _availableStates = states.AsReadOnly();

            var alarms = new List<SecuritySystemAlarmType>()
            {
                SecuritySystemAlarmType.Police,
                SecuritySystemAlarmType.Fire,
                SecuritySystemAlarmType.Medical,
                SecuritySystemAlarmType.Panic,
                SecuritySystemAlarmType.Burglary
            };
            _availableAlarms = alarms.AsReadOnly();

            var commands = new List<SecuritySystemAreaCommand>();
            // The first argument is the command index that SendAreaCommand looks up and passes on
            // to the area, so Disarm is 1 and ArmNightInstant is 4; changing these numbers changes
            // what callers must send.
            commands.Add(new SecuritySystemAreaCommand(1, SecuritySystemCommandType.Disarm, true));
            commands.Add(new SecuritySystemAreaCommand(2, SecuritySystemCommandType.ArmAway, true));
            commands.Add(new SecuritySystemAreaCommand(3, SecuritySystemCommandType.ArmNight, true));
            commands.Add(new SecuritySystemAreaCommand(4, SecuritySystemCommandType.ArmNightInstant, true));
            _availableAreaCommands = commands.AsReadOnly();

            // Created unwired; InitializeKeypad connects it to the protocol only after a Connect
            // that reached the cloud step, so GetEmulatedKeypad can return it before that.
            _securitySystemKeypad = new SecuritySystemKeypad();

            // Ids are the AjaxAttributes names. All but the account email are marked
            // BeforeConnect; the email is AfterConnect, matching its label, which says sign-in can
            // happen through a link instead. The pins and SIA port come with default values.
            AddUserAttribute(UserAttributeType.Custom, AjaxAttributes.LicenceKey.ToString(), "Licence Key ", "Add your Licence Key", true, UserAttributeRequiredForConnectionType.BeforeConnect, UserAttributeDataType.String, "", "");
            AddUserAttribute(UserAttributeType.Custom, AjaxAttributes.HubId.ToString(), "Ajax Hub ID", "", true, UserAttributeRequiredForConnectionType.BeforeConnect, UserAttributeDataType.String, "", "");
            AddUserAttribute(UserAttributeType.Custom, AjaxAttributes.UserName.ToString(), "Ajax Account Email (optional - sign in via the Sign-in link)", "", true, UserAttributeRequiredForConnectionType.AfterConnect, UserAttributeDataType.String, "", "");
            AddUserAttribute(UserAttributeType.Custom, AjaxAttributes.ArmingPin.ToString(), "Pin for Arm Disarm from Crestron ", "", true, UserAttributeRequiredForConnectionType.BeforeConnect, UserAttributeDataType.String, "123456", "");
            AddUserAttribute(UserAttributeType.Custom, AjaxAttributes.DevicePin.ToString(), "Device Pin for Crestron used for Bypass Zones", "", true, UserAttributeRequiredForConnectionType.BeforeConnect, UserAttributeDataType.String, "123456", "");
            AddUserAttribute(UserAttributeType.Custom, AjaxAttributes.SiaListenPort.ToString(), "SIA Port ", "Dont Change unless advised by support", true, UserAttributeRequiredForConnectionType.BeforeConnect, UserAttributeDataType.String, "53002", "");
        }

        #region Helpers
        /// <summary>
        /// Settings
        /// </summary>
        public void UpdateLicenceKeyAttribute(string newlicenceKey)
        {
            // Find the corresponding attribute.
            RemoveUserAttribute("LC_Common_Key_LicenceKey");
            // The attribute is removed and added again under the fixed "LC_Common_Key_LicenceKey"
            // id, as a Data attribute at connect. That id is separate from the Custom licence key
            // attribute that the constructor adds under the AjaxAttributes name.
            AddUserAttribute(UserAttributeType.Data, "LC_Common_Key_LicenceKey", "Licence Key", "Licence Key Updated", true, UserAttributeRequiredForConnectionType.AtConnect, UserAttributeDataType.String, newlicenceKey);

        }

        /// <summary>
        /// Passes every argument unchanged to the base AddUserAttribute, so code holding this
        /// driver can add attributes.
        /// </summary>
        public void AddUserAttributeCustom(
            UserAttributeType userAttributeType, 
            string id,
            string label, 
            string description, 
            bool persistent, 
            UserAttributeRequiredForConnectionType connectionType, 
            UserAttributeDataType dataType,
            string dataValue,
            string defaultValueLable)
        {
            AddUserAttribute(
            userAttributeType,
            id,
            label,
            description,
            persistent,
            connectionType,
            dataType,
            dataValue,
            defaultValueLable);

        }


        /// <summary>
        /// The two licensing and tools steps go into the report before the four cloud connection
        /// steps. Connect_Ajax calls this at the start of every run.
        /// </summary>
        private void CreateReportSteps()
        {
            CreateInstallSteps();
            CreateAjaxSteps();
        }

        private void CreateAjaxSteps()
        {
            IReport.AddStep("AjaxAuthentication", "Connecting to Cloud Server", "Ajax AjaxAuthentication");
            IReport.AddStep("CreatingSecuritySystem", "Creating Security System Areas","Getting system data from Ajax and Creating Crestron Areas and Zones");
            IReport.AddStep("DeviceSiaMatching", "Creating Security System Zones", "Getting system data from Ajax and Creating Crestron Areas and Zones");
            IReport.AddStep("CreatingSiaReciever", "SIA Status Feedback Connection", "Setting Up SIA Receiver and Data");

        }

        private void CreateInstallSteps()
        {
            IReport.AddStep("Licensing", "Licensing","Licensing State");
           
            IReport.AddStep("SELLEVANTools", "SELLEVAN Tools", "Installing SELLEVAN Tools for Driver");
        }

        /// <summary>
        /// Add mandatory default attributes.
        /// </summary>
        public void Initialize()
        {
            CrestronConsole.PrintLine("Installing SELLEVAN Ajax Protocol");

            // _ajaxProtocol must be set here before Connect runs, because Connect skips the whole
            // cloud connection while it is null. The protocol is initialized with DriverData
            // before SubscribeToProtocolEvents, so the handlers here do not see events it raises
            // during that call.
            ConnectionTransport = new LCBaseTransport();
            _ajaxProtocol = new AjaxProtocol(this,ConnectionTransport, Id) {EnableLogging = true,CustomLogger = InternalCustomLogger,EnableStackTrace = true};
            DeviceProtocol = _ajaxProtocol;

            //Gets protocol ready
            DeviceProtocol.Initialize(DriverData);
            SubscribeToProtocolEvents();

            //Connection established
            Connected = true;

            Initialize(DriverData);
        }
        /// <summary>
        /// Runs this class's full Connect path (instance id, logger, cloud setup, keypad) before
        /// the base reconnect logic.
        /// </summary>
        public override void Reconnect()
        {
            CrestronConsole.PrintLine(string.Format("Connect now! {0}", DateTimeOffset.Now));
            Connect();
            base.Reconnect();
        }

        public override void Connect()
        {
            CrestronConsole.PrintLine("Connect now! ");
            CrestronConsole.PrintLine(string.Format("Connect now! {0}", DateTimeOffset.Now));

            CrestronConsole.PrintLine("Device ID! Driver {0}", DriverID);

            // The instance id is created once per driver and reused on later connects, so log
            // events from the same driver share one id.
            object instanceId = this.GetSetting("LCDINSTANCEID");

            // Attempt to get existing instanceId from settings store
            bool firstload = false;
            if (instanceId != null)
            {
                _instanceId = (string)instanceId;
            }
            else
            {
                // First load, create new unique instanceId.
                _instanceId = "SELLEVAN_IID_" + System.Guid.NewGuid();

                // First-load save is best-effort; a failure here does not
                // abort the connect.
                try
                {
                    // If this save fails, firstload is still set, so the log says a new id was
                    // created. The next Connect finds no setting and makes another id.
                    SaveSetting("LCDINSTANCEID", _instanceId);
                }
                catch (Exception ex)
                {
                    CrestronConsole.PrintLine(string.Format("[AJAX] Deferred LCDINSTANCEID save (settings not ready yet): {0}", ex.Message));
                }
                firstload = true;
            }

            // Both the cloud setup and the keypad wiring are skipped until the protocol reports
            // every connection property set. In that case Connect only handles the instance id and
            // leaves Connected unchanged.
            if ((_ajaxProtocol != null)
                && _ajaxProtocol.AreAllConnectionPropertiesSet())
            {
                // InitializeKeypad runs even when Connect_Ajax caught an exception and set
                // Connected to false.
                Connect_Ajax(firstload);
                //Setst up keypad
                InitializeKeypad();
            }


        }

        /// <summary>
        /// Builds the logger first, because InitAjax and AfterConnection receive and use _log. Any
        /// exception is printed to the console and put in the installation report, and the driver
        /// is marked not connected.
        /// </summary>
        private void Connect_Ajax(bool firstload)
        {
            try
            {
                CreateReportSteps();
                // Each product gets its own log folder, built from the base log path template and
                // ProductId.
                string logFolder = string.Format(CrestronFileHelperClass.BaseLogPathTemplate, ProductId);
                // Output goes to the Crestron console, a file and Seq, but not to the plain
                // process console.
                var sinkCondition = new SinkCondition
                {
                    CrestronConsole = true,
                    File = true,
                    Console = false,
                    SeqSink = true,
                };
                var seqParameters = new SerilogSeqParameters
                {
                    ApiKey = ProductId,
                    ServerUrl = "http://logging.example:32774",
                };

                // Passed to the logger as a key-value pair, so this driver's log events can be
                // told apart from another instance's by its id.
                var keyValuePairs = new List<(string, object)>()
            {
                ("InstanceId", _instanceId)
            };


                _log = LogFactory.GetLogger(logFolder, null, seqParameters: seqParameters, keyValuePairs: keyValuePairs, sinkCondition: sinkCondition);

                // The Seq sink is on by default and is turned off here when the protocol's
                // _cloudSink flag is false.
                if (!_ajaxProtocol._cloudSink)
                {
                    _log?.SetCondition(SinkConditionType.SeqSink, false);
                }
                _log.LogLevel = LogEventLevel.Debug;

                // Records whether this connect made a new instance id or reused the persisted one.
                if (firstload)
                {
                    _log.Event(LogEventLevel.Debug,
                       "Created new instanceId of " + _instanceId + " and saved to Crestron persistent store");
                }
                else { _log.Event(LogEventLevel.Debug, "Found instanceId in Crestron persistent store of: " + _instanceId); }

                logtimer?.Dispose();
                // The interval is 24 h, or 86,400,000 ms. A System.Timers.Timer repeats by
                // default, so this logs system info once a day for as long as the timer lives.
                logtimer = new Timer();
                // 24 hours
                logtimer.Interval = TimeSpan.FromHours(24).TotalMilliseconds;
                logtimer.Elapsed += OnlogtimerElapsed;
                logtimer.Start();
                
            
                // The MAC address comes from adapter 0 and, like the other pushed properties, is
                // attached globally to later log events.
                var macaddress = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, 0);
                GlobalLogContextSerilog.PushProperty("Processor Type", InitialParametersClass.ControllerPromptName);
                GlobalLogContextSerilog.PushProperty("Firmware", InitialParametersClass.FirmwareVersion);
                GlobalLogContextSerilog.PushProperty("Platform", "CrestronHome");
                GlobalLogContextSerilog.PushProperty("Mac Address", macaddress);
                GlobalLogContextSerilog.PushProperty("Sellevan Software Version", Assembly.GetAssembly(GetType()).GetName().Version.ToString());
                GlobalLogContextSerilog.PushProperty("SKU", ProductId);


                // InitAjax must run before AfterConnection, because both work on the same protocol
                // and InitAjax is what hands it this driver and the logger built above.
                _ajaxProtocol.InitAjax(this, _log);

                _log.Event(LogEventLevel.Debug, "Initializing Protocol");
                _ajaxProtocol.AfterConnection();
                _log.Event(LogEventLevel.Debug, "Base Connect");
                // Connected becomes true only when both protocol calls return without throwing.
                Connected = true;
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine(string.Format("Connect now! {0} {1}", DateTimeOffset.Now, e));
                // The failure is recorded in the installation report as a major error rather than
                // thrown, so Connect still goes on to InitializeKeypad.
                IReport.AddError(new ErrorStep { Title = "Connecting to the Ajax cloud failed", Exception = e, Severity = Severity.Major });
                Connected = false;
            }
        }

        /// <summary>
        /// Runs on a timer thread. _log is never null here, because the timer is only created after
        /// the logger is assigned.
        /// </summary>
        private void OnlogtimerElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            if (IsDisposed)
            {
                return;
            }

            try
            {
                // The returned RuntimeSystemInfo is discarded; only the log event written inside
                // GetSystemInfo matters on this path, and IsStartup stays false.
                this.GetSystemInfo();
            }
            catch (Exception exception)
            {
                _log.Exception(exception, "Exception in Daily timer callback");
            }
        }

        /// <summary>
        /// Fills a RuntimeSystemInfo and writes one Information event. On any exception it logs and
        /// returns the object with only the fields set before the failure.
        /// </summary>
        private AjaxSecurity.InstallReport.RuntimeSystemInfo GetSystemInfo(bool IsStartup = false)
        {
            AjaxSecurity.InstallReport.RuntimeSystemInfo runtimeSystemInfo = new InstallReport.RuntimeSystemInfo();
            try
            {
                // "g" gives the general short date and time pattern of the current culture.
                var startTime = Process.GetCurrentProcess().StartTime.ToString("g");
                runtimeSystemInfo.StartTime = startTime;

                // Uptime is measured from process start in UTC, so time-zone changes don't skew
                // it.
                var uptime = DateTime.UtcNow - Process.GetCurrentProcess().StartTime.ToUniversalTime();
                runtimeSystemInfo.Uptime = uptime.ToString();

                // This is the average load since the process started, not a current sample.
                var cpu = this.GetCpuUsage();
                
                runtimeSystemInfo.CpuUsage = cpu.ToString();


                // If the RAM figures throw, the exception is printed, rethrown and then logged by
                // the outer catch, and RamUsagePercent stays unset.
                var ramPerc = 0.0;
                try
                {
                    ramPerc = GetRamUsage((uint)CrestronEnvironment.MemoryInfo.RamFree, 
                        (uint)CrestronEnvironment.MemoryInfo.TotalRamSize);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }

                runtimeSystemInfo.RamUsagePercent = ramPerc.ToString();

                // One structured event carries all the figures plus the IsStartup flag, so each
                // daily tick logs a single line.
                _log.Event(LogEventLevel.Information, "{Ramsize}-{Ramfree}-{RamPerc}-{Firmware}-{SerialNumber}-{CPU}-{StartTime}-{uptime}-{OnConnection} ",
                    CrestronEnvironment.MemoryInfo.TotalRamSize,
                    CrestronEnvironment.MemoryInfo.RamFree,
                    ramPerc,
                    InitialParametersClass.FirmwareVersion,
                    CrestronEnvironment.SystemInfo.SerialNumber,
                    cpu,
                    startTime,
                    uptime,
                    IsStartup);
            }
            catch (Exception e)
            {
                _log.Exception(e, "Exception in get System Info");
            }

            return runtimeSystemInfo;





        }

        /// <summary>
        /// CPU time used divided by wall-clock uptime, as a percentage spread over all cores. For
        /// example, 2,000 ms of CPU in 100,000 ms of uptime on 4 cores gives 2000 / 100000 × 100 /
        /// 4 = 0.5.
        /// </summary>
        double GetCpuUsage()
        {
            var current = Process.GetCurrentProcess();
            var startTime = current.StartTime.ToUniversalTime();
            var upTime = DateTime.UtcNow - startTime;
            return current.TotalProcessorTime.TotalMilliseconds / upTime.TotalMilliseconds * 100 / Environment.ProcessorCount;
        }

        /// <summary>
        /// Returns used RAM as a percentage of total. For example, 256 free of 1024 gives (1024 −
        /// 256) / 1024 × 100 = 75. A total of 0 is raised to 1 to avoid dividing by zero, so 0 free
        /// of 0 reports 100.
        /// </summary>
        static double GetRamUsage(uint ramFree, uint totalRamSize)
        {
            // Ensure ramFree is not negative
            ramFree = Math.Max(0u, ramFree);

            // Ensure totalRamSize is a positive value to avoid division by zero
            totalRamSize = Math.Max(1u, totalRamSize);

            // Calculate the used RAM percentage
            return ((totalRamSize - ramFree) / (double)totalRamSize) * 100;
        }


        #endregion

        #region Events
        /// <summary>
        /// Raised only by the protocol handlers below. The area, zone and command events pass on
        /// the protocol's sender, while the state, alarm and error events pass this driver.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<SecuritySystemAlarmType>> SecuritysystemAlarmStateChangedEvent;
        public event EventHandler<ListChangedEventArgs<ISecuritySystemArea>> SecuritySystemAreaListChanged;
        public event EventHandler<SecuritySystemCommandResultEventArgs> SecuritySystemCommandResult;
        public event EventHandler<ListChangedEventArgs<SecuritySystemError>> SecuritySystemErrorChanged;

        public event EventHandler<ListChangedEventArgs<SecuritySystemState>> SecuritysystemStateChangedEvent;

        public event EventHandler<ListChangedEventArgs<ISecuritySystemZone>> SecuritySystemZoneListChanged;

        #endregion

        #region ISecuritySystem Members

        public void BypassZone(int areaIndex, int zoneIndex, string password)
		{
		}

        public IEnumerable<SecuritySystemError> GetActiveErrors()
        {
            // Returns the live list, not a copy, so callers see later additions and removals made
            // by OnProtocolErrorChanged.
            return _currentlyActiveErrors;
        }

        public IEnumerable<ISecuritySystemZone> GetAllZones()
        {
            // Null rather than empty before Initialize has created the protocol.
            if (_ajaxProtocol == null)
                return null;
            
                return _ajaxProtocol.Zones;
         
        }

        /// <summary>
        /// Matches on each area's Index property, not on its position. With areas indexed 1 and 2,
        /// GetArea(2) returns the second, and GetArea(0) returns null.
        /// </summary>
        public ISecuritySystemArea GetArea(int index)
		{
			if (_ajaxProtocol == null)
                return null;

            ReadOnlyCollection<ISecuritySystemArea> areas = _ajaxProtocol.Areas;
			for (int i = 0; i < areas.Count; i++)
            {
                if (areas[i].Index == index)
                {
                    return areas[i];
                }
            }
			
			return null;
		}

        public IEnumerable<ISecuritySystemArea> GetAreas()
		{
			if(_ajaxProtocol == null)
				return null;
            
			return _ajaxProtocol.Areas;
		}

        public ReadOnlyCollection<SecuritySystemAreaCommand> GetAvailableAreaCommands()
		{
			return _availableAreaCommands;
		}

        public ReadOnlyCollection<SecuritySystemAlarmType> GetAvailableSystemAlarms()
		{
			return _availableAlarms;
		}

        public ReadOnlyCollection<SecuritySystemState> GetAvailableSystemStates()
		{
			return _availableStates;
		}

        public ReadOnlyCollection<SecuritySystemCapabilities> GetCapabilities()
        {
            // A new read-only wrapper is made on each call, but each one shares the same
            // underlying list.
            return new ReadOnlyCollection<SecuritySystemCapabilities>(_capabilityList);
        }

        public IEnumerable<SecuritySystemAlarmType> GetCurrentSystemAlarms()
        {
            return _currentlyActiveAlarms;
        }

        public IEnumerable<SecuritySystemState> GetCurrentSystemStates()
        {
            return _currentlyActiveStates;
        }

		public IEmulatedSecuritySystemKeypad GetEmulatedKeypad()
		{
            return _securitySystemKeypad;
		}

        /// <summary>
        /// The command index must match one of the advertised commands (1–4), or no area is sent
        /// anything and the result is null. For each requested area index, the first area with that
        /// Index is sent the command. The value returned is the result from the last area that
        /// matched, so earlier results are overwritten. Unknown area indexes are skipped.
        /// </summary>
        public SecuritySystemOperationalResult SendAreaCommand(List<int> areaIndexes, int commandIndex, string password)
        {
            SecuritySystemAreaCommand securitySystemAreaCommand = null;
            SecuritySystemOperationalResult operationalResult = null;

            if (_availableAreaCommands != null)
            {
                foreach (var command in _availableAreaCommands)
                {
                    if (command.Index == commandIndex)
                    {
                        securitySystemAreaCommand = command;
                        break;
                    }
                }
            }

            if (_ajaxProtocol != null)
            {
                foreach (int areaIndex in areaIndexes) // cycle through indexes from command call
                {
                    foreach (var area in _ajaxProtocol.Areas)
                    {
                        if (securitySystemAreaCommand != null)
                        {
                            if (area.Index == areaIndex) // it is safe to dereference previously nullchecked variable
                            {
                                operationalResult = area.SendAreaCommand(commandIndex, password);
                                break;
                            }
                        }
                    }
                }
            }

            return operationalResult;
        }

        /// <inheritdoc />
        protected override JsonConverter CreateDeviceSupportConverter()
        {
            return new DeviceSupportConverter();
        }

        /// <inheritdoc />
        public override void ConvertJsonFileToDriverData(string jsonString)
        {
            // Deserialization is outside the try, so malformed JSON throws to the caller; only a
            // failure in Initialize is caught, printed and logged.
            var rootobj = JsonConvert.DeserializeObject<BaseRootObject>(jsonString, this.CreateSerializerSettings());

            try
            {
                this.Initialize(rootobj);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine($"SecuritySystem.SDK.SecuritySystemDriverIP.ConvertJsonFileToDriverData Error: {e.Message}");
                Log($"SecuritySystem.SDK.SecuritySystemDriverIP.ConvertJsonFileToDriverData Error: {e.Message}");
            }
        }

        #endregion

        #region IVersionInfo Members
        /// <inheritdoc />
        public override CType AbstractClassType => this.GetType();

        /// <inheritdoc />
        /// <summary>
        /// Release resources
        /// </summary>
		public override void Dispose()
		{
            // Removes exactly the eight handlers that SubscribeToProtocolEvents added, so the
            // protocol no longer calls into a disposed driver.
            if (_ajaxProtocol != null)
            {
                _ajaxProtocol.StateChange -= OnProtocolStateChanged;
                _ajaxProtocol.AlarmChange -= OnProtocolAlarmChanged;
                _ajaxProtocol.ErrorChange -= OnProtocolErrorChanged;
                _ajaxProtocol.RxOut -= SendRxOut;
                _ajaxProtocol.ConnectedChanged -= OnProtocolConnectionChanged;
                _ajaxProtocol.AreaListChanged -= OnProtocolAreaListChanged;
                _ajaxProtocol.ZoneListChanged -= OnProtocolZoneListChanged;
                _ajaxProtocol.SystemCommandResult -= OnProtocolCommandResultChanged;
            }
            // Set before the timer is disposed, so a tick already under way returns early instead
            // of logging.
            IsDisposed = true;
            logtimer?.Dispose();
            base.Dispose();
		}

        #endregion

        #region Private methods

        /// <summary>
        /// Called only from Initialize, once the new protocol exists. Any handler added here must
        /// also be removed in Dispose.
        /// </summary>
        private void SubscribeToProtocolEvents()
        {
            _ajaxProtocol.StateChange += OnProtocolStateChanged;
            _ajaxProtocol.ErrorChange += OnProtocolErrorChanged;
            _ajaxProtocol.AlarmChange += OnProtocolAlarmChanged;
            _ajaxProtocol.RxOut += SendRxOut;
            _ajaxProtocol.ConnectedChanged += OnProtocolConnectionChanged;
            _ajaxProtocol.AreaListChanged += OnProtocolAreaListChanged;
            _ajaxProtocol.ZoneListChanged += OnProtocolZoneListChanged;
            _ajaxProtocol.SystemCommandResult += OnProtocolCommandResultChanged;
        }
        
        private void InitializeKeypad()
        {
            // The keypad is wired only when it is the concrete SecuritySystemKeypad the
            // constructor created.
            var keypad = _securitySystemKeypad as SecuritySystemKeypad;
            if (keypad != null)
            {
                keypad.Initialize(_ajaxProtocol);
            }
        }

        /// <summary>
        /// Keeps _currentlyActiveStates as a set and raises an event only on a real change. Adding
        /// Armed to [Disarmed] gives Added at index 1; removing Disarmed from [Disarmed, Armed]
        /// gives Removed at index 0. A duplicate add, or a removal of a state that is not present,
        /// raises nothing.
        /// </summary>
        private void RaiseSystemStateEvent(SecuritySystemState eventType, bool updatedState)
        {
            CrestronConsole.PrintLine("SecuritySystemDriverIP : RaiseSystemStateEvent is called for event Type - {0}", eventType);
            
            ListChangedEventArgs<SecuritySystemState> eventArgs = null;
            if(updatedState)
            {
                if(!_currentlyActiveStates.Contains(eventType))
                {
                    var index = _currentlyActiveStates.Count;
                    _currentlyActiveStates.Add(eventType);
                    eventArgs = new ListChangedEventArgs<SecuritySystemState>(ListChangedAction.Added, default(SecuritySystemState), eventType, index);
                }
            }
            else
            {
                if(_currentlyActiveStates.Contains(eventType))
                {
                    int index = _currentlyActiveStates.IndexOf(eventType);
                    if(index >= 0)
                    {
                        _currentlyActiveStates.Remove(eventType);
                        eventArgs = new ListChangedEventArgs<SecuritySystemState>(ListChangedAction.Removed, eventType, default(SecuritySystemState), index);
                    }
                }
            }
            
            if(eventArgs != null)
            {
                var eventHandler = SecuritysystemStateChangedEvent;
                if(eventHandler != null)
                {
                    eventHandler(this, eventArgs);
                    CrestronConsole.PrintLine("Driver : RaiseSystemStateEvent : Raised SecuritysystemStateChangedEvent event  ");
                }
                else
                {
                    CrestronConsole.PrintLine("Driver : RaiseSystemStateEvent : SecuritysystemStateChangedEvent is null ");
                }
            }
        }

        #endregion

        #region Protocol communication event handling

        // State change events coming from the protocol
        private void OnProtocolStateChanged(object changedObject)
        {
            // A direct cast, unlike the alarm and error handlers, so an object of another type
            // throws InvalidCastException; only null reaches the check below.
            var stateArgs = (SecuritySystemStateArgs) changedObject;

            if (stateArgs != null)
            {
                RaiseSystemStateEvent(stateArgs.EventType, stateArgs.State);
            }
        }

        // Alarm state change events coming from the protocol
        private void OnProtocolAlarmChanged(object changedObject)
        {
            CrestronConsole.PrintLine("SecuritySystemDriverIP : OnProtocolAlarmChanged is called");
            // Whether the alarm is added or removed depends on Alarm.AlarmActive; the args' own
            // State flag is not read. Null args or a null Alarm are only printed.
            var alarmargs = changedObject as SecuritySystemAlarmStateArgs;
            if (alarmargs != null && alarmargs.Alarm !=null)
            {
                var eventType = alarmargs.Alarm.AlarmType;
                ListChangedEventArgs<SecuritySystemAlarmType> eventArgs = null;
                if (alarmargs.Alarm.AlarmActive) // List Changed Add or Remove events
                {
                    if (!_currentlyActiveAlarms.Contains(eventType))
                    {
                        // Count before the add is the new alarm's position, so the Added event
                        // carries the index it now has.
                        var index = _currentlyActiveAlarms.Count;
                        _currentlyActiveAlarms.Add(eventType);
                        eventArgs = new ListChangedEventArgs<SecuritySystemAlarmType>(ListChangedAction.Added, default(SecuritySystemAlarmType), eventType, index);
                    }
                }
                else // Triggers the OnType = eventType removed from the list.
                {
                    if (_currentlyActiveAlarms.Contains(eventType))
                    {
                        int index = _currentlyActiveAlarms.IndexOf(eventType);
                        if (index >= 0)
                        {
                            _currentlyActiveAlarms.Remove(eventType);
                            eventArgs = new ListChangedEventArgs<SecuritySystemAlarmType>(ListChangedAction.Removed, eventType, default(SecuritySystemAlarmType), index);
                        }
                    }
                }
                
                if (eventArgs != null)
                {
                    var eventHandler = SecuritysystemAlarmStateChangedEvent;
                    if (eventHandler != null)
                    {
                        eventHandler(this, eventArgs);
                        CrestronConsole.PrintLine("SecuritySystemDriverIP : OnProtocolAlarmChanged : Raised SecuritysystemAlarmStateChangedEvent event ");
                    }
                    else
                    {
                        CrestronConsole.PrintLine("SecuritySystemDriverIP : OnProtocolAlarmChanged : SecuritysystemAlarmStateChangedEvent is null ");
                    }
                }
            }
            else
            {
                CrestronConsole.PrintLine("SecuritySystemDriverIP : OnProtocolAlarmChanged : obj is null ");
            }
        }


        // Security system state/error change event
		private void OnProtocolErrorChanged(object changedObject)
		{
			CrestronConsole.PrintLine("SecuritySystemDriverSerial : OnProtocolErrorChanged is called");
            // Unlike the alarm handler, this one decides on the args' State flag. The set logic
            // and index rules match RaiseSystemStateEvent.
            var errorargs = changedObject as SecuritySystemErrorStateArgs;
        
            if(errorargs != null)
            {
                var eventType = errorargs.Error;
                ListChangedEventArgs<SecuritySystemError> eventArgs = null;
                if(errorargs.State)
                {
                    if(!_currentlyActiveErrors.Contains(eventType))
                    {
                        var index = _currentlyActiveErrors.Count;
                        _currentlyActiveErrors.Add(eventType);
                        eventArgs = new ListChangedEventArgs<SecuritySystemError>(ListChangedAction.Added, default(SecuritySystemError), eventType, index);
                    }
                }
                else
                {
                    if(_currentlyActiveErrors.Contains(eventType))
                    {
                        int index = _currentlyActiveErrors.IndexOf(eventType);
                        if(index >= 0)
                        {
                            _currentlyActiveErrors.Remove(eventType);
                            eventArgs = new ListChangedEventArgs<SecuritySystemError>(ListChangedAction.Removed, eventType, default(SecuritySystemError), index);
                        }
                    }
                }

                if (eventArgs != null)
                {
                    var eventHandler = SecuritySystemErrorChanged;
                    if(eventHandler != null)
                    {
                        eventHandler(this, eventArgs);
                        CrestronConsole.PrintLine("Driver : OnProtocolErrorChanged : Raised SecuritySystemErrorChanged event ");
                    }
                    else
                    {
                        CrestronConsole.PrintLine("Driver : OnProtocolErrorChanged : SecuritySystemErrorChanged is null ");
                    }
                }
            }
            else
            {
                CrestronConsole.PrintLine("Driver : OnProtocolErrorChanged : obj is null ");
            }
			
		}

        // Security system area change event
        void OnProtocolAreaListChanged(object sender, ListChangedEventArgs<ISecuritySystemArea> listChangedEventArgs)
        {
            // Passes the protocol's sender and args straight through; the driver keeps no area
            // list of its own.
            var eventHandler = SecuritySystemAreaListChanged;
            if(eventHandler != null)
            {
                eventHandler(sender, listChangedEventArgs);
                CrestronConsole.PrintLine("Driver : OnProtocolAreaListChanged : Raised SecuritySystemAreaListChanged event ");
            }
            else
            {
                CrestronConsole.PrintLine("Driver : OnProtocolAreaListChanged : SecuritySystemAreaListChanged is null ");
            }
        }

        // Connection change event
        void OnProtocolConnectionChanged(object driver, ValueEventArgs<bool> e)
        {
            // A null e is printed as false and otherwise ignored.
            CrestronConsole.PrintLine("Driver :  OnProtocolConnectionChanged is called and value - "+(e?.Value ?? false));
            // Acts only on a real change, and keeps Connected and IsAuthenticated equal to the
            // protocol's connection state.
            if ((e != null) && (e.Value != Connected))
            {
                Connected = e.Value;
                IsAuthenticated = e.Value;
                Log(string.Format("ConnectedChanged - new state: {0}", e.Value));
            }
        }

        // Security system zone change event
        void OnProtocolZoneListChanged(object sender, ListChangedEventArgs<ISecuritySystemZone> listChangedEventArgs)
        {
            // Passes the protocol's sender and args straight through, so the zone list is never
            // copied here.
            var eventHandler = SecuritySystemZoneListChanged;
            if(eventHandler != null)
            {
                eventHandler(sender, listChangedEventArgs);
                CrestronConsole.PrintLine("Driver : OnProtocolZoneListChanged : Raised SecuritySystemZoneListChanged event ");
            }
            else
            {
                CrestronConsole.PrintLine("Driver : OnProtocolZoneListChanged : SecuritySystemZoneListChanged is null ");
            }
        }

        // New for command result 
        void OnProtocolCommandResultChanged(object sender, SecuritySystemCommandResultEventArgs args)
        {
            // Results are passed through unchanged.
            var eventHandler = SecuritySystemCommandResult;
            if (eventHandler != null)
            {
                eventHandler(sender, args);
                CrestronConsole.PrintLine("Driver : OnProtocolCommandResultChanged : Raised SecuritySystemCommandResult event ");
            }
            else
            {
                CrestronConsole.PrintLine("Driver : OnProtocolCommandResultChanged : SecuritySystemCommandResult is null ");
            }
        }


		#endregion
    }
}
