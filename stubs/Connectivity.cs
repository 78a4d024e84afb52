// Stand-in for the phone connectivity layer (Nokia.CareSuite.Connectivity and
// Nokia.Connectivity.ConnectionId): the device and connection contracts, their events, the device
// error reporter, and a device manager that stands in for real phones. Phones cannot be had here:
// the stand-in device manager lists the connections and devices written in a plain text file and
// follows that file while the program runs (format in README and in the shipped devices.txt).
namespace Nokia.Connectivity.ConnectionId
{
    using System;

    /// <summary>
    /// Identifies a connection by its port.
    /// </summary>
    public sealed class ConnectionIdentifier : IEquatable<ConnectionIdentifier>
    {
        public ConnectionIdentifier(string portNumber)
        {
            this.PortNumber = portNumber;
        }

        public string PortNumber { get; private set; }

        public bool Equals(ConnectionIdentifier other)
        {
            return other != null && other.PortNumber == this.PortNumber;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ConnectionIdentifier);
        }

        public override int GetHashCode()
        {
            return (this.PortNumber ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return this.PortNumber;
        }
    }
}

namespace Nokia.CareSuite.Connectivity
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Configuration;
    using System.Drawing;
    using System.IO;
    using System.Threading;
    using Nokia.CareSuite.DeviceSupportAccess;
    using Nokia.CareSuite.Framework.Service;
    using Nokia.Connectivity.ConnectionId;

    public enum DeviceState
    {
        Empty,
        Detecting,
        Ready,
        Busy,
        ConnectionBusy,
        Inactive,
        Removed
    }

    public enum DeviceDetectionStatus
    {
        NotDetected,
        Predetected,
        Detected,
        Success,
        UnableToIdentify
    }

    public enum DeviceActivationStatus
    {
        Unknown,
        IsActivating,
        InitializingSupport,
        Activated
    }

    public enum DisplayHint
    {
        AllWays,
        Hidden
    }

    public interface IDeviceInformation
    {
        string TypeDesignator { get; }

        string NickName { get; }

        string ModelName { get; }

        Bitmap Image { get; }
    }

    public interface IConnection
    {
        ConnectionIdentifier Id { get; }

        string Name { get; }

        string TypeDesignator { get; }

        bool IsDeviceConnected { get; }

        DisplayHint DisplayHint { get; }

        bool CanBeRefreshed { get; }

        bool IsFullyInitialised { get; }
    }

    public class DevicePipelineConfiguration
    {
        private readonly Func<IDeviceSupportAccessor> findAccessor;

        internal DevicePipelineConfiguration(Func<IDeviceSupportAccessor> findAccessor)
        {
            this.findAccessor = findAccessor;
        }

        /// <summary>The accessor that supports the device.</summary>
        public IDeviceSupportAccessor DefaultDeviceSupportAccessor
        {
            get { return this.findAccessor(); }
        }
    }

    public interface IDevicePipeline
    {
        IDevice Device { get; }

        DevicePipelineConfiguration Configuration { get; }
    }

    public interface IDevice
    {
        event EventHandler<DeviceDetectionStatusChangedEventArgs> DetectionStatusChanged;

        event EventHandler<DeviceActivationStatusChangedEventArgs> ActivationStatusChanged;

        IDeviceInformation Information { get; }

        IConnection Connection { get; }

        IDevicePipeline DevicePipeline { get; }

        DeviceState State { get; }

        DeviceDetectionStatus DetectionStatus { get; }

        DeviceActivationStatus ActivationStatus { get; }

        /// <summary>Fetches the software update information of the device again.</summary>
        void RefreshSoftwareUpdateInformation();

        /// <summary>Detects the device again.</summary>
        void Refresh();
    }

    /// <summary>
    /// A component that works on the selected device.
    /// </summary>
    public interface IDeviceConsumer
    {
        /// <param name="device">The device, or null when none is selected.</param>
        void SetDevice(IDevice device);
    }

    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(IDevice device)
        {
            this.Device = device;
        }

        public IDevice Device { get; private set; }
    }

    public class DeviceExceptionEventArgs : EventArgs
    {
        public DeviceExceptionEventArgs(IDevice device, Exception exception)
        {
            this.Device = device;
            this.Exception = exception;
        }

        public IDevice Device { get; private set; }

        public Exception Exception { get; private set; }
    }

    public class DeviceStateChangedEventArgs : EventArgs
    {
        public DeviceStateChangedEventArgs(IDevice device)
        {
            this.Device = device;
        }

        public IDevice Device { get; private set; }
    }

    public class DeviceDetectionStatusChangedEventArgs : EventArgs
    {
        public DeviceDetectionStatusChangedEventArgs(DeviceDetectionStatus newState)
        {
            this.NewState = newState;
        }

        public DeviceDetectionStatus NewState { get; private set; }
    }

    public class DeviceActivationStatusChangedEventArgs : EventArgs
    {
        public DeviceActivationStatusChangedEventArgs(DeviceActivationStatus newStatus)
        {
            this.NewStatus = newStatus;
        }

        public DeviceActivationStatus NewStatus { get; private set; }
    }

    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventArgs(IConnection connection)
        {
            this.Connection = connection;
        }

        public IConnection Connection { get; private set; }
    }

    /// <summary>
    /// What a detection step asks the user, and the answer (the chosen choice code).
    /// </summary>
    public class UserInteractionData
    {
        public UserInteractionData(int dialogCode, string dialogTitle, string dialogMessage, IEnumerable<string> texts, int choiceSet)
        {
            this.DialogCode = dialogCode;
            this.DialogTitle = dialogTitle;
            this.DialogMessage = dialogMessage;
            this.Texts = texts;
            this.ChoiceSet = choiceSet;
            this.ChoiceIdResult = -1;
        }

        public int DialogCode { get; private set; }

        public string DialogTitle { get; private set; }

        public string DialogMessage { get; private set; }

        public IEnumerable<string> Texts { get; private set; }

        public int ChoiceSet { get; private set; }

        public int ChoiceIdResult { get; set; }
    }

    /// <summary>
    /// A detection step waiting for the user; detection goes on once the interaction is handled.
    /// </summary>
    public class DetectionStep
    {
        private readonly ManualResetEvent handled = new ManualResetEvent(false);

        public DetectionStep(UserInteractionData userInteractionData)
        {
            this.UserInteractionData = userInteractionData;
        }

        public UserInteractionData UserInteractionData { get; private set; }

        public void UserInteractionHandled()
        {
            this.handled.Set();
        }

        internal void WaitForUserInteraction()
        {
            this.handled.WaitOne();
        }
    }

    public class DeviceDetectionPendingUserInteractionEventArgs : EventArgs
    {
        public DeviceDetectionPendingUserInteractionEventArgs(DetectionStep senderStep)
        {
            this.SenderStep = senderStep;
        }

        public DetectionStep SenderStep { get; private set; }
    }

    public class DeviceErrorMessageEventArgs : EventArgs
    {
        public DeviceErrorMessageEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; private set; }
    }

    public class DeviceExceptionMessageEventArgs : EventArgs
    {
        public DeviceExceptionMessageEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// Relays errors of the device layer, raised on any thread, to whoever shows them.
    /// </summary>
    public sealed class DeviceErrorReporter
    {
        private static readonly DeviceErrorReporter SingleInstance = new DeviceErrorReporter();

        public event EventHandler<DeviceExceptionMessageEventArgs> ExceptionMessage;

        public event EventHandler<DeviceErrorMessageEventArgs> ErrorMessage;

        public static DeviceErrorReporter Instance()
        {
            return SingleInstance;
        }

        public void ReportException(object sender, Exception exception)
        {
            EventHandler<DeviceExceptionMessageEventArgs> handler = this.ExceptionMessage;
            if (handler != null)
            {
                handler(sender, new DeviceExceptionMessageEventArgs(exception));
            }
        }

        public void ReportError(object sender, string message)
        {
            EventHandler<DeviceErrorMessageEventArgs> handler = this.ErrorMessage;
            if (handler != null)
            {
                handler(sender, new DeviceErrorMessageEventArgs(message));
            }
        }
    }

    internal enum DeviceChange
    {
        Identified,
        Selected
    }

    public interface IDeviceManager : IService
    {
        event EventHandler<DeviceEventArgs> DeviceCreated;

        event EventHandler<DeviceEventArgs> DeviceAdded;

        event EventHandler<DeviceEventArgs> DevicePredetected;

        event EventHandler<DeviceEventArgs> DeviceIdentified;

        event EventHandler<DeviceEventArgs> DeviceReady;

        event EventHandler<DeviceEventArgs> DeviceRemoved;

        event EventHandler<DeviceEventArgs> DeviceSelected;

        event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;

        event EventHandler<DeviceExceptionEventArgs> DeviceMalfunction;

        event EventHandler<DeviceExceptionEventArgs> DeviceIdentifyingFailed;

        event EventHandler<DeviceExceptionEventArgs> DeviceInitializationFailed;

        event EventHandler<DeviceDetectionPendingUserInteractionEventArgs> DeviceDetectionPendingUserInteraction;

        event EventHandler<ConnectionEventArgs> ConnectionAdded;

        event EventHandler<ConnectionEventArgs> ConnectionModified;

        event EventHandler<ConnectionEventArgs> ConnectionRemoved;

        bool AreAllDevicesDetected { get; }

        /// <summary>The devices in detection order; lock it while reading.</summary>
        ReadOnlyCollection<IDevice> Devices { get; }

        /// <summary>The connections; lock it while reading.</summary>
        ReadOnlyCollection<IConnection> Connections { get; }

        IEnumerable<IConnection> EmptyConnections { get; }

        IEnumerable<IConnection> GetConnections(Predicate<IConnection> match);

        void RefreshConnection(IConnection connection);
    }

    /// <summary>
    /// Stand-in device manager. Each line of the device list file is one connection, written as
    /// "key=value" pairs separated by ";", e.g.
    /// "connection=USB; port=1; device=RM-1; nickname=Mine; model=Nokia 1". The file is read again
    /// whenever it changes, and the devices and connections follow it with the manager's events.
    /// </summary>
    public sealed class DeviceListDeviceManager : IDeviceManager, IDisposable
    {
        private readonly string file;
        private readonly DeviceSupportAccessorProvider accessors;
        private readonly List<IDevice> deviceList = new List<IDevice>();
        private readonly List<IConnection> connectionList = new List<IConnection>();
        private readonly object rescanLock = new object();
        private Timer watcher;
        private string lastText;

        public DeviceListDeviceManager(string file, DeviceSupportAccessorProvider accessors)
        {
            this.file = file;
            this.accessors = accessors;
            this.Devices = this.deviceList.AsReadOnly();
            this.Connections = this.connectionList.AsReadOnly();
        }

        public event EventHandler<DeviceEventArgs> DeviceCreated;

        public event EventHandler<DeviceEventArgs> DeviceAdded;

        public event EventHandler<DeviceEventArgs> DevicePredetected;

        public event EventHandler<DeviceEventArgs> DeviceIdentified;

        public event EventHandler<DeviceEventArgs> DeviceReady;

        public event EventHandler<DeviceEventArgs> DeviceRemoved;

        public event EventHandler<DeviceEventArgs> DeviceSelected;

        public event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;

        public event EventHandler<DeviceExceptionEventArgs> DeviceMalfunction;

        public event EventHandler<DeviceExceptionEventArgs> DeviceIdentifyingFailed;

        public event EventHandler<DeviceExceptionEventArgs> DeviceInitializationFailed;

        public event EventHandler<DeviceDetectionPendingUserInteractionEventArgs> DeviceDetectionPendingUserInteraction;

        public event EventHandler<ConnectionEventArgs> ConnectionAdded;

        public event EventHandler<ConnectionEventArgs> ConnectionModified;

        public event EventHandler<ConnectionEventArgs> ConnectionRemoved;

        public event EventHandler<ServiceStateChangedEventArgs> ServiceStateChanged;

        public ServiceState ServiceState { get; private set; }

        public ReadOnlyCollection<IDevice> Devices { get; private set; }

        public ReadOnlyCollection<IConnection> Connections { get; private set; }

        public bool AreAllDevicesDetected
        {
            get
            {
                lock (this.Devices)
                {
                    return this.deviceList.TrueForAll(device => device.State != DeviceState.Empty && device.State != DeviceState.Detecting);
                }
            }
        }

        public IEnumerable<IConnection> EmptyConnections
        {
            get { return this.GetConnections(connection => !connection.IsDeviceConnected); }
        }

        /// <summary>
        /// The file the stand-in reads: the DeviceListFile setting, relative to the executable.
        /// </summary>
        public static string ConfiguredDeviceListFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DeviceListFile"] ?? "devices.txt"); }
        }

        public IEnumerable<IConnection> GetConnections(Predicate<IConnection> match)
        {
            lock (this.Connections)
            {
                return this.connectionList.FindAll(match);
            }
        }

        /// <summary>
        /// Refreshing a connection detects its device again and completes its initialisation.
        /// </summary>
        public void RefreshConnection(IConnection connection)
        {
            Connection refreshed = connection as Connection;
            if (refreshed == null)
            {
                return;
            }

            refreshed.IsFullyInitialised = true;
            this.Raise(this.ConnectionModified, new ConnectionEventArgs(refreshed));
            if (refreshed.Device != null)
            {
                refreshed.Device.Refresh();
            }
        }

        /// <summary>
        /// Takes in the devices already connected, then follows the file.
        /// </summary>
        public void Start()
        {
            lock (this.rescanLock)
            {
                this.lastText = this.ReadFile();
                foreach (DeviceLine spec in this.Parse(this.lastText))
                {
                    Connection connection = new Connection(spec);
                    this.connectionList.Add(connection);
                    if (spec.HasDevice)
                    {
                        Device device = new Device(this, connection, spec);
                        device.Complete(spec);
                        this.deviceList.Add(device);
                    }
                }
            }

            this.ServiceState = ServiceState.Running;
            this.Raise(this.ServiceStateChanged, new ServiceStateChangedEventArgs(this, ServiceState.Running));
            this.watcher = new Timer(state => this.Rescan(false), null, 500, 500);
        }

        /// <summary>
        /// Reads the file and applies what changed; forced, it applies the lines even when the text is the same.
        /// </summary>
        public void Rescan(bool force)
        {
            if (!Monitor.TryEnter(this.rescanLock, force ? Timeout.Infinite : 0))
            {
                return;
            }

            try
            {
                string text = this.ReadFile();
                if (text == null || (text == this.lastText && !force))
                {
                    return;
                }

                this.lastText = text;
                this.Apply(this.Parse(text));
            }
            catch (Exception ex)
            {
                DeviceErrorReporter.Instance().ReportException(this, ex);
            }
            finally
            {
                Monitor.Exit(this.rescanLock);
            }
        }

        public void Dispose()
        {
            if (this.watcher != null)
            {
                this.watcher.Dispose();
            }

            this.ServiceState = ServiceState.Stopped;
        }

        /// <summary>
        /// Raises a manager event; a disposed manager raises none.
        /// </summary>
        internal void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null && this.ServiceState != ServiceState.Stopped)
            {
                handler(this, args);
            }
        }

        internal void OnDeviceChanged(Device device, DeviceChange change)
        {
            this.Raise(change == DeviceChange.Identified ? this.DeviceIdentified : this.DeviceSelected, new DeviceEventArgs(device));
        }

        internal void OnDeviceMalfunction(Device device, Exception exception)
        {
            this.Raise(this.DeviceMalfunction, new DeviceExceptionEventArgs(device, exception));
        }

        internal void RaiseStateChanged(Device device)
        {
            this.Raise(this.DeviceStateChanged, new DeviceStateChangedEventArgs(device));
        }

        internal IDeviceSupportAccessor FindAccessor(Device device)
        {
            if (this.accessors == null)
            {
                return null;
            }

            return this.accessors.FindAccessor(device.Information.TypeDesignator) ?? (this.accessors.DeviceSupportAccessors.Count > 0 ? this.accessors.DeviceSupportAccessors[0] : null);
        }

        /// <summary>
        /// Detects a device step by step on its own thread, as its pipeline would; what fails
        /// there goes to the device error reporter.
        /// </summary>
        internal void Detect(Device device, DeviceLine spec)
        {
            new Thread(() =>
            {
                try
                {
                    this.RunDetection(device, spec);
                }
                catch (Exception ex)
                {
                    DeviceErrorReporter.Instance().ReportException(this, ex);
                }
            }) { IsBackground = true, Name = "Detect " + device.Connection.Name }.Start();
        }

        private void RunDetection(Device device, DeviceLine spec)
        {
            DeviceEventArgs args = new DeviceEventArgs(device);
            device.Restart();
            this.RaiseStateChanged(device);
            device.SetDetection(DeviceDetectionStatus.Predetected);
            this.Raise(this.DevicePredetected, args);
            UserInteractionData question = spec.Prompt;
            if (question != null)
            {
                DetectionStep step = new DetectionStep(question);
                EventHandler<DeviceDetectionPendingUserInteractionEventArgs> handler = this.DeviceDetectionPendingUserInteraction;
                if (handler != null && this.ServiceState != ServiceState.Stopped)
                {
                    handler(device.DevicePipeline, new DeviceDetectionPendingUserInteractionEventArgs(step));
                    step.WaitForUserInteraction();
                    if (device.State == DeviceState.Removed)
                    {
                        // The phone was unplugged while the question waited: its detection ends.
                        return;
                    }
                }
            }

            if (spec.Get("detection") == DeviceDetectionStatus.UnableToIdentify.ToString())
            {
                device.SetDetection(DeviceDetectionStatus.UnableToIdentify);
                device.SetState(DeviceState.Inactive);
                this.Raise(this.DeviceIdentifyingFailed, new DeviceExceptionEventArgs(device, new InvalidOperationException("The device on " + device.Connection.Name + " cannot be identified.")));
                return;
            }

            device.Identify(spec);
            this.Raise(this.DeviceIdentified, args);
            if (this.accessors != null && this.accessors.FindAccessor(spec.Get("device")) == null)
            {
                device.SetState(DeviceState.Inactive);
                this.Raise(this.DeviceInitializationFailed, new DeviceExceptionEventArgs(device, new SupportProviderLoadException("No device support covers " + spec.Get("device") + ".", null)));
                return;
            }

            device.Complete(spec);
            this.RaiseStateChanged(device);
            this.Raise(this.DeviceReady, args);
        }

        private string ReadFile()
        {
            try
            {
                return File.Exists(this.file) ? File.ReadAllText(this.file) : string.Empty;
            }
            catch (IOException)
            {
                // The file is being written; it is read again on the next round.
                return null;
            }
        }

        private List<DeviceLine> Parse(string text)
        {
            List<DeviceLine> specs = new List<DeviceLine>();
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                DeviceLine spec = new DeviceLine(line);
                if (string.IsNullOrEmpty(spec.Get("connection")))
                {
                    DeviceErrorReporter.Instance().ReportError(this, "Line " + (i + 1) + " of " + this.file + " names no connection and is ignored.");
                    continue;
                }

                specs.Add(spec);
            }

            return specs;
        }

        private void Apply(List<DeviceLine> specs)
        {
            List<Connection> existing;
            lock (this.Connections)
            {
                existing = this.connectionList.ConvertAll(connection => (Connection)connection);
            }

            foreach (Connection connection in existing)
            {
                if (!specs.Exists(spec => spec.Key == connection.Key))
                {
                    this.RemoveDevice(connection);
                    lock (this.Connections)
                    {
                        this.connectionList.Remove(connection);
                    }

                    this.Raise(this.ConnectionRemoved, new ConnectionEventArgs(connection));
                }
            }

            foreach (DeviceLine spec in specs)
            {
                Connection connection = existing.Find(candidate => candidate.Key == spec.Key);
                if (connection == null)
                {
                    connection = new Connection(spec);
                    lock (this.Connections)
                    {
                        this.connectionList.Add(connection);
                    }

                    this.Raise(this.ConnectionAdded, new ConnectionEventArgs(connection));
                }
                else if (connection.Update(spec))
                {
                    this.Raise(this.ConnectionModified, new ConnectionEventArgs(connection));
                }

                if (!spec.HasDevice)
                {
                    this.RemoveDevice(connection);
                }
                else if (connection.Device == null)
                {
                    this.AddDevice(connection, spec);
                }
                else
                {
                    connection.Device.Update(spec);
                }
            }
        }

        private void AddDevice(Connection connection, DeviceLine spec)
        {
            Device device = new Device(this, connection, spec);
            lock (this.Devices)
            {
                this.deviceList.Add(device);
            }

            DeviceEventArgs args = new DeviceEventArgs(device);
            this.Raise(this.DeviceCreated, args);
            this.Raise(this.DeviceAdded, args);
            this.Detect(device, spec);
        }

        private void RemoveDevice(Connection connection)
        {
            Device device = connection.Device;
            if (device == null)
            {
                return;
            }

            connection.Device = null;
            lock (this.Devices)
            {
                this.deviceList.Remove(device);
            }

            device.SetState(DeviceState.Removed);
            this.Raise(this.DeviceRemoved, new DeviceEventArgs(device));
        }
    }

    /// <summary>
    /// One parsed line of the device list file.
    /// </summary>
    internal sealed class DeviceLine
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal DeviceLine(string line)
        {
            foreach (string pair in line.Split(';'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    this.values[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1).Trim();
                }
            }
        }

        internal string Key
        {
            get { return this.Get("port") ?? this.Get("connection"); }
        }

        internal bool HasDevice
        {
            get { return !string.IsNullOrEmpty(this.Get("device")); }
        }

        /// <summary>
        /// "prompt=title|message|text,text|choice set", asked during detection.
        /// </summary>
        internal UserInteractionData Prompt
        {
            get
            {
                string prompt = this.Get("prompt");
                if (string.IsNullOrEmpty(prompt))
                {
                    return null;
                }

                string[] parts = (prompt + "|||").Split('|');
                string[] texts = parts[2].Length == 0 ? new string[0] : parts[2].Split(',');
                return new UserInteractionData((int)WinForms.Forms.UserInteractionDialog.DialogCode.Question, parts[0], parts[1], texts, (int)ParseEnum(parts[3], WinForms.Forms.UserInteractionDialog.ChoiceSet.OkCancel));
            }
        }

        internal string Get(string key)
        {
            string value;
            return this.values.TryGetValue(key, out value) ? value : null;
        }

        internal bool GetFlag(string key, bool defaultValue)
        {
            bool value;
            return bool.TryParse(this.Get(key), out value) ? value : defaultValue;
        }

        internal T GetEnum<T>(string key, T defaultValue) where T : struct
        {
            return ParseEnum(this.Get(key), defaultValue);
        }

        private static T ParseEnum<T>(string text, T defaultValue) where T : struct
        {
            T value;
            return Enum.TryParse(text, true, out value) ? value : defaultValue;
        }
    }

    internal sealed class Connection : IConnection
    {
        internal Connection(DeviceLine spec)
        {
            this.Id = new ConnectionIdentifier(spec.Get("port") ?? spec.Get("connection"));
            this.Update(spec);
        }

        public ConnectionIdentifier Id { get; private set; }

        public string Name { get; private set; }

        public string TypeDesignator
        {
            get
            {
                if (this.InFlashMode)
                {
                    return "product in flash mode";
                }

                return this.Device == null ? null : this.Device.Information.TypeDesignator;
            }
        }

        public bool IsDeviceConnected
        {
            get { return this.Device != null || this.InFlashMode; }
        }

        public DisplayHint DisplayHint { get; private set; }

        public bool CanBeRefreshed { get; private set; }

        public bool IsFullyInitialised { get; internal set; }

        internal string Key
        {
            get { return this.Id.PortNumber; }
        }

        internal Device Device { get; set; }

        private bool InFlashMode { get; set; }

        /// <returns>Whether anything changed.</returns>
        internal bool Update(DeviceLine spec)
        {
            string before = this.Describe();
            this.Name = spec.Get("connection");
            this.DisplayHint = spec.GetEnum("hint", DisplayHint.AllWays);
            this.CanBeRefreshed = spec.GetFlag("refreshable", true);
            this.IsFullyInitialised = spec.GetFlag("initialised", true);
            this.InFlashMode = spec.GetFlag("flash", false);
            return before != this.Describe();
        }

        private string Describe()
        {
            return this.Name + this.DisplayHint + this.CanBeRefreshed + this.IsFullyInitialised + this.InFlashMode;
        }
    }

    /// <summary>
    /// A stand-in phone: its information and states come from its line of the device list file.
    /// </summary>
    internal sealed class Device : IDevice, IDevicePipeline, IDeviceInformation
    {
        private readonly DeviceListDeviceManager manager;
        private DeviceLine spec;
        private string[] features = new string[0];

        internal Device(DeviceListDeviceManager manager, Connection connection, DeviceLine spec)
        {
            this.manager = manager;
            this.Connection = connection;
            this.spec = spec;
            this.TypeDesignator = "New device";
            connection.Device = this;
            this.Configuration = new DevicePipelineConfiguration(() => manager.FindAccessor(this));
        }

        public event EventHandler<DeviceDetectionStatusChangedEventArgs> DetectionStatusChanged;

        public event EventHandler<DeviceActivationStatusChangedEventArgs> ActivationStatusChanged;

        public IDeviceInformation Information
        {
            get { return this; }
        }

        public IConnection Connection { get; private set; }

        public IDevicePipeline DevicePipeline
        {
            get { return this; }
        }

        public DevicePipelineConfiguration Configuration { get; private set; }

        IDevice IDevicePipeline.Device
        {
            get { return this; }
        }

        public DeviceState State { get; private set; }

        public DeviceDetectionStatus DetectionStatus { get; private set; }

        public DeviceActivationStatus ActivationStatus { get; private set; }

        public string TypeDesignator { get; private set; }

        public string NickName { get; private set; }

        public string ModelName { get; private set; }

        public Bitmap Image { get; private set; }

        /// <summary>
        /// Whether the product may use the feature: every feature unless the line lists them.
        /// </summary>
        internal bool AllowsFeature(string featureName)
        {
            return this.spec.Get("features") == null || Array.IndexOf(this.features, featureName) >= 0;
        }

        public void Refresh()
        {
            this.manager.Detect(this, this.spec);
        }

        public void RefreshSoftwareUpdateInformation()
        {
            ThreadPool.QueueUserWorkItem(state => this.manager.Rescan(true));
        }

        internal void Restart()
        {
            this.State = DeviceState.Detecting;
            this.DetectionStatus = DeviceDetectionStatus.NotDetected;
            this.SetActivation(DeviceActivationStatus.Unknown);
        }

        internal void Identify(DeviceLine line)
        {
            this.spec = line;
            this.TypeDesignator = line.Get("device");
            this.NickName = line.Get("nickname");
            this.ModelName = line.Get("model");
            string features = line.Get("features");
            this.features = features == null ? new string[0] : Array.ConvertAll(features.Split(','), name => name.Trim());
            string image = line.Get("image");
            this.Image = image != null && File.Exists(image) ? new Bitmap(image) : null;
            this.SetDetection(DeviceDetectionStatus.Detected);
        }

        /// <summary>
        /// Ends detection: activated, detected and in the state the line gives.
        /// </summary>
        internal void Complete(DeviceLine line)
        {
            if (this.TypeDesignator != line.Get("device"))
            {
                this.Identify(line);
            }

            this.SetActivation(line.GetEnum("activation", DeviceActivationStatus.Activated));
            this.SetDetection(line.GetEnum("detection", DeviceDetectionStatus.Success));
            this.State = line.GetEnum("state", DeviceState.Ready);
        }

        /// <summary>
        /// Applies a changed line to a detected device, raising the events of what changed.
        /// </summary>
        internal void Update(DeviceLine line)
        {
            DeviceLine before = this.spec;
            if (this.State == DeviceState.Detecting || this.State == DeviceState.Empty)
            {
                this.spec = line;
                return;
            }

            if (line.Get("device") != before.Get("device") || line.Get("nickname") != before.Get("nickname") || line.Get("model") != before.Get("model") || line.Get("features") != before.Get("features"))
            {
                this.Identify(line);
                this.SetDetection(DeviceDetectionStatus.Success);
                this.manager.OnDeviceChanged(this, DeviceChange.Identified);
            }

            this.spec = line;
            this.SetActivation(line.GetEnum("activation", DeviceActivationStatus.Activated));
            DeviceState state = line.GetEnum("state", DeviceState.Ready);
            if (state != this.State)
            {
                this.SetState(state);
            }

            string error = line.Get("error");
            if (!string.IsNullOrEmpty(error) && error != before.Get("error"))
            {
                this.manager.OnDeviceMalfunction(this, new IOException(error));
            }

            if (line.GetFlag("select", false) && !before.GetFlag("select", false))
            {
                this.manager.OnDeviceChanged(this, DeviceChange.Selected);
            }
        }

        internal void SetState(DeviceState state)
        {
            this.State = state;
            this.manager.RaiseStateChanged(this);
        }

        internal void SetDetection(DeviceDetectionStatus status)
        {
            this.DetectionStatus = status;
            EventHandler<DeviceDetectionStatusChangedEventArgs> handler = this.DetectionStatusChanged;
            if (handler != null)
            {
                handler(this, new DeviceDetectionStatusChangedEventArgs(status));
            }
        }

        private void SetActivation(DeviceActivationStatus status)
        {
            if (status == this.ActivationStatus)
            {
                return;
            }

            this.ActivationStatus = status;
            EventHandler<DeviceActivationStatusChangedEventArgs> handler = this.ActivationStatusChanged;
            if (handler != null)
            {
                handler(this, new DeviceActivationStatusChangedEventArgs(status));
            }
        }
    }
}
