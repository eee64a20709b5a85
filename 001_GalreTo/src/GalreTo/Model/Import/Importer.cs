/*
 * Provides the base for model importers. Subclasses implement ImportProject, while the base holds
 * configuration options, lazily creates target project parts, and raises Importing for progress
 * messages that listeners may cancel. Configuration round-trips through XmlSerializer. GetImporter
 * resolves a type name and creates one instance only to learn the concrete type, then deserializes
 * the options into a second instance. Serialize writes the current instance back.
 * InstancesTargetPart is created inside TargetPart's package, so TargetPart must resolve first.
 */
namespace GalreTo.Model.Import {
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;

    using GalreTo.Model.Common;
    using GalreTo.Model.Packaging;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Runtime;
    
    public abstract class Importer {
        
        /// <summary>
        /// Backing delegate for Importing; OnImporting reads it into a local before invoking.
        /// </summary>
        private ImportEventHandler _importing;
        /// <summary>
        /// Null means follow the thread's current culture at each read.
        /// </summary>
        private string _cultureName;
        /// <summary>
        /// Both part fields are filled lazily by their getters or set explicitly.
        /// </summary>
        private ProjectPart _targetPart;
        private ProjectPart _instancesTargetPart;
        private bool _onePartPerType;
        private string _partPerTypeFormat;
        private int _verbosity;
        private bool _autoCreateInstanceTargetPart;
        private int _maxEntities;
        private int _maxInstances;
        private bool _instancesTargetPartSaveFree;
        private bool _removePlural;
        private bool _importPropertiesAsMessages;
        private bool _camelizeNames;
        private bool _keepDeclaredRelations;
        private bool _keepDeclaredKeyRelations;
        private bool _guessUndeclaredRelations;
        private bool _createRelatedProperties;
        private string _defaultNamespace;
        private string _partsExtension;
        private bool _addProducerToProject;
        private bool _saveParts;
        private InstanceImportOptions _instanceImportOptions;
        
        /// <summary>
        /// Subclasses perform the import here; Importer itself never calls this, so the meaning of
        /// the result is left to callers.
        /// </summary>
        public abstract bool ImportProject();
        
        /// <summary>
        /// Sets the options object, the ".cfmod" extension and SaveParts to true. Other flags start
        /// false, counts at 0 and strings null.
        /// </summary>
        protected Importer() {
            this.InstanceImportOptions = new InstanceImportOptions();
            this.PartsExtension = ".cfmod";
            this.SaveParts = true;
            // Each check compares the runtime type's full name with a string read from
            // SytaRa.License.Handler. On a match it calls Project.CheckFeature with further
            // handler values. This runs for every construction, including the instances
            // XmlSerializer and GetImporter create.
            if ((this.GetType().FullName == SytaRa.License.Handler.GetValue<string>(1746, Assembly.GetExecutingAssembly()))) {
                Project.CheckFeature(1, ((ulong)(SytaRa.License.Handler.GetValue<int>(1570, Assembly.GetExecutingAssembly()))), SytaRa.License.Handler.GetValue<string>(682, Assembly.GetExecutingAssembly()));
            }
            if ((this.GetType().FullName == SytaRa.License.Handler.GetValue<string>(2196, Assembly.GetExecutingAssembly()))) {
                Project.CheckFeature(1, ((ulong)(SytaRa.License.Handler.GetValue<int>(2981, Assembly.GetExecutingAssembly()))), SytaRa.License.Handler.GetValue<string>(3040, Assembly.GetExecutingAssembly()));
            }
            if ((this.GetType().FullName == SytaRa.License.Handler.GetValue<string>(3241, Assembly.GetExecutingAssembly()))) {
                Project.CheckFeature(1, ((ulong)(SytaRa.License.Handler.GetValue<int>(1071, Assembly.GetExecutingAssembly()))), SytaRa.License.Handler.GetValue<string>(462, Assembly.GetExecutingAssembly()));
            }
            if ((this.GetType().FullName == SytaRa.License.Handler.GetValue<string>(3381, Assembly.GetExecutingAssembly()))) {
                Project.CheckFeature(1, ((ulong)(SytaRa.License.Handler.GetValue<int>(2684, Assembly.GetExecutingAssembly()))), SytaRa.License.Handler.GetValue<string>(2369, Assembly.GetExecutingAssembly()));
            }
            if ((this.GetType().FullName == SytaRa.License.Handler.GetValue<string>(223, Assembly.GetExecutingAssembly()))) {
                Project.CheckFeature(1, ((ulong)(SytaRa.License.Handler.GetValue<int>(2306, Assembly.GetExecutingAssembly()))), SytaRa.License.Handler.GetValue<string>(1432, Assembly.GetExecutingAssembly()));
            }
            if ((this.GetType().FullName == SytaRa.License.Handler.GetValue<string>(1569, Assembly.GetExecutingAssembly()))) {
                Project.CheckFeature(1, ((ulong)(SytaRa.License.Handler.GetValue<long>(3066, Assembly.GetExecutingAssembly()))), SytaRa.License.Handler.GetValue<string>(1268, Assembly.GetExecutingAssembly()));
            }
            if ((this.GetType().FullName == SytaRa.License.Handler.GetValue<string>(2786, Assembly.GetExecutingAssembly()))) {
                Project.CheckFeature(1, ((ulong)(SytaRa.License.Handler.GetValue<long>(1726, Assembly.GetExecutingAssembly()))), SytaRa.License.Handler.GetValue<string>(2702, Assembly.GetExecutingAssembly()));
            }
            if ((this.GetType().FullName == SytaRa.License.Handler.GetValue<string>(1199, Assembly.GetExecutingAssembly()))) {
                Project.CheckFeature(1, ((ulong)(SytaRa.License.Handler.GetValue<long>(1761, Assembly.GetExecutingAssembly()))), SytaRa.License.Handler.GetValue<string>(2873, Assembly.GetExecutingAssembly()));
            }
            if ((this.GetType().FullName == SytaRa.License.Handler.GetValue<string>(2560, Assembly.GetExecutingAssembly()))) {
                Project.CheckFeature(1, ((ulong)(SytaRa.License.Handler.GetValue<int>(1344, Assembly.GetExecutingAssembly()))), SytaRa.License.Handler.GetValue<string>(1708, Assembly.GetExecutingAssembly()));
            }
            if ((this.GetType().FullName == SytaRa.License.Handler.GetValue<string>(1454, Assembly.GetExecutingAssembly()))) {
                Project.CheckFeature(1, ((ulong)(SytaRa.License.Handler.GetValue<int>(723, Assembly.GetExecutingAssembly()))), SytaRa.License.Handler.GetValue<string>(672, Assembly.GetExecutingAssembly()));
            }
        }
        
