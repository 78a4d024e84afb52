// Stand-in for the CareSuite application framework (Nokia.CareSuite.ApplicationUI,
// .ApplicationUI.Controls and the feature model of Nokia.CareSuite.Framework.Model): the
// application template with its context and splash, the mainframe and its controller base, the
// basic commands, plug-in scanning into features, and the navigation panel with its tools.
namespace Nokia.CareSuite.Framework.Model
{
    using System;
    using System.Collections.Generic;
    using Nokia.RD.PlugIn;

    /// <summary>
    /// A user-visible feature made of one or more plug-ins; the first is the primary one.
    /// </summary>
    public class Feature
    {
        private bool enabled = true;

        internal Feature(string name)
        {
            this.Name = name;
            this.PlugIns = new List<PlugInItem>();
        }

        public event EventHandler DataChanged;

        public string Name { get; private set; }

        public IList<PlugInItem> PlugIns { get; private set; }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            internal set
            {
                if (value == this.enabled)
                {
                    return;
                }

                this.enabled = value;
                EventHandler handler = this.DataChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
    }
}

namespace Nokia.CareSuite.ApplicationUI
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml;
    using Nokia.CareSuite.Framework;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.Framework.Model;
    using Nokia.CareSuite.Framework.Preferences;
    using Nokia.CareSuite.ServiceToolFramework.FeatureConfiguration;
    using Nokia.CareSuite.WinForms.Forms;
    using Nokia.CareSuite.WinForms.Views;
    using Nokia.RD.PlugIn;
    using Nokia.RD.PlugIn.Attributes;

    public enum ContentVisibility
    {
        Visible,
        Hidden
    }

    /// <summary>
    /// Settings of the core services.
    /// </summary>
    public class CoreServicesSettings
    {
        public string ApplicationPreferenceStorageFolder { get; set; }
    }

    /// <summary>
    /// The application's context: its core, its splash and then its mainframe as main form.
    /// </summary>
    public class CareSuiteApplicationContext : ApplicationContext
    {
        private bool mainframeShown;

        public CareSuiteApplicationContext()
        {
            this.CoreServicesSettings = new CoreServicesSettings { ApplicationPreferenceStorageFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Preferences") };
        }

        public ApplicationCore ApplicationCore { get; set; }

        public Mainframe Mainframe { get; set; }

        public CoreServicesSettings CoreServicesSettings { get; private set; }

        /// <summary>
        /// Puts the mainframe in place of the splash as the main form. Its window exists at once,
        /// so it can be invoked on; showing it, and closing the splash, is posted to its message
        /// queue, so its Shown event follows its initialisation.
        /// </summary>
        public void ShowMainframe()
        {
            if (this.mainframeShown)
            {
                return;
            }

            this.mainframeShown = true;
            Form splash = this.MainForm;
            Mainframe mainframe = this.Mainframe;
            this.MainForm = mainframe;
            mainframe.CreateHandleNow();
            mainframe.BeginInvoke(new MethodInvoker(() =>
            {
                mainframe.Show();
                if (splash != null)
                {
                    splash.Close();
                }
            }));
        }
    }

    /// <summary>
    /// The template of a CareSuite application: Start runs it (Run, then Login).
    /// </summary>
    public abstract class CareSuiteApplication
    {
        private bool exited;

        protected CareSuiteApplicationContext ApplicationContext { get; private set; }

        /// <summary>
        /// Runs the application; when the start succeeds, the user logs in and works until exit.
        /// </summary>
        public int Start(string[] args)
        {
            int result = this.Run(args);
            if (result == 0)
            {
                this.Login();
            }

            return result;
        }

        protected virtual int Run(string[] args)
        {
            this.ApplicationContext = new CareSuiteApplicationContext();
            Application.ApplicationExit += this.OnApplicationExit;
            return 0;
        }

        protected abstract void Login();

        protected abstract void InitializeApplicationCore(CareSuiteApplicationContext appContext);

        protected virtual void OnApplicationExit(object sender, EventArgs e)
        {
            if (this.exited)
            {
                return;
            }

            this.exited = true;
            Application.ApplicationExit -= this.OnApplicationExit;
            this.ApplicationContext.ExitThread();
        }

