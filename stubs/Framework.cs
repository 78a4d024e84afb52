// Stand-in for the CareSuite core framework (Nokia.CareSuite.Framework, .Service, .Model,
// .Diagnostics, .Diagnostics.PerformanceProfiler, .SystemInformationProvider and
// .StatusNotificationManagement): the application core and its service manager, tracing to a log
// file, the environment-variable expander, system information and status notifications.
namespace Nokia.CareSuite.Framework
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Nokia.CareSuite.Framework.Service;

    /// <summary>
    /// The application kernel; it owns the services.
    /// </summary>
    public class ApplicationCore : IDisposable
    {
        public ApplicationCore()
        {
            this.ServiceManager = new ServiceManager();
        }

        public ServiceManager ServiceManager { get; private set; }

        public void Dispose()
        {
            this.ServiceManager.Dispose();
        }
    }

    /// <summary>
    /// Event data carrying one value and whether it is the default answer.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value, bool isDefault)
        {
            this.Value = value;
            this.IsDefault = isDefault;
        }

        public T Value { get; private set; }

        public bool IsDefault { get; private set; }
    }

    /// <summary>
    /// Lets one CareSuite application run on the machine at a time. The reservation is a file in
    /// the temporary folder holding the holder's process id and application name.
    /// </summary>
    public static class SingleInstanceProvider
    {
        /// <summary>
        /// False while another live process holds it; processName is then the name that holder
        /// reserved.
        /// </summary>
        public static bool ReserveApplication(string applicationName, out string processName)
        {
            string file = Path.Combine(Path.GetTempPath(), "CareSuiteApplication.reservation");
            int currentId = Process.GetCurrentProcess().Id;
            processName = string.Empty;
            if (File.Exists(file))
            {
                string[] holder = File.ReadAllText(file).Split(new[] { '|' }, 2);
                int holderId;
                if (holder.Length == 2 && int.TryParse(holder[0], out holderId) && holderId != currentId && IsRunning(holderId))
                {
                    processName = holder[1];
                    return false;
                }
            }

            File.WriteAllText(file, currentId + "|" + applicationName);
            return true;
        }

        private static bool IsRunning(int processId)
        {
            try
            {
                return !Process.GetProcessById(processId).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}

namespace Nokia.CareSuite.Framework.Service
{
    using System;
    using System.Collections.Generic;

    public enum ServiceState
    {
        Stopped,
        Available,
        Running
    }

    public class ServiceStateChangedEventArgs : EventArgs
    {
        public ServiceStateChangedEventArgs(object service, ServiceState serviceState)
        {
            this.Service = service;
            this.ServiceState = serviceState;
        }

        public object Service { get; private set; }

        public ServiceState ServiceState { get; private set; }
    }

    /// <summary>
    /// A core service with a life cycle.
    /// </summary>
    public interface IService
    {
        ServiceState ServiceState { get; }

        event EventHandler<ServiceStateChangedEventArgs> ServiceStateChanged;
    }

    /// <summary>
    /// The services of the core by type; an interface finds the service that implements it.
    /// </summary>
    public class ServiceManager : IDisposable
    {
        private readonly List<KeyValuePair<Type, object>> services = new List<KeyValuePair<Type, object>>();

        public T GetService<T>() where T : class
        {
            lock (this.services)
            {
                foreach (KeyValuePair<Type, object> service in this.services)
                {
                    if (service.Key == typeof(T))
                    {
                        return (T)service.Value;
                    }
                }

                foreach (KeyValuePair<Type, object> service in this.services)
                {
                    if (service.Value is T)
                    {
                        return (T)service.Value;
                    }
                }
            }

            return null;
        }

        public void AddService<T>(T service)
        {
            lock (this.services)
            {
                this.services.RemoveAll(registered => registered.Key == typeof(T));
                this.services.Add(new KeyValuePair<Type, object>(typeof(T), service));
            }
        }

        public void Dispose()
        {
            lock (this.services)
            {
                foreach (KeyValuePair<Type, object> service in this.services)
                {
                    IDisposable disposable = service.Value as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }

                this.services.Clear();
            }
        }
    }
}

namespace Nokia.CareSuite.Framework.Model
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Expands "$(Name)" and "%Name%" in a text: $(ExecutablePath) is the executable's folder,
    /// any other name is an environment variable (empty when unset).
    /// </summary>
    public static class EnvironmentVariableExpander
    {
        public static string Expand(string text)
        {
            if (text == null)
            {
                return null;
            }

            string expanded = Regex.Replace(text, @"\$\((\w+)\)", match =>
            {
                string name = match.Groups[1].Value;
                if (name == "ExecutablePath")
                {
                    return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }

                return Environment.GetEnvironmentVariable(name) ?? string.Empty;
            });
            return Environment.ExpandEnvironmentVariables(expanded);
        }
    }

    /// <summary>
    /// A component could not be initialised.
    /// </summary>
    [Serializable]
    public class InitializationException : Exception
    {
        public InitializationException(string message)
            : base(message)
        {
        }

        public InitializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Marks a plug-in that works with several devices at once.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MultiDevicePlugInAttribute : Attribute
    {
    }
}

namespace Nokia.CareSuite.Framework.Diagnostics
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows.Forms;
    using Nokia.CareSuite.WinForms.Forms;

    /// <summary>
    /// The diagnostic log file: where it is and whether it is written.
    /// </summary>
    public static class CareSuiteTraceManager
    {
        private const string LogFileName = "Diagnostic.log";
        private static readonly object FileLock = new object();
        private static string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "Diagnostic");
        private static bool enabled = true;

        public static string DiagnosticLogFolder
        {
            get { return folder; }
        }

        public static string DiagnosticLogFile
        {
            get { return Path.Combine(folder, LogFileName); }
        }

        public static void EnableDiagnosticLogs()
        {
            enabled = true;
        }

        /// <param name="deleteLogFile">True also removes the log written so far.</param>
        public static void DisableDiagnosticLogs(bool deleteLogFile)
        {
            lock (FileLock)
            {
                enabled = false;
                if (deleteLogFile && File.Exists(DiagnosticLogFile))
                {
                    File.Delete(DiagnosticLogFile);
                }
            }
        }

        /// <summary>
        /// Moves the log written so far into the folder, where it goes on.
        /// </summary>
        /// <exception cref="InvalidOperationException">The file cannot be moved there.</exception>
        public static void MoveDiagnosticLogFile(string newFolder)
        {
            lock (FileLock)
            {
                string target = Path.Combine(newFolder, LogFileName);
                try
                {
                    Directory.CreateDirectory(newFolder);
                    if (File.Exists(DiagnosticLogFile) && Path.GetFullPath(target) != Path.GetFullPath(DiagnosticLogFile))
                    {
                        File.AppendAllText(target, File.ReadAllText(DiagnosticLogFile));
                        File.Delete(DiagnosticLogFile);
                    }
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("The diagnostic log cannot be moved to " + newFolder + ".", ex);
                }

                folder = newFolder;
            }
        }

        /// <summary>
        /// New entries go to a log in the folder; the log written so far stays where it is.
        /// </summary>
        public static void ChangeDiagnosticLogFolder(string newFolder)
        {
            lock (FileLock)
            {
                Directory.CreateDirectory(newFolder);
                folder = newFolder;
            }
        }

        internal static void Write(string level, string category, string text)
        {
            try
            {
                lock (FileLock)
                {
                    if (!enabled)
                    {
                        return;
                    }

                    Directory.CreateDirectory(folder);
                    File.AppendAllText(DiagnosticLogFile, string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}{4}", DateTime.Now, level, category, text, Environment.NewLine));
                }
            }
            catch (IOException)
            {
                // Tracing never fails its caller.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    /// <summary>
    /// Writes diagnostic entries under the name of T.
    /// </summary>
    public static class CareSuiteTracer<T>
    {
        public static void WriteError(Exception exception, string message)
        {
            CareSuiteTraceManager.Write("ERROR", typeof(T).Name, message + " " + exception);
        }

        public static void WriteError(Exception exception, string format, params object[] args)
        {
            WriteError(exception, string.Format(CultureInfo.CurrentCulture, format, args));
        }

        public static void WriteWarning(Exception exception, string message)
        {
            CareSuiteTraceManager.Write("WARNING", typeof(T).Name, message + " " + exception);
        }

        public static void WriteInformation(string message)
        {
            CareSuiteTraceManager.Write("INFO", typeof(T).Name, message);
        }
    }

    /// <summary>
    /// Reports unexpected exceptions: each is traced and, while the application has a window,
    /// shown to the user on that window's thread.
    /// </summary>
    public class ExceptionService
    {
        public void ReportException(string source, Exception exception)
        {
            CareSuiteTracer<ExceptionService>.WriteError(exception, "Reported by " + source + ".");
            Form owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (owner == null || owner.IsDisposed)
            {
                return;
            }

            Action show = () =>
            {
                using (ExceptionDialog dialog = new ExceptionDialog("Error", exception.Message, exception))
                {
                    dialog.ShowDialog(owner);
                }
            };
            if (owner.InvokeRequired)
            {
                owner.BeginInvoke(show);
            }
            else
            {
                show();
            }
        }
    }
}

namespace Nokia.CareSuite.Framework.Diagnostics.PerformanceProfiler
{
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Named stopwatches that trace the time since their first use.
    /// </summary>
    public static class ExecutionTimeStopWatch
    {
        private static readonly Dictionary<string, Stopwatch> Watches = new Dictionary<string, Stopwatch>();

        public static void PrintElapsedExecutionTime(string stopWatchName, string message)
        {
            Stopwatch watch;
            lock (Watches)
            {
                if (!Watches.TryGetValue(stopWatchName, out watch))
                {
                    watch = Stopwatch.StartNew();
                    Watches.Add(stopWatchName, watch);
                }
            }

            CareSuiteTraceManager.Write("INFO", "ExecutionTimeStopWatch", stopWatchName + " " + watch.ElapsedMilliseconds + " ms: " + message);
        }
    }
}

namespace Nokia.CareSuite.Framework.SystemInformationProvider
{
    using System;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Collects the tool's and the machine's information and writes it to an XML file.
    /// </summary>
    public sealed class SystemInformationController
    {
        private static readonly SystemInformationController SingleInstance = new SystemInformationController();

        private SystemInformationController()
        {
            this.SystemInfoFilePath = Path.Combine(Path.GetTempPath(), "CareSuiteSystemInformation.xml");
        }

        public string ServiceLayerType { get; set; }

        public string ProductSupportToolName { get; set; }

        public string ProductApiLocation { get; set; }

        public string SystemInfoFilePath { get; private set; }

        public static SystemInformationController Instance()
        {
            return SingleInstance;
        }

        public void CreateSystemInfoFile()
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("SystemInformation");
            document.AppendChild(root);
            Add(root, "ProductSupportToolName", this.ProductSupportToolName);
            Add(root, "ServiceLayerType", this.ServiceLayerType);
            Add(root, "ProductApiLocation", this.ProductApiLocation);
            Add(root, "MachineName", Environment.MachineName);
            Add(root, "UserName", Environment.UserName);
            Add(root, "OperatingSystem", Environment.OSVersion.ToString());
            Add(root, "RuntimeVersion", Environment.Version.ToString());
            Add(root, "ProcessorCount", Environment.ProcessorCount.ToString());
            Add(root, "Is64BitOperatingSystem", Environment.Is64BitOperatingSystem.ToString());
            Add(root, "Created", DateTime.Now.ToString("s"));
            document.Save(this.SystemInfoFilePath);
        }

        private static void Add(XmlElement root, string name, string value)
        {
            XmlElement element = root.OwnerDocument.CreateElement(name);
            element.InnerText = value ?? string.Empty;
            root.AppendChild(element);
        }
    }
}

namespace Nokia.CareSuite.Framework.StatusNotificationManagement
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// A status bar notice: its values (text, image) and how long it stays, if limited.
    /// </summary>
    public class StatusNotification
    {
        public StatusNotification(object[] values)
            : this(TimeSpan.Zero, values)
        {
        }

        public StatusNotification(TimeSpan displayTime, object[] values)
        {
            this.DisplayTime = displayTime;
            this.Values = values ?? new object[0];
        }

        public TimeSpan DisplayTime { get; private set; }

        public object[] Values { get; private set; }

        /// <summary>
        /// The first value of type T, or the default when there is none.
        /// </summary>
        public T GetValue<T>()
        {
            foreach (object value in this.Values)
            {
                if (value is T)
                {
                    return (T)value;
                }
            }

            return default(T);
        }
    }

    public class StatusNotificationChangedEventArgs : EventArgs
    {
        public StatusNotificationChangedEventArgs(StatusNotification currentStatus)
        {
            this.CurrentStatus = currentStatus;
        }

        public StatusNotification CurrentStatus { get; private set; }
    }

    /// <summary>
    /// Keeps one notice per key and shows the latest; timed notices clear themselves.
    /// </summary>
    public class StatusNotificationManager : IDisposable
    {
        private readonly object lockObject = new object();
        private object currentKey;
        private StatusNotification current;
        private Timer clearTimer;

        public event EventHandler<StatusNotificationChangedEventArgs> StatusNotificationChanged;

        public void SetStatusNotification(StatusNotification notification, object key)
        {
            lock (this.lockObject)
            {
                this.currentKey = key;
                this.current = notification;
                if (this.clearTimer != null)
                {
                    this.clearTimer.Dispose();
                    this.clearTimer = null;
                }

                if (notification.DisplayTime > TimeSpan.Zero)
                {
                    this.clearTimer = new Timer(state => this.Clear(notification), null, notification.DisplayTime, TimeSpan.FromMilliseconds(-1));
                }
            }

            this.Raise(notification);
        }

        public void ClearStatusNotification(object key)
        {
            StatusNotification shown;
            lock (this.lockObject)
            {
                if (!Equals(this.currentKey, key))
                {
                    return;
                }

                shown = this.current;
            }

            this.Clear(shown);
        }

        public void Dispose()
        {
            lock (this.lockObject)
            {
                if (this.clearTimer != null)
                {
                    this.clearTimer.Dispose();
                    this.clearTimer = null;
                }
            }
        }

        private void Clear(StatusNotification notification)
        {
            StatusNotification empty = new StatusNotification(new object[0]);
            lock (this.lockObject)
            {
                if (this.current != notification)
                {
                    return;
                }

                this.current = empty;
                this.currentKey = null;
            }

            this.Raise(empty);
        }

        private void Raise(StatusNotification notification)
        {
            EventHandler<StatusNotificationChangedEventArgs> handler = this.StatusNotificationChanged;
            if (handler != null)
            {
                handler(this, new StatusNotificationChangedEventArgs(notification));
            }
        }
    }
}
