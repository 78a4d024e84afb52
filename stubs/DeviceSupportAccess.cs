// Stand-in for the device support layer (Nokia.CareSuite.DeviceSupportAccess). The device support
// accessors of real products are hosts that cannot be had: the stand-in accessor covers the
// products listed in a local file and in the data packages of its folders (see README).
namespace Nokia.CareSuite.DeviceSupportAccess
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Threading;
    using Nokia.CareSuite.Framework.Model;
    using Nokia.CareSuite.Framework.Service;
    using Nokia.CareSuite.ServiceToolFramework.ApplicationOperatingModeManagement;

    public enum DeviceSupportAccessorState
    {
        NotInitialized,
        Initializing,
        Initialized,
        Failed
    }

    /// <summary>
    /// The support provider of an accessor could not be loaded.
    /// </summary>
    [Serializable]
    public class SupportProviderLoadException : Exception
    {
        public SupportProviderLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class DeviceSupportAccessorInitializedEventArgs : EventArgs
    {
        public DeviceSupportAccessorInitializedEventArgs(DeviceSupportAccessorState state, Exception exception)
        {
            this.State = state;
            this.Exception = exception;
        }

        public DeviceSupportAccessorState State { get; private set; }

        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// Settings of an accessor: operating mode and data package folders. Changes raise DataChanged
    /// unless suppressed.
    /// </summary>
    public class DeviceSupportAccessorConfiguration
    {
        private readonly List<string> searchDirectories = new List<string>();
        private string storageDirectory;

        public event EventHandler DataChanged;

        public ApplicationOperatingMode OnlineMode { get; set; }

        public bool SupressDataChangedEvents { get; set; }

        public string DataPackageStorageDirectory
        {
            get
            {
                return this.storageDirectory;
            }

            set
            {
                this.storageDirectory = value;
                this.OnDataChanged();
            }
        }

        public ReadOnlyCollection<string> DataPackageSearchDirectories
        {
            get { return this.searchDirectories.AsReadOnly(); }
        }

        public void ClearAllDataPackageSearchDirectories()
        {
            this.searchDirectories.Clear();
            this.OnDataChanged();
        }

        public void AddDataPackageSearchDirectory(string path)
        {
            this.searchDirectories.Add(path);
            this.OnDataChanged();
        }

        private void OnDataChanged()
        {
            EventHandler handler = this.DataChanged;
            if (handler != null && !this.SupressDataChangedEvents)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Access to the support of one family of devices.
    /// </summary>
    public interface IDeviceSupportAccessor
    {
        string Name { get; }

        DeviceSupportAccessorState State { get; }

        DeviceSupportAccessorConfiguration Configuration { get; }

        /// <summary>The type designators of the products covered.</summary>
        ReadOnlyCollection<string> SupportedProducts { get; }

        void Initialize();
    }

    /// <summary>
    /// Stand-in accessor: it covers the products listed, one type designator per line, in its
    /// product file and in the "*.products" data packages of its storage and search folders.
    /// </summary>
    public class DeviceSupportAccessor : IDeviceSupportAccessor
    {
        private readonly string productFile;
        private List<string> products = new List<string>();

        public DeviceSupportAccessor(string name, string productFile)
        {
            this.Name = name;
            this.productFile = productFile;
            this.Configuration = new DeviceSupportAccessorConfiguration();
            this.Configuration.DataChanged += (sender, e) => this.LoadProducts();
        }

        public string Name { get; private set; }

        public DeviceSupportAccessorState State { get; private set; }

        public DeviceSupportAccessorConfiguration Configuration { get; private set; }

        public ReadOnlyCollection<string> SupportedProducts
        {
            get { return this.products.AsReadOnly(); }
        }

        /// <exception cref="SupportProviderLoadException">The product file is missing.</exception>
        public void Initialize()
        {
            this.State = DeviceSupportAccessorState.Initializing;
            if (!File.Exists(this.productFile))
            {
                this.State = DeviceSupportAccessorState.Failed;
                throw new SupportProviderLoadException("The support provider of " + this.Name + " cannot be loaded.", new FileNotFoundException(null, this.productFile));
            }

            this.LoadProducts();
            this.State = DeviceSupportAccessorState.Initialized;
        }

        private void LoadProducts()
        {
            List<string> files = new List<string>();
            if (File.Exists(this.productFile))
            {
                files.Add(this.productFile);
            }

            List<string> folders = new List<string>(this.Configuration.DataPackageSearchDirectories);
            folders.Add(EnvironmentVariableExpander.Expand(this.Configuration.DataPackageStorageDirectory));
            foreach (string folder in folders)
            {
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                {
                    files.AddRange(Directory.GetFiles(folder, "*.products"));
                }
            }

            List<string> loaded = new List<string>();
            foreach (string file in files)
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string product = line.Trim();
                    if (product.Length > 0 && !product.StartsWith("#") && !loaded.Contains(product))
                    {
                        loaded.Add(product);
                    }
                }
            }

            this.products = loaded;
        }
    }

    /// <summary>
    /// The accessors of the application; each is initialised on its own thread.
    /// </summary>
    public class DeviceSupportAccessorProvider : IService
    {
        private readonly List<IDeviceSupportAccessor> accessors = new List<IDeviceSupportAccessor>();
        private ServiceState serviceState;

        public event EventHandler<DeviceSupportAccessorInitializedEventArgs> DeviceSupportAccessorInitialized;

        public event EventHandler<ServiceStateChangedEventArgs> ServiceStateChanged;

        public ServiceState ServiceState
        {
            get
            {
                return this.serviceState;
            }

            internal set
            {
                this.serviceState = value;
                EventHandler<ServiceStateChangedEventArgs> handler = this.ServiceStateChanged;
                if (handler != null)
                {
                    handler(this, new ServiceStateChangedEventArgs(this, value));
                }
            }
        }

        public ReadOnlyCollection<IDeviceSupportAccessor> DeviceSupportAccessors
        {
            get { return this.accessors.AsReadOnly(); }
        }

        public void Add(IDeviceSupportAccessor accessor)
        {
            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            this.accessors.Add(accessor);
        }

        public void InitializeDeviceSupportAccessors()
        {
            foreach (IDeviceSupportAccessor accessor in this.accessors)
            {
                IDeviceSupportAccessor current = accessor;
                new Thread(() => this.Initialize(current)) { IsBackground = true, Name = "Initialize " + accessor.Name }.Start();
            }
        }

        /// <summary>
        /// The initialised accessor that covers the product, or null.
        /// </summary>
        internal IDeviceSupportAccessor FindAccessor(string typeDesignator)
        {
            return this.accessors.Find(accessor => accessor.State == DeviceSupportAccessorState.Initialized && accessor.SupportedProducts.Contains(typeDesignator));
        }

        private void Initialize(IDeviceSupportAccessor accessor)
        {
            DeviceSupportAccessorInitializedEventArgs result;
            try
            {
                accessor.Initialize();
                result = new DeviceSupportAccessorInitializedEventArgs(DeviceSupportAccessorState.Initialized, null);
            }
            catch (Exception ex)
            {
                Exception failure = new InitializationException("The device support accessor " + accessor.Name + " could not be initialized.", ex);
                result = new DeviceSupportAccessorInitializedEventArgs(DeviceSupportAccessorState.Failed, failure);
            }

            EventHandler<DeviceSupportAccessorInitializedEventArgs> handler = this.DeviceSupportAccessorInitialized;
            if (handler != null)
            {
                handler(this, result);
            }
        }
    }
}