        /// <summary>
        /// Synchronized accessors lock the instance, so concurrent subscribe and unsubscribe calls
        /// don't lose handlers.
        /// </summary>
        public event ImportEventHandler Importing {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this._importing += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this._importing -= value;
            }
        }
        
        /// <summary>
        /// Importer itself never reads OnePartPerType or PartPerTypeFormat; their effect depends on
        /// the subclass.
        /// </summary>
        public virtual bool OnePartPerType {
            get {
                return this._onePartPerType;
            }
            set {
                this._onePartPerType = value;
            }
        }
        
        public virtual string PartPerTypeFormat {
            get {
                return this._partPerTypeFormat;
            }
            set {
                this._partPerTypeFormat = value;
            }
        }
        
        public virtual int Verbosity {
            get {
                return this._verbosity;
            }
            set {
                this._verbosity = value;
            }
        }
        
        public virtual bool AutoCreateInstanceTargetPart {
            get {
                return this._autoCreateInstanceTargetPart;
            }
            set {
                this._autoCreateInstanceTargetPart = value;
            }
        }
        
        /// <summary>
        /// Both limits start at 0, and Importer applies neither itself.
        /// </summary>
        public virtual int MaxEntities {
            get {
                return this._maxEntities;
            }
            set {
                this._maxEntities = value;
            }
        }
        
        public virtual int MaxInstances {
            get {
                return this._maxInstances;
            }
            set {
                this._maxInstances = value;
            }
        }
        
        public virtual bool InstancesTargetPartSaveFree {
            get {
                return this._instancesTargetPartSaveFree;
            }
            set {
                this._instancesTargetPartSaveFree = value;
            }
        }
        
        public virtual bool RemovePlural {
            get {
                return this._removePlural;
            }
            set {
                this._removePlural = value;
            }
        }
        
        public virtual bool ImportPropertiesAsMessages {
            get {
                return this._importPropertiesAsMessages;
            }
            set {
                this._importPropertiesAsMessages = value;
            }
        }
        
        public virtual bool CamelizeNames {
            get {
                return this._camelizeNames;
            }
            set {
                this._camelizeNames = value;
            }
        }
        
        public virtual bool KeepDeclaredRelations {
            get {
                return this._keepDeclaredRelations;
            }
            set {
                this._keepDeclaredRelations = value;
            }
        }
        
        public virtual bool KeepDeclaredKeyRelations {
            get {
                return this._keepDeclaredKeyRelations;
            }
            set {
                this._keepDeclaredKeyRelations = value;
            }
        }
        
        public virtual bool GuessUndeclaredRelations {
            get {
                return this._guessUndeclaredRelations;
            }
            set {
                this._guessUndeclaredRelations = value;
            }
        }
        
