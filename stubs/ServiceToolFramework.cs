// Stand-in for the service tool framework (Nokia.CareSuite.ServiceToolFramework and its
// .ApplicationOperatingModeManagement, .UserCredentialManagement and .FeatureConfiguration
// namespaces): the core loader that builds the application core and registers its services, the
// operating-mode manager, network status, feature switching and activation, and the user
// credential manager. The sign-in service is a host that cannot be had: it accepts the user names
// and passwords listed in a local accounts file per user group, and the "cookie" is a local file.
namespace Nokia.CareSuite.ServiceToolFramework
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Xml;
    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.DeviceSupportAccess;
    using Nokia.CareSuite.Framework;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.Framework.Preferences;
    using Nokia.CareSuite.Framework.Service;
    using Nokia.CareSuite.Framework.StatusNotificationManagement;
    using Nokia.CareSuite.ServiceToolFramework.ApplicationOperatingModeManagement;
    using Nokia.CareSuite.ServiceToolFramework.FeatureConfiguration;
    using Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement;

    public enum ServiceToolApplicationCoreLoadStatus
    {
        NotLoaded,
        Success,
        Failed
    }

    /// <summary>
    /// Named places of the main window that plug-ins can add content to.
    /// </summary>
    public class ApplicationExtensionPointService
    {
        private readonly Dictionary<string, object> extensionPoints = new Dictionary<string, object>();

        public void RegisterExtensionPoint(string name, object extensionPoint)
        {
            this.extensionPoints[name] = extensionPoint;
        }
    }

    /// <summary>
    /// Builds the application core with its services and starts them.
    /// </summary>
    public class ServiceToolApplicationCoreLoader
    {
        public XmlDocument DefaultPreferences { get; set; }

        public ServiceToolApplicationCoreLoadStatus ApplicationCoreLoadingStatus { get; private set; }

        public ApplicationCore ApplicationCore { get; private set; }

        /// <summary>
        /// A failure is recorded in ApplicationCoreLoadingStatus, not thrown.
        /// </summary>
        public void InitializeApplicationCore()
        {
            try
            {
                ApplicationCore core = new ApplicationCore();
                ServiceManager services = core.ServiceManager;
                ApplicationPreferencesManager preferences = new ApplicationPreferencesManager(this.DefaultPreferences);
                services.AddService(preferences);
                services.AddService(new ExceptionService());
                services.AddService(new ApplicationOperatingModeManager(preferences));
                services.AddService(new UserCredentialManager());
                DeviceSupportAccessorProvider accessors = new DeviceSupportAccessorProvider();
                services.AddService(accessors);
                services.AddService(new FeatureSwitchingService());
                services.AddService(new StatusNotificationManager());
                services.AddService<IFeatureActivationPolicy>(new DeviceFeatureActivationPolicy(accessors));
                services.AddService(new ApplicationExtensionPointService());
                this.ApplicationCore = core;
                this.ApplicationCoreLoadingStatus = ServiceToolApplicationCoreLoadStatus.Success;
            }
            catch (Exception ex)
            {
                CareSuiteTracer<ServiceToolApplicationCoreLoader>.WriteError(ex, "The application core could not be loaded.");
                this.ApplicationCoreLoadingStatus = ServiceToolApplicationCoreLoadStatus.Failed;
            }
        }

        public void StartServices()
        {
            if (this.ApplicationCore != null)
            {
                this.ApplicationCore.ServiceManager.GetService<DeviceSupportAccessorProvider>().ServiceState = ServiceState.Available;
            }
        }

        /// <summary>
        /// Starts the firmware repository manager of the application, reached through the proxy.
        /// </summary>
        public void StartFiReManager(string applicationName, IWebProxy proxy)
        {
            CareSuiteTracer<ServiceToolApplicationCoreLoader>.WriteInformation("Firmware repository manager started for " + applicationName + (proxy == null ? " without a proxy." : " through a proxy."));
        }

        /// <summary>
        /// Registers the device manager and takes in the devices already connected.
        /// </summary>
        public void StartDeviceManager()
        {
            DeviceListDeviceManager deviceManager = new DeviceListDeviceManager(DeviceListDeviceManager.ConfiguredDeviceListFile, this.ApplicationCore.ServiceManager.GetService<DeviceSupportAccessorProvider>());
            this.ApplicationCore.ServiceManager.AddService<IDeviceManager>(deviceManager);
            deviceManager.Start();
        }
    }
}

