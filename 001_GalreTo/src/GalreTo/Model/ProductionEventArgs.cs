using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.Collections;
using System.Globalization;
using System.CodeDom.Compiler;
using System.CodeDom;
using GalreTo.Model.Common;

namespace GalreTo.Model
{
    /// <summary>
    /// Defines the classes that are used to serialize and deserialize generation events.
    /// </summary>
    public class ProductionEventArgs : System.ComponentModel.CancelEventArgs
    {
        private ProductionEventType _type;
        private DateTime _date = DateTime.Now;
        private Dictionary<string, object> _parameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductionEventArgs"/> class.
        /// </summary>
        public ProductionEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductionEventArgs"/> class.
        /// </summary>
        public ProductionEventArgs(ProductionEventType eventType, params object[] dictionary)
        {
            _type = eventType;

            // Keys compare without regard to case under the current culture, so "Path" and "path"
            // refer to the same entry and the later value wins.
            _parameters = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);

            if (dictionary != null)
            {
                // Arguments must come in name/value pairs; an odd count such as 3 is rejected
                // before anything is stored.
                if ((dictionary.Length % 2) != 0)
                {
                    throw new ArgumentException(null, "dictionary");
                }

                for (int i = 0; i < dictionary.Length; i += 2)
                {
                    // A pair whose name is not a string is dropped silently rather than rejected.
                    string key = dictionary[i] as string;
                    if (key != null)
                    {
                        _parameters[key] = dictionary[i + 1];
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductionEventArgs"/> class.
        /// </summary>
        public ProductionEventArgs(ProductionEventType eventType, IDictionary dictionary)
        {
            _type = eventType;

            _parameters = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);

            if (dictionary != null)
            {
                // Non-string keys are skipped, and keys that differ only in case collapse into one
                // entry, with the last one kept.
                foreach (DictionaryEntry entry in dictionary)
                {
                    string key = entry.Key as string;
                    if (key != null)
                    {
                        _parameters[key] = entry.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value display name.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The value display name.</returns>
        public static string GetValueDisplayName(object value)
        {
            StringBuilder sb = new StringBuilder();

            if (value is Array)
            {
                Array array = (Array)value;
                // For each rank the loop walks every element in order; a 2×2 array prints all four
                // values inside braces once per rank, as "{a, b, c, d}, {a, b, c, d}".
                for (int j = 0; j < array.Rank; ++j)
                {
                    if (j > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append('{');
                    for (int i = 0; i < array.Length; ++i)
                    {
                        if (i > 0)
                        {
                            sb.Append(", ");
                        }
                        // GetValue(int) throws on arrays with more than one dimension.
                        sb.Append(array.GetValue(i));
                    }
                    sb.Append('}');
                }
            }
            else
            {
                sb.Append(value);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the event display name.
        /// </summary>
        /// <returns>The event display name.</returns>
        public string GetDisplayName()
        {
            return GetDisplayName(null, false);
        }

        /// <summary>
        /// Gets the event display name.
        /// </summary>
        /// <param name="showSender">if set to <c>true</c> show the sender.</param>
        /// <returns>The event display name.</returns>
        public virtual string GetDisplayName(object sender, bool showSender)
        {
            StringBuilder sb = new StringBuilder();
            // ClearAllErrors is a flag added on top of the event type, for example by
            // CreateInformationEvent when alwaysDisplay is true; it is stripped here so only the
            // base type name shows.
            if (((long)this.EventType & (long)ProductionEventType.ClearAllErrors) == (long)ProductionEventType.ClearAllErrors)
            {
                sb.Append(((ProductionEventType)(this.EventType & ~ProductionEventType.ClearAllErrors)).ToString());
            }
            else
            {
                sb.Append(this.EventType.ToString());
            }

            if (showSender && sender != null)
            {
                sb.Append(" (");
                sb.Append(sender);
                sb.Append(')');
            }
            else
            {
                sb.Append(" : ");
            }

            object message;
            // An event whose only parameter is a non-null "message" returns just that message,
            // without the type prefix built above.
            if (_parameters != null && _parameters.Count == 1 && _parameters.TryGetValue("message", out message) && message != null)
            {
                return GetValueDisplayName(message);
            }

            if (_parameters != null)
            {
                foreach (KeyValuePair<string, object> v in _parameters)
                {
                    if (v.Key != null && v.Value != null)
                    {
                        // The sub producer is left out only for LoadSubProducer events; other
                        // producer events still list it.
                        if (_type != ProductionEventType.LoadSubProducer || v.Key != "subProducer")
                        {
                            sb.Append('[');
                            sb.Append(v.Key);
                            sb.Append(" = ");
                            sb.Append(GetValueDisplayName(v.Value));
                            sb.Append(')');
                        }
                    }
                }
                return sb.ToString();
            }

            // Reached only when the event was made with the parameterless constructor, which
            // leaves the parameter dictionary null.
            return null;
        }

        /// <summary>
        /// Creates a model load event.
        /// </summary>
        public static ProductionEventArgs CreateModelLoadEvent(string fileName, ProjectLoadOptions loadOptions, bool runTemplate, bool subModel)
        {
            // Only the file name is recorded; the load options and the two flags do not go into
            // the event.
            return new ProductionEventArgs(ProductionEventType.ModelLoad, "fileName", fileName);
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <param name="args">The event.</param>
        /// <returns>The exception.</returns>
        public static string GetException(ProductionEventArgs args)
        {
            if (args == null)
            {
                return null;
            }

            object o;
            // Throws when the event was made with the parameterless constructor and never
            // deserialized, since the parameter dictionary is then null.
            if (!args._parameters.TryGetValue("exception", out o))
            {
                return null;
            }

            if (o == null)
            {
                return null;
            }

            return string.Format(CultureInfo.CurrentCulture, "{0}", o);
        }

        /// <summary>
        /// Creates an exception event.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="sourceType">The source type.</param>
        /// <param name="source">The source.</param>
        /// <returns>The exception event.</returns>
        public static ProductionEventArgs CreateExceptionEvent(Exception exception, string sourceType, string source)
        {
            // The exception is stored as its ToString text and not as the object, because an
            // Exception instance has no serialization tag.
            return new ProductionEventArgs(ProductionEventType.Exception, "exception", exception != null ? exception.ToString() : null, "message", GalreToRuntimeException.GetAllMessages(exception, Environment.NewLine), "source", source, "sourceType", sourceType);
        }

        /// <summary>
        /// Creates a database operation event.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="serverName">The name of the server.</param>
        /// <param name="operation">The operation.</param>
        /// <returns>The database operation event.</returns>
        public static ProductionEventArgs CreateDatabaseOperationEvent(string name, string serverName, string operation)
        {
            return new ProductionEventArgs(ProductionEventType.DatabaseOperation, "name", name, "serverName", serverName, "operation", operation);
        }

        /// <summary>
        /// Creates a database operation event.
        /// </summary>
        /// <param name="name">The database name.</param>
        /// <param name="serverName">The name of the server.</param>
        /// <param name="database">The database.</param>
        /// <param name="loginSecure">if set to <c>true</c> the login is secure.</param>
        /// <param name="operation">The operation.</param>
        /// <returns>The database operation event.</returns>
        public static ProductionEventArgs CreateDatabaseOperationEvent(string name, string serverName, string database, bool loginSecure, string operation)
        {
            return new ProductionEventArgs(ProductionEventType.DatabaseOperation, "name", name, "serverName", serverName, "database", database, "loginSecure", loginSecure, "operation", operation);
        }

        /// <summary>
        /// Creates an out of process event.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="producer">The producer.</param>
        /// <returns>The out of process event.</returns>
        public static ProductionEventArgs CreateOutOfProcessInformationEvent(string filePath, Producer producer)
        {
            return new ProductionEventArgs(ProductionEventType.OutOfProcessInformation, "filePath", filePath, "producer", producer);
        }

        /// <summary>
        /// Creates a parameter value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <returns>The parameter value.</returns>
        public static ProductionEventArgs CreateParameterValue(string name, object value)
        {
            return new ProductionEventArgs(ProductionEventType.ParameterValue, "name", name, "value", value, "valueType", value != null ? value.GetType().FullName : null);
        }

        /// <summary>
        /// Creates a file compile event.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="includeDebugInformation">if set to <c>true</c> include the debug information.</param>
        /// <param name="compilerOptions">The compiler options.</param>
        /// <param name="referencedAssemblies">The referenced assemblies.</param>
        /// <param name="warningLevel">The warning level.</param>
        /// <param name="treatWarningAsErrors">if set to <c>true</c> treat warnings as errors.</param>
        /// <param name="language">The language.</param>
        /// <param name="providerName">Name of the provider.</param>
        /// <returns>The file compile event.</returns>
        public static ProductionEventArgs CreateFileCompileEvent(string path, bool includeDebugInformation, string compilerOptions, string[] referencedAssemblies, int warningLevel, bool treatWarningAsErrors, string language, string providerName)
        {
            return new ProductionEventArgs(ProductionEventType.FileCompile,
                "path", path,
                "includeDebugInformation", includeDebugInformation,
                "compilerOptions", compilerOptions,
                "referencedAssemblies", referencedAssemblies,
                "warningLevel", warningLevel,
                "treatWarningAsErrors", treatWarningAsErrors,
                "language", language,
                "providerName", providerName
                );
        }

        /// <summary>
        /// Creates a file skip event.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>The file skip event.</returns>
        public static ProductionEventArgs CreateFileSkipEvent(string path)
        {
            return CreateFileSkipEvent(path, null);
        }

        /// <summary>
        /// Creates a file skip event.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="reason">The reason.</param>
        /// <returns>The file skip event.</returns>
        public static ProductionEventArgs CreateFileSkipEvent(string path, string reason)
        {
            return new ProductionEventArgs(ProductionEventType.FileSkip,
                "path", path,
                "reason", reason);
        }

        /// <summary>
        /// Creates a file skip event for a directory.
        /// </summary>
        /// <param name="path">The directory path.</param>
        /// <param name="reason">The reason.</param>
        /// <returns>The file skip event.</returns>
        public static ProductionEventArgs CreateDirectorySkipEvent(string path, string reason)
        {
            return new ProductionEventArgs(ProductionEventType.DirectorySkip,
                "path", path,
                "reason", reason);
        }

        /// <summary>
        /// Creates a file execute event.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>The file execute event.</returns>
        public static ProductionEventArgs CreateFileExecuteEvent(string path)
        {
            return CreateFileExecuteEvent(path, null);
        }

        /// <summary>
        /// Creates a file execute event.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <returns>The file execute event.</returns>
        public static ProductionEventArgs CreateFileExecuteEvent(string path, string fileType)
        {
            // -1 marks a file that is missing or whose length could not be read; any exception
            // from the file check is swallowed so that building the event never fails.
            long length = -1;
            try
            {
                if (File.Exists(path))
                {
                    length = new FileInfo(path).Length;
                }
            }
            catch
            {
            }

            return new ProductionEventArgs(ProductionEventType.FileExecute,
                "path", path,
                "fileType", fileType,
                "length", length);
        }

        /// <summary>
        /// Creates a virtual root create event.
        /// </summary>
        /// <param name="name">The virtual root name.</param>
        /// <param name="path">The virtual root physical path.</param>
        /// <returns>The virtual root create event.</returns>
        public static ProductionEventArgs CreateVirtualRootCreateEvent(string name, string path)
        {
            return new ProductionEventArgs(ProductionEventType.VirtualRootCreate,
                "name", name,
                "path", path);
        }

        /// <summary>
        /// Creates a file template generate event.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="templatePath">The template path.</param>
        /// <returns>The file template generate event.</returns>
        public static ProductionEventArgs CreateFileTemplateGenerateEvent(string path, string templatePath)
        {
            return new ProductionEventArgs(ProductionEventType.FileTemplateGenerate,
                "path", path,
                "templatePath", templatePath);
        }

        /// <summary>
        /// Creates a file template run event.
        /// </summary>
        /// <param name="templatePath">The template path.</param>
        /// <returns>The file template run event.</returns>
        public static ProductionEventArgs CreateFileTemplateRunEvent(string templatePath)
        {
            return new ProductionEventArgs(ProductionEventType.FileTemplateRun,
                "templatePath", templatePath);
        }

        /// <summary>
        /// Creates a file write event.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>The file write event.</returns>
        public static ProductionEventArgs CreateFileWriteEvent(string path)
        {
            return CreateFileWriteEvent(path, null);
        }

        /// <summary>
        /// Creates a file write event.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <returns>The file write event.</returns>
        public static ProductionEventArgs CreateFileWriteEvent(string path, string fileType)
        {
            long length = -1;
            try
            {
                if (File.Exists(path))
                {
                    length = new FileInfo(path).Length;
                }
            }
            catch
            {
            }

            return new ProductionEventArgs(ProductionEventType.FileWrite,
                "path", path,
                "fileType", fileType,
                "length", length);
        }

        /// <summary>
        /// Creates a file transform event.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>The file transform event.</returns>
        public static ProductionEventArgs CreateFileTransformEvent(string path)
        {
            return CreateFileTransformEvent(path, null);
        }

        /// <summary>
        /// Creates a file transform event.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <returns>The file transform event.</returns>
        public static ProductionEventArgs CreateFileTransformEvent(string path, string fileType)
        {
            long length = -1;
            try
            {
                if (File.Exists(path))
                {
                    length = new FileInfo(path).Length;
                }
            }
            catch
            {
            }

            return new ProductionEventArgs(ProductionEventType.FileTransform,
                "path", path,
                "fileType", fileType,
                "length", length);
        }

        /// <summary>
        /// Creates a file copy event.
        /// </summary>
        /// <param name="source">The source file path.</param>
        /// <param name="target">The target file path.</param>
        /// <returns>The file copy event.</returns>
        public static ProductionEventArgs CreateFileCopyEvent(string source, string target)
        {
            return new ProductionEventArgs(ProductionEventType.FileCopy,
                "target", target,
                "source", source);
        }

        /// <summary>
        /// Creates a directory create event.
        /// </summary>
        /// <param name="path">The directory path.</param>
        /// <returns>The directory create event.</returns>
        public static ProductionEventArgs CreateDirectoryCreateEvent(string path)
        {
            return new ProductionEventArgs(ProductionEventType.DirectoryCreate,
                "path", path);
        }

        /// <summary>
        /// Creates an information event.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>The information event.</returns>
        public static ProductionEventArgs CreateInformationEvent(string message)
        {
            return CreateInformationEvent(message, false);
        }

        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <returns>The file.</returns>
        public static string GetFile(ProductionEventArgs e)
        {
            if (e == null)
            {
                return null;
            }

            object o;
            // Keys are tried in a fixed order: "filePath" first, then "path", then "fileName".
            if (!e._parameters.TryGetValue("filePath", out o) && !e._parameters.TryGetValue("path", out o) && !e._parameters.TryGetValue("fileName", out o))
            {
                return null;
            }

            return string.Format(CultureInfo.CurrentCulture, "{0}", o);
        }

        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <returns>The message.</returns>
        public static string GetInformation(ProductionEventArgs e)
        {
            if (e == null)
            {
                return null;
            }

            object o;
            if (!e._parameters.TryGetValue("message", out o))
            {
                return null;
            }

            return string.Format(CultureInfo.CurrentCulture, "{0}", o);
        }

        /// <summary>
        /// Gets the producer.
        /// </summary>
        /// <returns>The producer.</returns>
        public static Producer GetProducer(ProductionEventArgs e)
        {
            if (e == null)
            {
                return null;
            }

            object o;
            // "producer" is checked first; the producer events made below store their producer
            // under "subProducer", and the cast returns null when that value is a SubProducer.
            if (!e._parameters.TryGetValue("producer", out o) && !e._parameters.TryGetValue("subProducer", out o))
            {
                return null;
            }

            return o as Producer;
        }

        /// <summary>
        /// Creates an add to generated files event.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>The add to generated files event.</returns>
        public static ProductionEventArgs CreateAddToGeneratedFilesEvent(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            return new ProductionEventArgs(ProductionEventType.AddToGeneratedFiles, "path", path);
        }

        /// <summary>
        /// Creates an information event.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="alwaysDisplay">if set to <c>true</c> always display.</param>
        /// <returns>The information event.</returns>
        public static ProductionEventArgs CreateInformationEvent(string message, bool alwaysDisplay)
        {
            ProductionEventType type = ProductionEventType.Information;
            if (alwaysDisplay)
            {
                // The ClearAllErrors flag is combined with Information to mark a message that must
                // always be shown; display and serialization both keep the flag.
                type |= ProductionEventType.ClearAllErrors;
            }
            return new ProductionEventArgs(type, "message", message);
        }

        /// <summary>
        /// Creates a compilation information event.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>The compilation information event.</returns>
        public static ProductionEventArgs CreateCompilationInformationEvent(string message)
        {
            return new ProductionEventArgs(ProductionEventType.CompilationInformation, "message", message);
        }

        internal void GetExceptionAndMessage(out string message, out string source)
        {
            message = null;
            source = null;
            // Dictionary is accessed through IDictionary, so a missing key gives false from
            // Contains and the lookups use the same case-insensitive comparison.
            if (Dictionary.Contains("message"))
            {
                message = string.Format(CultureInfo.CurrentCulture, "{0}", Dictionary["message"]);
            }
            if (Dictionary.Contains("source"))
            {
                source = string.Format(CultureInfo.CurrentCulture, "{0}", Dictionary["source"]);
            }
        }

        /// <summary>
        /// Creates a warning event.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="source">The source.</param>
        /// <returns>The warning event.</returns>
        public static ProductionEventArgs CreateWarningEvent(string message, string source)
        {
            return new ProductionEventArgs(ProductionEventType.Warning, "message", message, "source", source);
        }

        /// <summary>
        /// Creates a process execute event.
        /// </summary>
        /// <param name="path">The process file path.</param>
        /// <param name="arguments">The arguments.</param>
        /// <returns>The process execute event.</returns>
        public static ProductionEventArgs CreateProcessExecuteEvent(string path, string arguments)
        {
            return new ProductionEventArgs(ProductionEventType.ProcessExecute, "path", path, "arguments", arguments);
        }

        /// <summary>
        /// Creates the event raised before a producer is initialized.
        /// </summary>
        public static ProductionEventArgs CreateInitializationEvent(string name, Producer producer)
        {
            return new ProductionEventArgs(ProductionEventType.ProducerInitialize, "name", name, "producer", producer);
        }

        /// <summary>
        /// Creates the event raised once a producer is initialized.
        /// </summary>
        public static ProductionEventArgs CreateInitializationSucceedEvent(string name, Producer producer)
        {
            return new ProductionEventArgs(ProductionEventType.ProducerInitialized, "name", name, "producer", producer);
        }

        /// <summary>
        /// Creates the event raised when a producer starts producing.
        /// </summary>
        public static ProductionEventArgs CreateProductionEvent(string name, Producer producer)
        {
            return new ProductionEventArgs(ProductionEventType.ProducerStart, "name", name, "producer", producer);
        }

        /// <summary>
        /// Creates the event raised when a producer has terminated.
        /// </summary>
        public static ProductionEventArgs CreateTerminationEvent(string name, Producer producer)
        {
            return new ProductionEventArgs(ProductionEventType.ProducerTerminate, "name", name, "producer", producer);
        }

        internal static ProductionEventArgs CreateNewProducerEvent(string name, Producer producer)
        {
            return new ProductionEventArgs(ProductionEventType.NewProducer, "name", name, "subProducer", producer);
        }

        internal static ProductionEventArgs CreateNewSubProducerEvent(string name, Producer producer)
        {
            return new ProductionEventArgs(ProductionEventType.NewSubProducer, "name", name, "subProducer", producer);
        }

        internal static ProductionEventArgs CreateLoadProducerEvent(string name, Producer producer)
        {
            return new ProductionEventArgs(ProductionEventType.LoadProducer, "name", name, "subProducer", producer);
        }

        internal static ProductionEventArgs CreateLoadSubProducerEvent(string name, Producer producer)
        {
            return new ProductionEventArgs(ProductionEventType.LoadSubProducer, "name", name, "subProducer", producer);
        }

        /// <summary>
        /// Creates a sub producer initialize event.
        /// </summary>
        /// <param name="name">The producer name.</param>
        /// <param name="subProducer">The sub producer.</param>
        /// <returns>The sub producer initialize event.</returns>
        public static ProductionEventArgs CreateSubProducerInitializeEvent(string name, SubProducer subProducer)
        {
            return new ProductionEventArgs(ProductionEventType.SubProducerInitialize, "name", name, "subProducer", subProducer);
        }

        /// <summary>
        /// Creates a sub producer produce event.
        /// </summary>
        /// <param name="name">The producer name.</param>
        /// <param name="unit">The compile unit.</param>
        /// <param name="subProducer">The sub producer.</param>
        /// <returns>The sub producer produce event.</returns>
        public static ProductionEventArgs CreateSubProducerProduceEvent(string name, System.CodeDom.CodeCompileUnit unit, SubProducer subProducer)
        {
            string types = null;
            if (unit != null)
            {
                foreach (CodeNamespace ns in unit.Namespaces)
                {
                    foreach (CodeTypeDeclaration type in ns.Types)
                    {
                        // Names are joined with ", " into one string, for example "A.X, A.Y, B.Z";
                        // it stays null when the unit has no types.
                        if (types != null)
                        {
                            types += ", ";
                        }
                        types = types + ns.Name + '.' + type.Name;
                    }
                }
            }

            return new ProductionEventArgs(ProductionEventType.SubProducerProduce, "name", name, "types", types, "subProducer", subProducer);
        }

        /// <summary>
        /// Creates a sub producer terminate event.
        /// </summary>
        /// <param name="name">The producer name.</param>
        /// <param name="subProducer">The sub producer.</param>
        /// <returns>The sub producer terminate event.</returns>
        public static ProductionEventArgs CreateSubProducerTerminateEvent(string name, SubProducer subProducer)
        {
            return new ProductionEventArgs(ProductionEventType.SubProducerTerminate, "name", name, "subProducer", subProducer);
        }

        /// <summary>
        /// Gets the date and time, in local time, this event was created.
        /// </summary>
        public DateTime CreationDate
        {
            get
            {
                return _date;
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public ProductionEventType EventType
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Gets a dictionary of production event arguments.
        /// </summary>
        public IDictionary Dictionary
        {
            get
            {
                return _parameters;
            }
        }

        /// <summary>
        /// The numeric values are the wire tags written by SerializeValue and read by
        /// DeserializeValue; changing one breaks exchange with any process using the old numbering.
        /// </summary>
        private enum ValueType : byte
        {
            Null = 0,
            Object = 1,
            DBNull = 2,
            Boolean = 3,
            Char = 4,
            SByte = 5,
            Byte = 6,
            Int16 = 7,
            UInt16 = 8,
            Int32 = 9,
            UInt32 = 10,
            Int64 = 11,
            UInt64 = 12,
            Single = 13,
            Double = 14,
            Decimal = 15,
            DateTime = 16,
            String = 18,
            Guid = 19,
            Producer = 20,
            ProducerType = 21,
            SubProducer = 22,
            StringsArray = 23,
            StringList = 24,
            CultureInfo = 25,
            SubProducerType = 26,
        }

        private void SerializeValue(BinaryWriter writer, object value)
        {
            if (value == null)
            {
                writer.Write((byte)0);
                return;
            }

            // Arrays, lists, Guid, CultureInfo and producers all report TypeCode.Object, so they
            // are told apart inside that branch; the order of the checks there decides which tag a
            // value gets.
            switch (Type.GetTypeCode(value.GetType()))
            {
                // supported types
                case TypeCode.Object:
                    // A string array is checked before IList because arrays also implement IList;
                    // moving it later would write it as a generic list of tagged items.
                    string[] ar1 = value as string[];
                    if (ar1 != null)
                    {
                        writer.Write((byte)ValueType.StringsArray);
                        writer.Write(ar1.Length);
                        for (int i = 0; i < ar1.Length; i++)
                        {
                            // BinaryWriter.Write(string) throws on a null element, so a string
                            // array containing null cannot be written.
                            writer.Write(ar1[i]);
                        }
                    }
                    else
                    {
                        // Any IList is written with the StringList tag, and each item is written
                        // recursively with its own tag, so items need not be strings.
                        IList list1 = value as IList;
                        if (list1 != null)
                        {
                            writer.Write((byte)ValueType.StringList);
                            writer.Write(list1.Count);
                            for (int i = 0; i < list1.Count; i++)
                            {
                                SerializeValue(writer, list1[i]);
                            }
                        }
                        else if (typeof(System.Guid) == value.GetType())
                        {
                            writer.Write((byte)ValueType.Guid);
                            writer.Write(((Guid)value).ToByteArray());
                        }
                        else
                        {
                            CultureInfo cultureInfo = value as CultureInfo;
                            if (cultureInfo != null)
                            {
                                writer.Write((byte)ValueType.CultureInfo);
                                // Only the LCID is sent, so a custom culture whose LCID does not
                                // identify it cannot be rebuilt on the receiving side.
                                writer.Write(cultureInfo.LCID);
                            }
                            else
                            {
                                Producer producer1 = value as Producer;
                                if (producer1 != null)
                                {
                                    // A producer with a name is sent by name; otherwise it is sent
                                    // by type name; the receiver looks it up again in its own
                                    // project and does not rebuild it.
                                    if (!string.IsNullOrEmpty(producer1.Name))
                                    {
                                        writer.Write((byte)ValueType.Producer);
                                        writer.Write(producer1.Name);
                                    }
                                    else
                                    {
                                        writer.Write((byte)ValueType.ProducerType);
                                        writer.Write(producer1.TypeName);
                                    }
                                }
                                else
                                {
                                    SubProducer subProducer1 = value as SubProducer;
                                    if (subProducer1 != null)
                                    {
                                        if (!string.IsNullOrEmpty(subProducer1.Name))
                                        {
                                            writer.Write((byte)ValueType.SubProducer);
                                            writer.Write(subProducer1.Name);
                                        }
                                        else
                                        {
                                            writer.Write((byte)ValueType.SubProducerType);
                                            writer.Write(subProducer1.TypeName);
                                        }
                                    }
                                    else
                                    {
                                        // unsupported type
                                        throw new CodeFluentInternalException("Value type '" + value.GetType().FullName + "' unsupported; event = " + GetDisplayName(null, false));
                                    }
                                }
                            }
                        }
                    }
                    break;

                case TypeCode.Boolean:
                    writer.Write((byte)ValueType.Boolean);
                    writer.Write((bool)value);
                    break;

                case TypeCode.Byte:
                    writer.Write((byte)ValueType.Byte);
                    writer.Write((byte)value);
                    break;
                case TypeCode.SByte:
                    writer.Write((byte)ValueType.SByte);
                    writer.Write((sbyte)value);
                    break;

                case TypeCode.Char:
                    writer.Write((byte)ValueType.Char);
                    writer.Write((char)value);
                    break;

                case TypeCode.DateTime:
                    writer.Write((byte)ValueType.DateTime);
                    // DateTime is sent as an invariant-culture string, not as ticks, so the Kind
                    // and any sub-second precision that the string format drops are lost.
                    writer.Write(((DateTime)value).ToString(CultureInfo.InvariantCulture));
                    break;

                case TypeCode.DBNull:
                    writer.Write((byte)ValueType.DBNull);
                    break;

                case TypeCode.Decimal:
                    writer.Write((byte)ValueType.Decimal);
                    writer.Write((decimal)value);
                    break;

                case TypeCode.Double:
                    writer.Write((byte)ValueType.Double);
                    writer.Write((double)value);
                    break;

                // Unreachable for a non-null value, since the null case returned earlier; kept so
                // TypeCode.Empty has a tag.
                case TypeCode.Empty:
                    writer.Write((byte)ValueType.Null);
                    break;

                case TypeCode.Int16:
                    writer.Write((byte)ValueType.Int16);
                    writer.Write((short)value);
                    break;

                case TypeCode.Int32:
                    writer.Write((byte)ValueType.Int32);
                    writer.Write((int)value);
                    break;

                case TypeCode.Int64:
                    writer.Write((byte)ValueType.Int64);
                    writer.Write((long)value);
                    break;

                case TypeCode.Single:
                    writer.Write((byte)ValueType.Single);
                    writer.Write((float)value);
                    break;

                case TypeCode.String:
                    writer.Write((byte)ValueType.String);
                    writer.Write((string)value);
                    break;

                case TypeCode.UInt16:
                    writer.Write((byte)ValueType.UInt16);
                    writer.Write((ushort)value);
                    break;

                case TypeCode.UInt32:
                    writer.Write((byte)ValueType.UInt32);
                    writer.Write((uint)value);
                    break;

                case TypeCode.UInt64:
                    writer.Write((byte)ValueType.UInt64);
                    writer.Write((ulong)value);
                    break;

                default:
                    // unsupported type
                    throw new CodeFluentInternalException("Value type '" + value.GetType().FullName);
            }
        }

        private static object DeserializeValue(BinaryReader reader, string key, Dictionary<string, object> dictionary, Project project)
        {
            // Every value starts with a one-byte tag from ValueType; the bytes that follow depend
            // only on that tag.
            ValueType type = (ValueType)reader.ReadByte();
            switch (type)
            {
                case ValueType.Boolean:
                    return reader.ReadBoolean();

                case ValueType.Byte:
                    return reader.ReadByte();

                case ValueType.Char:
                    return reader.ReadChar();

                case ValueType.CultureInfo:
                    try
                    {
                        // Any failure to build the culture from the LCID gives a null value
                        // instead of aborting the whole event.
                        return new CultureInfo(reader.ReadInt32());
                    }
                    catch
                    {
                        return null;
                    }

                case ValueType.DateTime:
                    // The string was written with the invariant culture and is parsed with the
                    // same culture.
                    return DateTime.Parse(reader.ReadString(), CultureInfo.InvariantCulture);

                case ValueType.DBNull:
                    return Convert.DBNull;

                case ValueType.Decimal:
                    return reader.ReadDecimal();

                case ValueType.Double:
                    return reader.ReadDouble();

                case ValueType.Null:
                    return null;

                case ValueType.Guid:
                    // A Guid is always written as exactly 16 bytes by ToByteArray, so this read
                    // must stay at 16.
                    return new Guid(reader.ReadBytes(16));

                case ValueType.Int16:
                    return reader.ReadInt16();

                case ValueType.Int32:
                    return reader.ReadInt32();

                case ValueType.Int64:
                    return reader.ReadInt64();

                case ValueType.Single:
                    return reader.ReadSingle();

                case ValueType.String:
                    return reader.ReadString();

                case ValueType.SubProducer:
                    string s1 = reader.ReadString();
                    // The raw name is stored beside the value so it survives when no project is
                    // given or no sub producer matches and the returned value is null; for key
                    // "subProducer" the extra entry is "subProducername".
                    dictionary[key + "name"] = s1;
                    SubProducer s2 = null;
                    if (project != null)
                    {
                        foreach (Producer p in project.Producers)
                        {
                            foreach (SubProducer sp in p.SubProducers)
                            {
                                // Only the inner loop breaks, so the outer loop keeps scanning
                                // producers and a later sub producer with the same name replaces
                                // an earlier match.
                                if (sp.Name == s1)
                                {
                                    s2 = sp;
                                    break;
                                }
                            }
                        }
                    }
                    return s2;

                case ValueType.SubProducerType:
                    string s3 = reader.ReadString();
                    dictionary[key + "typeName"] = s3;
                    SubProducer s4 = null;
                    if (project != null)
                    {
                        foreach (Producer p in project.Producers)
                        {
                            foreach (SubProducer sp in p.SubProducers)
                            {
                                // As with names, the outer loop keeps going after a match, so the
                                // last sub producer with this type name across all producers wins.
                                if (sp.TypeName == s3)
                                {
                                    s4 = sp;
                                    break;
                                }
                            }
                        }
                    }
                    return s4;

                case ValueType.Producer:
                    string t1 = reader.ReadString();
                    dictionary[key + "name"] = t1;
                    Producer t2 = null;
                    if (project != null)
                    {
                        foreach (Producer p in project.Producers)
                        {
                            if (p.Name == t1)
                            {
                                t2 = p;
                                break;
                            }
                        }
                    }
                    return t2;

                case ValueType.ProducerType:
                    string t3 = reader.ReadString();
                    dictionary[key + "typeName"] = t3;
                    Producer t4 = null;
                    if (project != null)
                    {
                        foreach (Producer p in project.Producers)
                        {
                            if (p.TypeName == t3)
                            {
                                t4 = p;
                                break;
                            }
                        }
                    }
                    return t4;

                case ValueType.SByte:
                    return reader.ReadSByte();

                case ValueType.StringList:
                    int i = reader.ReadInt32();
                    // The count comes straight from the stream; a negative value makes the List
                    // constructor throw.
                    List<object> list = new List<object>(i);
                    for (int j = 0; j < i; j++)
                    {
                        // Items are read with no key and no dictionary, so an item of a producer
                        // or sub producer kind would throw when it tries to record its name; lists
                        // round-trip only items of the other kinds.
                        list.Add(DeserializeValue(reader, null, null, project));
                    }
                    return list;

                case ValueType.StringsArray:
                    int c = reader.ReadInt32();
                    // A negative count from the stream makes the array allocation throw.
                    string[] array = new string[c];
                    for (int j = 0; j < c; j++)
                    {
                        array[j] = reader.ReadString();
                    }
                    return array;

                case ValueType.UInt16:
                    return reader.ReadUInt16();

                case ValueType.UInt32:
                    return reader.ReadUInt32();

                case ValueType.UInt64:
                    return reader.ReadUInt64();

                default:
                    // Any byte that is not a known tag ends up here, so the writer and reader tag
                    // sets must stay in step.
                    throw new CodeFluentInternalException("Value type '" + type);
            }
        }

        /// <summary>
        /// Serializes to the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void Serialize(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            BinaryWriter writer = new BinaryWriter(stream);
            // Written as a long so that flag combinations such as Information | ClearAllErrors
            // survive the trip.
            writer.Write((long)EventType);
            writer.Write(CreationDate.ToString(CultureInfo.InvariantCulture));
            // The count is written before the entries, so the dictionary must not change while
            // serialization runs.
            writer.Write(_parameters.Count);
            foreach (KeyValuePair<string, object> v in _parameters)
            {
                // A null key cannot reach this point because both constructors skip non-string
                // keys.
                writer.Write(v.Key);
                SerializeValue(writer, v.Value);
            }
        }

        /// <summary>
        /// Deserializes from the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>A <see cref="ProductionEventArgs"/>.</returns>
        public static ProductionEventArgs Deserialize(Stream stream)
        {
            return Deserialize(stream, null);
        }

        /// <summary>
        /// Deserializes from the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="project">The project.</param>
        /// <returns>A <see cref="ProductionEventArgs"/>.</returns>
        public static ProductionEventArgs Deserialize(Stream stream, Project project)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            BinaryReader reader = new BinaryReader(stream);
            ProductionEventArgs e = new ProductionEventArgs();
            e._type = (ProductionEventType)reader.ReadInt64();
            // The date travels as an invariant-culture string and is parsed here with the same
            // culture; it has no time-zone marker, so the receiver gets the sender's local clock
            // time as written.
            e._date = DateTime.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
            int c = reader.ReadInt32();
            e._parameters = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
            for (int i = 0; i < c; i++)
            {
                string key = reader.ReadString();
                // An empty key is skipped without reading its value, which would leave the reader
                // out of step; the writer never produces one because an empty string key still
                // gets a value written after it.
                if (!string.IsNullOrEmpty(key))
                {
                    // DeserializeValue may add extra keys (key + "name" or key + "typeName") to
                    // the same dictionary before this key is assigned, so a deserialized event can
                    // hold more entries than were written.
                    object value = DeserializeValue(reader, key, e._parameters, project);
                    e._parameters[key] = value;
                }
            }
            return e;
        }

        /// <summary>
        /// Gets a string representation of the value associated with the specified key.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>A string representation of the value associated with the specified key. If the specified key is not found, returns <paramref name="defaultValue"/>.</returns>
        public string GetDictionaryValue(string name, string defaultValue)
        {
            return GetDictionaryValue<string>(name, defaultValue);
        }

        /// <summary>
        /// Gets the dictionary value.
        /// </summary>
        /// <param name="name">The dictionary key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The dictionary value.</returns>
        public T GetDictionaryValue<T>(string name, T defaultValue)
        {
            object value;
            if (!_parameters.TryGetValue(name, out value))
            {
                return defaultValue;
            }

            // A missing key returns the default; a key that is present goes through ChangeType
            // with the default as fallback.
            return ConvertUtilities.ChangeType<T>(value, defaultValue);
        }
    }
}