        public virtual bool CreateRelatedProperties {
            get {
                return this._createRelatedProperties;
            }
            set {
                this._createRelatedProperties = value;
            }
        }
        
        public virtual string DefaultNamespace {
            get {
                return this._defaultNamespace;
            }
            set {
                this._defaultNamespace = value;
            }
        }
        
        /// <summary>
        /// Appended to the file names of lazily created parts. With DefaultNamespace "Sales",
        /// TargetPart's package is named "Sales.cfmod". The instances part is then
        /// "Sales.Instances.cfmod" when the package's DefaultNamespace is also "Sales".
        /// </summary>
        public virtual string PartsExtension {
            get {
                return this._partsExtension;
            }
            set {
                this._partsExtension = value;
            }
        }
        
        public virtual bool AddProducerToProject {
            get {
                return this._addProducerToProject;
            }
            set {
                this._addProducerToProject = value;
            }
        }
        
        public virtual bool SaveParts {
            get {
                return this._saveParts;
            }
            set {
                this._saveParts = value;
            }
        }
        
        /// <summary>
        /// The constructor makes this non-null, but the setter accepts null, so readers must allow
        /// for it.
        /// </summary>
        public virtual InstanceImportOptions InstanceImportOptions {
            get {
                return this._instanceImportOptions;
            }
            set {
                this._instanceImportOptions = value;
            }
        }
        
        /// <summary>
        /// Because the current culture is read each time, later culture changes show through;
        /// setting null restores that behaviour. Under fr-FR this returns "fr-FR".
        /// </summary>
        public virtual string CultureName {
            get {
                if ((this._cultureName == null)) {
                    return CultureInfo.CurrentCulture.Name;
                }
                return this._cultureName;
            }
            set {
                this._cultureName = value;
            }
        }
        
        /// <summary>
        /// Excluded from XML configuration. With no part set and a null DefaultNamespace, this
        /// returns null.
        /// </summary>
        [XmlIgnore()]
        public virtual ProjectPart TargetPart {
            get {
                if (((this._targetPart == null) 
                            && (this.DefaultNamespace != null))) {
                    // The package is created once and cached. Changing DefaultNamespace or
                    // PartsExtension afterwards does not rename it.
                    ProjectPackage package = new ProjectPackage();
                    package.CreateNew((this.DefaultNamespace + this.PartsExtension), this.DefaultNamespace, ProjectDesignOptions.EnableEvents);
                    this._targetPart = package.RootModelPart;
                }
                return this._targetPart;
            }
            set {
                if ((value == null)) {
                    throw new ArgumentNullException("value");
                }
                // Unlike InstancesTargetPart, this setter rejects null, so a part once assigned
                // cannot be cleared back to lazy creation.
                this._targetPart = value;
            }
        }
        
        [XmlIgnore()]
        public virtual ProjectPart InstancesTargetPart {
            get {
                // Reading TargetPart here can itself create the package. Auto-creation happens
                // only when AutoCreateInstanceTargetPart is true; otherwise the value stays null
                // until assigned.
                if (((this._instancesTargetPart == null) 
                            && ((this.TargetPart != null) 
                            && this.AutoCreateInstanceTargetPart))) {
                    this._instancesTargetPart = this.TargetPart.Package.CreatePart((this.TargetPart.Package.DefaultNamespace + ".Instances" + this.PartsExtension));
                }
                return this._instancesTargetPart;
            }
            set {
                // Assigning null clears the cache, so the next read may create a fresh part.
                this._instancesTargetPart = value;
            }
        }
        
        /// <summary>
        /// Hook for storing blob column values of an instance. The base body is empty, so blob
        /// values are dropped unless a subclass overrides it.
        /// </summary>
        protected internal virtual void ImportBlobInstance(Instance instance, MetaDataInstanceValue value, Property property, DataRow dataRow, DataColumn column) {
        }
        
        /// <summary>
        /// Wraps the level and message in new event args, with this importer as sender.
        /// </summary>
        protected bool OnImporting(VerbosityLevel level, string message) {
            return this.OnImporting(this, new ImportEventArgs(level, message));
        }
        
        /// <summary>
        /// Returns true to continue. With no subscribers it is true; otherwise all handlers share
        /// the same args, so the last value written to Cancel decides. Handlers always receive this
        /// importer as sender, whatever sender is passed.
        /// </summary>
        protected virtual bool OnImporting(object sender, ImportEventArgs e) {
            if ((e == null)) {
                throw new ArgumentNullException("e");
            }
            ImportEventHandler handler = this._importing;
            if ((handler == null)) {
                return true;
            }
            handler(this, e);
            return !e.Cancel;
        }
        