namespace Nokia.CareSuite.ServiceToolFramework.ApplicationOperatingModeManagement
{
    using System;
    using System.ComponentModel;
    using System.Net.NetworkInformation;
    using Nokia.CareSuite.Framework.Preferences;

    /// <summary>
    /// Online is the service mode, Offline the standalone mode.
    /// </summary>
    public enum ApplicationOperatingMode
    {
        Offline = 0,
        Online = 1,
        Standalone = Offline,
        Service = Online
    }

    /// <summary>
    /// Online reads as the network being reachable.
    /// </summary>
    public enum NetworkOperatingMode
    {
        NetworkUnreachable = 0,
        NetworkReachable = 1,
        Offline = NetworkUnreachable,
        Online = NetworkReachable
    }

    public class ApplicationOperatingModeChangingEventArgs : CancelEventArgs
    {
        public ApplicationOperatingModeChangingEventArgs(ApplicationOperatingMode applicationOperatingMode)
        {
            this.ApplicationOperatingMode = applicationOperatingMode;
        }

        public ApplicationOperatingMode ApplicationOperatingMode { get; private set; }
    }

    /// <summary>
    /// The network is available while an interface other than a loopback or tunnel is up.
    /// </summary>
    public static class NetworkStatusChecker
    {
        public static bool IsNetworkAvailable
        {
            get
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public static bool GetNetworkStatus()
        {
            return IsNetworkAvailable;
        }
    }

    /// <summary>
    /// The application's operating mode, starting in the preferred one, and the network's reachability.
    /// </summary>
    public class ApplicationOperatingModeManager
    {
        private ApplicationOperatingMode current;

        public ApplicationOperatingModeManager(ApplicationPreferencesManager preferences)
        {
            Preference<string> preferred = preferences.GetPreference<string>("NetworkOperatingMode");
            this.PreferedApplicationOperatingMode = preferred == null ? ApplicationOperatingMode.Offline : (ApplicationOperatingMode)Enum.Parse(typeof(ApplicationOperatingMode), preferred.Value);
            this.current = this.PreferedApplicationOperatingMode;
            this.CurrentNetworkOperatingMode = NetworkStatusChecker.IsNetworkAvailable ? NetworkOperatingMode.NetworkReachable : NetworkOperatingMode.NetworkUnreachable;
            NetworkChange.NetworkAvailabilityChanged += (sender, e) =>
            {
                this.CurrentNetworkOperatingMode = NetworkStatusChecker.IsNetworkAvailable ? NetworkOperatingMode.NetworkReachable : NetworkOperatingMode.NetworkUnreachable;
                EventHandler handler = this.NetworkOperatingModeChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            };
        }

        public event EventHandler ApplicationOperatingModeChanged;

        public event EventHandler<ApplicationOperatingModeChangingEventArgs> ApplicationOperatingModeChanging;

        public event EventHandler NetworkOperatingModeChanged;

        /// <summary>The mode the application starts in next time.</summary>
        public ApplicationOperatingMode PreferedApplicationOperatingMode { get; set; }

        public NetworkOperatingMode CurrentNetworkOperatingMode { get; private set; }

