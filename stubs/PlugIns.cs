// Stand-in for the plug-in framework (Nokia.RD.PlugIn, Nokia.RD.PlugIn.Attributes and
// Nokia.CareSuite.PlugIns): plug-in items and their manager, the plug-in attribute, and plug-in
// information read from the types.
namespace Nokia.RD.PlugIn.Attributes
{
    using System;

    public enum PlugInCreationMode
    {
        Singleton,
        PerRequest
    }

    public enum PlugInVisualStyle
    {
        Full,
        Pane
    }

    public enum PlugInVisibility
    {
        Visible,
        Hidden
    }

    /// <summary>
    /// Marks a type as a plug-in and describes it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PlugInAttribute : Attribute
    {
        public bool CanAutoStart { get; set; }

        public PlugInCreationMode CreationMode { get; set; }

        public string Description { get; set; }

        public string Name { get; set; }

        public string MenuText { get; set; }

        public PlugInVisualStyle VisualStyle { get; set; }

        public PlugInVisibility Visibility { get; set; }
    }
}

namespace Nokia.RD.PlugIn
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Reflection;
    using Nokia.RD.PlugIn.Attributes;

    /// <summary>
    /// The plug-ins known to the application.
    /// </summary>
    public class PlugInItemCollection : Collection<PlugInItem>
    {
        /// <returns>The first plug-in of the type, or null.</returns>
        public PlugInItem Find(Type type)
        {
            foreach (PlugInItem item in this)
            {
                if (item.PlugInType == type)
                {
                    return item;
                }
            }

            return null;
        }
    }

    public class PlugInManager
    {
        public PlugInManager()
        {
            this.PlugIns = new PlugInItemCollection();
        }

        public PlugInItemCollection PlugIns { get; private set; }
    }

    /// <summary>
    /// One plug-in: its type and, once created, its instance. A plug-in whose constructor takes
    /// other plug-ins depends on them and gets their instances.
    /// </summary>
    public class PlugInItem
    {
        private readonly PlugInManager manager;
        private object instance;

        /// <param name="preCreated">The instance is given already created.</param>
        [CLSCompliant(false)]
        public PlugInItem(PlugInManager manager, object instance, bool preCreated)
            : this(manager, instance.GetType())
        {
            this.instance = instance;
            this.HasInstance = preCreated;
        }

        public PlugInItem(PlugInManager manager, Type plugInType)
        {
            this.manager = manager;
            this.PlugInType = plugInType;
            PlugInAttribute attribute = (PlugInAttribute)Attribute.GetCustomAttribute(plugInType, typeof(PlugInAttribute));
            this.Name = attribute != null && !string.IsNullOrEmpty(attribute.Name) ? attribute.Name : plugInType.Name;
        }

        public string Name { get; private set; }

        public Type PlugInType { get; private set; }

        public bool Active { get; set; }

        public bool HasInstance { get; private set; }

        /// <summary>
        /// The instance, created with its dependencies on first use.
        /// </summary>
        public object Instance
        {
            get
            {
                if (!this.HasInstance)
                {
                    ConstructorInfo constructor = this.PlugInType.GetConstructors()[0];
                    List<object> arguments = new List<object>();
                    foreach (PlugInItem dependency in this.Dependencies)
                    {
                        arguments.Add(dependency.Instance);
                    }

                    this.instance = constructor.Invoke(arguments.ToArray());
                    this.HasInstance = true;
                }

                return this.instance;
            }
        }

        /// <summary>
        /// The plug-ins that the first constructor takes, in order.
        /// </summary>
        public IList<PlugInItem> Dependencies
        {
            get
            {
                List<PlugInItem> dependencies = new List<PlugInItem>();
                foreach (ParameterInfo parameter in this.PlugInType.GetConstructors()[0].GetParameters())
                {
                    PlugInItem dependency = this.manager.PlugIns.Find(parameter.ParameterType);
                    if (dependency == null)
                    {
                        throw new InvalidOperationException("The plug-in " + this.Name + " needs the plug-in " + parameter.ParameterType + ", which is not loaded.");
                    }

                    dependencies.Add(dependency);
                }

                return dependencies;
            }
        }
    }
}

namespace Nokia.CareSuite.PlugIns
{
    using System;
    using System.Drawing;
    using System.IO;
    /// <summary>
    /// Descriptive information of a plug-in.
    /// </summary>
    public interface IPlugInInfo
    {
        Image PlugInIcon { get; }
    }

    /// <summary>
    /// Plug-ins could not be found or loaded.
    /// </summary>
    [Serializable]
    public class PlugInScanException : Exception
    {
        public PlugInScanException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Reads a plug-in type's attributes; its icon is the embedded resource named after the type
    /// with ".png".
    /// </summary>
    public class PlugInInfoProvider : IPlugInInfo
    {
        private readonly Type plugInType;

        public PlugInInfoProvider(Type plugInType)
        {
            this.plugInType = plugInType;
        }

        public Image PlugInIcon
        {
            get
            {
                Stream icon = this.plugInType.Assembly.GetManifestResourceStream(this.plugInType.FullName + ".png");
                return icon == null ? null : Image.FromStream(icon);
            }
        }

        /// <returns>The attribute declared on the type, or null.</returns>
        public static T GetCustomAttribute<T>(Type plugInType) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(plugInType, typeof(T));
        }

        public IPlugInInfo GetPlugInInfo()
        {
            return this;
        }
    }
}
