// Stand-in for the CareSuite preferences framework (Nokia.CareSuite.Framework.Preferences):
// preferences with defaults, stored in an XML file in the preferences folder, edit transactions,
// the registry of preference pages and a plain preferences dialog.
namespace Nokia.CareSuite.Framework.Preferences
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;
    using Nokia.CareSuite.Framework.Service;

    /// <summary>
    /// Where the preference files are read and written.
    /// </summary>
    public static class PreferencesLocationPolicy
    {
        public static string PreferencesLocationFolder { get; private set; }

        public static void SetPreferencesLocationFolder(string folder)
        {
            PreferencesLocationFolder = folder;
        }
    }

    /// <summary>
    /// One named preference, e.g. "CommonLogs/UseDefaultFolder".
    /// </summary>
    public abstract class Preference
    {
        internal Preference(string fullName)
        {
            this.FullName = fullName;
        }

        public string FullName { get; private set; }

        public object Value
        {
            get { return this.BoxedValue; }
        }

        internal abstract object BoxedValue { get; }

        internal abstract string Text { get; }

        internal abstract Type ValueType { get; }

        internal static Preference Create(string fullName, Type type, string defaultText)
        {
            Type preferenceType = typeof(Preference<>).MakeGenericType(type);
            object defaultValue = Convert.ChangeType(defaultText, type, CultureInfo.InvariantCulture);
            return (Preference)Activator.CreateInstance(preferenceType, fullName, defaultValue);
        }

        internal abstract void SetText(string text);

        internal abstract Preference Copy();

        /// <summary>
        /// Changes the value through an edit transaction of the manager.
        /// </summary>
        internal abstract void Edit(ComponentPreferencesManager manager, string text);
    }

    public class Preference<T> : Preference
    {
        public Preference(string fullName, T defaultValue)
            : base(fullName)
        {
            this.DefaultValue = defaultValue;
            this.Value = defaultValue;
        }

        public new T Value { get; set; }

        public T DefaultValue { get; private set; }

        internal override object BoxedValue
        {
            get { return this.Value; }
        }

        internal override string Text
        {
            get { return Convert.ToString(this.Value, CultureInfo.InvariantCulture); }
        }

        internal override Type ValueType
        {
            get { return typeof(T); }
        }

        internal override void SetText(string text)
        {
            this.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        internal override Preference Copy()
        {
            return new Preference<T>(this.FullName, this.DefaultValue) { Value = this.Value };
        }

        internal override void Edit(ComponentPreferencesManager manager, string text)
        {
            PreferenceEditObject<T> edit = manager.RequestPreferenceForEditing(this);
            if (edit != null)
            {
                edit.Preference.SetText(text);
                edit.Commit();
            }
        }
    }

    /// <summary>
    /// An edit of a preference: the copy is changed and Commit stores it.
    /// </summary>
    public class PreferenceEditObject<T>
    {
        private readonly ComponentPreferencesManager manager;
        private readonly Preference<T> original;

        internal PreferenceEditObject(ComponentPreferencesManager manager, Preference<T> original)
        {
            this.manager = manager;
            this.original = original;
            this.Preference = (Preference<T>)original.Copy();
        }

        public Preference<T> Preference { get; private set; }

        public void Commit()
        {
            this.original.Value = this.Preference.Value;
            this.manager.OnCommitted(this.original);
        }
    }

    public class PreferenceChangedEventArgs : EventArgs
    {
        public PreferenceChangedEventArgs(Preference preference)
        {
            this.Preference = preference;
        }

        public Preference Preference { get; private set; }
    }

    [Serializable]
    public class PreferenceRetrieveException : Exception
    {
        public PreferenceRetrieveException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The preferences of a component, read from defaults and a stored file.
    /// </summary>
    public class ComponentPreferencesManager
    {
        private readonly List<Preference> preferences = new List<Preference>();
        private readonly string storeFile;

        /// <param name="defaults">Preference elements with name, type and value attributes.</param>
        /// <param name="storeFile">The file of changed values; null keeps them in memory only.</param>
        protected ComponentPreferencesManager(XmlDocument defaults, string storeFile)
        {
            this.storeFile = storeFile;
            foreach (XmlElement element in defaults.SelectNodes("/Preferences/Preference"))
            {
                Type type = Type.GetType("System." + element.GetAttribute("type"), true);
                this.preferences.Add(Preference.Create(element.GetAttribute("name"), type, element.GetAttribute("value")));
            }

            if (storeFile != null && File.Exists(storeFile))
            {
                XmlDocument stored = new XmlDocument();
                stored.Load(storeFile);
                foreach (XmlElement element in stored.SelectNodes("/Preferences/Preference"))
                {
                    Preference preference = this.GetPreference(element.GetAttribute("name"));
                    if (preference != null)
                    {
                        preference.SetText(element.GetAttribute("value"));
                    }
                }
            }
        }

        public event EventHandler<PreferenceChangedEventArgs> PreferenceChanged;

        internal IList<Preference> Preferences
        {
            get { return this.preferences.AsReadOnly(); }
        }

        /// <returns>The preference, or null when it is not defined.</returns>
        public Preference GetPreference(string fullName)
        {
            return this.preferences.Find(preference => preference.FullName == fullName);
        }

        /// <returns>The preference, or null when it is not defined with that value type.</returns>
        public Preference<TValue> GetPreference<TValue>(string fullName)
        {
            return this.GetPreference(fullName) as Preference<TValue>;
        }

        /// <returns>An edit of the preference, or null when it is not one of this manager's.</returns>
        public PreferenceEditObject<TValue> RequestPreferenceForEditing<TValue>(Preference<TValue> preference)
        {
            if (preference == null || !this.preferences.Contains(preference))
            {
                return null;
            }

            return new PreferenceEditObject<TValue>(this, preference);
        }

        internal void OnCommitted(Preference preference)
        {
            if (this.storeFile != null)
            {
                XmlDocument stored = new XmlDocument();
                XmlElement root = stored.CreateElement("Preferences");
                stored.AppendChild(root);
                foreach (Preference item in this.preferences)
                {
                    XmlElement element = stored.CreateElement("Preference");
                    element.SetAttribute("name", item.FullName);
                    element.SetAttribute("value", item.Text);
                    root.AppendChild(element);
                }

                Directory.CreateDirectory(Path.GetDirectoryName(this.storeFile));
                stored.Save(this.storeFile);
            }

            EventHandler<PreferenceChangedEventArgs> handler = this.PreferenceChanged;
            if (handler != null)
            {
                handler(this, new PreferenceChangedEventArgs(preference));
            }
        }
    }

    /// <summary>
    /// The application's preferences, stored in the preferences folder.
    /// </summary>
    public class ApplicationPreferencesManager : ComponentPreferencesManager
    {
        public ApplicationPreferencesManager(XmlDocument defaults)
            : base(defaults, PreferencesLocationPolicy.PreferencesLocationFolder == null ? null : Path.Combine(PreferencesLocationPolicy.PreferencesLocationFolder, "ApplicationPreferences.xml"))
        {
        }
    }

    /// <summary>
    /// Declares a preferences page: its title and the preferences it holds (a name or a group of names).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CareSuitePreferencesAttribute : Attribute
    {
        public CareSuitePreferencesAttribute(string title, params string[] preferences)
        {
            this.Title = title;
            this.Preferences = preferences;
        }

        public string Title { get; private set; }

        public string[] Preferences { get; private set; }

        internal bool Holds(Preference preference)
        {
            return Array.Exists(this.Preferences, name => preference.FullName == name || preference.FullName.StartsWith(name + "/", StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// The registered preference pages: the application's first, then the plug-ins'. A page is
    /// registered once per title.
    /// </summary>
    public static class PreferenceEditViewInstantiator
    {
        private static readonly List<CareSuitePreferencesAttribute> Pages = new List<CareSuitePreferencesAttribute>();
        private static int applicationPageCount;

        public static ServiceManager ServiceManager { get; set; }

        internal static CareSuitePreferencesAttribute[] Attributes
        {
            get
            {
                lock (Pages)
                {
                    return Pages.ToArray();
                }
            }
        }

        public static void AddAttributes(CareSuitePreferencesAttribute attribute)
        {
            lock (Pages)
            {
                if (!Pages.Exists(page => page.Title == attribute.Title))
                {
                    Pages.Add(attribute);
                }
            }
        }

        public static void AddApplicationPreferenceEditorAttributes(CareSuitePreferencesAttribute attribute)
        {
            lock (Pages)
            {
                if (!Pages.Exists(page => page.Title == attribute.Title))
                {
                    Pages.Insert(applicationPageCount++, attribute);
                }
            }
        }
    }

    /// <summary>
    /// One page per registered preferences attribute with an editor per preference; OK commits the changes.
    /// </summary>
    public class PreferencesDialog : Form
    {
        private readonly ApplicationPreferencesManager manager;
        private readonly Dictionary<Preference, Control> editors = new Dictionary<Preference, Control>();

        public PreferencesDialog(ApplicationPreferencesManager manager)
        {
            this.manager = manager;
            this.Text = "Preferences";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(560, 400);
            this.Pages = new TabControl { Dock = DockStyle.Fill };
            foreach (CareSuitePreferencesAttribute page in PreferenceEditViewInstantiator.Attributes)
            {
                this.Pages.TabPages.Add(this.CreatePage(page));
            }

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.Click += (sender, e) => this.CommitChanges();
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            this.AcceptButton = ok;
            this.CancelButton = cancel;
            this.Controls.Add(this.Pages);
            this.Controls.Add(buttons);
        }

        public TabControl Pages { get; private set; }

        private TabPage CreatePage(CareSuitePreferencesAttribute page)
        {
            TableLayoutPanel rows = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
            rows.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            rows.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            foreach (Preference preference in this.manager.Preferences)
            {
                if (!page.Holds(preference) || this.editors.ContainsKey(preference))
                {
                    continue;
                }

                Control editor = preference.ValueType == typeof(bool)
                    ? (Control)new CheckBox { Checked = (bool)preference.Value, AutoSize = true }
                    : new TextBox { Text = preference.Text, Dock = DockStyle.Fill };
                editor.Name = preference.FullName;
                this.editors.Add(preference, editor);
                rows.Controls.Add(new Label { Text = preference.FullName, AutoSize = true, Anchor = AnchorStyles.Left });
                rows.Controls.Add(editor);
            }

            TabPage tab = new TabPage(page.Title) { AutoScroll = true };
            tab.Controls.Add(rows);
            return tab;
        }

        private void CommitChanges()
        {
            foreach (KeyValuePair<Preference, Control> editor in this.editors)
            {
                CheckBox checkBox = editor.Value as CheckBox;
                string text = checkBox != null ? checkBox.Checked.ToString(CultureInfo.InvariantCulture) : editor.Value.Text;
                if (text != editor.Key.Text)
                {
                    editor.Key.Edit(this.manager, text);
                }
            }
        }
    }
}