        /// <summary>
        /// Setting another mode asks ApplicationOperatingModeChanging first; a cancel keeps the mode.
        /// </summary>
        public ApplicationOperatingMode CurrentApplicationOperatingMode
        {
            get
            {
                return this.current;
            }

            set
            {
                if (value == this.current)
                {
                    return;
                }

                ApplicationOperatingModeChangingEventArgs changing = new ApplicationOperatingModeChangingEventArgs(value);
                EventHandler<ApplicationOperatingModeChangingEventArgs> changingHandler = this.ApplicationOperatingModeChanging;
                if (changingHandler != null)
                {
                    changingHandler(this, changing);
                }

                if (changing.Cancel)
                {
                    return;
                }

                this.current = value;
                EventHandler changed = this.ApplicationOperatingModeChanged;
                if (changed != null)
                {
                    changed(this, EventArgs.Empty);
                }
            }
        }
    }
}

namespace Nokia.CareSuite.ServiceToolFramework.FeatureConfiguration
{
    using System;
    using System.Collections.Generic;
    using Nokia.CareSuite.Connectivity;
    using Nokia.CareSuite.DeviceSupportAccess;
    using Nokia.CareSuite.Framework.Model;
    using Nokia.RD.PlugIn;

    /// <summary>
    /// Names the feature a plug-in type belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FeatureAttribute : Attribute
    {
        public FeatureAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

    public static class FeatureAttributeReader
    {
        public static FeatureAttribute GetFeatureAttribute(Type plugInType)
        {
            return (FeatureAttribute)Attribute.GetCustomAttribute(plugInType, typeof(FeatureAttribute));
        }
    }

    /// <summary>
    /// Decides whether a feature may be used with a device.
    /// </summary>
    public interface IFeatureActivationPolicy
    {
        bool IsActive(string featureName, string plugInTypeFullName, IDevice device);
    }

    /// <summary>
    /// Stand-in policy: an identified stand-in device of a supported product allows the features
    /// its line of the device list file names (every feature when it names none).
    /// </summary>
    public class DeviceFeatureActivationPolicy : IFeatureActivationPolicy
    {
        private readonly DeviceSupportAccessorProvider accessors;

        public DeviceFeatureActivationPolicy(DeviceSupportAccessorProvider accessors)
        {
            this.accessors = accessors;
        }

        public bool IsActive(string featureName, string plugInTypeFullName, IDevice device)
        {
            Device standInDevice = device as Device;
            return standInDevice != null
                && (standInDevice.DetectionStatus == DeviceDetectionStatus.Detected || standInDevice.DetectionStatus == DeviceDetectionStatus.Success)
                && this.accessors.FindAccessor(standInDevice.TypeDesignator) != null
                && standInDevice.AllowsFeature(featureName);
        }
    }

    /// <summary>
    /// Switches the work area between plug-ins and hands the selected device to the active one.
    /// </summary>
    public class FeatureSwitchingService
    {
        private IDevice device;
        private IList<Feature> featureSet = new List<Feature>();

        public event EventHandler ActivePlugInChanged;

        public PlugInItem ActivePlugIn { get; private set; }

        public void SetCurrentFeatureSet(IList<Feature> features)
        {
            this.featureSet = features;
        }

        public void SetDevice(IDevice selectedDevice)
        {
            this.device = selectedDevice;
        }

        /// <summary>
        /// Makes the plug-in the active one; a plug-in of a disabled feature is not switched to.
        /// </summary>
        public void SwitchToPlugInItem(PlugInItem item)
        {
            foreach (Feature feature in this.featureSet)
            {
                if (!feature.Enabled && feature.PlugIns.Contains(item))
                {
                    return;
                }
            }

            PlugInItem previous = this.ActivePlugIn;
            if (previous != null && previous != item)
            {
                previous.Active = false;
            }

            item.Active = true;
            this.ActivePlugIn = item;
            IDeviceConsumer consumer = item.Instance as IDeviceConsumer;
            if (consumer != null)
            {
                consumer.SetDevice(this.device);
            }

            EventHandler handler = this.ActivePlugInChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

namespace Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using Nokia.CareSuite.Framework.Preferences;
    using Nokia.Enterprise;

    /// <summary>
    /// A user group and the address of its sign-in service (here, its accounts file).
    /// </summary>
    public class ServerConfiguration
    {
        public ServerConfiguration(string name, string address)
        {
            this.Name = name;
            this.Address = address;
        }

        public string Name { get; private set; }

        public string Address { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    public class ProxySettings
    {
        public ProxySettings(string address)
        {
            this.Address = address;
        }

        public string Address { get; private set; }
    }

    /// <summary>
    /// The credentials of the logged-in user and what they give access to.
    /// </summary>
    public class UserCredential : AccessProperties
    {
        public UserCredential(string login, string password, ServerConfiguration serverConfiguration)
        {
            this.Login = login;
            this.Password = password;
            this.ServerConfiguration = serverConfiguration;
        }

        public string Login { get; private set; }

        public string Password { get; private set; }

        public ServerConfiguration ServerConfiguration { get; private set; }
    }

    /// <summary>
    /// The sign-in service rejected the user name or password.
    /// </summary>
    [Serializable]
    public class IncorrectCredentialsException : InvalidOperationException
    {
        public IncorrectCredentialsException()
            : base("The user name or password is incorrect.")
        {
        }

        public IncorrectCredentialsException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Logs users in to the sign-in service of their user group and keeps the current credential.
    /// The user groups are the lines "name|accounts file" of usergroupsconfiguration.cfg; an
    /// accounts file lists "user|password" lines and stands for the group's sign-in service.
    /// </summary>
    public class UserCredentialManager
    {
        private const string ConfigFileName = "usergroupsconfiguration.cfg";
        private static string applicationName;
        private string userConfigFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFileName);
        private ProxySettings proxySettings;

        public static UserCredential CurrentUserCredential { get; private set; }

        public static bool IsOnline { get; private set; }

        /// <summary>
        /// The title of the application, or its name when it has no title.
        /// </summary>
        public static string ApplicationName
        {
            get
            {
                if (applicationName == null)
                {
                    Assembly entry = Assembly.GetEntryAssembly();
                    AssemblyTitleAttribute title = entry == null ? null : (AssemblyTitleAttribute)Attribute.GetCustomAttribute(entry, typeof(AssemblyTitleAttribute));
                    applicationName = title != null ? title.Title : entry != null ? entry.GetName().Name : string.Empty;
                }

                return applicationName;
            }
        }

        public static void SwitchToOfflineMode()
        {
            IsOnline = false;
        }

        public IList<ServerConfiguration> GetAvaliableChannels()
        {
            return this.GetAvaliableChannels(this.userConfigFilePath);
        }

        public IList<ServerConfiguration> GetAvaliableChannels(string userConfigFilePath)
        {
            this.userConfigFilePath = userConfigFilePath;
            List<ServerConfiguration> channels = new List<ServerConfiguration>();
            foreach (string line in File.ReadAllLines(userConfigFilePath))
            {
                string[] fields = line.Split('|');
                if (fields.Length == 2 && !line.StartsWith("#"))
                {
                    channels.Add(new ServerConfiguration(fields[0].Trim(), Path.Combine(Path.GetDirectoryName(userConfigFilePath), fields[1].Trim())));
                }
            }

            return channels;
        }

        /// <exception cref="IncorrectCredentialsException">The group's service does not know the user or password.</exception>
        /// <exception cref="WebException">The group's service cannot be reached.</exception>
        /// <exception cref="MaintenanceBreakException">The group's service is in a maintenance break.</exception>
        public void CheckCredentials(string userName, string password, ServerConfiguration server, string applicationName, string applicationVersion, IWebProxy proxy)
        {
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }

            if (!File.Exists(server.Address))
            {
                throw new WebException("The sign-in service of " + server.Name + " cannot be reached.");
            }

            string[] accounts = File.ReadAllLines(server.Address);
            if (accounts.Length > 0 && accounts[0].Trim() == "MAINTENANCE")
            {
                throw new MaintenanceBreakException("The sign-in service of " + server.Name + " is in a maintenance break.");
            }

            if (string.IsNullOrEmpty(userName) || Array.IndexOf(accounts, userName + "|" + password) < 0)
            {
                throw new IncorrectCredentialsException();
            }
        }

        /// <summary>
        /// Makes the credential the current one; the user is then online.
        /// </summary>
        public void SaveCredential(string userName, string password, ServerConfiguration server, string applicationName, string applicationVersion, IWebProxy proxy)
        {
            CurrentUserCredential = new UserCredential(userName, password, server) { ApplicationName = applicationName, ApplicationVersion = applicationVersion, Proxy = proxy };
            IsOnline = true;
        }

        /// <summary>
        /// Checks the credential and makes it current; remembered, it is also written to the cookie.
        /// </summary>
        public void CheckAndSaveCredential(string userName, string password, ServerConfiguration server, string applicationName, string applicationVersion, bool rememberCredentials, IWebProxy proxy)
        {
            this.CheckCredentials(userName, password, server, applicationName, applicationVersion, proxy);
            this.SaveCredential(userName, password, server, applicationName, applicationVersion, proxy);
            if (rememberCredentials)
            {
                File.WriteAllLines(CookieFile(server), new[] { userName, password });
            }
        }

        /// <returns>The credential remembered for the group, or null.</returns>
        public UserCredential ReadCookie(ServerConfiguration server)
        {
            string cookie = CookieFile(server);
            if (!File.Exists(cookie))
            {
                return null;
            }

            string[] lines = File.ReadAllLines(cookie);
            return lines.Length < 2 ? null : new UserCredential(lines[0], lines[1], server);
        }

        /// <summary>
        /// Makes the credential remembered for the group current.
        /// </summary>
        /// <param name="maximumAgeInDays">An older cookie is not used; 0 sets no limit.</param>
        public UserCredential ReadCookieAndSave(ServerConfiguration server, int maximumAgeInDays)
        {
            UserCredential credential = this.ReadCookie(server);
            if (credential == null || (maximumAgeInDays > 0 && File.GetLastWriteTime(CookieFile(server)) < DateTime.Now.AddDays(-maximumAgeInDays)))
            {
                return null;
            }

            this.SaveCredential(credential.Login, credential.Password, server, ApplicationName, null, this.GetProxy());
            return CurrentUserCredential;
        }

        /// <summary>
        /// The login dialog is needed while no credential is current.
        /// </summary>
        public bool ShowLoginDialogRequired()
        {
            return CurrentUserCredential == null;
        }

        /// <summary>
        /// Reads the proxy of proxy.cfg in the preferences folder; an empty one when there is none.
        /// </summary>
        public ProxySettings GetProxySettingsFromFile()
        {
            string file = Path.Combine(PreferencesLocationPolicy.PreferencesLocationFolder ?? AppDomain.CurrentDomain.BaseDirectory, "proxy.cfg");
            return new ProxySettings(File.Exists(file) ? File.ReadAllText(file).Trim() : string.Empty);
        }

        public void SetProxy(ProxySettings proxy)
        {
            this.proxySettings = proxy;
        }

        /// <returns>The proxy set, or null to connect directly.</returns>
        public IWebProxy GetProxy()
        {
            return this.proxySettings == null || string.IsNullOrEmpty(this.proxySettings.Address) ? null : new WebProxy(this.proxySettings.Address);
        }

        private static string CookieFile(ServerConfiguration server)
        {
            string folder = PreferencesLocationPolicy.PreferencesLocationFolder ?? AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, string.Join("_", server.Name.Split(Path.GetInvalidFileNameChars())) + ".cookie");
        }
    }
}