        /// <summary>
        /// Shows the text on the splash and traces it.
        /// </summary>
        protected void ReportStartupProgress(string message)
        {
            CareSuiteTracer<CareSuiteApplication>.WriteInformation(message);
            SplashForm splash = this.ApplicationContext.MainForm as SplashForm;
            if (splash != null)
            {
                splash.ShowProgress(message);
            }
        }

        /// <summary>
        /// The default preferences: DefaultPreferences.xml beside the executable.
        /// </summary>
        protected virtual XmlDocument LoadDefaultPreferences()
        {
            XmlDocument defaults = new XmlDocument();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DefaultPreferences.xml");
            if (File.Exists(file))
            {
                defaults.Load(file);
            }
            else
            {
                defaults.LoadXml("<Preferences/>");
            }

            return defaults;
        }

        protected virtual void SetApplicationResources(CareSuiteApplicationContext context)
        {
            context.MainForm.Text = Application.ProductName;
        }

        protected virtual void SetMainframeResources(Mainframe mainframe)
        {
            mainframe.Text = Application.ProductName;
            mainframe.AboutMenuItemText = "About " + Application.ProductName;
            mainframe.EnvironmentInfoAppName = Application.ProductName;
        }

        protected virtual void SetAboutDialog(Mainframe mainframe)
        {
            mainframe.AboutDialog = new AboutDialog();
        }
    }

    /// <summary>
    /// The main window of an application.
    /// </summary>
    public abstract class Mainframe : Form
    {
        public MainframeController MainframeController { get; private set; }

        public AboutDialog AboutDialog { get; set; }

        public PluginWorkArea ContentArea { get; set; }

        public string AboutMenuItemText { get; set; }

        public string EnvironmentInfoAppName { get; set; }

        public virtual void Initialize(MainframeController mainframeController)
        {
            this.MainframeController = mainframeController;
        }

        public abstract void ShowAbout();

        internal void CreateHandleNow()
        {
            this.CreateHandle();
        }

        protected abstract void InitializeBasicCommands();
    }

    /// <summary>
    /// The logic behind a mainframe: its core, exception reporting and busy state.
    /// </summary>
    public class MainframeController
    {
        private bool isBusy;

        public event EventHandler BusyStateChanged;

        public ApplicationCore ApplicationCore { get; private set; }

        public ExceptionService ExceptionService { get; private set; }

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            protected set
            {
                if (value == this.isBusy)
                {
                    return;
                }

                this.isBusy = value;
                EventHandler handler = this.BusyStateChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        protected void Initialize(ApplicationCore applicationCore)
        {
            this.ApplicationCore = applicationCore;
            this.ExceptionService = applicationCore.ServiceManager.GetService<ExceptionService>();
        }
    }

    public class ApplicationAboutCommand : Command
    {
        public ApplicationAboutCommand(Mainframe mainframe)
            : base("Application.About")
        {
            this.AddHandler(new CommandHandler(mainframe.ShowAbout, () => true));
        }
    }

    /// <summary>
    /// Closes the mainframe as the user would, so its close confirmation applies.
    /// </summary>
    public class ApplicationExitCommand : Command
    {
        public ApplicationExitCommand(Mainframe mainframe)
            : base("Application.Exit")
        {
            this.AddHandler(new CommandHandler(mainframe.Close, () => true));
        }
    }

    /// <summary>
    /// Switches the mainframe to a borderless maximised window and back; triggers show the state.
    /// </summary>
    public class ViewFullScreenCommand : Command
    {
        private readonly Mainframe mainframe;
        private FormBorderStyle normalBorder;
        private FormWindowState normalState;
        private bool fullScreen;

        public ViewFullScreenCommand(Mainframe mainframe)
            : base("View.FullScreen")
        {
            this.mainframe = mainframe;
            this.AddHandler(new CommandHandler(this.Toggle, () => true));
        }

        private void Toggle()
        {
            if (!this.fullScreen)
            {
                this.normalBorder = this.mainframe.FormBorderStyle;
                this.normalState = this.mainframe.WindowState;
                this.mainframe.FormBorderStyle = FormBorderStyle.None;
                this.mainframe.WindowState = FormWindowState.Normal;
                this.mainframe.WindowState = FormWindowState.Maximized;
            }
            else
            {
                this.mainframe.FormBorderStyle = this.normalBorder;
                this.mainframe.WindowState = this.normalState;
            }

            this.fullScreen = !this.fullScreen;
            foreach (CommandTrigger trigger in this.CommandTriggers)
            {
                trigger.Checked = this.fullScreen;
            }
        }
    }

