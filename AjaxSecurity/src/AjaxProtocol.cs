/*
 * Drives an Ajax alarm hub as a Crestron security system. It signs in to the Ajax cloud to read
 * groups and devices, builds Crestron areas and zones from them, and listens on a TCP port for SIA
 * messages that it turns into zone, area and alarm state. Start-up has two stages: InitAjax waits
 * for DNS on a 5-second retry timer and then sets up the shared CWS web endpoints, cloud session,
 * licensing and setup attributes; AfterConnection builds the security system and starts the SIA
 * listener. Outgoing arm, disarm, night-mode and bypass commands go through the cloud and are sent
 * only while the licence flag _iset is true. Setup progress is recorded as steps on the driver's
 * installation report, written to HTML files, and served with connection history through
 * diagnostics and sign-in endpoints that reach the active instance through a static reference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using Ajax.Library;
using Ajax.Library.DTO.Device;
using Ajax.Library.DTO.Hub;
using Ajax.Library.DTO.Group;
using Ajax.Library.DTO.Base;
using Ajax.Library.Service.Abstract;
using Ajax.Library.Service.Concrete;
using Ajax.Utility;
using Crestron.RAD.Common;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Events;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.DeviceTypes.SecuritySystem;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Crestron.RAD.Common.Transports;
using AjaxSecurity.Auth;
using AjaxSecurity.Cws;
using AjaxSecurity.Diagnostics;
using AjaxSecurity.InstallReport;
using Sellevan.Core.Data;
using Sellevan.Core.Data.Sqlite.Mono;
using Sellevan.Core.Utils;
using Sellevan.Cws.Interfaces;
using Sellevan.Crestron.Cws;
using Sellevan.FileSystem.Crestron.Core;
using Sellevan.Licencing.Common.Models;
using Sellevan.LicencingServer.Client;
using Sellevan.Logging.Abstractions;
using Newtonsoft.Json;
using SuperSimpleTcp;
using SELLEVAN.ProductsComponent;
using Sellevan.ConfigManager.Component;
using AjaxModuleComms;


namespace AjaxSecurity
 
{

    /// <summary>
    /// Combines the base driver protocol with the diagnostics and sign-in host contracts, so one
    /// object talks to the Ajax cloud and the SIA listener and also answers the shared web
    /// endpoints. Most state is per instance. The CWS controller, the active-instance pointer, the
    /// cleanup flag and their locks are static and shared by every instance in the process.
    /// </summary>
    public class AjaxProtocol: ABaseDriverProtocol, IDiagnosticsHost, IAuthHost
    {
        private const int SIA_LISTEN_PORT = 53002;
        /// <summary>
        /// Logger supplied by InitAjax and null before that call; most members use it without a
        /// null check.
        /// </summary>
        private ILog _log;
        /// <summary>
        /// Owning driver, also set by InitAjax. It provides ProductId, the instance id, the
        /// installation report (IReport) and the user-attribute helpers.
        /// </summary>
        private AjaxSecuritySystem _driver;
        private ProductWrapperComponent _productWrapperComponent;
        /// <summary>
        /// Points at the process-wide controller once InitDriverandLicence has run; its _cwsPath is
        /// built into every component URL.
        /// </summary>
        private CwsController _controller;
        /// <summary>
        /// Licence key in use. It is first copied from the LicenceKey attribute, then replaced by
        /// the licence server's active key whenever a LicensingChanged event reports a different
        /// one.
        /// </summary>
        private string _compileTimeLicenceKey;
        /// <summary>
        /// Repeating 5-second retry timer created by InitAjax when DNS is not yet usable; once DNS
        /// passes it runs InitDriverandLicence and is then disposed.
        /// </summary>
        private Timer DnsTimer;
        /// <summary>
        /// Same retry pattern for AfterConnection, ending in CreateSecuritySystem.
        /// </summary>
        private Timer ConnectDnsTimer;
        /// <summary>
        /// Ajax cloud API handle. Each successful session check copies _authClient.Api into it, and
        /// SignOut sets it to null.
        /// </summary>
        private Hardware AjaxApi;
        private string _instanceId;
        private const string ComponentInstanceId = "1";
        private LocalFileSystemFactory _fs;
        private LicencingServerClient _licencingServerClient;
        private string _gcWebComponentFullUrl;
        private string _gcWebComponentUrl;
        private string _gcWebComponentUrlTemplate;
        /// <summary>
        /// Licence-active flag, set only in the LicensingChanged handler. While false, outgoing
        /// cloud commands are refused and incoming SIA messages are acknowledged but not applied.
        /// </summary>
        private bool _iset;
        /// <summary>
        /// Readable licence state, printed to the console when licensing changes.
        /// </summary>
        private string _licenceActivated;
        /// <summary>
        /// Product wrapper launch URL. It ends with "&amp;" and is also the link shown in licence
        /// messages and report items.
        /// </summary>
        private string _productComponentFullUrl;
        private string _productComponentUrl;
        /// <summary>
        /// Base URL of the config uploader, which differs on the server platform;
        /// _configComponentFullUrl adds the query string to it.
        /// </summary>
        private string _configComponentUrl;
        private string _configComponentUrlHttp;
        private string _configComponentFullUrl;
        private ProductWebComponents _productWebComponents;
        /// <summary>
        /// Static, so the JSON cleanup runs once per process however many driver instances start.
        /// </summary>
        private static bool _cleanUpComplete;
        /// <summary>
        /// Download link for the served copy of the SIA mapping file, which is rewritten at the end
        /// of each build.
        /// </summary>
        private string _siaFileLink;

        /// <summary>
        /// Only stores its inputs and prepares empty area and zone lists; cloud, licence and
        /// listener setup happen later in InitAjax, InitDriverandLicence and AfterConnection. The
        /// four connection flags start false, so AreAllConnectionPropertiesSet fails until
        /// SetUserAttribute has supplied each value.
        /// </summary>
        public AjaxProtocol(ISecuritySystem system, ISerialTransport transportDriver, byte id):base(transportDriver,id)
        
        {
            _securitySystem = system;
            // Builds the lists before anything can read Areas or Zones, because the read-only
            // wrappers are created once over these exact list objects.
            InitializeCollections();
            // Starts true to match the default value "true" of the cloud logging attribute.
            _cloudSink = true;
            SiaPortSet = false;
            DevicePinSet = false;
            ArmingPinSet = false;
            HubIdSet = false;
     
            
            CrestronConsole.PrintLine("AjaxProtocol ctor is called");
        }

        /// <summary>
        /// Nothing is written while EnableLogging is off. With a CustomLogger set, output goes
        /// there with a newline appended; otherwise it is printed to the console.
        /// </summary>
        internal void LogMessage(string message)
        {
            if (!EnableLogging) return;

            if (CustomLogger == null)
            {
                CrestronConsole.PrintLine(message);
                return;
            }

            CustomLogger(message + "\n");
        }

        /// <summary>
        /// Collects the name of every unset flag and prints them all in one line. Example: with
        /// only HubIdSet still false, it prints "HubIdSet" and returns false. UserNameSet and
        /// LicenceKeySet are not part of this check.
        /// </summary>
        public bool AreAllConnectionPropertiesSet()
        {
            var missingProperties = new List<string>();

            if (!SiaPortSet) missingProperties.Add("SiaPortSet");
            if (!DevicePinSet) missingProperties.Add("DevicePinSet");
            if (!ArmingPinSet) missingProperties.Add("ArmingPinSet");
            if (!HubIdSet) missingProperties.Add("HubIdSet");

            if (missingProperties.Count > 0)
            {
                CrestronConsole.PrintLine("[AJAX] - The following properties are not set: " + string.Join(", ", missingProperties));
                CrestronConsole.PrintLine("[AJAX] - AJAX DRIVER LOAD NOT COMPLETE ");
                return false;
            }

            return SiaPortSet && DevicePinSet && ArmingPinSet && HubIdSet;
        }

        /// <summary>
        /// Runs on a timer thread every 5 seconds while DNS is unusable. On success it stops and
        /// disposes the timer so InitDriverandLicence is not run again. A failed check leaves the
        /// timer running for the next tick. Exceptions are logged and the next tick tries again; a
        /// duplicate run is stopped by the guard inside InitDriverandLicence.
        /// </summary>
        private void DnsTimerElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                if (IsDnsValid())
                {
                    InitDriverandLicence();
                    if (DnsTimer == null) return;
                    DnsTimer.AutoReset = false;
                    DnsTimer.Enabled = false;
                    DnsTimer?.Dispose();
                }
                else {

                    CrestronConsole.PrintLine( "[SELLEVAN] DNS CHECK Failed retry in 5 seconds");
                }
                 
            }
            catch (Exception ex)
            {
                _log.Exception(ex, "Exception on DnsTime Elapsed");
               
            }
        }
        /// <summary>
        /// Mirrors DnsTimerElapsed for the connection stage. Once DNS passes it builds the security
        /// system and disposes ConnectDnsTimer; otherwise the timer keeps firing every 5 seconds.
        /// </summary>
        private void ConnectDnsTimerElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                if (IsDnsValid())
                {
                    CreateSecuritySystem();
                    if (ConnectDnsTimer == null) return;
                    ConnectDnsTimer.AutoReset = false;
                    ConnectDnsTimer.Enabled = false;
                    ConnectDnsTimer?.Dispose();
                }
                else
                {

                    CrestronConsole.PrintLine("[SELLEVAN] DNS CHECK Failed retry in 5 seconds");
                }

            }
            catch (Exception ex)
            {
                _log.Exception(ex, "Exception on Dns2Time Elapsed");

            }
        }
        /// <summary>
        /// DNS counts as ready unless the LAN adapter's DNS text contains "Invalid Value" or
        /// "None". Any other text, including an unexpected one, is treated as valid.
        /// </summary>
        private bool IsDnsValid()
        {
            var adid = CrestronEthernetHelper.GetAdapterdIdForSpecifiedAdapterType(EthernetAdapterType.EthernetLANAdapter);
            var DnsString = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_DNS_INFO, adid);
            if (DnsString.Contains("Invalid Value") || DnsString.Contains("None")) return false;

            return true;
        }


        /// <summary>
        /// First stage of start-up and the place where _driver and _log are set, so it has to run
        /// before AfterConnection, SignIn or any command. With DNS ready it initialises at once;
        /// otherwise it leaves a retry timer running.
        /// </summary>
        public void InitAjax(AjaxSecuritySystem driver, ILog log)
        {
            _driver = driver;
            _log = log;             
            
            if (IsDnsValid())
            {
                InitDriverandLicence();
                // On the first call DnsTimer is still null, so this returns; the stop-and-dispose
                // steps matter only when a timer survives from an earlier call.
                if (DnsTimer == null) return;
                DnsTimer.AutoReset = false;
                DnsTimer.Enabled = false;
                DnsTimer?.Dispose();
            }
            else
            {
                
                    CrestronConsole.PrintLine("[SELLEVAN] DNS CHECK Failed retry in 5 seconds");
                    // AutoReset true makes this poll every 5000 ms until DnsTimerElapsed disposes
                    // it.
                    DnsTimer = new Timer();
                        DnsTimer.Interval = 5000;
                        DnsTimer.Elapsed += DnsTimerElapsed;
                        DnsTimer.AutoReset = true;
                        DnsTimer.Enabled = true;
            }

          
        }

        private readonly object _initLock = new object();

        /// <summary>
        /// One-time setup for this instance, in this order: wires the shared CWS controller and
        /// endpoints, restores the cloud session and starts the hourly refresh, creates the licence
        /// client, builds the component URLs, installs the config uploader, publishes the
        /// launch-button attributes and the product wrapper, and under SIMPL writes a products
        /// component file. An exception leaves the remaining steps undone and is recorded as a
        /// Major error on the report.
        /// </summary>
        public void InitDriverandLicence()
        {
            // The check and the set happen together under the lock, so the DNS timer and a direct
            // call cannot both pass. The flag is set before any work, so a run that fails part way
            // is not repeated.
            lock (_initLock)
            {
                if (_driverInitialised)
                {
                    CrestronConsole.PrintLine("[AJAX] InitDriverandLicence already ran - skipping duplicate call");
                    return;
                }
                _driverInitialised = true;
            }
            CrestronConsole.PrintLine("[AJAX] Build marker: CWS-singleton-fix");
            // Product-specific config folder. CreateSecuritySystem reads and writes SiaData.json
            // here, and the config uploader is given the same folder.
            baseConfigPath = string.Format(CrestronFileHelperClass.BaseSellevanConfigPath, _driver.ProductId);
            const string databaseName = "SELLEVAN_db";
            try
            {

                _instanceId = _driver._instanceId;

                CrestronConsole.PrintLine("Setting Local driver with id: " + _driver.ProductId);
                CrestronConsole.PrintLine("Starting CWS controller");

                // Ajax cloud credentials live next to the rest of the driver's local data.
                var ajaxAuthFile = System.IO.Path.Combine(CrestronFileHelperClass.BaseSellevanPath, _driver.ProductId, "ajax-auth.json");
                _authClient = new HardwareAjaxAuthClient(AjaxApiUrl, APIKey);
                // Auth manager messages are logged at Information level with an [AjaxAuth] prefix.
                _auth = new AjaxAuthManager(_authClient, new AjaxAuthStore(ajaxAuthFile), msg =>
                    _log.Event(LogEventLevel.Information, "[AjaxAuth] " + msg));

                // Static pointer used by CwsHostProxy. Whichever instance initialises last becomes
                // the one the web pages report on, until Dispose clears it.
                _active = this; // let the shared CWS endpoints reach this instance

                // One CWS controller per processor - routes are global on it, so it is
                // started exactly once and reused across all device instances.
                lock (_cwsGate)
                {
                    // Only the first instance creates and starts the controller and registers the
                    // diagnostics and sign-in APIs. Later instances reuse it and leave their own
                    // _diagnosticsApi and _authApi unset, because the routes already exist and
                    // reach them through _active.
                    if (_sharedController == null)
                    {
                        _sharedController = new CwsController(_instanceId, _log.ForContext("CwsController"));
                        CrestronConsole.PrintLine("CWS Base URL " + _sharedController.BaseUrlIp);
                        _sharedController.Start();

                        // Diagnostics + sign-in endpoints, reading through the active instance.
                        var diagnosticsHost = new CwsHostProxy();
                        _diagnosticsApi = new DiagnosticsApi(_sharedController, diagnosticsHost,
                            "SELLEVAN.AjaxSecurity/3/");
                        _authApi = new AuthApi(_sharedController, diagnosticsHost,
                            "SELLEVAN.AjaxSecurity/3/");
                    }
                    else
                    {
                        CrestronConsole.PrintLine("[AJAX] Reusing existing CWS controller (routes already registered)");
                    }
                    // Set in both branches because the URLs below embed _controller._cwsPath.
                    _controller = _sharedController;
                }

                // Restore the saved session in the background; if it's gone the operator signs
                // in from the Diagnostics page, which then builds the areas and zones.
                Task.Run(async () =>
                {
                    try { await _auth.RestoreAsync(); AjaxApi = _authClient.Api; }
                    catch (Exception e) { CrestronConsole.PrintLine("[AjaxAuth] restore failed: " + e.Message); }
                });

                // Renew the session every hour rather than waiting for a command to fail.
                _authRefreshTimer = new Timer { Interval = TimeSpan.FromMinutes(60).TotalMilliseconds, AutoReset = true };
                // Each tick starts its own task, so a slow refresh does not hold up the timer;
                // AjaxApi is replaced only when the session check succeeds.
                _authRefreshTimer.Elapsed += (s, e) => Task.Run(async () =>
                {
                    try { if (await _auth.EnsureSessionAsync()) AjaxApi = _authClient.Api; }
                    catch (Exception ex) { CrestronConsole.PrintLine("[AjaxAuth] periodic refresh failed: " + ex.Message); }
                });
                _authRefreshTimer.Start();

                // Put the diagnostics page on the device in the background.
                Task.Run(() => { try { AppDeployer.Deploy(); } catch (Exception ex) { CrestronConsole.PrintLine("[AjaxDiagnostics] deploy failed: " + ex.Message); } });

                _fs = new LocalFileSystemFactory();
                _fs.CreateAsyncFileSystem();
                // Identifies this processor to the licence server; GetHardwareId describes how the
                // text is formed.
                var domainString = GetHardwareId();
                CrestronConsole.PrintLine("Starting licence server client with domain: " + domainString);

                var http = new SellevanHttpClient();
                // The folder must exist before the SQLite factory below is pointed at a database
                // file inside it.
                Directory.CreateDirectory(CrestronFileHelperClass.LicenceFolder);

                var dbFactory = new SqliteLicenceClientDbFactory(
                    new SqliteInstanceCreator(CrestronFileHelperClass.LicenceFolder + "/" + databaseName));

                _licencingServerClient = new LicencingServerClient(
                    http,
                    "https://licensing.vendor.example/licenceapi/",
                    _log.ForContext("SELLEVAN.Licencing"),
                    dbFactory,
                    domainString,
                    _driver.ProductId,
                    _compileTimeLicenceKey);

                // Keeps _iset in step with the licence server. If the server's active key differs
                // from the one held here, both the field and the driver's licence key attribute
                // are updated to it, so the stored attribute follows the server. An active licence
                // also adds a completed item and marks the licensing step successful.
                _licencingServerClient.LicensingChanged += (sender, args) =>
                {
                    _iset = _licencingServerClient.Iset;
                    _licenceActivated = _licencingServerClient.Iset ? "Licence Active" : "License Inactive";
                    CrestronConsole.PrintLine("Licence Check Updated " + _licenceActivated);

                    if (_compileTimeLicenceKey !=_licencingServerClient.ActiveLicenceKey)
                    {
                        _compileTimeLicenceKey = _licencingServerClient.ActiveLicenceKey;
                        _driver.UpdateLicenceKeyAttribute(_licencingServerClient.ActiveLicenceKey);
                    }

                    if (_iset)
                    {
                        _driver.IReport.UpdateStepAdd("Licensing", new ChecklistItem { Description = "LicenceActivated using Key " + _compileTimeLicenceKey, Completed = true });
                        _driver.IReport.UpdateStepSuccesful("Licensing");
                    }
                };

                // Handle missing / invalid licence key
                if (string.IsNullOrEmpty(_compileTimeLicenceKey))
                {
                    _driver.IReport.UpdateStepAdd("Licensing", new ChecklistItem { Description = "No Licence Key Found in Attributes / Config " + _compileTimeLicenceKey, Completed = false, Severity = Severity.Warning });
                    _licencingServerClient.UpdateLicenceKey(_compileTimeLicenceKey);
                }
                else
                {
                    var validationResult = _licencingServerClient.CheckLicence().GetAwaiter().GetResult();
                    if (validationResult != null)
                    {
                        _driver.IReport.UpdateStepAdd("Licensing", new ChecklistItem { Description = "Connected to Licence Server Status: " + validationResult.LicenceStatus, Completed = true, Severity = validationResult.LicenceStatus != "Success" ? Severity.Warning : Severity.None });
                    }
                }

                // Three components are listed: Diagnostics (instance 3), the config uploader
                // (instance 2) and the product wrapper (instance 1). Each URL passes the instance
                // id as componentInstanceID, which tells the shared routes which component a page
                // belongs to.
                _productWebComponents = new ProductWebComponents();
                _productWebComponents.DisplayLicence = true;

                 var  DriversVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                var diagnosticsComponentUrl = "https://" + GetIpAddressString() + CrestronFileHelperClass.BaseWebRoute + "Components/SELLEVAN.AjaxSecurity/index.html?apiHost=" + GetIpAddressString() + "&apiPath=cws/" + _controller._cwsPath + "&componentInstanceID=3" + "&v=" + DriversVersion;
                _productWebComponents.ComponentList.Add(new Component { Name = "Diagnostics",  ButtonName = "Open", Url = diagnosticsComponentUrl, SummaryInfo = "Installation Report & Connection Troubleshooter", Id="SELLEVAN.AjaxSecurity", InstanceId = "3" });
                
                var gcWebComponent = new Component { Id = "SELLEVAN.ConfigUploader", Name = "Sia Config  " + _driver._instanceId, InstanceId = "2" };
                _productWebComponents.ComponentList.Add(gcWebComponent);

                // Url is still unset at this point on a first run; it is assigned below once
                // _productComponentFullUrl has been built from the controller path.
                var productComponent = new Component()
                {
                    Id = "SELLEVAN.ProductWrapper",
                    Name = "Ajax Alarm  " + _driver._instanceId,
                    InstanceId = "1",
                    ButtonName = null,
                    SummaryInfo = null,
                    Url = _productComponentFullUrl
                };

                _productComponentUrl = "https://" + GetIpAddressString() + CrestronFileHelperClass.BaseWebRoute + "Components/" + productComponent.Id;
                _productComponentFullUrl = _productComponentUrl + "/index.html?apiHost=" + GetIpAddressString() + "&apiPath=cws/" + _controller._cwsPath + "&componentInstanceID=" + productComponent.InstanceId + "&";
                productComponent.Url = _productComponentFullUrl;

                // On the server platform the https URL of the config uploader uses a different
                // asset path. The http variant, and every other platform, use the standard web
                // route plus Components/<id>.
                if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                {
                    _configComponentUrl = "https://" + GetIpAddressString() + "/VirtualControl/config/settings/sellevan/assets/" + gcWebComponent.Id;

                    _configComponentUrlHttp = "http://" + GetIpAddressString() + CrestronFileHelperClass.BaseWebRoute + "Components/" + gcWebComponent.Id + "/index.html?apiHost=" + GetIpAddressString() + "&apiPath=cws/" + _controller._cwsPath + "&componentInstanceID=" + gcWebComponent.InstanceId;

                    _configComponentFullUrl = _configComponentUrl + "/index.html?apiHost=" + GetIpAddressString() + "&apiPath=cws/" + _controller._cwsPath + "&componentInstanceID=" + gcWebComponent.InstanceId;

                }
                else
                {
                    _configComponentUrl = "https://" + GetIpAddressString() + CrestronFileHelperClass.BaseWebRoute + "Components/" + gcWebComponent.Id;

                    _configComponentUrlHttp = "http://" + GetIpAddressString() + CrestronFileHelperClass.BaseWebRoute + "Components/" + gcWebComponent.Id + "/index.html?apiHost=" + GetIpAddressString() + "&apiPath=cws/" + _controller._cwsPath + "&componentInstanceID=" + gcWebComponent.InstanceId;

                    _configComponentFullUrl = _configComponentUrl + "/index.html?apiHost=" + GetIpAddressString() + "&apiPath=cws/" + _controller._cwsPath + "&componentInstanceID=" + gcWebComponent.InstanceId;

                }

                gcWebComponent.Url = _configComponentFullUrl;

                try
                {

                    // Registers the uploader against the shared controller; when a config zip
                    // arrives, ConfigZipUploaded rebuilds the whole security system. A failure
                    // here is caught on its own, so the rest of setup still runs.
                    var configUploader = new ConfigReaderComponent(_log, _controller, gcWebComponent.InstanceId, CrestronFileHelperClass.BaseComponentsPath, CrestronFileHelperClass.BaseAssetPath, baseConfigPath, InitialParametersClass.RoomId, http, false);
                                       
                    configUploader.ConfigZipUploaded += ConfigZipUploaded;

                    _driver.IReport.UpdateStepAdd("SELLEVANTools", new ChecklistItem { Description = "Installed Product Config Uploader Component", Link = _configComponentFullUrl, Completed = true });
                    _driver.IReport.UpdateStepAdd("SELLEVANTools", new ChecklistItem { Description = "Installed Product Main App", Link = _productComponentFullUrl, Completed = true });


                }
                catch (Exception eConfig)
                {
                    _log.Exception(eConfig, "Failed to Install Product Config Uploader Component");
                    _driver.IReport.UpdateStepAdd("SELLEVANTools", new ChecklistItem { Description = "Failed to Install Product Config Uploader Component", Completed = false });
                }


              

                // These launch-button attributes show the product page, website, SIA file
                // download, Diagnostics and Ajax sign-in links in the setup app. None of them is
                // required for connection.
                _driver.AddUserAttributeCustom(UserAttributeType.UiLaunchButton,
                    "LC_Common_Key_WebAppUri",
                    "Configure This Product",
                    $"Follow the link to manage your Licence Key ",
                    true,
                    UserAttributeRequiredForConnectionType.None,
                    UserAttributeDataType.String,
                    _productComponentFullUrl,
                    "SELLEVAN Driver App"
                );

                _driver.AddUserAttributeCustom(UserAttributeType.UiLaunchButton,
         "LC_Common_Key_Product_Link",
         "SELLEVAN Website",
         $"Follow the link to manage your Licence Key ",
         true,
         UserAttributeRequiredForConnectionType.None,
         UserAttributeDataType.String,
         "https://www.vendor.example/products/"+ _driver.ProductId,
         "Get a Licence"
        );


               // Points at the copy of SiaData.json served from the web path, which
               // CreateSecuritySystem rewrites after each build. The attribute text names the
               // config folder the file is read from.
               _siaFileLink = "https://" + GetIpAddressString() + CrestronFileHelperClass.BaseWebRoute+ _driver.ProductId+"/SiaData.json";
                _driver.AddUserAttributeCustom(UserAttributeType.UiLaunchButton,
                    "LC_Common_Key_SIACONFIG",
                    "SIA Config",$"Follow the link to download the json file. The file should be uploaded to " + string.Format(CrestronFileHelperClass.BaseSellevanConfigPath, _driver.ProductId) + "/SiaData.json ",
                    true,
                    UserAttributeRequiredForConnectionType.None,
                    UserAttributeDataType.String,
                    _siaFileLink,
                    "SIA Config"
                );

                _driver.AddUserAttributeCustom(UserAttributeType.UiLaunchButton,
                "LC_Common_Key_Diagnostics",
                "Diagnostics",
                "Follow the link to open the Installation Report and Connection Troubleshooter",
                true,
                UserAttributeRequiredForConnectionType.None,
                UserAttributeDataType.String,
                diagnosticsComponentUrl,
                "Diagnostics"
                );

                _driver.AddUserAttributeCustom(UserAttributeType.UiLaunchButton,
                "LC_Common_Key_AjaxSignIn",
                "Sign in to Ajax",
                "Sign in to the Ajax cloud with your email, password and 2FA code (one time)",
                true,
                UserAttributeRequiredForConnectionType.None,
                UserAttributeDataType.String,
                diagnosticsComponentUrl + "&view=signin",
                "Sign in to Ajax"
                );

                _driver.AddUserAttributeCustom(UserAttributeType.UiLaunchButton,
                 "LC_Common_Key_Product_Link",
                 "SELLEVAN Website",
                 $"Follow the link to manage your Licence Key and setup the SELLEVAN Software",
                 true,
                 UserAttributeRequiredForConnectionType.None,
                 UserAttributeDataType.String,
                 "https://www.vendor.example/products/" + _driver.ProductId,
                 "Get a Licence"
                );

                _driver.AddUserAttributeCustom(UserAttributeType.Text,
                 "LC_Common_Key_Legals",
                 "SELLEVAN Software Licence Agreement",
                 "This software provided by Example Vendor Ltd T/A SELLEVAN either by download from our website or by direct installation on your Crestron home system using the Crestron Home Setup App which downloads the software via the drivers.crestron.io Portal API. Is subject to a licence.\r\n" +
                 "Licenses can be purchased from our website using the links during installation. By Installing this software on your Crestron home System you are accepting the Software download terms and conditions as detailed on our website www.vendor.example:\r\n" +
                 "Please also see some of excerpts of our warranties and Limitations below\r\n" +
                 "We warrant to you that your software programs will be supplied to you with reasonable care and skill.\r\n" +
                 "We will not be liable to you in respect of any losses arising out of any event or events beyond our reasonable control.\r\n" +
                 "We will not be liable to you in respect of any business losses, including (without limitation) loss of or damage to profits, income, revenue, use, production, anticipated savings, business, contracts, commercial opportunities or goodwill.\r\n" +
                 "We will not be liable to you in respect of any loss or corruption of any data, database or software.\r\n" +
                 "We will not be liable to you in respect of any special, indirect or consequential loss or damage.\r\n" +
                 "We will endeavour, through best efforts, to maintain the software programs functionality as detailed in in the software datasheet and any bug fixes will be provided where the software falls short of reasonable acceptance tests.\r\n" +
                 "Where software is providing control of 3rd party devices or reliant on 3rd party Operating systems no warranty is provided with respect to the reliability of the controlled device or changes to device protocol or indeed that of the consuming operating system.\r\n" +
                 "The costs of uninstalling and reinstalling software and all commissioning, setup and testing resulting from a bug fix or free of charge upgrade are not included in the licence cost.\r\n" +
                 "Software products may be offered as products which offer extended functionality for the same device or function in the future. These may be separate, Purchasable products.\r\n" +
                 "Please also note for the avoidance of doubt that these excerpts from our software download agreement are superseded by the live full document. Documentation contained in download packages may be out of date and the live document is the relevant contractual document .\r\n" +
                 "As part of our best efforts to provide a continually evolving and improving solution we enable cloud logging of your system to our cloud logging server. If you wish to opt out of cloud logging then set the SELLEVAN Cloud logging attribute to false. SELLEVAN may retain customer logging data indefinitely. NB: Data logging will continue for any other drivers or modules where the data logging option remains enabled ",
                 true,
                 UserAttributeRequiredForConnectionType.None,
                 UserAttributeDataType.String,
                 "legals",
                 "SELLEVAN Licence Agreement"
                );


                // The flag's value comes back through the bool SetUserAttribute overload, which
                // sets _cloudSink and the logger's terminal sink condition.
                _driver.AddUserAttributeCustom(UserAttributeType.Flag,
                 "LC_Common_Key_Cloud_Logging",
                 "Enable Cloud Logging of Data Metrics",
                 @"As part of our best efforts to provide a continually evolving and improving solution we enable cloud logging of your system to our cloud logging server. If you wish to opt out of cloud logging then set the SELLEVAN Cloud logging attribute to false. SELLEVAN may retain customer logging data indefinitely. NB: Data logging will continue for any other drivers or modules where the data logging option remains enabled ",
                 true,
                 UserAttributeRequiredForConnectionType.None,
                 UserAttributeDataType.Boolean,
                 "true",
                 "SELLEVAN Cloud Logging Enabled"
                );

                var gWebComponentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                // Receives the licence client and the component list, and serves its own routes on
                // the shared controller as instance "1".
                _productWrapperComponent = new ProductWrapperComponent(_instanceId, productComponent.InstanceId, _licencingServerClient, _controller, http, _log.ForContext("ProductWrapper"), _productWebComponents, CrestronFileHelperClass.BaseComponentsPath, CrestronFileHelperClass.BaseAssetPath, gWebComponentVersion, true);

                // Only under SIMPL is a numbered JSON file describing the product component added
                // to the products component folder.
                if (CrestronEnvironment.RuntimeEnvironment == eRuntimeEnvironment.SIMPL)
                {
                    var productsComponentPath = System.IO.Path.Combine(CrestronFileHelperClass.BaseWebPath, "Components", "SELLEVAN.ProductsComponent");
                    try
                    {
                        new ProductsComponentLoader(_log.ForContext("ProductsWrapper"), CrestronFileHelperClass.BaseComponentsPath, CrestronFileHelperClass.BaseWebPath, _fs, http, CrestronFileHelperClass.BaseAssetPath, "Components");
                    }
                    catch (Exception e)
                    {
                        _log.Event(LogEventLevel.Error, "Products Component Error " + e.Message);
                    }

                    // Stale files are removed before numbering, so the new file's number continues
                    // from the files that remain.
                    CleanUpOldJsonFiles(productsComponentPath);

                    try
                    {
                        // GetNextComponentNumber returns zero only when listing the folder failed,
                        // so zero means "do not write".
                        var nextcomponentfilenumber = GetNextComponentNumber(productsComponentPath);
                        if (nextcomponentfilenumber != 0)
                        {
                            AddComponentJsonFile(nextcomponentfilenumber, productsComponentPath, productComponent);
                        }
                        else
                        {
                            _log.Event(LogEventLevel.Error, "Error not writing component file : Number returned zero");
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Event(LogEventLevel.Error, "Products File API Write Error " + e.Message);
                        _driver.IReport.AddError(new ErrorStep() { Title = "Products File API Write Error ", Exception = e, Severity = Severity.Minor });
                    }
                }
                // Reached when nothing above escaped to the outer catch.
                _driver.IReport.UpdateStepSuccesful("SELLEVANTools");

            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine($"Setup Exception {ex}");
                _driver.IReport.AddError(new ErrorStep() { Title = "SELLEVAN Setup Exception ", Exception = ex, Severity = Severity.Major });
            }
        }

        /// <summary>
        /// A new config zip triggers a full rebuild: remove areas, zones and the device list, empty
        /// the report, re-add the licence step and the four Ajax step headings, then build again.
        /// CreateSecuritySystem is async void and returns at its first await, so this catch sees
        /// only failures up to that point; later failures are handled inside it.
        /// </summary>
        private void ConfigZipUploaded(object sender, EventArgs e)
        {

            try
            {
                RemoveSecuritySystem();
                _driver.IReport.Clean();
                LicenseCheck();
                CreateAjaxSteps();
                CreateSecuritySystem();
            }
            catch (Exception ex)
            {
               
                    _driver.IReport.AddError(new ErrorStep() { Exception = ex, Severity = Severity.Major, Message = "Upload Re-Installation Failed" });
               
               
                // On failure the report is written here; a successful build writes its own report
                // at the end of CreateSecuritySystem.
                CreateInstallReport(_driver.IReport);
            }
        }

        /// <summary>
        /// Adds a LicensingCheck step with one item reflecting _iset at call time. The inactive
        /// case carries Warning severity, and both cases link to the product page.
        /// </summary>
        private void LicenseCheck()
        {
            _driver.IReport.AddStep("LicensingCheck", "Licensing", "Licensing State");
            if (_iset)
            {
                _driver.IReport.UpdateStepAdd("LicensingCheck", new ChecklistItem { Completed = true, Description = "Licence is currently Active", Link = _productComponentFullUrl });
            }
            else
            {
                _driver.IReport.UpdateStepAdd("LicensingCheck", new ChecklistItem { Completed = false, Description = "Licence is currently Active", Link = _productComponentFullUrl, Severity = Severity.Warning });
            }
        }

        /// <summary>
        /// Declares the four step ids that later code adds items to: AjaxAuthentication and
        /// CreatingSecuritySystem in CreateSecuritySystem, DeviceSiaMatching during zone creation,
        /// and CreatingSiaReciever in StartSIAServer. The ids must match those calls character for
        /// character, including their spelling.
        /// </summary>
        private void CreateAjaxSteps()
        {
            _driver.IReport.AddStep("AjaxAuthentication", "Connecting to Cloud Server", "Ajax AjaxAuthentication");
            _driver.IReport.AddStep("CreatingSecuritySystem", "Creating Security System Areas", "Getting system data from Ajax and Creating Crestron Areas and Zones");
            _driver.IReport.AddStep("DeviceSiaMatching", "Creating Security System Zones", "Getting system data from Ajax and Creating Crestron Areas and Zones");
            _driver.IReport.AddStep("CreatingSiaReciever", "SIA Status Feedback Connection", "Setting Up SIA Receiver and Data");
        }

        /// <summary>
        /// Areas and zones are announced as removed and cleared before the device list; the next
        /// build refills all of them.
        /// </summary>
        private void RemoveSecuritySystem()
        {
            DeleteSecuritySystemAreasAndZones();
            DevicesInMemory.Devices.Clear();
        }

        private static object _cleaningUp = new object();
        
        /// <summary>
        /// Deletes *.json files in the folder whose last write is more than 5 minutes old, once per
        /// process. Each file is first opened with FileShare.None; if something else has it open,
        /// the open throws IOException and the file is kept. Example: a file last written 10
        /// minutes ago and not open is deleted, and one written 3 minutes ago stays. The done flag
        /// is set even when files were skipped, so they are not retried.
        /// </summary>
        static void CleanUpOldJsonFiles(string folderPath)
        {

            // A folder that does not exist returns before the flag is set, so a later call can
            // still clean once the folder is there.
            if (!System.IO.Directory.Exists(folderPath)) return;

            lock (_cleaningUp)
            {

                if (_cleanUpComplete) return;

                var directory = new DirectoryInfo(folderPath);
                var now = DateTime.Now;


                foreach (var fileInfo in directory.GetFiles("*.json"))
                {
                    try
                    {
                        // The exclusive open only tests that nothing else holds the file; it is
                        // closed before the age check and the delete.
                        using (var file = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                        {
                            file.Close();
                            if ((now - fileInfo.LastWriteTime).TotalMinutes > 5)
                            {
                                CrestronConsole.PrintLine("Deleting file " + fileInfo.Name);
                                fileInfo.Delete();
                            }

                        }
                    }
                    catch (IOException)
                    {
                        CrestronConsole.PrintLine("Skipped file in use: " + fileInfo.Name);
                    }
                    catch (Exception ex)
                    {
                        CrestronConsole.PrintLine("Error with file " + fileInfo.Name + ": " + ex.Message);
                    }
                }

                _cleanUpComplete = true;
            }
        }

        static bool IsNumeric(string value)
        {
            int result;
            return int.TryParse(value, out result);
        }
        /// <summary>
        /// Takes the *.json files whose base names parse as int and returns the largest plus one,
        /// or 1 when there are none. Example: 1.json, 4.json and notes.json give 5. Any exception
        /// is logged and 0 is returned.
        /// </summary>
        int GetNextComponentNumber(string outputDir)
        {
            try
            {
                int[] numbers = Directory.GetFiles(outputDir, "*.json")
                                     .Where(filename => IsNumeric(Path.GetFileNameWithoutExtension(filename)))
                                     .Select(filename => int.Parse(Path.GetFileNameWithoutExtension(filename)))
                                     .ToArray();


                return numbers.Length > 0 ? numbers.Max() + 1 : 1;
            }
            catch (Exception e)
            {
                _log.Event(LogEventLevel.Error, "Products File API Get Number " + e.Message);
            }

            return 0;
        }

        /// <summary>
        /// Writes the component as indented JSON to "&lt;nextNumber&gt;.json" in outputDir;
        /// WriteAllText replaces any file of the same name.
        /// </summary>
        void AddComponentJsonFile(int nextNumber, string outputDir, Component gComponent)
        {
            string jsonFileName = $"{nextNumber}.json";

            string relativeJsonFilePath = Path.Combine(outputDir, jsonFileName);

            string gJsonString = JsonConvert.SerializeObject(gComponent, Newtonsoft.Json.Formatting.Indented);

            string absoluteFilePath = Path.Combine(outputDir, relativeJsonFilePath);

            System.IO.File.WriteAllText(absoluteFilePath, gJsonString);

            _log.Event(LogEventLevel.Information, "JSON file created: " + absoluteFilePath);
        }

        /// <summary>
        /// Second stage of start-up. It builds the security system now, or leaves ConnectDnsTimer
        /// polling every 5 seconds until DNS is usable. It relies on InitAjax having set _driver,
        /// _log and the auth objects.
        /// </summary>
        public void AfterConnection()
        {
            if (IsDnsValid())
            {
                CreateSecuritySystem();
            }
            else
            {

                CrestronConsole.PrintLine("[SELLEVAN] DNS CHECK Failed retry in 5 seconds");
                ConnectDnsTimer = new Timer();
                ConnectDnsTimer.Interval = 5000;
                ConnectDnsTimer.Elapsed += ConnectDnsTimerElapsed;
                ConnectDnsTimer.AutoReset = true;
                ConnectDnsTimer.Enabled = true;

            }


        }
       

       

        /// <summary>
        /// async void, so callers cannot await it or see its failures; every exception is logged
        /// here instead. The index is an SIA id: the device is looked up in DevicesInMemory and the
        /// command is sent with its device type for _hubId. Without a licence it raises a failed
        /// command result instead of calling the cloud.
        /// </summary>
        public async void SendDeviceCommand(int index, string command)
        {
            try
            {
                if (!_iset)
                {
                    ErrorLog.Notice("Licence has Expired or has not been activated for AJAX ALARM System");
                    ErrorLog.Notice("Visit this link to update or renew " + _productComponentFullUrl);
                    // There is no area list for a single device command, so the failure is
                    // reported against component 1.
                    SendUiLicenceUpdate(new List<int> { 1 });
                    return;
                }
               var auth=  await LoginAJAX();
               if (!auth) return;

               // Matches on DeviceSiaId, so devices left with SIA id 0 are found only for index 0;
               // with duplicates, the first stored device wins.
               var device = GetDeviceFromSiaid(index);

               if (device == null)
               {
                   _log.Event(LogEventLevel.Warning, "Device not found");
                   return;
               }

               var deviceService = (await AjaxApi.Call<DeviceService>()).SetSessionToken(AjaxApi.AuthData.TokenKey) as IDeviceService;
               
               var sendCommandByUserIdAndHubIdAndDeviceIdRequest = new CommandDeviceRequestDTO
               {
                   command = command,
                   deviceType =device.DeviceType
               };
               
               
               var response = await deviceService.SendCommandByUserIdAndHubId(sendCommandByUserIdAndHubIdAndDeviceIdRequest, AjaxApi.AuthData.UserID, _hubId, device.DeviceId);
             
               // Only 200–299 counts as accepted. Anything else, such as 401, is printed with its
               // content and status, and nothing is reported back to the caller.
               if (response.StatusCode <= 199 || response.StatusCode >= 300)
               {
                   CrestronConsole.PrintLine("BypassContent " + response.Content);
                   CrestronConsole.PrintLine("BypassResult " + response.StatusCode);
               }
            }
            catch (Exception e)
            {
                _log?.Exception(e,$"Exception in SendDeviceCommand (index {index}, command {command})");
            }
        }

        /// <summary>
        /// Returns null when no device carries that SIA id.
        /// </summary>
        private DeviceDetailStorageDto GetDeviceFromSiaid(int index)
        {
            return DevicesInMemory.Devices.FirstOrDefault(x => x.DeviceSiaId == index);
        }

        private List<ISecuritySystemZone> _zones { get; set; }
        private List<ISecuritySystemArea> _areas { get; set; }
        /// <summary>
        /// ReadOnlyCollection wraps _areas and _zones rather than copying them, so adds and clears
        /// on those lists show through these properties without new wrappers.
        /// </summary>
        public ReadOnlyCollection<ISecuritySystemArea> Areas { get; private set; }
        public ReadOnlyCollection<ISecuritySystemZone> Zones { get; private set; }
        private readonly string APIKey = "YOUR_AJAX_API_KEY"; 
        /// <summary>
        /// Devices of the current build with their SIA ids. Filled in CreateSecuritySystem, cleared
        /// by RemoveSecuritySystem and saved as SiaData.json.
        /// </summary>
        DeviceStorage DevicesInMemory=new DeviceStorage();

        private readonly ISecuritySystem _securitySystem;
        private bool _disposed;

        /// <summary>
        /// The single-key keypad methods send a key only when its command is present in this
        /// dictionary.
        /// </summary>
        private Dictionary <StandardCommandsEnum, string> CommandsDictionary { get; } = new Dictionary<StandardCommandsEnum, string>();

        /// <summary>
        /// Sends a hub-wide arming command with ignoreProblems set. It returns false when
        /// unlicensed, not signed in, or when the response carries an ErrorMessage, and true
        /// otherwise. The status code is logged but does not decide the result on its own.
        /// </summary>
        private async Task<bool> SendAJAXHubCommand(AjaxArmCommand command)
        {
            if (!_iset)
            {
                ErrorLog.Notice("Licence has Expired or has not been activated for AJAX ALARM System");
                ErrorLog.Notice("Visit this link to update or renew " + _productComponentFullUrl);
                SendUiLicenceUpdate(new List<int> { 1 });
                return false;
            }
            var auth = await LoginAJAX();
            if (!auth) return false;

            var hubService = (await AjaxApi.Call<HubService>()).SetSessionToken(AjaxApi.AuthData.TokenKey) as IHubService;

            var armingRequest = new ArmingCommandRequestDTO
            {
                command = command.ToString(),
                ignoreProblems = true
            };

            var result = await hubService.ArmingCommandByUserIdAndHubId(armingRequest, AjaxApi.AuthData.UserID, _hubId);

            if (result.StatusCode <= 199 || result.StatusCode >= 300)
            {
                _log.Event(LogEventLevel.Information, "SendAJAXCommand " + command);
            }
            
            _log.Event(LogEventLevel.Information, $"SendAJAXCommand Status {result.StatusCode}");
            if (result.ErrorMessage != null)
            {
                if (result.ErrorMessage.errors != null)
                {
                    foreach (var error in result.ErrorMessage.errors)
                    {
                        _log.Event(LogEventLevel.Error, "SendAJAXCommand Error " + error?.resource);
                        _log.Event(LogEventLevel.Error, "SendAJAXCommand Error " + error?.code);
                        _log.Event(LogEventLevel.Error, "SendAJAXCommand Error " + error?.message);
                    }
                }
                return false;
            }

            return true;

        }

        /// <summary>
        /// Sends an arming command to one Ajax group. The group id is the first entry of
        /// areaIndexes padded to eight digits, so [3, 5] targets "00000003" and 5 is ignored; an
        /// empty list makes First() throw. Success means a 2xx status, and failures log the
        /// command, the status and the body.
        /// </summary>
        private async Task<bool> SendAJAXGroupCommand(AjaxArmCommand command,  List<int> areaIndexes)
        {
            if (!_iset)
            {
                ErrorLog.Notice("Licence has Expired or has not been activated for AJAX ALARM System");
                ErrorLog.Notice("Visit this link to update or renew " + _productComponentFullUrl);
                SendUiLicenceUpdate(areaIndexes);
                return false;
            }

            var auth = await LoginAJAX();
            if (!auth) return false;

            var groupService = (await AjaxApi.Call<GroupService>()).SetSessionToken(AjaxApi.AuthData.TokenKey) as IGroupService;

            var groupArmingRequest = new GroupArmingCommandRequestDTO
            {
                command = command.ToString(),
                ignoreProblems = true
            };

            var result = await groupService.ArmingCommandByUserIdAndHubId(groupArmingRequest, AjaxApi.AuthData.UserID, _hubId, areaIndexes.First().ToString().PadLeft(8,'0'));
            var success = result.StatusCode > 199 && result.StatusCode < 300;
            Crestron.SimplSharp.CrestronConsole.PrintLine(
                    $"{result.StatusCode}");
            
            if (!success)
            {
                _log.Event(LogEventLevel.Error, "SendAJAXCommand " + command);
                _log.Event(LogEventLevel.Error, $"SendAJAXCommand StatusCode {result.StatusCode}");
                _log.Event(LogEventLevel.Error, "SendAJAXCommand Content " + result.Content);
            }

            return success;
        }
        /// <summary>
        /// Reports a refused command through SystemCommandResult with CommandType Unknown, so the
        /// UI sees a failure instead of no answer.
        /// </summary>
        private void SendUiLicenceUpdate(List<int> areaIndexes)
        {
            var unarmForbidden = new SecuritySystemOperationalResult(1)
            {
                CommandType = SecuritySystemCommandType.Unknown,
                TargetComponentId = areaIndexes,
                Result = SecuritySystemOperationalResultCode.CommandFailed
            };

            SystemCommandResult?.Invoke(this, new SecuritySystemCommandResultEventArgs { CommandResult = unarmForbidden });
        }

        /// <summary>
        /// Make sure the Ajax cloud session is valid. The session is held by
        /// AjaxAuthManager; when it can't be renewed this returns false and the operator
        /// signs in from the Diagnostics page.
        /// </summary>
        private async Task<bool> LoginAJAX()
        {
            // _auth is created in InitDriverandLicence, so before that every command reports not
            // signed in.
            if (_auth == null) return false;
            var ok = await _auth.EnsureSessionAsync();
            if (ok) AjaxApi = _authClient.Api;
            else _log.Event(LogEventLevel.Warning, "Not signed in to the Ajax cloud - open the Sign-in link in the driver's Diagnostics page.");
            return ok;
        }
        
       
        /// <summary>
        /// Joins room id, controller prompt name and the MAC of adapter 0 with hyphens, giving a
        /// per-processor identity for the licence server.
        /// </summary>
        private string GetHardwareId()
        {
            const short adapterId = 0;
            var macAddress = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, adapterId);

            return $"{InitialParametersClass.RoomId}-{InitialParametersClass.ControllerPromptName}-{macAddress}";
        }
        /// <summary>
        /// Current IP of the LAN adapter; used in every component URL and as the address the SIA
        /// listener binds to.
        /// </summary>
        private  string GetIpAddressString()
        {
            var adid = CrestronEthernetHelper.GetAdapterdIdForSpecifiedAdapterType(EthernetAdapterType.EthernetLANAdapter);
            return CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, adid);
        }
        /// <summary>
        /// async void: callers continue at the first await and never see its exceptions. Three
        /// separate try blocks run in turn, so a failed cloud build still starts the SIA listener
        /// and still writes the install report. The cloud part checks the session and hub access,
        /// creates an area per group, maps each device to an SIA id and zone, then saves the
        /// mapping to the config folder and to the served download path.
        /// </summary>
        private async void CreateSecuritySystem()
        {
            // Cleared first, so the troubleshooter reports the hub as unreachable unless this
            // build confirms access below.
            _hubReachable = false;
            try
            {
                // Make sure we are signed in to the Ajax cloud. If the session is gone, report it;
                // signing in via the Diagnostics page rebuilds the system.
                try
                {
                    var signedIn = await _auth.EnsureSessionAsync();
                    // Taken even when the session check fails.
                    AjaxApi = _authClient.Api;
                    if (!signedIn)
                    {
                        LogAndPrintToConsole("Not signed in to the Ajax cloud");
                        _driver.IReport.UpdateStepAdd("AjaxAuthentication", new ChecklistItem { Completed = false, Severity = Severity.Major, Description = "Not signed in to the Ajax cloud. Open the 'Sign in to Ajax' link in the driver's Diagnostics page and sign in with your email, password and 2FA code." });
                    }
                    else
                    {
                    var userHubsResponse = await ((await AjaxApi.Call<HubService>()).SetSessionToken(AjaxApi.AuthData.TokenKey) as IHubService)
                                    .GetUserHubsById(AjaxApi.AuthData.UserID);

                    // Three outcomes: no hubs at all; hubs that do not include _hubId, in which
                    // case the visible ids and names are listed to help pick the right one; or
                    // access confirmed, which alone sets _hubReachable and marks the step
                    // successful.
                    if (userHubsResponse.Detail.Count == 0)
                    {
                        LogAndPrintToConsole("This User has no access Ajax Hubs");
                        _driver.IReport.UpdateStepAdd("AjaxAuthentication", new ChecklistItem { Completed = false, Description = "Ajax Username User has no access to Ajax Hubs on Ajax Cloud" });
                    }
                    else if (userHubsResponse.Detail.FirstOrDefault(x => x.id == _hubId) == null)
                    {
                        LogAndPrintToConsole("This User has no access to no Ajax Hub: " + _hubId + " ");
                        _driver.IReport.UpdateStepAdd("AjaxAuthentication", new ChecklistItem { Completed = false, Description = "This User has no access to the specified Ajax Hub: " + _hubId + " " });
                        LogAndPrintToConsole("This User has access to the following Hubs");
                        foreach (var hub in userHubsResponse.Detail)
                        {
                            LogAndPrintToConsole(" Hub : " + hub.id + " Hub Name : " + hub.name + " ");
                        }
                    }
                    else
                    {
                        LogAndPrintToConsole("This User has access to Ajax Hub: " + _hubId + " ");
                        LogAndPrintToConsole("Ajax Connection Successful");
                        _hubReachable = true;
                        _driver.IReport.UpdateStepAdd("AjaxAuthentication", new ChecklistItem { Completed = true, Description = "This User has access to Ajax Hub: " + _hubId + " " });
                        _driver.IReport.UpdateStepAdd("AjaxAuthentication", new ChecklistItem { Completed = true, Description = "Ajax Connection Successful" });
                        _driver.IReport.UpdateStepSuccesful("AjaxAuthentication");
                    }
                    }//end else

                    try
                    {
                        // Tried on every build; an exception from registering is caught and logged
                        // as not supported.
                        CrestronConsole.AddNewConsoleCommand(CheckAjaxCreds, "LCDAJAX", "Allows Checking of Ajax Credentials",
                            ConsoleAccessLevelEnum.AccessOperator);
                    }
                    catch (Exception)
                    {
                        ErrorLog.Notice("Adding ConsoleCommand Not Supported in this Environment");
                    }
                }
                catch (Exception connectionException)
                {
                    _log.Exception(connectionException, "Error Connecting to Ajax");
                    _driver.IReport.AddError(new ErrorStep() { Title = "Error in Ajax Cloud Connection ", Exception = connectionException, Severity = Severity.Major });
                }


                // Fetched whether or not the checks above passed. If this throws, the outer catch
                // records a setup error and the rest of the cloud build is skipped, while the
                // listener and report steps still run.
                var groupsResponse = await ((await AjaxApi.Call<GroupService>()).SetSessionToken(AjaxApi.AuthData.TokenKey) as IGroupService)
                        .GetAllGroupsByUserIdAndHubId(AjaxApi.AuthData.UserID, _hubId);

                if (groupsResponse.Detail.Count > 0)
                {
                    _driver.IReport.UpdateStepAdd("CreatingSecuritySystem", new ChecklistItem { Completed = true, Description = $"Found {groupsResponse.Detail.Count} Ajax Groups" });
                }else

                {
                    _driver.IReport.UpdateStepAdd("CreatingSecuritySystem", new ChecklistItem { Completed = false, Description = "No Ajax Groups Found - Did you enable group mode?" });

                }
                // One area per group, in cloud order. Its Crestron index is its position in _areas
                // and its GroupId is the group id as an int. A failing group is recorded as a
                // Minor error and the loop moves on.
                foreach (var group in groupsResponse.Detail)
                {
                    try
                    {
                        CreateSecuritySystemArea(group, AjaxApi);
                        _driver.IReport.UpdateStepAdd("CreatingSecuritySystem", new ChecklistItem { Completed = true, Description = "Added Group as Area on Crestron System (" + group.groupName + ")" });
                    }
                    catch (Exception e)
                    {
                        _driver.IReport.AddError(new ErrorStep() { Title = "Error in Adding Area to Crestron ", Exception = e, Severity = Severity.Minor });
                    }
                }
                var deviceResponse = await ((await AjaxApi.Call<DeviceService>()).SetSessionToken(AjaxApi.AuthData.TokenKey) as IDeviceService)
                        .GetAllDevicesByUserIdAndHubId(AjaxApi.AuthData.UserID, _hubId);

              


                if (deviceResponse.Detail.Count > 0)
                {
                    _driver.IReport.UpdateStepAdd("CreatingSecuritySystem", new ChecklistItem { Completed = true, Description = $"Found {deviceResponse.Detail.Count} Ajax Devices on Hub reported from Ajax Cloud" });
                }
                else
                {
                    _driver.IReport.UpdateStepAdd("CreatingSecuritySystem", new ChecklistItem { Completed = false, Description = "Found Ajax Devices on Hub reported from Ajax Cloud" });
                }

                // Starts empty so the mapping loop works when there is no file; it becomes null if
                // the file holds JSON null.
                var devicesRead = new DeviceStorage();

                var ConfigFilePath = Path.Combine(baseConfigPath, "SiaData.json");
                if (System.IO.File.Exists(ConfigFilePath))
                {
                    try
                    {
                        devicesRead = DeserializeFromJsonFile<DeviceStorage>(ConfigFilePath);
                        if (devicesRead != null)
                        {
                            _driver.IReport.UpdateStepAdd("CreatingSecuritySystem", new ChecklistItem { Completed = true, Description = $"SIA File found and loaded found {devicesRead.Devices.Count} entries in file" , Link = _siaFileLink});
                        }
                        else
                        {
                            _driver.IReport.UpdateStepAdd("CreatingSecuritySystem", new ChecklistItem { Completed = false, Description = "SIA File found but null entries in file", Link = _siaFileLink });
                        }
                    }
                    catch (Exception e)
                    {
                        _driver.IReport.UpdateStepAdd("CreatingSecuritySystem", new ChecklistItem { Completed = false, Description = "SIA File found but error in format and could not read data."});
                         _driver.IReport.AddError(new ErrorStep() { Message = "Error reading SIA File", Severity = Severity.Major, Exception = e });
                    }
                }
                else
                {
                    _log.Event(LogEventLevel.Information, "File does not exist.");
                    _driver.IReport.UpdateStepAdd("CreatingSecuritySystem", new ChecklistItem { Completed = false, Description = "No SIA File found (Note this is normal for first time load"});
                }


                // When more than one area was just created, zone creation waits 5 seconds so the
                // areas can register first, as the log line says; with one or no area there is no
                // wait.
                if (_areas.Count > 1)
                {
                    _log.Event(LogEventLevel.Information, $"Waiting for {_areas.Count} areas to register before creating zones");
                    await Task.Delay(5000);
                }

                // Each cloud device gets its SIA id from, in order: digits in braces in its cloud
                // name, then the stored entry with the same device id, otherwise 0. Example: "Hall
                // PIR{12}" becomes zone "Hall PIR" with SIA id 12. A device whose group id is not
                // an integer is skipped and left out of DevicesInMemory.
                foreach (var d in deviceResponse.Detail)
                {
                    var details = new DeviceDetailStorageDto();
                    details.DeviceName = d.deviceName;
                    details.DeviceGroupID = d.groupId;
                    details.DeviceId = d.id;
                    details.DeviceType = d.deviceType;

                    // Areas are matched by integer GroupId, so a device in a non-numeric group
                    // cannot be placed in any area.
                    if (!int.TryParse(d.groupId, out var groupIndex))
                    {
                        _log.Event(LogEventLevel.Warning, "Skipping device '" + d.deviceName + "': invalid group id '" + d.groupId + "'");
                        continue;
                    }
                     // The pattern finds the first brace-wrapped number, while Regex.Replace
                     // removes every such token, so "Door{3}{4}" gets SIA id 3 and the name
                     // "Door".
                     string rpattern = @"\{(\d+)\}";
                     Match match = Regex.Match(d.deviceName, rpattern);
                    if (match.Success)
                        {

                        _log.Event(LogEventLevel.Information, "Adding SIA Device from Regex Match ");
                        // \d+ has no length limit, so more than ten digits overflow int.Parse; the
                        // OverflowException reaches the outer catch and ends the rest of the
                        // build.
                        int extractedInteger = int.Parse(match.Groups[1].Value);
                        _driver.IReport.UpdateStepAdd("DeviceSiaMatching", new ChecklistItem { Completed = true, Description = $"Found Match in cloud response from reported Device to SIA File Device DeviceID:{extractedInteger}" });
                        string CleanName = Regex.Replace(d.deviceName, rpattern, "");
                        details.DeviceName = CleanName;
                        details.DeviceSiaId = extractedInteger;

                        CreateSecuritySystemZoneandReport(CleanName, extractedInteger, groupIndex);

                        // An offline device matched by name is shown as Faulted and not Connected.
                        // The file-matched branch below only reports offline devices and leaves
                        // their state alone.
                        if (d.online)
                        {
                            DeviceUpdate(extractedInteger.ToString(), SecuritySystemZoneState.Connected, true);
                            _driver.IReport.UpdateStepAdd("DeviceSiaMatching", new ChecklistItem { Completed = true, Description = $"Device {details.DeviceName} , SIA-ID: {details.DeviceSiaId} Online" });
                        }
                        else
                        {
                            DeviceUpdate(extractedInteger.ToString(), SecuritySystemZoneState.Faulted, true);
                            DeviceUpdate(extractedInteger.ToString(), SecuritySystemZoneState.Connected, false);
                            _driver.IReport.UpdateStepAdd("DeviceSiaMatching", new ChecklistItem { Completed = false, Description = $"Device {details.DeviceName} , SIA-ID: {details.DeviceSiaId} Offline Missing" });
                        }

                        DevicesInMemory.Devices.Add(details); 
                        
                    }
                    else
                    {
                        if (devicesRead != null)
                        {
                            // If the stored list holds the same device id twice, the last entry's
                            // SIA id is used.
                            foreach (var storedDevice in devicesRead.Devices)
                            {
                                if (d.id == storedDevice.DeviceId)
                                {
                                    
                                    details.DeviceSiaId = storedDevice.DeviceSiaId;
                                }
                            }
                        }

                        // 0 means no mapping: the device is kept in the list, and so in the saved
                        // file, but gets no zone.
                        if (details.DeviceSiaId != 0)
                        {
                            _log.Event(LogEventLevel.Information, "Adding SIA Device from Config File ");
                            CreateSecuritySystemZoneandReport(details.DeviceName, details.DeviceSiaId, groupIndex);



                            if (d.online)
                            {
                                DeviceUpdate(details.DeviceSiaId.ToString(), SecuritySystemZoneState.Connected, true);
                                _driver.IReport.UpdateStepAdd("DeviceSiaMatching", new ChecklistItem { Completed = true, Description = $"Device {details.DeviceName} , SIA-ID: {details.DeviceSiaId} Online" });
                            }
                            else
                            { 
                                _driver.IReport.UpdateStepAdd("DeviceSiaMatching", new ChecklistItem { Completed = false, Description = $"Device {details.DeviceName} , SIA-ID: {details.DeviceSiaId} Offline" });
                            }

                            DevicesInMemory.Devices.Add(details);
                            
                        }
                        else
                        {
                            DevicesInMemory.Devices.Add(details);
                        }
                    }

                   
                }

                // Groups the cloud's device list by device id, ignoring blank ids, and reports any
                // id that appears more than once.
                var DuplicateIds = deviceResponse.Detail.GroupBy(d => d.id).Where(g => !string.IsNullOrWhiteSpace(g.Key) && g.Count() > 1).Select(g => g.Key).ToList();
                if (DuplicateIds.Any())
                {
                    _driver.IReport.UpdateStepAdd("DeviceSiaMatching", new ChecklistItem { Severity = Severity.Warning, Completed = false, Description = "Duplicate SIA IDs found in SIA file: " + string.Join(", ", DuplicateIds) });
                }

                // The counts differ when devices were skipped for a non-numeric group id.
                if (DevicesInMemory.Devices.Count != deviceResponse.Detail.Count)
                {

                    _driver.IReport.UpdateStepAdd("DeviceSiaMatching", new ChecklistItem { Severity = Severity.Warning, Completed = false, Description =  "Devices in SIA File and Number reported by Ajax Cloud do not match" });

                }

                if (DevicesInMemory.Devices.Any(device => device.DeviceSiaId == 0))
                {
                    _driver.IReport.UpdateStepAdd("DeviceSiaMatching", new ChecklistItem { Severity = Severity.Warning, Completed = false, Description = "Devices in SIA File have SIA ID Set to Zero" });
                }

                _log.Event(LogEventLevel.Information, $"Adding SIA Devices to Config File  {DevicesInMemory.Devices.Count}");

                foreach (var device in DevicesInMemory.Devices)
                {
                    _log.Event(LogEventLevel.Information, $"Device:  {device.DeviceName}: {device.DeviceSiaId}");
                }


                // Written after every build, so the file holds the current mapping, including
                // unmapped devices with SIA id 0 that can be filled in and uploaded.
                SaveSiaToJsonFile(DevicesInMemory, ConfigFilePath);

                var fileToServe = Path.Combine(CrestronFileHelperClass.BaseWebPath, _driver.IReport.ProductId + "/SiaData.json");
                // The served path is resolved under the application root directory.
                SaveSiaToJsonFile(DevicesInMemory, Path.Combine(Directory.GetApplicationRootDirectory(),fileToServe));
            }
            catch (Exception setupException)
            {
                _driver.IReport.AddError(new ErrorStep() { Title = "Error setting up Alarm ", Exception = setupException, Severity = Severity.Major });
            }
     
            try
            {
                //Ensure the SIA Server is running on the specified port.
                
                if(server ==null || !server.IsListening)
                {
                    StartSIAServer();
                }
                else
                {
                   
                    _driver.IReport.UpdateStepAdd("CreatingSiaReciever", new ChecklistItem { Completed = true, Description = "SIA Monitoring Already Listening on Port " + _siaListenPort });
                   
                }
                
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine($"Error Starting SIA: {e}");
                _driver.IReport.AddError(new ErrorStep() { Title = "Error Starting SIA Listener", Exception = e, Severity = Severity.Major });
            }


            try
            {
                

                // Written on every build, whatever happened in the steps above.
                CreateInstallReport(_driver.IReport);
                if (CrestronEnvironment.RuntimeEnvironment == eRuntimeEnvironment.SIMPL)
                {
                    // Each rebuild of the security system comes here again: detach first so every handler is attached once.
                    ModuleComms.zonePollEvent -= ModuleCommsOnzonePollEvent;
                    ModuleComms.zoneBypassEvent -= ModuleCommsOnzoneBypassEvent;
                    ModuleComms.zoneUnBypassEvent -= ModuleCommsOnzoneUnBypassEvent;
                    ModuleComms.areaPollEvent -= ModuleCommsOnareaPollEvent;
                    ModuleComms.systemNightMode -= ModuleCommsOnsystemNightMode;
                    ModuleComms.zonePollEvent += ModuleCommsOnzonePollEvent;
                    ModuleComms.zoneBypassEvent += ModuleCommsOnzoneBypassEvent;
                    ModuleComms.zoneUnBypassEvent += ModuleCommsOnzoneUnBypassEvent;

                    ModuleComms.areaPollEvent += ModuleCommsOnareaPollEvent;
                    ModuleComms.systemNightMode += ModuleCommsOnsystemNightMode;
                }

                
            }
            catch (Exception e)
            {
                _log?.Exception(e, "Exception finalizing security system setup (install report / module comms)");
            }
        }

        /// <summary>
        /// Blocks until the cloud call finishes; its result is ignored and exceptions are logged.
        /// </summary>
        private void ModuleCommsOnsystemNightMode(NightModeStateEventArgs e)
        {
            try
            {
            
                if (e.State)
                {
                    SendAJAXHubCommand(AjaxArmCommand.NightModeOn).GetAwaiter().GetResult();
                }
                else
                {
                    SendAJAXHubCommand(AjaxArmCommand.NightModeOff).GetAwaiter().GetResult();
                }
               
            }
            catch (Exception exception)
            {
                _log.Exception(exception, "Error in Night Mode Command SIMPL");
            }
        }

        /// <summary>
        /// Pushes each area's Ajax group id and name to the SIMPL module. The cast holds because
        /// every area is created as AjaxSystemArea.
        /// </summary>
        private void ModuleCommsOnareaPollEvent(SPlusEventArgs e)
        {
            foreach (var area in _areas)
            {
                ModuleComms.UpdateAreaName(((AjaxSystemArea)area).GroupId, area.Name);
            }
        }

        /// <summary>
        /// Pushes every zone's index, which is its SIA id, together with its name.
        /// </summary>
        private void ModuleCommsOnzonePollEvent(SPlusEventArgs e)
        {
            foreach (var zone in _zones)
            { 
                ModuleComms.UpdateName(zone.Index, zone.Name);
            }
        }

        /// <summary>
        /// ReportingId is taken as an SIA id. SendDeviceCommand is async void, so this line prints
        /// before the command finishes, and its errors are logged inside it rather than caught
        /// here.
        /// </summary>
        private void ModuleCommsOnzoneUnBypassEvent(SPlusEventArgs e)
        {
            try
            {
                var deviceid = e.ReportingId;
                SendDeviceCommand(deviceid, AjaxCommandTypes.BypassDisable.ToString());
                CrestronConsole.PrintLine($"Zone Bypass Disable SIA ID {deviceid}");
            }
            catch (Exception exception)
            {
                ErrorLog.Error("Failed to UnBypass Security Zone  " + exception.Message);
            }
        }
        private void ModuleCommsOnzoneBypassEvent(SPlusEventArgs e)
        {
            try
            {
                var deviceid = e.ReportingId;
                CrestronConsole.PrintLine($"Zone Bypass SIA ID {deviceid}");
                SendDeviceCommand(deviceid,AjaxCommandTypes.BypassOn.ToString());
            }
            catch (Exception exception)
            {
                ErrorLog.Error("Failed to Bypass Security Zone  " + exception.Message);
            }
        }

        /// <summary>
        /// Creates the zone and adds a report item. A failure is recorded as a Major error without
        /// stopping the caller's device loop.
        /// </summary>
        private void CreateSecuritySystemZoneandReport(string zoneDeviceName, int siaId, int groupId)
        {
            try
            {
                CreateSecuritySystemZone(zoneDeviceName, siaId, groupId);

                _driver.IReport.UpdateStepAdd("DeviceSiaMatching", new ChecklistItem { Completed = true, Description = $"Created Security System Zone {_zones.Count}in Crestron" });
            }
            catch (Exception e)
            {
                _driver.IReport.UpdateStepAdd("DeviceSiaMatching", new ChecklistItem { Completed = true, Description = $"Created Security System Zone in Crestron" });
                _driver.IReport.AddError(new ErrorStep() { Message = "Error Creating Security Zone in Crestron", Severity = Severity.Major, Exception = e });
            }
        }

        /// <summary>
        /// Stamps the report, renders it to HTML and writes
        /// InstallationReport_&lt;yyyy-MM-dd_HH-mm&gt;.html in the product log folder, creating the
        /// folder if needed. Two reports in the same minute share a name, so the later one replaces
        /// the earlier. Reports older than 30 days are then removed.
        /// </summary>
        private void CreateInstallReport(InstallationReport installationReport)
        {
            // Set the installation date to the current time
            installationReport.InstallationDate = DateTime.Now;

            // Render the installation report as a string
            string renderedReport = InstallReport.InstallReport.Render(installationReport);

            // Specify the directory and file name for the installation report

            var reportPath = Path.Combine(string.Format(CrestronFileHelperClass.BaseLogPathTemplate,
                _driver.ProductId), "InstallationReport_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".html");

            CrestronConsole.PrintLine($"Device Reports as {CrestronEnvironment.DevicePlatform}");
            CrestronConsole.PrintLine(reportPath);
            // Get the directory part from the full path
            string directory = Path.GetDirectoryName(reportPath);

            // Check if the directory exists; if not, create it
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Write the rendered report to the specified file
            System.IO.File.WriteAllText(reportPath, renderedReport);
            // clean up html log files
            CleanUpOldReports("InstallationReport");
        }
        /// <summary>
        /// Same as CreateInstallReport but for a one-step connection report, and it also stamps the
        /// product id. It runs on every CMS connect and disconnect.
        /// </summary>
        private void CreateConnectionReport(InstallationReport installationReport)
        {
            // Set the installation date to the current time
            installationReport.InstallationDate = DateTime.Now;
            installationReport.ProductId = _driver.ProductId;
            // Render the installation report as a string
            string renderedReport = InstallReport.InstallReport.Render(installationReport);

            // Specify the directory and file name for the installation report

            var reportPath = Path.Combine(string.Format(CrestronFileHelperClass.BaseLogPathTemplate,
                _driver.ProductId), "ConnectionReport_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".html");

            CrestronConsole.PrintLine(reportPath);
            // Get the directory part from the full path
            string directory = Path.GetDirectoryName(reportPath);

            // Check if the directory exists; if not, create it
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Write the rendered report to the specified file
            System.IO.File.WriteAllText(reportPath, renderedReport);
            // clean up html log files
            CleanUpOldReports("ConnectionReport");
        }
        #region Diagnostics (host contract + connection tracking)

        public string DriverVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public InstallationReport GetInstallationReport() => _driver?.IReport;

        /// <summary>Snapshot of the CMS connection, read off the SIA listener.</summary>
        public ConnectionStatus GetConnectionStatus()
        {
            List<ConnectionEvent> recent;
            // The list is copied under its lock, so the caller gets a stable snapshot while
            // listener threads keep recording. Since is in universal sortable format and is null
            // until the first connection event.
            lock (_recentConnections) recent = new List<ConnectionEvent>(_recentConnections);
            return new ConnectionStatus
            {
                Connected = _cmsConnected,
                Since = _cmsSince?.ToString("u"),
                LastReason = _cmsLastReason,
                ListenerRunning = _listenerRunning,
                ListenPort = _siaListenPort,
                Recent = recent,
            };
        }

        /// <summary>
        /// Gathers the current flags into one snapshot for the troubleshooter. ConfigPresent is
        /// true as soon as any device sits in DevicesInMemory, even one with SIA id 0; the counts
        /// fall back to 0 when the lists are null.
        /// </summary>
        public TroubleshootReport RunTroubleshooter() => AjaxTroubleshooter.Run(new DiagnosticsSnapshot
        {
            Licensed = _iset,
            LicenceKey = _compileTimeLicenceKey,
            CloudAuthenticated = _auth != null && _auth.IsAuthenticated,
            HubReachable = _hubReachable,
            HubId = _hubId,
            ListenerRunning = _listenerRunning,
            ListenPort = _siaListenPort,
            ConfigPresent = DevicesInMemory != null && DevicesInMemory.Devices != null && DevicesInMemory.Devices.Count > 0,
            AreaCount = _areas?.Count ?? 0,
            ZoneCount = _zones?.Count ?? 0,
            CmsConnected = _cmsConnected,
            CmsLastReason = _cmsLastReason,
            CmsSince = _cmsSince?.ToString("u"),
        });

        // ---- Ajax cloud sign-in (used by the Diagnostics page when the session has gone) ----

        public bool IsAuthenticated => _auth != null && _auth.IsAuthenticated;

        /// <summary>
        /// Null until InitDriverandLicence has created the auth manager.
        /// </summary>
        public string AuthLogin => _auth?.Login;

        /// <summary>
        /// Sign in to the Ajax cloud. On success we rebuild the hub/devices in the background.
        /// </summary>
        public bool SignIn(string login, string password, string totp)
        {
            // Returns false when setup has not yet created the auth manager. Sign-in blocks the
            // caller. On success the rebuild runs on a pool thread and true is returned before the
            // rebuild finishes. Any exception gives false.
            if (_auth == null) return false;
            try
            {
                if (!_auth.SignInAsync(login, password, totp).GetAwaiter().GetResult()) return false;
                AjaxApi = _authClient.Api;
                // Rebuild off the signing-in thread, so the page gets its response first.
                Task.Run(() =>
                {
                    try
                    {
                        RemoveSecuritySystem();
                        _driver.IReport.Clean();
                        LicenseCheck();
                        CreateAjaxSteps();
                        CreateSecuritySystem();
                    }
                    catch (Exception e)
                    {
                        _log.Exception(e, "Rebuilding the security system after sign-in failed");
                        _driver.IReport.AddError(new ErrorStep { Title = "Rebuild after sign-in failed", Exception = e, Severity = Severity.Major });
                    }
                });
                return true;
            }
            catch (Exception e)
            {
                _log.Exception(e, "Ajax sign-in failed");
                return false;
            }
        }

        public void SignOut()
        {
            // Later commands go through LoginAJAX, which fills AjaxApi again only if a session can
            // be re-established.
            _auth?.SignOut();
            AjaxApi = null;
        }

        /// <summary>
        /// The shared controller's routes are processor-global, so the endpoints work
        /// through whichever instance is currently active.
        /// </summary>
        private sealed class CwsHostProxy : IDiagnosticsHost, IAuthHost
        {
            /// <summary>
            /// Every member falls back to null or false when no instance is active, so a request
            /// after the last Dispose gets an empty answer instead of an exception.
            /// </summary>
            public string DriverVersion => _active?.DriverVersion;
            public InstallationReport GetInstallationReport() => _active?.GetInstallationReport();
            public ConnectionStatus GetConnectionStatus() => _active?.GetConnectionStatus();
            public TroubleshootReport RunTroubleshooter() => _active?.RunTroubleshooter();

            public bool IsAuthenticated => _active != null && _active.IsAuthenticated;
            public string AuthLogin => _active?.AuthLogin;
            public bool SignIn(string login, string password, string totp) => _active != null && _active.SignIn(login, password, totp);
            public void SignOut() => _active?.SignOut();
        }

        /// <summary>
        /// Newest connection events first, capped at RecentConnectionsMax; the list object itself
        /// is the lock.
        /// </summary>
        private readonly List<ConnectionEvent> _recentConnections = new List<ConnectionEvent>();
        private const int RecentConnectionsMax = 20;
        /// <summary>
        /// Guards creation of the shared controller and the clearing of _active.
        /// </summary>
        private static readonly object _cwsGate = new object();

        // Ajax cloud authentication.
        private AjaxAuthManager _auth;
        private HardwareAjaxAuthClient _authClient;
        private AuthApi _authApi;
        private Timer _authRefreshTimer;
        /// <summary>
        /// The AJAX_API_URL environment variable overrides the default cloud API address.
        /// </summary>
        private static readonly string AjaxApiUrl = Environment.GetEnvironmentVariable("AJAX_API_URL") ?? "https://api.ajax.systems/api/";

        private bool _driverInitialised;
        /// <summary>
        /// One per process, created under _cwsGate by the first instance; Dispose leaves it running
        /// for the other instances.
        /// </summary>
        private static CwsController _sharedController;

        /// <summary>
        /// The driver instance the shared CWS endpoints report on.
        /// </summary>
        private static AjaxProtocol _active;

        private DiagnosticsApi _diagnosticsApi;
        /// <summary>
        /// CMS connection state. It is written from the listener's connect and disconnect events
        /// and read by the diagnostics calls.
        /// </summary>
        private bool _cmsConnected;
        private string _cmsLastReason;
        private DateTime? _cmsSince;
        private bool _hubReachable;
        private bool _listenerRunning;

        /// <summary>
        /// Updates the current-state fields, then inserts the event at the front and trims from the
        /// end. Example: with 20 events stored, a 21st pushes out the oldest.
        /// </summary>
        private void RecordConnection(bool connected, string reason)
        {
            _cmsConnected = connected;
            _cmsLastReason = reason;
            _cmsSince = DateTime.Now;
            lock (_recentConnections)
            {
                _recentConnections.Insert(0, new ConnectionEvent { Time = DateTime.Now.ToString("u"), Connected = connected, Reason = reason });
                while (_recentConnections.Count > RecentConnectionsMax) _recentConnections.RemoveAt(_recentConnections.Count - 1);
            }
        }

        /// <summary>Remove report files older than 30 days.</summary>
        private void CleanUpOldReports(string reportbasename)
        {
            // Age is judged by creation time. A failed delete is logged and the loop continues.
            // The folder exists because both report writers create it before writing.
            foreach (var file in Directory.GetFiles(string.Format(CrestronFileHelperClass.BaseLogPathTemplate,
                         _driver.IReport.ProductId), reportbasename + "_*.html"))
            {
                DateTime createdAt = System.IO.File.GetCreationTime(file);
                if ((DateTime.Now - createdAt).TotalDays > 30)
                {
                    try
                    {
                        System.IO.File.Delete(file);
                    }
                    catch (Exception exception)
                    {
                        _log.Exception(exception, "Failed to delete old report file: " + file,file);
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Console command. With two or more words it signs in as "&lt;email&gt; &lt;password&gt;
        /// [2fa-code]", the third word being the 2FA code and any further words ignored. With fewer
        /// words it checks the session and lists the hubs the account can see.
        /// </summary>
        private void CheckAjaxCreds(string cmdparameters)
        {
            try
            {
                // Splits on single spaces and drops empty entries, so repeated spaces do not shift
                // the arguments; a password containing a space cannot be given this way.
                var args = (cmdparameters ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (args.Length >= 2)
                {
                    // Console sign-in: LCDAJAX <email> <password> [2fa-code]
                    var code = args.Length >= 3 ? args[2] : null;
                    var ok = SignIn(args[0], args[1], code);
                    LogAndPrintToConsole(ok ? "Ajax sign-in successful" : "Ajax sign-in failed - check email, password and 2FA code");
                    return;
                }

                if (_auth == null || !_auth.EnsureSessionAsync().GetAwaiter().GetResult())
                {
                    LogAndPrintToConsole("Not signed in to the Ajax cloud.");
                    LogAndPrintToConsole("Use LCDAJAX <email> <password> [2fa-code], or open the Sign-in link in the driver's Diagnostics page.");
                    return;
                }

                AjaxApi = _authClient.Api;
                LogAndPrintToConsole("Signed in. Checking authorised hubs...");
                var userHubsResponse = (AjaxApi.Call<HubService>().GetAwaiter().GetResult()
                    .SetSessionToken(AjaxApi.AuthData.TokenKey) as IHubService).GetUserHubsById(AjaxApi.AuthData.UserID).GetAwaiter().GetResult();

                if (userHubsResponse.Detail.Count == 0)
                {
                    LogAndPrintToConsole("This user has no accessible Ajax hubs");
                    return;
                }

                LogAndPrintToConsole("This user has access to the following hubs:");
                foreach (var hub in userHubsResponse.Detail)
                {
                    LogAndPrintToConsole(" Hub : " + hub.id + " Hub Name : " + hub.name + " ");
                }
            }
            catch (Exception e)
            {
                LogAndPrintToConsole("Error checking Ajax session " + e.Message);
            }
        }

        /// <summary>
        /// Every message goes to the log at Warning level, whatever its content, and to the console
        /// with a fixed prefix.
        /// </summary>
        private void LogAndPrintToConsole(string msg)
        {
            _log.Event(LogEventLevel.Warning, msg);
            CrestronConsole.PrintLine("[AJAX] Load Logging " + msg);
        }

        /// <summary>
        /// A file holding JSON null returns null for reference types.
        /// </summary>
        private T DeserializeFromJsonFile<T>(string filePath)
        {
            var json = System.IO.File.ReadAllText(filePath);
            return JsonConvert.DeserializeObject<T>(json);
        }

   
        /// <summary>
        /// Creates the folder first and replaces any existing file with compact JSON.
        /// </summary>
        private  void SaveSiaToJsonFile<T>(T obj, string filePath)
        {
            var json = JsonConvert.SerializeObject(obj);

            var directoryPath = Path.GetDirectoryName(filePath);

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            System.IO.File.WriteAllText(filePath, json);
        }


     

        SimpleTcpServer server;
        /// <summary>
        /// Replaces any previous server and binds the new one to the current LAN IP and the SIA
        /// port attribute as "&lt;ip&gt;:&lt;port&gt;". _listenerRunning and the report step record
        /// whether it started.
        /// </summary>
        private void StartSIAServer()
        {
            try
            {
                //SIA Server Base Stuff
                try
                {
                    // Handlers are detached before disposal so the old server's events stop
                    // reaching this instance. A failure here is reported, and a new server is
                    // still created.
                    if (server!=null)
                    {
                        //Unregister evenets and dispose old server when initializing again

                        server.Events.ClientConnected -= ClientConnected;
                        server.Events.ClientDisconnected -= ClientDisconnected;
                        server.Events.DataReceived -= DataReceived;
                        server.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Exception("SELLEVAN Failed to Dispose Old SIA Listener was the port (" + _siaListenPort + ") in use? " + ex.Message, ex);
                    
                    _driver.IReport.AddError(new ErrorStep() { Title = "SELLEVAN Failed to Dispose Old SIA Listener was the port  ", Exception = ex, Severity = Severity.Major });
                }

                // Binds to the current LAN address only, so the port must be free on that address;
                // the port text comes straight from the attribute.
                server = new SimpleTcpServer(GetIpAddressString() + ":" + _siaListenPort);

                // set events
                server.Events.ClientConnected += ClientConnected;
                server.Events.ClientDisconnected += ClientDisconnected;
                server.Events.DataReceived += DataReceived;

                //start the server
                server.Start();
                // Set only after Start returns without throwing.
                _listenerRunning = true;

               _driver.IReport.UpdateStepAdd("CreatingSiaReciever", new ChecklistItem { Completed = true, Description = "SIA Monitoring Listening on Port " + _siaListenPort  });
                _driver.IReport.UpdateStepSuccesful("CreatingSiaReciever");
            }
            catch (Exception ex)
            {
                _listenerRunning = false;
                _log.Exception(ex, "Failed to Start Listener was the port (" + _siaListenPort + ") in use? " + ex.Message);
                ErrorLog.Exception("SELLEVAN Failed to Start SIA Listener was the port (" + _siaListenPort + ") in use? " + ex.Message, ex);
                _driver.IReport.AddError(new ErrorStep() { Title = "Error in Starting SIA Listener ", Exception = ex, Severity = Severity.Major });
                _driver.IReport.UpdateStepAdd("CreatingSiaReciever", new ChecklistItem { Completed = false, Description = "SIA Monitoring Listening start failed on Port "+ _siaListenPort });
            }
        }

        /// <summary>
        /// Records the connection and writes a fresh connection report for each connect.
        /// </summary>
        private void ClientConnected(object sender, SuperSimpleTcp.ConnectionEventArgs e)
        {
            _log.Event(LogEventLevel.Information,$"[{e.IpPort}] CMS client connected");
            CrestronConsole.PrintLine($"[{e.IpPort}] CMS client connected");
            if(EnableLogging) Logger.Warning($"[{e.IpPort}] CMS client connected");
            RecordConnection(true, $"Connected from {e.IpPort}");
            CreateConnectionReport(BuildConnectionReport(true, e));
        }

        /// <summary>
        /// Builds a one-step report titled AjaxSiaConnection; for a disconnect, the reason from the
        /// event arguments is added to the item's description.
        /// </summary>
        private static InstallationReport BuildConnectionReport(bool state, SuperSimpleTcp.ConnectionEventArgs connectionEventArgs)
        {
            var connectionReport = new ConnectionReport(state);
            connectionReport.InstallationDate = DateTime.Now;
            connectionReport.Steps = new List<InstallationStep>();
            if (connectionReport._state)
            {
                connectionReport.Steps.Add(new ChecklistStep
                {
                    Title = "AjaxSiaConnection",
                    Successful = connectionReport._state,
                    Notes = "This reports the last connect or disconnect from the Ajax CMS Connection",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem
                        {
                            Completed = true,
                            Description = "Connection From Ajax System was Successful Last Re-Connection at " + DateTime.Now.ToString("U")
                        },
                    }
                });
            }
            else
            {
                connectionReport.Steps.Add(new ChecklistStep
                {
                    Title = "AjaxSiaConnection",
                    Successful = connectionReport._state,
                    Notes = "This reports the last connect or disconnect from the Ajax CMS Connection",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem
                        {
                            Completed = false,
                            Description = "Disconnection From Ajax System CMS at "+DateTime.Now.ToString("U")+" , "  + connectionEventArgs.Reason
                        }
                    }
                }) ;
            }

            return connectionReport;
        }
        private void ClientDisconnected(object sender, SuperSimpleTcp.ConnectionEventArgs e)
        {
            _log.Event(LogEventLevel.Information, $"[{e.IpPort}] CMS client disconnected {e.Reason}");
            RecordConnection(false, $"Disconnected from {e.IpPort} ({e.Reason})");
            CreateConnectionReport(BuildConnectionReport(false, e));
        }

        /// <summary>
        /// SIA Events handler
        /// </summary>

        public void DataReceived(object sender, SuperSimpleTcp.DataReceivedEventArgs e)
        {
            // Copies only Count bytes from Offset, because the segment's array can be larger than
            // the message. A parsed message with an ACK is acknowledged and then applied, but
            // applied only while licensed. A parsed message with no ACK, or one that fails to
            // parse, gets a NACK built from the CRC format found in the raw text. The reply goes
            // out before the state update, so a failure while applying state does not change what
            // the sender receives.
            CrestronConsole.PrintLine($"[{e.IpPort}]: {Encoding.UTF8.GetString(e.Data.Array, e.Data.Offset, e.Data.Count)}");

            byte[] receivedBytes = new byte[e.Data.Count] ;
            Array.Copy(e.Data.Array, e.Data.Offset, receivedBytes, 0, e.Data.Count);
            string receivedText = Encoding.UTF8.GetString(receivedBytes);
            SIAData siaData = SIAParser.ParseSIA(receivedBytes);
            
                byte[] reply;
                if(siaData != null)
                {
                    reply = SIAParser.AckSIA(siaData);
                    if (reply != null)
                    {
                        try
                        {
                            CrestronConsole.PrintLine("Sending ACK");
                            server.Send(e.IpPort, reply);
                        }
                        catch (Exception ex)
                        {
                            CrestronConsole.PrintLine("Exception writing data: " + ex.Message);
                        }

                        try
                        {
                            if (_iset)
                            {
                                SetStatesSIA(siaData);
                            }
                            else
                            {
                              CrestronConsole.PrintLine("Ajax Data Received but driver Licence is not activated.");
                                   
                                
                            }
                            
                        }
                        catch (Exception em)
                        {
                            CrestronConsole.PrintLine("Exception Setting States " + em.Message);
                        }
                    }
                    else
                    {
                        reply =SIAParser.NackSIA(SIAParser.GetCrcFormat(receivedText));
                        try
                        {
                            CrestronConsole.PrintLine("Sending NACK");
                            server.Send(e.IpPort, reply);
                        }
                        catch (Exception ex)
                        {
                            CrestronConsole.PrintLine("Exception writing data: " + ex.Message);
                        }
                                        
                    }
           
                }
                else
                {
                    reply = SIAParser.NackSIA(SIAParser.GetCrcFormat(receivedText));
                    try
                    {
                        CrestronConsole.PrintLine("Sending NACK");
                        server.Send(e.IpPort, reply);
                    }
                    catch (Exception ex)
                    {
                        CrestronConsole.PrintLine("Exception writing data: " + ex.Message);
                    }
                }
            
        }
        /// <summary>
        /// Turns one parsed SIA message into zone, area and alarm changes. Payload text containing
        /// "NULL" is logged and ignored. A single "_" splits the payload into the event code and a
        /// timestamp in "HH:mm:ss,MM-dd-yyyy" form; more than one "_" leaves the code empty and
        /// ParseEvent decides. Unknown codes are only logged.
        /// </summary>
        private void  SetStatesSIA(SIAData sia)
        {
            if (sia != null)
            {
                string codePart= string.Empty;

                string dataString = Encoding.UTF8.GetString(sia.Data);


                if (!dataString.Contains("NULL"))
                {
                    // Stays the default value when there is no timestamp or it fails to parse; it
                    // is used only in the log line.
                    DateTime parsedDateTime = new DateTime();
                    if (dataString.Contains("_"))
                    {
                        string[] parts = dataString.Trim().Split('_');
                        if (parts.Length == 2)
                        {
                            codePart = parts[0];
                            string timePart = parts[1];
                            string format = "HH:mm:ss,MM-dd-yyyy";

                            try
                            {
                                parsedDateTime = DateTime.ParseExact(timePart, format, CultureInfo.InvariantCulture);
                            }
                            catch (FormatException ex)
                            {
                                CrestronConsole.PrintLine("Failed to parse date and time. Error: " + ex.Message);
                            }
                        }
                        else
                        {
                            CrestronConsole.PrintLine("String does not contain the expected format.");
                        }
                    }
                    else
                    {
                        codePart = dataString;
                    }

                    var parsedEvent = SiaMessageParser.ParseEvent(codePart);

                    if (parsedEvent == null)
                    {
                        _log.Event(LogEventLevel.Information, "No match found.");
                        return;
                    }

                    string code = parsedEvent.Code;
                    string group = parsedEvent.Group;
                    string device = parsedEvent.DeviceId;

      

                if (SIACodes.TryGetDescription(code, out string description))
                {

                    if (base.EnableLogging)Logger.Warning("SIA UPDATE "+code + " Device"+device+ " Group"+group +" ");

                    // The group must be an integer to match an area's GroupId; otherwise the
                    // message is dropped.
                    if (!int.TryParse(group, out var groupIndex))
                    {
                        _log.Event(LogEventLevel.Warning, "SIA UPDATE: could not parse area group '" + group + "' for code " + code);
                        return;
                    }

                    var area = _areas.FirstOrDefault(x => x is AjaxSystemArea && ((AjaxSystemArea)x).GroupId == groupIndex);

                        if (area == null)
                    {
                        _log.Event(LogEventLevel.Warning, $"SIA UPDATE: no area found for group {groupIndex} (code {code})");
                        return;
                    }

                

                    // These flags are computed before the switch, so they describe the state
                    // before this message. The BA and WA cases mark a zone in alarm by setting its
                    // Armed state, so these values count zones currently in alarm: across the
                    // panel, in this area, and how many in this area.
                    bool armed = _zones.Any(zone => zone.GetActiveStates().Contains(SecuritySystemZoneState.Armed));
                    var ZonesInArea = _zones.Where(zone => zone.AreaIndex == area.Index);
                    bool active = ZonesInArea.Any(zone => zone.GetActiveStates().Contains(SecuritySystemZoneState.Armed));
                    int activeInAreaCount = _zones.Where(zone => zone.AreaIndex == area.Index).Count(zone => zone.GetActiveStates().Contains(SecuritySystemZoneState.Armed));

                    bool areaArmed = area.GetActiveStates().Contains(SecuritySystemState.Armed) ||
                                     area.GetActiveStates().Contains(SecuritySystemState.PartiallyArmed);

                    var areaarmedinsystem  = _areas.Any(a => a.GetActiveStates().Contains(SecuritySystemState.Armed) || a.GetActiveStates().Contains(SecuritySystemState.PartiallyArmed));

                    var activezone =ZonesInArea.FirstOrDefault(zone => zone.GetActiveStates().Contains(SecuritySystemZoneState.Armed));

                    _log.Event(LogEventLevel.Debug, "SIA UPDATE " + code + " Device" + device + " Area" + group + " \n " + $" Active Zones : {armed}\n " + $" Armed Areas : {areaarmedinsystem}\n");
                    CrestronConsole.PrintLine("SIA UPDATED\n ");
                    CrestronConsole.PrintLine("SIA UPDATE " + code + " Device" + device + " Area" + group + " \n ");

                    CrestronConsole.PrintLine($" Active Zones : {armed}\n ");
                    CrestronConsole.PrintLine($" Active Zones in Area : {active}\n");
                    CrestronConsole.PrintLine($" Active Zones in Area Count : {activeInAreaCount}\n");

                    CrestronConsole.PrintLine($" Armed Areas in System: {areaarmedinsystem}\n");

                    // Area codes set the arming state of the matching area, NL and NP switch night
                    // mode on every area, and device codes set one condition on the zone whose
                    // index equals the device id. Each condition that turns on also clears
                    // Connected, and its restore sets Connected again.
                    switch (code)
                            {
                                // CF arms the area for night and CG arms it; the group text is
                                // parsed again inside AreaUpdate.
                                case "CF":
                                    AreaUpdate(group, SecuritySystemCommandType.ArmNight);

                                        break;
                                case "CG":
                                    AreaUpdate(group, SecuritySystemCommandType.Arm);
                            
                                        break;
                                // Disarm clears General, Intrusion, Unknown and Fire both
                                // panel-wide and for this area; the nested branch that follows
                                // only logs.
                                case "OG":
                                    AreaUpdate(group, SecuritySystemCommandType.Disarm);

                                    // Raise event
                                    RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.General, false);
                                    _log.Event(LogEventLevel.Debug, $"SIA Disarm no active zones Clearing Alarm General");
                                    OnAlarmChangeArea(new SecuritySystemAlarmArgs { EventType = SecuritySystemAlarmType.General, State = false, areaIndex = group });
                                    // Raise event
                                    RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.Intrusion, false);
                                    _log.Event(LogEventLevel.Debug, $"SIA Disarm  Clearing Burglary");
                                    OnAlarmChangeArea(new SecuritySystemAlarmArgs { EventType = SecuritySystemAlarmType.Intrusion, State = false, areaIndex = group });
                                    // Raise event
                                    RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.Unknown, false);
                                    _log.Event(LogEventLevel.Debug, $"SIA Disarm no active zones Clearing Unknown (Water) General");
                                    OnAlarmChangeArea(new SecuritySystemAlarmArgs { EventType = SecuritySystemAlarmType.Unknown, State = false, areaIndex = group });
                                    // Raise event
                                    RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.Fire, false);
                                    _log.Event(LogEventLevel.Debug, $"SIA Disarm  Clearing Fire");
                                OnAlarmChangeArea(new SecuritySystemAlarmArgs { EventType = SecuritySystemAlarmType.Fire, State = false, areaIndex = group });

                                if (!areaarmedinsystem)
                                    {
                                   
                                        if (!armed)
                                        {
                                            _log.Event(LogEventLevel.Debug, $"SIA Disarm no active zones Clearing Burglary");
                                    }
                                        else
                                        {
                                         _log.Event(LogEventLevel.Debug, $"SIA Disarm but still active zones");
                                    }
                                    }

                            

                                    break;
                                // NL and NP update every area, raise NightModeChange and tell the
                                // SIMPL module, whatever group the message names.
                                case "NL":
                                    NightModeChange?.Invoke(new NightModeEventArgs { State = true});
                                    NightModeEnabledUpdateAllAreas();
                                    ModuleComms.UpdateNightState(true);
                                
                                    break;
                                case "NP":
                                    NightModeDisabledUpdateAllAreas();
                                    NightModeChange?.Invoke(new NightModeEventArgs { State = false });
                                    ModuleComms.UpdateNightState(false);
                                

                                    break;
                                // Marks the zone in alarm and raises an area intrusion alarm. A
                                // General alarm follows only when the area was armed or partially
                                // armed before this message. Each part has its own try, so one
                                // failure does not block the other.
                                case "BA":
                                    try
                                    {
                                        DeviceUpdate(device, SecuritySystemZoneState.Armed, true);
                                        DeviceUpdate(device, SecuritySystemZoneState.Connected, false);
                                        OnAlarmChangeArea(new SecuritySystemAlarmArgs { EventType = SecuritySystemAlarmType.Intrusion, State = true, areaIndex = group });
                                }
                                catch (Exception e)
                                    {
                                        _log.Exception(e, "Error Raising alarm 1");
                                    }
                                    try {
                                        if (areaArmed)
                                        {
                                            RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.General, true);
                                            OnAlarmChangeArea(new SecuritySystemAlarmArgs { EventType = SecuritySystemAlarmType.General, State = true, areaIndex = group });
                                        }
                                    } catch (Exception e)
                                    {
                                        _log.Exception(e, "Error Raising alarm 2");
                                    }
                               
                                
                                    break;
                                // Area alarms clear only when exactly one zone in the area was in
                                // alarm and it is this device. Example: with zones 4 and 7 in
                                // alarm, BR for 4 gives a count of 2, so the area alarms stay. The
                                // zone itself is restored in every case. Panel-wide Intrusion and
                                // General are cleared only when no zone was in alarm before this
                                // message.
                                case "BR":

                                        if (activeInAreaCount == 1)
                                        {
                                        CrestronConsole.PrintLine($"Active Zone is {activezone?.Index}");
                                        CrestronConsole.PrintLine("Checking if we can clear Alarms on Crestron " + device + " " + group);


                                        if (activezone != null && int.TryParse(device, out int deviceIndex))
                                        {
                                            // Check if deviceId matches
                                            if (activezone.Index == deviceIndex)
                                            {
                                                var alarmdetails = new SecuritySystemAlarmArgs[]
                                                {
                                                    new SecuritySystemAlarmArgs
                                                    {
                                                        EventType = SecuritySystemAlarmType.Intrusion,
                                                        State = false,
                                                        areaIndex = group
                                                    },
                                                    new SecuritySystemAlarmArgs
                                                    {
                                                        EventType = SecuritySystemAlarmType.General,
                                                        State = false,
                                                        areaIndex = group
                                                    }
                                                };

                                                // Loop through the array and call 
                                                for (int i = 0; i < alarmdetails.Length; i++)
                                                {
                                                    SecuritySystemAlarmArgs alarmdetail = alarmdetails[i];
                                                    CrestronConsole.PrintLine("Clearing Alarms on Crestron " + device + " " + group);
                                                    OnAlarmChangeArea(alarmdetail);
                                                }
                                            }
                                        }
                                    }

                                DeviceUpdate(device, SecuritySystemZoneState.Armed, false);
                                DeviceUpdate(device, SecuritySystemZoneState.Connected, true);
                                if (armed == false)
                                {
                                    RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.Intrusion, false);
                                    RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.General, false);
                                }


                                    break;
                                // Fire and panic codes raise or clear only the panel-wide alarm;
                                // no zone or area state changes.
                                case "FA":
                                case "KA":
                                    RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.Fire, true);
                                
                                    break;
                                // The Unknown alarm is raised and cleared at once, so listeners
                                // get a pulse, while the zone stays marked in alarm until WH.
                                case "WA":
                                    DeviceUpdate(device, SecuritySystemZoneState.Armed, true);
                                    DeviceUpdate(device, SecuritySystemZoneState.Connected, false);
                                    RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.Unknown, true);
                                    RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.Unknown, false);

                                    break;
                                case "WH":
                                    DeviceUpdate(device, SecuritySystemZoneState.Armed, false);
                                    DeviceUpdate(device, SecuritySystemZoneState.Connected, true);
                                    break;
                                case "FH":
                                case "KH":
                                    RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.Fire, false);
                                    break;
                                // XL/XC, QB/QU, TA/TR and XT/XR each pair one zone condition with
                                // its restore.
                                case "XL":
                                    DeviceUpdate(device, SecuritySystemZoneState.Faulted, true);
                                    DeviceUpdate(device, SecuritySystemZoneState.Connected, false);
                                    break;
                                case "XC":
                                    DeviceUpdate(device, SecuritySystemZoneState.Faulted, false);
                                    DeviceUpdate(device, SecuritySystemZoneState.Connected, true);
                                    break;
                                case "QB":
                                    DeviceUpdate(device, SecuritySystemZoneState.Bypassed, true);
                                    DeviceUpdate(device, SecuritySystemZoneState.Connected, false);
                                
                                    break;
                                case "QU":
                                    DeviceUpdate(device, SecuritySystemZoneState.Bypassed, false);
                                    DeviceUpdate(device, SecuritySystemZoneState.Connected, true);
                                
                                    break;
                                case "TA": 
                                    DeviceUpdate(device, SecuritySystemZoneState.Tampered, true);
                                    DeviceUpdate(device, SecuritySystemZoneState.Connected, false);
                                    break;
                                case "TR": 
                                    DeviceUpdate(device, SecuritySystemZoneState.Tampered, false);
                                    DeviceUpdate(device, SecuritySystemZoneState.Connected, true);
                                    break;
                                case "XT":
                                    DeviceUpdate(device, SecuritySystemZoneState.LowBattery, true);
                                    DeviceUpdate(device, SecuritySystemZoneState.Connected, false);
                                
                                    break;
                                case "XR":
                                    DeviceUpdate(device, SecuritySystemZoneState.LowBattery, false);
                                    DeviceUpdate(device, SecuritySystemZoneState.Connected, true);
                                
                                    break;
                                case "PA":
                                    RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.Panic, true);
                                
                                    break;
                                case "PH":
                                    RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.Panic, false);
                                    break; 
                            }

                    // Logs the description only when the code changes, so a run of BA, BA, BR logs
                    // BA and then BR.
                    if (lastcode != code)
                    {
                        _log.Event(LogEventLevel.Information, $"Code: {code}, Description: {description} Area:{device} Group : {group} Time : {parsedDateTime}");
                        lastcode = code;
                    }
                }
                else
                {
                            _log.Event(LogEventLevel.Information, "Code " + code + " not found in the lookup table.");
                        }
                    }
                else
                {
                            _log.Event(LogEventLevel.Information, "Recieved Null Msg  "+ DateTime.Now.ToString("f")+ ".");
                }
               
            }
        }
        /// <summary>
        /// Last code logged by SetStatesSIA, kept across messages.
        /// </summary>
        private string lastcode;
        

        /// <summary>
        /// The device id is matched against zone Index, which is the zone's SIA id. An id that does
        /// not parse, or has no zone, changes nothing.
        /// </summary>
        private void DeviceUpdate(string deviceID, SecuritySystemZoneState state, bool active)
        {

            if (!int.TryParse(deviceID, out var deviceIndex))
            {
                _log.Event(LogEventLevel.Warning, "DeviceUpdate: could not parse device id '" + deviceID + "'");
                return;
            }

            var zone = Zones.FirstOrDefault(x => x.Index == deviceIndex);
         
            if (zone != null) ((AjaxZone)zone).UpdateActiveState(state, active);
        }
        /// <summary>
        /// Finds the area by Ajax group id; an unknown group is ignored.
        /// </summary>
        private void AreaUpdate(string group, SecuritySystemCommandType command)
        {
            if (!int.TryParse(group, out var groupIndex))
            {
                _log.Event(LogEventLevel.Warning, "AreaUpdate: could not parse area group '" + group + "'");
                return;
            }
            var area = _areas.FirstOrDefault(x => x is AjaxSystemArea && ((AjaxSystemArea)x).GroupId == groupIndex);
            if (area != null) ((AjaxSystemArea)area).UpdateArmingState(command);
         
        }

        /// <summary>
        /// The cast on each area holds because every area is created as AjaxSystemArea.
        /// </summary>
        private void NightModeEnabledUpdateAllAreas()
        {
            foreach (var a in _areas)
            {
               ((AjaxSystemArea)a).NightModeEnabled();
            }
        }
        private void NightModeDisabledUpdateAllAreas()
        {
            foreach (var a in _areas)
            {
                ((AjaxSystemArea)a).NightModeDisabled();
            }
        }
        
        /// <summary>
        /// Transport data is not parsed here; panel state arrives through the SIA listener and the
        /// cloud API instead.
        /// </summary>
        protected override void ChooseDeconstructMethod(ValidatedRxData validatedData)
        {
            //this is a dissambler for incoming data.
        }

        /// <summary>
        /// Communication interface connection event occurred
        /// </summary>
        protected override void ConnectionChangedEvent(bool connection)
        {
            // Copies the handler first, so a concurrent unsubscribe cannot null it between the
            // check and the call.
            var tempHandler = ConnectedChanged;
            if (tempHandler != null)
                tempHandler(this, new ValueEventArgs<bool>(connection));
        }

        /// <summary>
        /// Communication interface connection changed, inform the device handling connection status.
        /// </summary>
        /// <param name="connection">indicates the current connection status</param>
        protected override void ConnectionChanged(bool connection)
        {
            // Repeats of the known state are dropped, so the base class sees only real changes.
            if (connection == IsConnected)
            {
                //we already know, so we are done here.
                return;
            }

            base.ConnectionChanged(connection);

        }

        #region Implementation of ISecuritySystem

        /// <summary>
        /// Event receiver when someone/something changes the night mode state of the panel
        /// </summary>
        public event NightModeChangeHandler NightModeChange;
        /// <summary>
        /// Event receiver when someone/something changes the state of the panel
        /// </summary>
        public event StateChangeHandler StateChange;
        /// <summary>
        /// Event receiver when a new alarm condition is true on the panel.
        /// </summary>
        public event AlarmChangeHandler AlarmChange;
        /// <summary>
        /// Event receiver when a new alarm condition is true on the panel.
        /// </summary>
        public event EventHandler<SecuritySystemAlarmArgs> AlarmChangeArea;
        /// <summary>
        /// Event receiver when someone/something changes an error condition on the panel.
        /// </summary>
        public event ErrorChangeHandler ErrorChange;
        /// <summary>
        /// Event receiver when someone/something changes the device connection state of the driver.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> ConnectedChanged;
        /// <summary>
        /// Event receiver for when a zone has been added or removed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<ISecuritySystemZone>> ZoneListChanged;
        /// <summary>
        /// Event receiver for when an area has been added or removed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<ISecuritySystemArea>> AreaListChanged;
        /// <summary>
        /// Event receiver for when a command result has been returned.
        /// </summary>
        public event EventHandler<SecuritySystemCommandResultEventArgs> SystemCommandResult;

        public event StateChangeHandler KeypadChange;
        public event AlarmChangeHandler KeypadAlarmChange;
        /// <summary>
        /// The attribute id is parsed case-insensitively against AjaxAttributes. Unknown ids and
        /// empty values are ignored, so clearing a value keeps the old value and its flag. The
        /// licence key also becomes _compileTimeLicenceKey, which InitDriverandLicence reads, so it
        /// counts there only if it arrives before that runs.
        /// </summary>
        public override void SetUserAttribute(string attributeId, string attributeValue)
        {
            CrestronConsole.PrintLine("Set user attribute is called");

            if (Enum.TryParse<AjaxAttributes>(attributeId, true, out var enumValue))
            {
                if (string.IsNullOrEmpty(attributeValue)) return;
                switch (enumValue)
                {
                    case AjaxAttributes.HubId:
                         
                            _hubId = attributeValue;
                            HubIdSet = true;
                        
                        break;
                    case AjaxAttributes.UserName:
                        
                            _userName = attributeValue;
                            UserNameSet = true;
                    
                        break;
                    case AjaxAttributes.ArmingPin:
                         
                            _armingpin = attributeValue;
                        ArmingPinSet = true;
                    
                        break;
                    case AjaxAttributes.DevicePin:
                       
                            _devicePin = attributeValue;
                        DevicePinSet = true;
                    
 
                        break;
                    case AjaxAttributes.SiaListenPort:
                        // Kept as text and placed as-is into the listener's bind address.
                        _siaListenPort = attributeValue;
                        SiaPortSet = true;
                        
           
                        break;
                    case AjaxAttributes.LicenceKey:
                        _licenceKey = attributeValue;
                        _compileTimeLicenceKey = _licenceKey;
                        LicenceKeySet = true;
                        break;
                }
            }
        }

        public bool LicenceKeySet { get; set; }
        public bool SiaPortSet { get; set; }
        public bool DevicePinSet { get; set; }
        public bool ArmingPinSet { get; set; }
        public bool UserNameSet  { get; set; }
        public bool HubIdSet { get; set; }

        public override void SetUserAttribute(string attributeId, bool attributeValue)
        {
            // The cloud logging flag is handled here; every other flag goes to the base class.
            if (attributeId == "LC_Common_Key_Cloud_Logging")
            {
                _cloudSink = attributeValue;
                _log?.SetCondition(SinkConditionType.Terminal, attributeValue);
            }
            else
            {
                base.SetUserAttribute(attributeId, attributeValue);
            }
        }

        private string _hubId;
        private string _userName;
        public bool _cloudSink;
        private string baseConfigPath;
        private string _armingpin;
        private string _devicePin;
        private string _siaListenPort;
        private string _licenceKey;
        /// <summary>
        /// Areas are disposed only once because of _disposed, while timers, the licence client and
        /// the listener are disposed on each call. _active is cleared only if it still points here,
        /// so another live instance keeps serving the shared endpoints. The shared controller is
        /// not disposed.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {

                // dispose of all areas
                if (_areas != null)
                {
                    foreach (var area in _areas)
                    {
                        (area as AjaxSystemArea)?.Dispose();
                    }
                    _areas.Clear();
                }

                // clear zones, they dont need distruct.
                if (_zones != null) _zones.Clear();

                _disposed = true;
            }
            DnsTimer?.Dispose();
            ConnectDnsTimer?.Dispose();
            _authRefreshTimer?.Dispose();
            lock (_cwsGate) { if (ReferenceEquals(_active, this)) _active = null; }
            _licencingServerClient?.Dispose();
            server?.Dispose();
            base.Dispose();
            
        }
        #region Implementation of ISecuritySystem

        /// <summary>
        /// Finds the command by index among the system's available area commands, with the last
        /// match winning. An unknown index raises and returns a failed result. Every cloud call is
        /// awaited synchronously, so the caller's thread blocks for the whole command. Disarm also
        /// clears the General alarm and the keypad Fire alarm whether or not the cloud accepted it.
        /// </summary>
        public async Task<SecuritySystemOperationalResult> ExecuteSecurityCommands(int commandIndex, List<int> areaIndexes, string password)
        {
            CrestronConsole.PrintLine("Protocol : ExecuteSecurityCommands is called for index - {0}", commandIndex);

            // Find command in available commands
            SecuritySystemAreaCommand command = null;
            foreach (var key in _securitySystem.GetAvailableAreaCommands())
            {
                CrestronConsole.PrintLine("Protocol : ExecuteSecurityCommands :  command index -{0}", key.Index);

                if (key.Index == commandIndex) command = key;
            }

            // If command is not available, return result
            if (command == null)
            {
                var unavailableResult = new SecuritySystemOperationalResult(1)
                {
                    CommandType = SecuritySystemCommandType.Unknown,
                    TargetComponentId = areaIndexes,
                    Result = SecuritySystemOperationalResultCode.CommandFailed
                };

                SystemCommandResult?.Invoke(this, new SecuritySystemCommandResultEventArgs { CommandResult = unavailableResult });

                return unavailableResult;
            }

            SecuritySystemOperationalResult result;
            bool sent; // whether the cloud took the command
            switch (command.CommandType)
            {
                case SecuritySystemCommandType.ArmAway:
                case SecuritySystemCommandType.Arm:
                   
                   sent = SendAJAXGroupCommand(AjaxArmCommand.Arm, areaIndexes).GetAwaiter().GetResult();
                    result = new SecuritySystemOperationalResult(1)
                    {
                        CommandType = command.CommandType,
                        TargetComponentId = areaIndexes,
                        Result = sent ? SecuritySystemOperationalResultCode.Successful : SecuritySystemOperationalResultCode.CommandFailed
                    };

                    break;
                case SecuritySystemCommandType.Disarm:
                    sent = SendAJAXGroupCommand(AjaxArmCommand.Disarm,areaIndexes).GetAwaiter().GetResult();
                    // &= evaluates its right side even when sent is already false, so night mode
                    // is switched off after every disarm attempt. The result is success only if
                    // both calls succeeded.
                    sent &= SendAJAXHubCommand(AjaxArmCommand.NightModeOff).GetAwaiter().GetResult();
                    result = new SecuritySystemOperationalResult(1)
                    {
                        CommandType = command.CommandType,
                        TargetComponentId = areaIndexes,
                        Result = sent ? SecuritySystemOperationalResultCode.Successful : SecuritySystemOperationalResultCode.CommandFailed
                    };
                    break;
                // All three night or partial arm types become the hub-wide night mode command, so
                // areaIndexes appear only in the result.
                case SecuritySystemCommandType.ArmNight:
                case SecuritySystemCommandType.ArmNightInstant:
                case SecuritySystemCommandType.PartialArm:
                    sent = SendAJAXHubCommand(AjaxArmCommand.NightModeOn).GetAwaiter().GetResult();
                    result = new SecuritySystemOperationalResult(1)
                    {
                        CommandType = command.CommandType,
                        TargetComponentId = areaIndexes,
                        Result = sent ? SecuritySystemOperationalResultCode.Successful : SecuritySystemOperationalResultCode.CommandFailed
                    };
                    break;
                case SecuritySystemCommandType.TroubleAcknowledge:
                    sent = SendAJAXHubCommand(AjaxArmCommand.NightModeOff).GetAwaiter().GetResult();
                    result = new SecuritySystemOperationalResult(1)
                    {
                        CommandType = command.CommandType,
                        TargetComponentId = areaIndexes,
                        Result = sent ? SecuritySystemOperationalResultCode.Successful : SecuritySystemOperationalResultCode.CommandFailed
                    };
                    break;
                default:
                    result = new SecuritySystemOperationalResult(1)
                    {
                        CommandType = command.CommandType,
                        TargetComponentId = areaIndexes,
                        Result = SecuritySystemOperationalResultCode.CommandFailed
                    };
                    break;
         
            }
            // note clearing alarm state on disarm- it should be done when ajax sends alarm clear but not sure that happens.

            if (command.CommandType==SecuritySystemCommandType.Disarm )
            {
                RaiseAlarmStateChangedEvent(SecuritySystemAlarmType.General, false);
                RaiseKeypadAlarmChangedEvent(SecuritySystemAlarmType.Fire, false);
            }
            
            var handlerResult = SystemCommandResult;
            if (handlerResult != null)
                handlerResult(this, new SecuritySystemCommandResultEventArgs
                {
                    CommandResult = result
                });

            return result;
        }


        #endregion


        /// <summary>
        /// Passes an error change straight on to ErrorChange listeners.
        /// </summary>
        void UpdateStateError(SecuritySystemError errorType, bool updatedState)
        {
            SecuritySystemErrorStateArgs stateArgs = new SecuritySystemErrorStateArgs()
            {
                Error = errorType,
                State = updatedState
            };
            // per open api this it to be passed through
            RaiseEventError(stateArgs);
        }

        /// <summary>
        ///  Helper method to notify who ever is listening that the error state of the security panel has changed.
        /// </summary>
        /// <param name="obj">SecuritySystemErrorStateArgs updated error state args and security panel.</param>
        void RaiseEventError(object obj)
        {
            var handler = ErrorChange;
            if (handler != null)
            {
                CrestronConsole.PrintLine(" Security system protocol: raised ErrorChange event");
                handler(obj);
            }
            else
            {
                CrestronConsole.PrintLine(" Security system protocol:  ErrorChange is null");
            }
        }

        /// <summary>
        /// Every area gets the same three states, five alarm types and four commands, indexed 1
        /// Disarm, 2 Arm, 3 PartialArm and 4 TroubleAcknowledge. Its Crestron index is the count
        /// before adding, so areas are numbered from 0 in creation order, and the insert event uses
        /// the same position. A non-numeric group id makes int.Parse throw, which the caller
        /// records for that group.
        /// </summary>
        private void CreateSecuritySystemArea(GroupDetailResponseDTO group, Hardware ajaxApi)
        {
            _log.Event(LogEventLevel.Information, "Security system protocol : Create SecuritySystemArea is called");

            //Get system states
            var States = new List<SecuritySystemState>();
            States.Add(SecuritySystemState.Armed);
            States.Add(SecuritySystemState.PartiallyArmed);
            States.Add(SecuritySystemState.TroubleAlarm);

            // Get Alarm types
            var AlarmTypes = new List<SecuritySystemAlarmType>();
            AlarmTypes.Add(SecuritySystemAlarmType.Intrusion);
            AlarmTypes.Add(SecuritySystemAlarmType.Panic);
            AlarmTypes.Add(SecuritySystemAlarmType.Fire);
            AlarmTypes.Add(SecuritySystemAlarmType.General);
            AlarmTypes.Add(SecuritySystemAlarmType.Unknown);

            //Commands
            var Commands = new List<SecuritySystemAreaCommand>();
            Commands.Add(new SecuritySystemAreaCommand(0x0001, SecuritySystemCommandType.Disarm, true));
            Commands.Add(new SecuritySystemAreaCommand(0x0002, SecuritySystemCommandType.Arm, true));
            Commands.Add(new SecuritySystemAreaCommand(0x0003, SecuritySystemCommandType.PartialArm, true));
            Commands.Add(new SecuritySystemAreaCommand(0x0004, SecuritySystemCommandType.TroubleAcknowledge, true));

            // create new security system area
          AjaxSystemArea newArea = new AjaxSystemArea(group.groupName, _areas.Count, int.Parse(group.id), States.AsReadOnly(), AlarmTypes.AsReadOnly(), Commands.AsReadOnly(),this, _log,_devicePin,_armingpin);
            // The area's own events are passed on as panel-wide state and alarm events.
            newArea.ZoneListChangedEvent += OnAreaZonesChanged;
            newArea.SecuritysystemAreaStateChangedEvent += OnSecuritysystemAreaStateChangedEvent;
            newArea.SecuritysystemAlarmStateChangedEvent += OnSecuritysystemAlarmStateChangedEvent;
            _areas.Add(newArea);
            var handler = AreaListChanged;
            if (handler != null){
                    handler(this, new ListChangedEventArgs<ISecuritySystemArea>(ListChangedAction.Insert, null, newArea,
                        _areas.Count - 1));
                _log.Event(LogEventLevel.Information, "Security system protocol : Create SecuritySystemArea : Raised AreaListChanged event ");
                }
            else
                {
                    _log.Event(LogEventLevel.Information, "Security system protocol : Create SecuritySystemArea : AreaListChanged is null ");

                }
            

        }

        /// <summary>
        /// Remove events are raised from the last index down, so each index still refers to the
        /// same item while the host removes them; the removed item is passed as null. The lists are
        /// emptied only after every event has gone out.
        /// </summary>
        private void DeleteSecuritySystemAreasAndZones()
        {
            _log.Event(LogEventLevel.Information, "Security system protocol :  Remove Areas");
            for (int i = _areas.Count() - 1; i >= 0; i--)
            {
                var handler = AreaListChanged;
                if (handler != null)
                {
                    handler(this, new ListChangedEventArgs<ISecuritySystemArea>(
                            ListChangedAction.Remove,
                            null,
                            null,
                            i)
                    );
                }
                else
                {
                    _log.Event(LogEventLevel.Information, "Security system protocol : Create SecuritySystemArea : AreaListChanged is null ");

                }

                _log.Event(LogEventLevel.Information,
                        "Security system protocol : Create SecuritySystemArea : Removed All Areas ");
            }

            for (int i = _zones.Count() - 1; i >= 0; i--)
            {
                var handler = ZoneListChanged;
                if (handler != null)
                    handler(this,
                        new ListChangedEventArgs<ISecuritySystemZone>(
                            ListChangedAction.Remove,
                            null,
                            null,
                            i)
                    );
                else
                    _log.Event(LogEventLevel.Information,
                        "Security system protocol : Create SecuritySystemArea : ZoneListChanged is null ");

                _log.Event(LogEventLevel.Information,
                        "Security system protocol : Create SecuritySystemArea : Removed All Zones ");
            }

            // The events above only tell the host; the lists are emptied too, so a rebuild does not add to them.
            foreach (var area in _areas)
            {
                (area as AjaxSystemArea)?.Dispose();
            }
            _areas.Clear();
            _zones.Clear();
        }

        private void OnAreaZonesChanged(object sender, ListChangedEventArgs<ISecuritySystemZone> e)
        {
        }
   
        /// <summary>
        /// Places the zone in the area whose GroupId equals the Ajax group; with no such area the
        /// zone is skipped with a warning. The zone's Index is its SIA id, and the insert position
        /// is its place within that area after adding. Example: an area that already had two zones
        /// gets position 2.
        /// </summary>
        private void CreateSecuritySystemZone(string zoneDeviceName, int Index,int groupID)
        {
            // groupID is the Ajax group, used to allocate the zone to the correct area
            var areaIndex = _areas.FindIndex(a =>
            {
                AjaxSystemArea x = a as AjaxSystemArea;
                return x != null && x.GroupId == groupID;
            });

            if (areaIndex < 0)
            {
                _log.Event(LogEventLevel.Warning, $"Skipping zone '{zoneDeviceName}' (SIA {Index}): no area found for Ajax group {groupID}");
                return;
            }
           var newZone = new AjaxZone(zoneDeviceName, Index, areaIndex, _log, this, _devicePin);
            _zones.Add(newZone);
            var handler = ZoneListChanged;
            if (handler != null)
            {
                int positionInArea = _zones.Count(z => z.AreaIndex == areaIndex) - 1;
                handler(this, new ListChangedEventArgs<ISecuritySystemZone>(ListChangedAction.Insert, null, newZone, positionInArea));
                _log.Event(LogEventLevel.Information, "Security system protocol : Create SecuritySystemZone : Raised ZoneListChanged event ");

                // The SIMPL name update sits inside the handler check, so it is skipped when
                // nothing listens to ZoneListChanged.
                if (CrestronEnvironment.RuntimeEnvironment == eRuntimeEnvironment.SIMPL)
                {
                    ModuleComms.UpdateName(Index, zoneDeviceName);
                }
            }


            else
            {
                _log.Event(LogEventLevel.Information, "Security system protocol : Create SecuritySystemZone : ZoneListChanged is null ");
            }


        }

        /// <summary>
        /// Area state changes reach StateChange listeners as a single panel-wide state.
        /// </summary>
        void RaiseAreaStateChangedEvent(SecuritySystemState eventType, bool state)
        {
            _log.Event(LogEventLevel.Information, "Protocol : RaiseAreaStateChangedEvent is called.");

            SecuritySystemStateArgs args = new SecuritySystemStateArgs
            {
                EventType = eventType,
                State = state
            };
            var handler = StateChange;

            if (handler != null)
            {

                handler(args);
                _log.Event(LogEventLevel.Information, "Protocol : RaiseAreaStateChangedEvent : Raised StateChange event .");
            }
            else
            {
                _log.Event(LogEventLevel.Information, "Protocol : RaiseAreaStateChangedEvent : StateChange event is null .");
            }
        }

        void RaiseNightModeChangedEvent(bool state)
        {
            _log.Event(LogEventLevel.Information, "Protocol : NightModeChanged event called.");

            NightModeEventArgs args = new NightModeEventArgs
            {
              State = state
            };
            var handler = NightModeChange;

            if (handler != null)
            {

                handler(args);
                _log.Event(LogEventLevel.Information, "Protocol : NightModeChanged : Raised StateChange event .");
            }
            else
            {
                _log.Event(LogEventLevel.Information, "Protocol : NightModeChanged : StateChange event is null .");
            }
        }

        /// <summary>
        ///  Helper method for notifying who ever is listening that the state of the security panel has changed.
        /// </summary>
        /// <param name="eventType"> SecuritySystemState the event type that is changing or being cleared.</param>
        /// <param name="state">bool indicates the current state of the security panel.</param>
        void RaiseKeypadStateChangedEvent(SecuritySystemState eventType, bool state)
        {
            SecuritySystemStateArgs args = new SecuritySystemStateArgs
            {
                EventType = eventType,
                State = state
            };
            var handler = KeypadChange;

            if (handler != null)
            {

                handler(args);
                _log.Event(LogEventLevel.Information, "Protocol : RaiseKeypadStateChangedEvent : Raised KeypadChange event .");
            }
            else
            {
                _log.Event(LogEventLevel.Information, "Protocol : RaiseKeypadStateChangedEvent : KeypadChange event is null .");
            }
        }

        /// <summary>
        /// Raises KeypadAlarmChange; ExecuteSecurityCommands uses it to clear the Fire alarm on
        /// disarm.
        /// </summary>
        void RaiseKeypadAlarmChangedEvent(SecuritySystemAlarmType eventType, bool state)
        {
            _log.Event(LogEventLevel.Information, "Protocol : RaiseKeypadAlarmChangedEvent is called.");

            SecuritySystemAlarmStateArgs args = new SecuritySystemAlarmStateArgs
            {
                Alarm = new SecuritySystemAlarm(eventType, state),
                State = state
            };
            var handler = KeypadAlarmChange;

            if (handler != null)
            {

                handler(args);
                _log.Event(LogEventLevel.Information, "Protocol : RaiseKeypadAlarmChangedEvent : Raised KeypadAlarmChange event .");
            }
            else
            {
                _log.Event(LogEventLevel.Information, "Protocol : RaiseKeypadAlarmChangedEvent : KeypadAlarmChange event is null .");
            }
        }

        /// <summary>
        /// The alarm and the args carry the same state, so listeners can read either one.
        /// </summary>
        void RaiseAlarmStateChangedEvent(SecuritySystemAlarmType eventType, bool state)
        {
            _log.Event(LogEventLevel.Information, "Protocol : RaiseAlarmStateChangedEvent is called.");

            SecuritySystemAlarmStateArgs args = new SecuritySystemAlarmStateArgs
            {
                Alarm = new SecuritySystemAlarm(eventType, state),
                State = state
            };
            var handler = AlarmChange;

            if (handler != null){

                handler(args);
                _log.Event(LogEventLevel.Information,$"Protocol : RaiseAlarmStateChangedEvent : Raised AlarmChange event . {eventType}:{state}");
                }
            else
            {
                _log.Event(LogEventLevel.Information, "Protocol : RaiseAlarmStateChangedEvent : AlarmChange event is null .");
            }
        }

        /// <summary>
        /// Called only from the constructor; the wrappers are created over these new lists only
        /// while they are still null.
        /// </summary>
        private void InitializeCollections()
        {
            
            _areas = new List<ISecuritySystemArea>();
            _zones = new List<ISecuritySystemZone>();
            if (Zones == null) {
                Zones = new ReadOnlyCollection<ISecuritySystemZone>(_zones);
                }

            if (Areas == null) {
                Areas = new ReadOnlyCollection<ISecuritySystemArea>(_areas);
                }
        }

        /// <summary>
        /// An inserted state is reported as turning on and a removed one as turning off; any other
        /// list action reports Unknown as off.
        /// </summary>
        void OnSecuritysystemAreaStateChangedEvent(object sender, ListChangedEventArgs<SecuritySystemState> args)
        {
            var state = false;
            if (args != null){
                SecuritySystemState eventType = SecuritySystemState.Unknown;
                switch (args.ChangedAction) {
                    case ListChangedAction.Insert:
                        eventType = args.NewItem;
                        state = true;
                        break;
                    
                    case ListChangedAction.Remove:
                        eventType = args.OldItem;
                        break;
                }
                RaiseAreaStateChangedEvent(eventType, state);
            }

        }

        /// <summary>
        /// Same mapping for alarm types: insert means on, remove means off, and anything else
        /// reports Unknown as off.
        /// </summary>
        void OnSecuritysystemAlarmStateChangedEvent(object sender, ListChangedEventArgs<SecuritySystemAlarmType> args)
        {
            if (args != null)
            {
                var eventType = SecuritySystemAlarmType.Unknown;
                bool state = false;

                switch (args.ChangedAction)
                {
                    case ListChangedAction.Insert:
                        eventType = args.NewItem;
                        state = true;
                        break;

                    case ListChangedAction.Remove:
                        eventType = args.OldItem;
                        break;
                }

                RaiseAlarmStateChangedEvent(eventType, state);
            }

        }


        /// <summary>
        /// Sends a number one digit at a time, most significant first; 0 alone sends a single
        /// KeypadZero. A digit whose command is not in the dictionary stops the rest of the number.
        /// </summary>
        public void SendKeypadNumber(uint num)
        {
            if (num == 0 && CommandsDictionary.ContainsKey(StandardCommandsEnum.KeypadZero))
            {
                CommandSet commandSet = new CommandSet("0", "0",
                    CommonCommandGroupType.Simple, null, false,
                    CommandPriority.General, StandardCommandsEnum.KeypadZero);
                PrepareStringThenSend(commandSet);
            }
            LogMessage("KeypadNumber method is called for number " + num);
            // Digits go out most significant first, as they were entered.
            uint place = 1;
            while (place <= num / 10) place *= 10;
            // place is found by comparing with num/10, so it never grows past the leading digit
            // and cannot overflow uint. Example: 407 makes place 100 and sends 4, 0, 7;
            // 4,000,000,000 stops place at 1,000,000,000.
            while (num > 0 && place > 0)
            {
                uint digit = num / place % 10;

                StandardCommandsEnum commandEnum;
                switch (digit)
                {
                    case 0: commandEnum = StandardCommandsEnum.KeypadZero; break;
                    case 1: commandEnum = StandardCommandsEnum.KeypadOne; break;
                    case 2: commandEnum = StandardCommandsEnum.KeypadTwo; break;
                    case 3: commandEnum = StandardCommandsEnum.KeypadThree; break;
                    case 4: commandEnum = StandardCommandsEnum.KeypadFour; break;
                    case 5: commandEnum = StandardCommandsEnum.KeypadFive; break;
                    case 6: commandEnum = StandardCommandsEnum.KeypadSix; break;
                    case 7: commandEnum = StandardCommandsEnum.KeypadSeven; break;
                    case 8: commandEnum = StandardCommandsEnum.KeypadEight; break;
                    case 9: commandEnum = StandardCommandsEnum.KeypadNine; break;
                    default: return;
                }

                if (!CommandsDictionary.ContainsKey(commandEnum))
                {
                    return;
                }

                var commandSet = new CommandSet(commandEnum.ToString(), commandEnum.ToString(), CommonCommandGroupType.Simple, null, false, CommandPriority.General, commandEnum);
                PrepareStringThenSend(commandSet);

                place /= 10;
            }
        }
        public void SendKeypadPound()
        {
            if (CommandsDictionary.ContainsKey(StandardCommandsEnum.KeypadPound))
            {
                CommandSet commandSet = new CommandSet("KeypadPound", StandardCommandsEnum.KeypadPound.ToString(), CommonCommandGroupType.Simple, null, false, CommandPriority.General, StandardCommandsEnum.Octothorpe);
                PrepareStringThenSend(commandSet);
            }
            LogMessage("Pound method is called");
        }

        public void SendKeypadAsterisk()
        {
            if (CommandsDictionary.ContainsKey(StandardCommandsEnum.KeypadAsterisk))
            {
                CommandSet commandSet = new CommandSet("KeypadAsterisk", StandardCommandsEnum.KeypadAsterisk.ToString(), CommonCommandGroupType.Simple, null, false, CommandPriority.General, StandardCommandsEnum.KeypadAsterisk);
                PrepareStringThenSend(commandSet);
            }
            LogMessage("Asterisk method is called");
        }

        public void SendKeypadPeriod()
        {
            if (CommandsDictionary.ContainsKey(StandardCommandsEnum.KeypadPeriod))
            {
                CommandSet commandSet = new CommandSet("Period", StandardCommandsEnum.KeypadPeriod.ToString(), CommonCommandGroupType.Simple, null, false, CommandPriority.General, StandardCommandsEnum.KeypadPeriod);
                PrepareStringThenSend(commandSet);
            }
            LogMessage("Period method is called");
        }

        public void SendKeypadDash()
        {
            if (CommandsDictionary.ContainsKey(StandardCommandsEnum.KeypadDash))
            {
                CommandSet commandSet = new CommandSet("Dash", StandardCommandsEnum.KeypadDash.ToString(), CommonCommandGroupType.Simple, null, false, CommandPriority.General, StandardCommandsEnum.KeypadDash);
                PrepareStringThenSend(commandSet);
            }
            LogMessage("Dash method is called");
        }

        /// <summary>
        /// Keeps at most the first 20 characters, sends each supported character and skips any
        /// other. Unlike the single-key methods, it does not check CommandsDictionary first.
        /// </summary>
        public void SendKeypadString(string keys)
        {
            if (keys.Length >= 20)
            {
                keys = keys.Substring(0, 20);
            }

            foreach (var c in keys)
            {
                string commandName = string.Empty;
                StandardCommandsEnum commandEnum = StandardCommandsEnum.KeypadZero;

                switch (c)
                {
                    // '0' leaves commandEnum at its starting value, KeypadZero.
                    case '0':
                        commandName = "0";
                        break;
                    case '1':
                        commandEnum = StandardCommandsEnum.KeypadOne;
                        commandName = "1";
                        break;
                    case '2':
                        commandEnum = StandardCommandsEnum.KeypadTwo;
                        commandName = "2";
                        break;
                    case '3':
                        commandEnum = StandardCommandsEnum.KeypadThree;
                        commandName = "3";
                        break;
                    case '4':
                        commandEnum = StandardCommandsEnum.KeypadFour;
                        commandName = "4";
                        break;
                    case '5':
                        commandEnum = StandardCommandsEnum.KeypadFive;
                        commandName = "5";
                        break;
                    case '6':
                        commandEnum = StandardCommandsEnum.KeypadSix;
                        commandName = "6";
                        break;
                    case '7':
                        commandEnum = StandardCommandsEnum.KeypadSeven;
                        commandName = "7";
                        break;
                    case '8':
                        commandEnum = StandardCommandsEnum.KeypadEight;
                        commandName = "8";
                        break;
                    case '9':
                        commandEnum = StandardCommandsEnum.KeypadNine;
                        commandName = "9";
                        break;
                    case '.':
                        commandEnum = StandardCommandsEnum.KeypadPeriod;
                        commandName = ".";
                        break;
                    case '-':
                        commandEnum = StandardCommandsEnum.KeypadDash;
                        commandName = "-";
                        break;
                    case '*':
                        commandEnum = StandardCommandsEnum.KeypadAsterisk;
                        commandName = "*";
                        break;
                    case '#':
                        commandEnum = StandardCommandsEnum.KeypadPound;
                        commandName = "#";
                        break;
                    default:
                        continue;
                }

                CommandSet commandSet = new CommandSet(commandName, commandEnum.ToString(), CommonCommandGroupType.Simple, null, false, CommandPriority.General, commandEnum);
                PrepareStringThenSend(commandSet);

                LogMessage("SendKeypadString method is called for commandName : " + commandName + ", enum : " + commandEnum);
            }
        }

        public void SendKeypadBackSpace()
        {
            if (CommandsDictionary.ContainsKey(StandardCommandsEnum.KeypadBackSpace))
            {
                CommandSet commandSet = new CommandSet("KeypadBackSpace", StandardCommandsEnum.KeypadBackSpace.ToString(), CommonCommandGroupType.Simple, null, false, CommandPriority.General, StandardCommandsEnum.KeypadBackSpace);
                PrepareStringThenSend(commandSet);
            }
            LogMessage("KeypadBackSpace method is called ");
        }

        /// <summary>
        /// Unknown directions, and arrows without a command, are ignored silently.
        /// </summary>
        public void SendKeypadArrowKeys(ArrowDirections direction)
        {
            StandardCommandsEnum arrowKey;
            switch (direction)
            {
                case ArrowDirections.Right: arrowKey = StandardCommandsEnum.KeypadRightArrow; break;
                case ArrowDirections.Up: arrowKey = StandardCommandsEnum.KeypadUpArrow; break;
                case ArrowDirections.Down: arrowKey = StandardCommandsEnum.KeypadDownArrow; break;
                case ArrowDirections.Left: arrowKey = StandardCommandsEnum.KeypadLeftArrow; break;
                default: return;
            }

            if (!CommandsDictionary.ContainsKey(arrowKey))
            {
                return;
            }

            CommandSet commandSet = new CommandSet(arrowKey.ToString(), arrowKey.ToString(), CommonCommandGroupType.Simple, null, false, CommandPriority.General, arrowKey);
            PrepareStringThenSend(commandSet);

            LogMessage("ArrowKey method is called for direction  " + arrowKey);
        }

        public void SendKeypadEnter()
        {
            if (CommandsDictionary.ContainsKey(StandardCommandsEnum.KeypadEnter))
            {
                CommandSet commandSet = new CommandSet("Enter", "Enter", CommonCommandGroupType.Simple, null, false, CommandPriority.General, StandardCommandsEnum.KeypadEnter);
                PrepareStringThenSend(commandSet);
            }
            LogMessage("Enter method is called");
        }

        public void SendKeypadClear()
        {
            if (CommandsDictionary.ContainsKey(StandardCommandsEnum.KeypadClear))
            {
                CommandSet commandSet = new CommandSet("Clear", "Clear", CommonCommandGroupType.Simple, null, false, CommandPriority.General, StandardCommandsEnum.KeypadClear);
                PrepareStringThenSend(commandSet);
            }
            LogMessage("Clear method is called");
        }

        public void SendKeypadExit()
        {
            if (CommandsDictionary.ContainsKey(StandardCommandsEnum.KeypadExit))
            {
                CommandSet commandSet = new CommandSet("Exit", "Exit", CommonCommandGroupType.Simple, null, false, CommandPriority.General, StandardCommandsEnum.KeypadExit);
                PrepareStringThenSend(commandSet);
            }
            LogMessage("Exit method is called");
        }

        public void SendKeypadHome()
        {
            if (CommandsDictionary.ContainsKey(StandardCommandsEnum.KeypadHome))
            {
                CommandSet commandSet = new CommandSet("Home", "Home", CommonCommandGroupType.Simple, null, false, CommandPriority.General, StandardCommandsEnum.KeypadHome);
                PrepareStringThenSend(commandSet);
            }
            LogMessage("Home method is called");
        }

        public void SendKeypadMenu()
        {
            if (CommandsDictionary.ContainsKey(StandardCommandsEnum.KeypadMenu))
            {
                CommandSet commandSet = new CommandSet("Menu", "Menu", CommonCommandGroupType.Simple, null, false, CommandPriority.General, StandardCommandsEnum.KeypadMenu);
                PrepareStringThenSend(commandSet);
            }
            LogMessage("Menu method is called");
        }

        /// <summary>
        /// Buttons 1 to 4 map to hub Disarm, Arm, night mode on and night mode off, each blocking
        /// until the cloud answers; other numbers do nothing.
        /// </summary>
        public  void TriggerFunctionButton(int buttonNumber)
        {
            _log.Event(LogEventLevel.Information,"TriggerFunctionButton (Protocol) method is called for  " + buttonNumber);
            switch (buttonNumber)
            {
                case 1:
                     SendAJAXHubCommand(AjaxArmCommand.Disarm).GetAwaiter().GetResult();
                    break;
                case 2:
                   SendAJAXHubCommand(AjaxArmCommand.Arm).GetAwaiter().GetResult();
                    break;
                case 3:
                     SendAJAXHubCommand(AjaxArmCommand.NightModeOn).GetAwaiter().GetResult();
                    break;
                case 4:
                     SendAJAXHubCommand(AjaxArmCommand.NightModeOff).GetAwaiter().GetResult();
                    break;
                case 5:
                    break;
                case 6:
                    break;
                case 7:
                    break;
                case 8:
                    break;
            }
        }

        /// <summary>
        /// Area-scoped alarm event; areaIndex carries the SIA group text from the message.
        /// </summary>
        protected virtual void OnAlarmChangeArea(SecuritySystemAlarmArgs e)
        {
            AlarmChangeArea?.Invoke(this, e);
        }

        #endregion
    }
}
