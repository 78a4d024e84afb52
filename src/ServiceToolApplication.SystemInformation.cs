using System;
using System.IO;
using Nokia.CareSuite.Connectivity;
using Nokia.CareSuite.DeviceSupportAccess;
using Nokia.CareSuite.ServiceToolFramework.UserCredentialManagement;

namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    /// <summary>
    /// The service tool's identity and environment as the system information file records them.
    /// </summary>
    public abstract partial class ServiceToolApplication
    {
        /// <summary>
        /// Milliseconds the plug-in scan on the initialization thread may take before start-up fails.
        /// </summary>
        private const int InitializationTimeOutLimit = 120000;

        /// <summary>
        /// Gets the id of this application in the update repository, read from its .info file.
        /// </summary>
        public string ApplicationId
        {
            get { return GetApplicationId(); }
        }

        /// <summary>
        /// Gets the name of this service tool.
        /// </summary>
        protected virtual string ProductSupportToolName
        {
            get { return UserCredentialManager.ApplicationName; }
        }

        /// <summary>
        /// Gets the connectivity service layer in use: its assembly name and version.
        /// </summary>
        protected string ServiceLayerType { get; private set; }

        /// <summary>
        /// Gets the folder of the product API, where the device support accessors are loaded from.
        /// </summary>
        protected string ProductApiLocation { get; private set; }

        private void SetSystemInfoServiceLayerType()
        {
            var serviceLayer = typeof(IDeviceManager).Assembly.GetName();
            this.ServiceLayerType = serviceLayer.Name + " " + serviceLayer.Version;
        }

        private void SetProductApiLocation()
        {
            this.ProductApiLocation = Path.GetDirectoryName(typeof(IDeviceSupportAccessor).Assembly.Location);
        }
    }
}
