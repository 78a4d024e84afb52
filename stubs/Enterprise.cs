// Stand-in for the enterprise back-end client (Nokia.Enterprise, Nokia.Enterprise.Repository and
// Nokia.Enterprise.Repository.InstallationPackets) and for the window-message helper of
// Nokia.CareSuite.WinForms.Components. The update repository is a host that cannot be had: its
// packets are read from a local file (see README), and versions are compared for real.
namespace Nokia.Enterprise
{
    using System;
    using System.Net;

    /// <summary>
    /// The back-end service is in a maintenance break.
    /// </summary>
    [Serializable]
    public class MaintenanceBreakException : Exception
    {
        public MaintenanceBreakException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Who asks the back end for what: the application and the proxy to reach it through.
    /// </summary>
    public class AccessProperties
    {
        public string ApplicationName { get; set; }

        public string ApplicationVersion { get; set; }

        public IWebProxy Proxy { get; set; }
    }
}

namespace Nokia.Enterprise.Repository
{
    public enum VersionComparisonResult
    {
        Older,
        Same,
        Newer
    }
}

namespace Nokia.Enterprise.Repository.InstallationPackets
{
    using System;
    using System.Configuration;
    using System.IO;

    public class InstallationPacket
    {
        internal InstallationPacket(string version)
        {
            this.Version = version;
        }

        public string Version { get; private set; }
    }

    /// <summary>
    /// The installation packets of the update repository, one per line of the file that the
    /// InstallationPacketFile setting names: "application id|version|location".
    /// </summary>
    public class InstallationPacketRepository
    {
        public AccessProperties AccessProperties { get; set; }

        /// <summary>
        /// The newest packet of the application, or null; the result compares it with the given version.
        /// </summary>
        public InstallationPacket FindLatestPacket(int applicationId, string applicationVersion, out VersionComparisonResult comparisonResult)
        {
            if (this.AccessProperties == null)
            {
                throw new InvalidOperationException("Access properties are needed to query the repository.");
            }

            comparisonResult = VersionComparisonResult.Same;
            string file = ConfigurationManager.AppSettings["InstallationPacketFile"] ?? "installationpackets.txt";
            file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            if (!File.Exists(file))
            {
                throw new System.Net.WebException("The update repository cannot be reached: " + file + " is missing.");
            }

            InstallationPacket latest = null;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] fields = line.Split('|');
                int id;
                if (line.StartsWith("#") || fields.Length < 2 || !int.TryParse(fields[0], out id) || id != applicationId)
                {
                    continue;
                }

                if (latest == null || ParseVersion(fields[1]) > ParseVersion(latest.Version))
                {
                    latest = new InstallationPacket(fields[1].Trim());
                }
            }

            if (latest != null)
            {
                int order = ParseVersion(latest.Version).CompareTo(ParseVersion(applicationVersion));
                comparisonResult = order > 0 ? VersionComparisonResult.Newer : order < 0 ? VersionComparisonResult.Older : VersionComparisonResult.Same;
            }

            return latest;
        }

        private static Version ParseVersion(string text)
        {
            Version version;
            return Version.TryParse((text ?? string.Empty).Trim(), out version) ? version : new Version(0, 0);
        }
    }
}

namespace Nokia.CareSuite.WinForms.Components
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Sends a string to another application's window as a WM_COPYDATA message.
    /// </summary>
    public static class MessageHelper
    {
        private const int WmCopyData = 0x004A;

        public static int SendWindowsStringMessage(int windowHandle, string message)
        {
            IntPtr data = Marshal.StringToHGlobalUni(message);
            try
            {
                CopyDataStruct copyData = new CopyDataStruct { DataType = IntPtr.Zero, Size = (message.Length + 1) * 2, Data = data };
                return SendMessage(new IntPtr(windowHandle), WmCopyData, IntPtr.Zero, ref copyData);
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int SendMessage(IntPtr windowHandle, int message, IntPtr wParam, ref CopyDataStruct lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct CopyDataStruct
        {
            public IntPtr DataType;
            public int Size;
            public IntPtr Data;
        }
    }
}