    /// <summary>
    /// One feature button of the navigation panel's tools.
    /// </summary>
    public class ToolItem
    {
        private bool isChecked;

        public ToolItem(string name)
        {
            this.Button = new Button { Name = name, FlatStyle = FlatStyle.Flat, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText, Width = 195, Height = 32 };
            this.Button.FlatAppearance.BorderSize = 0;
            this.Button.Click += (sender, e) =>
            {
                EventHandler handler = this.Click;
                if (handler != null)
                {
                    handler(this, e);
                }
            };
        }

        public event EventHandler Click;

        public object Tag { get; set; }

        public string Text
        {
            get { return this.Button.Text; }
            set { this.Button.Text = value; }
        }

        public Image Icon
        {
            get { return this.Button.Image; }
            set { this.Button.Image = value; }
        }

        public bool Visible
        {
            get { return this.Button.Visible; }
            set { this.Button.Visible = value; }
        }

        public bool Enabled
        {
            get { return this.Button.Enabled; }
            set { this.Button.Enabled = value; }
        }

        /// <summary>A checked item is highlighted.</summary>
        public bool Checked
        {
            get
            {
                return this.isChecked;
            }

            set
            {
                this.isChecked = value;
                this.Button.BackColor = value ? Color.FromArgb(0, 101, 179) : Color.Transparent;
            }
        }

        internal Button Button { get; private set; }
    }

    /// <summary>
    /// Binds a tool item to a command.
    /// </summary>
    public class ToolItemCommandTrigger : CommandTrigger
    {
        private readonly ToolItem item;

        public ToolItemCommandTrigger(ToolItem item)
        {
            this.item = item;
            this.item.Click += this.OnTriggered;
        }

        public override bool Checked
        {
            get { return this.item.Checked; }
            set { this.item.Checked = value; }
        }

        public override bool Enabled
        {
            get { return this.item.Enabled; }
            set { this.item.Enabled = value; }
        }

        public override void Dispose()
        {
            this.item.Click -= this.OnTriggered;
        }
    }

    /// <summary>
    /// Finds the plug-ins of the assemblies beside the executable and groups them into features.
    /// Feature settings are preferences: "FeatureSettings/Order" and
    /// "FeatureSettings/DisabledFeatures", each a comma-separated list of feature names.
    /// </summary>
    public class PlugInControl
    {
        private const string OrderPreference = "FeatureSettings/Order";
        private const string DisabledPreference = "FeatureSettings/DisabledFeatures";
        private readonly ApplicationPreferencesManager preferences;
        private readonly List<Feature> features = new List<Feature>();

        public PlugInControl(ApplicationPreferencesManager preferencesManager)
        {
            this.preferences = preferencesManager;
            this.PlugInManager = new PlugInManager();
        }

        public event EventHandler FeatureSettingsOrderChanged;

        public PlugInManager PlugInManager { get; private set; }

        public IList<Feature> Features
        {
            get { return this.features; }
        }

        public static T GetCustomAttribute<T>(Type plugInType) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(plugInType, typeof(T));
        }

        public void ScanPlugIns()
        {
            string[] files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                foreach (Type type in LoadTypes(file))
                {
                    if (type == null || type.IsAbstract || GetCustomAttribute<PlugInAttribute>(type) == null)
                    {
                        continue;
                    }

                    PlugInItem item = new PlugInItem(this.PlugInManager, type);
                    this.PlugInManager.PlugIns.Add(item);
                    FeatureAttribute feature = FeatureAttributeReader.GetFeatureAttribute(type);
                    if (feature != null)
                    {
                        Feature owner = this.features.Find(candidate => candidate.Name == feature.Name);
                        if (owner == null)
                        {
                            owner = new Feature(feature.Name);
                            this.features.Add(owner);
                        }

                        owner.PlugIns.Add(item);
                    }
                }
            }

            this.ApplyOrder();
            this.ApplyEnabled();
            if (this.preferences != null)
            {
                this.preferences.PreferenceChanged += this.OnPreferenceChanged;
            }
        }

        private static Type[] LoadTypes(string file)
        {
            try
            {
                return Assembly.LoadFrom(file).GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types;
            }
        }

