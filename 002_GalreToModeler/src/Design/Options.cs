/*
 * Holds the modeler's user settings as one shared, lazily loaded instance whose properties feed
 * both property grids, through the Category and DefaultValue attributes, and XML serialization.
 * Current loads the instance on first read through the inherited configuration reader and caches
 * it for every later read. Properties with backing fields raise PropertyChanged only when the
 * value actually changes, and only while RaisePropertyChangedEvents is true, so setting that flag
 * to false silences them. Saved window sizes sit in a list matched by key: SaveControlSize updates
 * the list and writes the whole options object back, and LoadControlSize applies a stored size or
 * a default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using GalreTo.Model;
using GalreTo.Model.Production;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// The modeler's user options, read once from the user's configuration file and written back
    /// by SerializeToConfiguration. PropertyChanged is raised only while RaisePropertyChangedEvents
    /// is set.
    /// </summary>
    [XmlType("options")]
    public class Options : Serializable<Options>, INotifyPropertyChanged
    {
        /// <summary>
        /// Backs Current; it stays null until Current is first read and then holds the loaded
        /// object for the rest of the process.
        /// </summary>
        private static Options _current;
        /// <summary>
        /// Starts true, so both a fresh instance and a loaded one notify listeners by default; the
        /// property over it is XmlIgnore, so the flag is never read from or written to the file.
        /// </summary>
        private bool _raisePropertyChangedEvents = true;
        /// <summary>
        /// Starts true to match the property's DefaultValue(true); the same holds for the
        /// model-from-XML flag below.
        /// </summary>
        private bool _synchronizeXmlFromModel = true;
        private bool _synchronizeModelFromXml = true;
        private bool _hideZoneEditor;
        private bool _hideZoneNames;
        private string _entityNameFormat;
        private string _propertyNameFormat;
        private LinkCardinalityStyle _linkCardinalityStyle = LinkCardinalityStyle.Default;
        /// <summary>
        /// Readonly and reached only through a get-only property; XmlSerializer fills a get-only
        /// List property by adding to the existing instance, so saved sizes load into this list.
        /// </summary>
        private readonly List<ControlSize> _controlSizes = new List<ControlSize>();

        /// <summary>
        /// Auto-properties have no initializers, so their defaults are set here, and each matches
        /// its DefaultValue attribute. XmlSerializer leaves out a value equal to its DefaultValue
        /// and leaves a missing value as the constructor set it. For example, SearchMaximumResults
        /// of 500 is not written to the file and comes back as 500 from here. BackgroundProduction
        /// and BackgroundCompilation are not set, so they start false.
        /// </summary>
        public Options()
        {
            SelectPropertiesFromXml = true;
            UseViewPropertyAutoCompletion = true;
            AutoSaveSurfaceLayout = true;
            BackgroundCompilationOptions = BackgroundOptions.Default;
            // BuildPlatform has no DefaultValue attribute, so its value is written to the file
            // whatever it is.
            BuildPlatform = OptionsBuildPlatform.CodeFluentEntities32Bits;
            HelpOptions = HelpOptions.Default;
            ProjectSearchOptions = ProjectSearchOptions.Default;
            SearchEngineMinTokenSize = 2;
            SearchEngineMaxTokenSize = 64;
            SearchMaximumResults = 500;
            UseSearchEngine = true;
        }

        public static Options Current
        {
            get
            {
                // Only the first read loads; later reads return the same object, so changes made
                // to the file afterwards are not seen.
                if (_current == null)
                {
                    _current = DeserializeFromConfiguration();
                }

                return _current;
            }
        }

        /// <summary>
        /// Path of the file the options are read from and written to.
        /// </summary>
        public static new string ConfigurationFilePath
        {
            // Hides the inherited static member of the same name with new and forwards to it, so
            // the path is reached through Options itself.
            get { return Serializable<Options>.ConfigurationFilePath; }
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Browsable(false) keeps the flag out of property grids.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public bool RaisePropertyChangedEvents
        {
            get { return _raisePropertyChangedEvents; }
            set { _raisePropertyChangedEvents = value; }
        }

        protected void OnPropertyChanged(string name)
        {
            if (!RaisePropertyChangedEvents)
                return;

            // Copying the event to a local before the null check means a handler removed between
            // the check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Properties

        [Category("Synchronization")]
        [DefaultValue(true)]
        public bool SynchronizeXmlFromModel
        {
            get { return _synchronizeXmlFromModel; }
            set
            {
                // The equality check keeps an assignment of the current value from raising
                // PropertyChanged; the other setters with backing fields follow the same pattern.
                if (_synchronizeXmlFromModel != value)
                {
                    _synchronizeXmlFromModel = value;
                    OnPropertyChanged("SynchronizeXmlFromModel");
                }
            }
        }

        [Category("Synchronization")]
        [DefaultValue(true)]
        public bool SynchronizeModelFromXml
        {
            get { return _synchronizeModelFromXml; }
            set
            {
                if (_synchronizeModelFromXml != value)
                {
                    _synchronizeModelFromXml = value;
                    OnPropertyChanged("SynchronizeModelFromXml");
                }
            }
        }

        /// <summary>
        /// Auto-properties like this one raise no PropertyChanged when set, so listeners only hear
        /// about the properties with explicit setters.
        /// </summary>
        [Category("Synchronization")]
        [DefaultValue(true)]
        public bool SelectPropertiesFromXml { get; set; }

        [Category("Surface")]
        [DefaultValue(true)]
        public bool AutoSaveSurfaceLayout { get; set; }

        [Category("Surface")]
        [DefaultValue(LinkCardinalityStyle.Default)]
        public LinkCardinalityStyle LinkCardinalityStyle
        {
            get { return _linkCardinalityStyle; }
            set
            {
                if (_linkCardinalityStyle != value)
                {
                    _linkCardinalityStyle = value;
                    OnPropertyChanged("LinkCardinalityStyle");
                }
            }
        }

        [Category("Surface")]
        public string EntityNameFormat
        {
            get { return _entityNameFormat; }
            set
            {
                // String != compares by value, so assigning equal text raises nothing; there is no
                // DefaultValue attribute, so the initial value is null.
                if (_entityNameFormat != value)
                {
                    _entityNameFormat = value;
                    OnPropertyChanged("EntityNameFormat");
                }
            }
        }

        [Category("Surface")]
        public string PropertyNameFormat
        {
            get { return _propertyNameFormat; }
            set
            {
                if (_propertyNameFormat != value)
                {
                    _propertyNameFormat = value;
                    OnPropertyChanged("PropertyNameFormat");
                }
            }
        }

        /// <summary>
        /// Hidden from property grids but still serialized, since Browsable has no effect on
        /// XmlSerializer.
        /// </summary>
        [Browsable(false)]
        public FormatString[] EntityFormatStrings { get; set; }

        [Browsable(false)]
        public FormatString[] PropertyFormatStrings { get; set; }

        [Category("Forms Editor")]
        [DefaultValue(false)]
        public bool HideZoneEditor
        {
            get { return _hideZoneEditor; }
            set
            {
                if (_hideZoneEditor != value)
                {
                    _hideZoneEditor = value;
                    OnPropertyChanged("HideZoneEditor");
                }
            }
        }

        [Category("Forms Editor")]
        [DefaultValue(false)]
        public bool HideZoneNames
        {
            get { return _hideZoneNames; }
            set
            {
                if (_hideZoneNames != value)
                {
                    _hideZoneNames = value;
                    OnPropertyChanged("HideZoneNames");
                }
            }
        }

        [Category("Editors")]
        [DefaultValue(true)]
        public bool UseViewPropertyAutoCompletion { get; set; }

        [Category("Build")]
        [DefaultValue(false)]
        public bool BackgroundProduction { get; set; }

        [Category("Build")]
        [DefaultValue(false)]
        public bool BackgroundCompilation { get; set; }

        [Category("Build")]
        [DefaultValue(BackgroundOptions.Default)]
        public BackgroundOptions BackgroundCompilationOptions { get; set; }

        [Category("Build")]
        public OptionsBuildPlatform BuildPlatform { get; set; }

        [Category("Help")]
        [DefaultValue(HelpOptions.Default)]
        public HelpOptions HelpOptions { get; set; }

        /// <summary>
        /// Optional modeler configuration file whose sections are merged over the built-in ones.
        /// </summary>
        [Category("Configuration")]
        public string CustomConfigurationPath { get; set; }

        [Category("Search")]
        [DefaultValue(true)]
        public bool UseSearchEngine { get; set; }

        [Category("Search")]
        [DefaultValue(ProjectSearchOptions.Default)]
        public ProjectSearchOptions ProjectSearchOptions { get; set; }

        [Category("Search")]
        [DefaultValue(2)]
        public int SearchEngineMinTokenSize { get; set; }

        [Category("Search")]
        [DefaultValue(64)]
        public int SearchEngineMaxTokenSize { get; set; }

        [Category("Search")]
        [DefaultValue(500)]
        public int SearchMaximumResults { get; set; }

        [Category("Membership")]
        public string DefaultMembershipKeyName { get; set; }

        [Category("Membership")]
        public string DefaultMembershipUserName { get; set; }

        [Category("Membership")]
        public string DefaultMembershipRoleName { get; set; }

        /// <summary>
        /// Get-only and hidden from grids; callers change entries through the returned list, and
        /// XmlSerializer reads and writes it through this getter.
        /// </summary>
        [Browsable(false)]
        public List<ControlSize> ControlSizes
        {
            get { return _controlSizes; }
        }

        #endregion

        /// <summary>
        /// File name of the part a surface is stored in: the surface name made a valid file name,
        /// with the parts' extension.
        /// </summary>
        public string GetStandardSurfacePartName(string surfaceName)
        {
            if (surfaceName == null)
                throw new ArgumentNullException("surfaceName");

            // For example, a surface named Main gives "Main.Surface.cfp" when PathToValidFileName
            // leaves the name unchanged.
            return GalreTo.Runtime.Utilities.IOUtilities.PathToValidFileName(surfaceName) + ".Surface.cfp";
        }

        /// <summary>
        /// Default name of a surface made for one namespace: the namespace's full name.
        /// </summary>
        public string GetNamespaceSurfaceName(Namespace ns)
        {
            if (ns == null)
                throw new ArgumentNullException("ns");

            return ns.FullName;
        }

        /// <summary>
        /// A new type goes into its namespace's default part when that namespace has one.
        /// </summary>
        public void SetNewTypePart(BaseType type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // When the type has no namespace, or its namespace has no default part, Part is left
            // as it was.
            Namespace ns = type.GetNamespace();
            if (ns != null && ns.DefaultPart != null)
            {
                type.Part = ns.DefaultPart;
            }
        }

        /// <summary>
        /// Gives the control the size saved under the key, or the default size when none was saved
        /// (an empty default leaves the control as it is).
        /// </summary>
        public void LoadControlSize(Control control, string key, Size defaultSize)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            // Find returns the first entry whose key is equal, so a null key matches an entry
            // saved with a null key.
            ControlSize size = _controlSizes.Find(s => s.Key == key);
            if (size != null)
            {
                // A saved entry wins over defaultSize; Size.IsEmpty is true only for a zero width
                // and zero height, which is what leaves the control untouched.
                control.Size = new Size(size.Width, size.Height);
            }
            else if (!defaultSize.IsEmpty)
            {
                control.Size = defaultSize;
            }
        }

        /// <summary>
        /// Saves the control's size under the key and writes the options.
        /// </summary>
        public void SaveControlSize(Control control, string key)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            // Uses the same lookup as LoadControlSize, so saving twice under one key overwrites
            // the entry instead of adding a duplicate.
            ControlSize size = _controlSizes.Find(s => s.Key == key);
            if (size == null)
            {
                size = new ControlSize();
                size.Key = key;
                _controlSizes.Add(size);
            }
            size.Width = control.Width;
            size.Height = control.Height;
            // Each call writes the whole options object, not only this size, so any other pending
            // changes are saved too.
            SerializeToConfiguration();
        }

        /// <summary>
        /// A saved control size.
        /// </summary>
        [XmlType("controlSize")]
        public class ControlSize
        {
            /// <summary>
            /// Stored as the XML attributes key, width and height rather than as child elements.
            /// </summary>
            [XmlAttribute("key")]
            public string Key { get; set; }

            [XmlAttribute("width")]
            public int Width { get; set; }

            [XmlAttribute("height")]
            public int Height { get; set; }
        }
    }
}