        /// <summary>
        /// The type must resolve and be creatable through a public parameterless constructor. An
        /// object that is not an Importer raises CodeFluentException naming the type.
        /// </summary>
        public static Importer GetImporter(string typeName) {
            Type type = AssemblyUtilities.GetType(typeName, true);
            object obj = type.Assembly.CreateInstance(type.FullName);
            Importer importer = (obj as Importer);
            if ((importer == null)) {
                throw new CodeFluentException(string.Format(CultureInfo.CurrentCulture, "Importer '{0}' does not exist.", type.FullName));
            }
            return importer;
        }
        
        public static Importer GetImporter(string typeName, string configFilePath) {
            if ((typeName == null)) {
                throw new ArgumentNullException("typeName");
            }
            if ((configFilePath == null)) {
                throw new ArgumentNullException("configFilePath");
            }
            XmlTextReader reader = null;
            try {
                reader = new XmlTextReader(configFilePath);
                // With no resolver, the reader does not fetch external DTDs or entities that the
                // config file refers to.
                reader.XmlResolver = null;
                return Importer.GetImporter(typeName, reader);
            }
            finally {
                if ((reader != null)) {
                    // The file is closed even when resolving or deserializing throws.
                    reader.Close();
                }
            }
        }
        
        public static Importer GetImporter(string typeName, Stream stream) {
            if ((typeName == null)) {
                throw new ArgumentNullException("typeName");
            }
            if ((stream == null)) {
                throw new ArgumentNullException("stream");
            }
            // A throwaway instance is built only to get the concrete Type, so the constructor
            // checks run once for it and once for the deserialized object. XML that does not match
            // that type makes Deserialize throw.
            XmlSerializer serializer = new XmlSerializer(Importer.GetImporter(typeName).GetType());
            return ((Importer)(serializer.Deserialize(stream)));
        }
        
        public static Importer GetImporter(string typeName, TextReader reader) {
            if ((typeName == null)) {
                throw new ArgumentNullException("typeName");
            }
            if ((reader == null)) {
                throw new ArgumentNullException("reader");
            }
            XmlSerializer serializer = new XmlSerializer(Importer.GetImporter(typeName).GetType());
            return ((Importer)(serializer.Deserialize(reader)));
        }
        
        public static Importer GetImporter(string typeName, XmlReader reader) {
            if ((typeName == null)) {
                throw new ArgumentNullException("typeName");
            }
            if ((reader == null)) {
                throw new ArgumentNullException("reader");
            }
            XmlSerializer serializer = new XmlSerializer(Importer.GetImporter(typeName).GetType());
            return ((Importer)(serializer.Deserialize(reader)));
        }
        
        public static Importer GetImporter(string typeName, XmlDocument document) {
            if ((typeName == null)) {
                throw new ArgumentNullException("typeName");
            }
            if ((document == null)) {
                throw new ArgumentNullException("document");
            }
            XmlSerializer serializer = new XmlSerializer(Importer.GetImporter(typeName).GetType());
            // The node reader is disposed after deserialization; the document itself is left
            // unchanged.
            using (XmlReader reader = new XmlNodeReader(document)) {
                return ((Importer)(serializer.Deserialize(reader)));
            }
        }
        
        public void Serialize(string configFilePath) {
            // Defaults to UTF-8.
            this.Serialize(configFilePath, Encoding.UTF8);
        }
        
        public void Serialize(string configFilePath, Encoding encoding) {
            if ((configFilePath == null)) {
                throw new ArgumentNullException("configFilePath");
            }
            if ((encoding == null)) {
                throw new ArgumentNullException("encoding");
            }
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            XmlTextWriter writer = null;
            try {
                // Creates or overwrites the file and writes indented XML; the writer is closed in
                // the finally block even if serialization fails.
                writer = new XmlTextWriter(configFilePath, encoding);
                writer.Formatting = System.Xml.Formatting.Indented;
                serializer.Serialize(writer, this);
            }
            finally {
                if ((writer != null)) {
                    writer.Close();
                }
            }
        }
        
        /// <summary>
        /// The caller owns the writer, stream or text writer in these overloads; none of them is
        /// closed here.
        /// </summary>
        public void Serialize(XmlWriter writer) {
            if ((writer == null)) {
                throw new ArgumentNullException("writer");
            }
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            serializer.Serialize(writer, this);
        }
        
        public void Serialize(Stream stream) {
            if ((stream == null)) {
                throw new ArgumentNullException("stream");
            }
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            serializer.Serialize(stream, this);
        }
        
        public void Serialize(TextWriter writer) {
            if ((writer == null)) {
                throw new ArgumentNullException("writer");
            }
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            serializer.Serialize(writer, this);
        }
    }
}