        private string[] ReadList(string name)
        {
            Preference<string> preference = this.preferences == null ? null : this.preferences.GetPreference<string>(name);
            if (preference == null || string.IsNullOrEmpty(preference.Value))
            {
                return new string[0];
            }

            return Array.ConvertAll(preference.Value.Split(','), item => item.Trim());
        }

        private void ApplyOrder()
        {
            string[] order = this.ReadList(OrderPreference);
            List<Feature> scanned = new List<Feature>(this.features);
            this.features.Sort((first, second) =>
            {
                int firstIndex = Array.IndexOf(order, first.Name);
                int secondIndex = Array.IndexOf(order, second.Name);
                firstIndex = firstIndex < 0 ? order.Length + scanned.IndexOf(first) : firstIndex;
                secondIndex = secondIndex < 0 ? order.Length + scanned.IndexOf(second) : secondIndex;
                return firstIndex.CompareTo(secondIndex);
            });
        }

        private void ApplyEnabled()
        {
            string[] disabled = this.ReadList(DisabledPreference);
            foreach (Feature feature in this.features)
            {
                feature.Enabled = Array.IndexOf(disabled, feature.Name) < 0;
            }
        }

        private void OnPreferenceChanged(object sender, PreferenceChangedEventArgs e)
        {
            if (e.Preference.FullName == DisabledPreference)
            {
                this.ApplyEnabled();
            }
            else if (e.Preference.FullName == OrderPreference)
            {
                this.ApplyOrder();
                EventHandler handler = this.FeatureSettingsOrderChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
    }
}

namespace Nokia.CareSuite.ApplicationUI.Controls.Properties
{
    using System.Drawing;

    /// <summary>
    /// Colours of the navigation panel.
    /// </summary>
    public static class Resources
    {
        public static Color SelectedToolItemColor
        {
            get { return Color.FromArgb(0, 65, 115); }
        }
    }
}

namespace Nokia.CareSuite.ApplicationUI.Controls
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The ordered tool items of a tools control.
    /// </summary>
    public class ToolItemCollection : IEnumerable<ToolItem>
    {
        private readonly List<ToolItem> items = new List<ToolItem>();
        private readonly Tools owner;

        internal ToolItemCollection(Tools owner)
        {
            this.owner = owner;
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public ToolItem this[int index]
        {
            get { return this.items[index]; }
        }

        public void Add(ToolItem item)
        {
            this.items.Add(item);
            this.owner.Controls.Add(item.Button);
        }

        public void Move(ToolItem item, int oldIndex, int newIndex)
        {
            this.items.RemoveAt(oldIndex);
            this.items.Insert(newIndex, item);
            this.owner.Controls.SetChildIndex(item.Button, newIndex);
        }

        public IEnumerator<ToolItem> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// The feature tools of the navigation panel, one button per tool item.
    /// </summary>
    public class Tools : FlowLayoutPanel
    {
        private ToolItem selectedItem;

        public Tools()
        {
            this.FlowDirection = FlowDirection.TopDown;
            this.WrapContents = false;
            this.ToolItems = new ToolItemCollection(this);
        }

        public ToolItemCollection ToolItems { get; private set; }

        /// <summary>The selected item is outlined.</summary>
        public ToolItem SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                if (this.selectedItem != null)
                {
                    this.selectedItem.Button.FlatAppearance.BorderSize = 0;
                }

                this.selectedItem = value;
                if (value != null)
                {
                    value.Button.FlatAppearance.BorderSize = 1;
                    value.Button.FlatAppearance.BorderColor = Properties.Resources.SelectedToolItemColor;
                }
            }
        }
    }

    /// <summary>
    /// The navigation panel: the tools above a content panel.
    /// </summary>
    public class NavigationControl : UserControl
    {
        private ContentVisibility toolsVisibility;

        public NavigationControl()
        {
            this.ContentPanel = new Panel { Dock = DockStyle.Fill };
            this.Tools = new Tools();
            this.Controls.Add(this.ContentPanel);
            this.Controls.Add(this.Tools);
        }

        public Panel ContentPanel { get; private set; }

        public Tools Tools { get; private set; }

        public ContentVisibility ToolsVisibility
        {
            get
            {
                return this.toolsVisibility;
            }

            set
            {
                this.toolsVisibility = value;
                this.Tools.Visible = value == ContentVisibility.Visible;
            }
        }
    }
}
