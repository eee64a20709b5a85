namespace GalreTo.Runtime.Model
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.ComponentModel;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Runtime.ServiceModel;

    /// <summary>
    /// Represents the options used to invoke a CodeFluent method.
    /// </summary>
    [TypeConverter(typeof(ProjectInvokeOptionsConverter))]
    [System.Runtime.Serialization.DataContract]
    public class ProjectInvokeOptions
    {
        /// <summary>
        /// Method parameter default prefix.
        /// </summary>
        public const string MethodParameterDefaultPrefix = "_p_";

        /// <summary>
        /// Properties header name.
        /// </summary>
        public const string PropertiesHeaderName = "X-CodeFluent-Properties";

        [NonSerialized]
        private Dictionary<string, ProjectInvokeParameter> _parameters;

        [NonSerialized]
        private Dictionary<string, ProjectInvokeProperty> _properties;

        [NonSerialized]
        private Dictionary<string, object> _inputDictionary;

        [NonSerialized]
        internal MethodDescriptor Method;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectInvokeOptions"/> class.
        /// </summary>
        public ProjectInvokeOptions()
        {
            // The public constructor reuses the deserialization hook so both paths start from the
            // same defaults: page size of Int32.MaxValue, empty sort list, case-insensitive
            // parameter and property maps, plus any properties from the request header.
            this.OnDeserialized(new System.Runtime.Serialization.StreamingContext());
        }

        /// <summary>
        /// The data contract serializer does not run the constructor, so the non-serialized
        /// dictionaries and defaults must be rebuilt here or every later lookup would hit null.
        /// </summary>
        [System.Runtime.Serialization.OnDeserializing]
        void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // we don't serialize properties that are easily computed to reduce the 
            // size of the messages exchanged with the client

            this.PageSize = Int32.MaxValue;
            // Created fresh before the members are read, so any sort arguments the
            // serializer reads afterwards replace this empty default.
            this.OrderByArguments = new OrderByArgumentCollection();
            this._parameters = new Dictionary<string, ProjectInvokeParameter>(StringComparer.OrdinalIgnoreCase);
            this._properties = new Dictionary<string, ProjectInvokeProperty>(StringComparer.OrdinalIgnoreCase);

            // we also specify a property via the header 
            // X-CodeFluent-Properties:

            System.Net.WebHeaderCollection headers = ServiceModelUtilities.GetRequestHeaders();
            // Outside a web request there are no headers, so header-based properties are simply
            // skipped.
            if (headers != null)
            {
                // A missing header yields null, which AddProperties turns into an empty split and
                // adds nothing.
                this.AddProperties(headers[PropertiesHeaderName]);
            }
        }

        /// <summary>
        /// Adds the properties.
        /// </summary>
        /// <param name="serialized">The properties serialized.</param>
        protected virtual void AddProperties(string serialized)
        {
            // Derived classes may call this before the hook has run, so the map is created on
            // demand.
            if (this._properties == null)
            {
                this._properties = new Dictionary<string, ProjectInvokeProperty>(StringComparer.OrdinalIgnoreCase);
            }

            // Entries are '|' separated and duplicates ignoring case are collapsed; an empty or
            // whitespace string is nullified first so no entry is produced.
            DistinctDictionary<string> ds = ConvertUtilities.SplitToDistinctDictionary(ConvertUtilities.Nullify(serialized, true), StringComparer.OrdinalIgnoreCase, '|');

            foreach (string s in ds)
            {
                // Each entry is comma separated with single-quote quoting, positional as name,
                // format, expression, options, sort order; for example "Name,{0:N2}" sets only
                // Name and Format.
                string[] args = NameValueCollectionCollection.Split(s, ',', '\'', true);
                if (args == null || args.Length == 0)
                {
                    continue;
                }

                ProjectInvokeProperty p = new ProjectInvokeProperty();

                p.Name = args[0];
                // Later entries with the same name replace earlier ones, ignoring case, including
                // entries from the header.
                this._properties[p.Name] = p;

                if (args.Length > 1)
                {
                    p.Format = args[1];

                    if (args.Length > 2)
                    {
                        p.Expression = args[2];

                        if (args.Length > 3)
                        {
                            // An unparsable options value falls back to None rather than failing
                            // the request.
                            p.Options = ConvertUtilities.ChangeType<ViewPropertyDescriptorOptions>(args[3], ViewPropertyDescriptorOptions.None);

                            if (args.Length > 4)
                            {
                                // An unparsable sort order falls back to -1.
                                p.SortOrder = ConvertUtilities.ChangeType<int>(args[4], -1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the options from the current request uri.
        /// </summary>
        /// <returns>
        /// A <see cref="ProjectInvokeOptions"/>.
        /// </returns>
        public static ProjectInvokeOptions GetFromRequestUri()
        {
            Uri uri = ServiceModelUtilities.GetRequestUri();
            return ProjectInvokeOptions.GetFromUri(uri);
        }

        /// <summary>
        /// Gets the method parameters from the given request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>
        /// A <see cref="string"/>.
        /// </returns>
        public static string GetUriMethodParameters(System.Web.HttpRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Reads from query string, form, cookies and server variables, so a prefix can come
            // from any of them.
            string ppfx = request["ppfx"];

            if (string.IsNullOrEmpty(ppfx))
            {
                // default value
                ppfx = ProjectInvokeOptions.MethodParameterDefaultPrefix;
            }

            StringBuilder sb = new StringBuilder();

            // Only keys carrying the prefix are copied, and they keep the prefix so the result can
            // be appended to another address as is.
            foreach (string p in request.Params)
            {
                if (p == null || !p.StartsWith(ppfx, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Each pair starts with '&', so a non-empty result always begins with '&', for
                // example "&_p_id=3".
                sb.Append('&');
                sb.Append(p);
                sb.Append('=');

                string val = request[p];
                if (val != null)
                {
                    // A key present without a value is written as "key=" with nothing after it.
                    sb.Append(System.Web.HttpUtility.UrlEncodeUnicode(request[p]));
                }
            }

            // Null rather than an empty string signals that no prefixed parameter was found.
            if (sb.Length == 0)
            {
                return null;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the parameters from uri.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns>
        /// A <see cref="System.String"/>.
        /// </returns>
        public static string GetUriMethodParameters(Uri uri)
        {
            if (uri == null || String.IsNullOrEmpty(uri.Query))
            {
                return null;
            }

            GalreTo.Runtime.Web.Utilities.EditableUri eu = new GalreTo.Runtime.Web.Utilities.EditableUri(uri);

            // we first check if the uri contains a "ppfx" prefix for method parameters (ppfx=_p_ if not specified)
            string ppfx = eu.Parameters.GetValue<string>("ppfx", ProjectInvokeOptions.MethodParameterDefaultPrefix);

            // An explicit empty "ppfx=" would otherwise match every key, so it is forced back to
            // the default.
            if (string.IsNullOrEmpty(ppfx))
            {
                // default value
                ppfx = ProjectInvokeOptions.MethodParameterDefaultPrefix;
            }

            StringBuilder sb = new StringBuilder();

            foreach (KeyValuePair<string, object> pair in eu.Parameters)
            {
                // "_p__rowid" for example
                if (!pair.Key.StartsWith(ppfx, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                sb.Append('&');
                sb.Append(pair.Key);
                sb.Append('=');

                if (pair.Value != null)
                {
                    // Non-string values are turned into text with the current culture before
                    // encoding.
                    sb.Append(System.Web.HttpUtility.UrlEncodeUnicode(string.Format("{0}", pair.Value)));
                }
            }

            if (sb.Length == 0)
            {
                return null;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the options from the given uri.
        /// </summary>
        /// <param name="uri">The Uri.</param>
        public static ProjectInvokeOptions GetFromUri(Uri uri)
        {
            ProjectInvokeOptions o = new ProjectInvokeOptions();
            if (uri != null && !String.IsNullOrEmpty(uri.Query))
            {
                GalreTo.Runtime.Web.Utilities.EditableUri eu = new GalreTo.Runtime.Web.Utilities.EditableUri(uri);

                // we first check if the uri contains a "ppfx" prefix for method parameters (ppfx=_p_ if not specified)
                string ppfx = eu.Parameters.GetValue<string>("ppfx", ProjectInvokeOptions.MethodParameterDefaultPrefix);

                // Without this fallback an empty prefix would turn every query key, such as "page"
                // or "type", into a method parameter.
                if (string.IsNullOrEmpty(ppfx))
                {
                    // default value
                    ppfx = ProjectInvokeOptions.MethodParameterDefaultPrefix;
                }

                foreach (KeyValuePair<string, object> pair in eu.Parameters)
                {
                    // "_p__rowid" for example
                    if (!pair.Key.StartsWith(ppfx, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // The prefix is stripped, so "_p__rowid" becomes "_rowid"; the first
                    // occurrence of a name wins and later duplicates are ignored.
                    o.AddParameterIfMissing(pair.Key.Substring(ppfx.Length), pair.Value);
                }

                o.InvokeType = eu.Parameters.GetValue<ProjectInvokeType>("type", ProjectInvokeType.None);

                string typeName = eu.Parameters.GetValue<string>("typeName", null);
                if (typeName != null)
                {
                    o.EntityTypeName = typeName;
                    // One "typeName" value fills both names, because the address does not say
                    // whether an entity or an enumeration is meant.
                    o.EnumerationTypeName = typeName;
                }

                int rows = eu.Parameters.GetValue<int>("rows", -1);
                // "rows" takes precedence; "pageSize" is only read when "rows" is absent or
                // negative.
                if (rows < 0)
                {
                    rows = eu.Parameters.GetValue<int>("pageSize", -1);
                }

                // Zero or negative sizes leave the default Int32.MaxValue, which means effectively
                // no paging.
                if (rows > 0)
                {
                    o.PageSize = rows;
                }

                int page = eu.Parameters.GetValue<int>("page", -1);

                if (page > 0)
                {
                    // "page" is one-based: page=3 gives PageIndex 2; "pageIndex" is already
                    // zero-based and only used when "page" is not positive.
                    o.PageIndex = page - 1;
                }
                else
                {
                    page = eu.Parameters.GetValue<int>("pageIndex", -1);
                    if (page >= 0)
                    {
                        o.PageIndex = page;
                    }
                }

                string methodName = eu.Parameters.GetValue<string>("method", null);
                if (methodName != null)
                {
                    o.MethodName = methodName;
                }

                string properties = eu.Parameters.GetValue<string>("properties", null);
                if (properties != null)
                {
                    o.AddProperties(properties);
                }

                string viewName = eu.Parameters.GetValue<string>("view", null);
                if (viewName != null)
                {
                    o.ViewName = viewName;
                }

                string sidx = eu.Parameters.GetValue<string>("sidx", null);

                if (!string.IsNullOrEmpty(sidx))
                {
                    string sord = eu.Parameters.GetValue<string>("sord", "asc");
                    // Any "d" anywhere in "sord", ignoring case, means descending, so "desc" and
                    // "d" both sort descending; "asc" and anything else sort ascending.
                    System.ComponentModel.ListSortDirection dir = sord != null && sord.IndexOf("d", StringComparison.CurrentCultureIgnoreCase) >= 0 ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending;

                    o.OrderByArguments.Add(sidx, dir);
                }

                // http://localhost:1235/ProjectUnitTest.svc/invoke/unittest/all?type=view&format=csv&_p__rowid=MEXICO%20CITY%2C%20MEXICO%20-%20%20AIRPORT%20-%20%20INTERNATIONAL&_p_params=3&_p_timespan=1&_p_timestart=8/26/2007%2012:29:32%20PM&_p_timeend=8/26/2007%2012:29:32%20PM&_p_deleted=False&ppfx=_p_&x-download=False&x-contenttype=text/plain

                o.ResultOptions = eu.Parameters.GetValue<ProjectInvokeResultOptions>("roptions", ProjectInvokeResultOptions.TraceExceptions | ProjectInvokeResultOptions.WrapExceptionsAsJson);
                // Default options are applied even when their parameter is absent, so these always
                // overwrite values set earlier.
                o.MethodCallOptions = eu.Parameters.GetValue<MethodCallOptions>("coptions", MethodCallOptions.None);
                // Method options default to IsPaged when not given.
                o.MethodOptions = eu.Parameters.GetValue<MethodDescriptorOptions>("moptions", MethodDescriptorOptions.IsPaged);
                o.JsonSerializationOptions = eu.Parameters.GetValue<JsonSerializationOptions>("jsoptions", JsonSerializationOptions.Default);

                string culture = eu.Parameters.GetValue<string>("culture", null);

                if (culture != null)
                {
                    o.CultureName = culture;
                }

                string bf = eu.Parameters.GetValue<string>("bformat", null);
                if (bf != null)
                {
                    o.BlobDefaultFormat = bf;
                }                
            }
            else
            {
                // default options
                o.ResultOptions = ProjectInvokeResultOptions.TraceExceptions | ProjectInvokeResultOptions.WrapExceptionsAsJson;
            }

            return o;
        }

        /// <summary>
        /// Gets or sets the result options.
        /// </summary>
        /// <value>
        /// The result options.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public ProjectInvokeResultOptions ResultOptions { get; set; }

        /// <summary>
        /// Gets or sets the type of the invoke.
        /// </summary>
        /// <value>
        /// The type of the invoke.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public ProjectInvokeType InvokeType { get; set; }

        /// <summary>
        /// Gets or sets the default binary format to use when retrieving a binary.
        /// </summary>
        /// <value>
        /// The deafult format.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public string BlobDefaultFormat { get; set; }

        /// <summary>
        /// Gets or sets the name of the entity type.
        /// </summary>
        /// <value>
        /// The name of the entity type.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public string EntityTypeName { get; set; }

        /// <summary>
        /// Gets or sets the name of the enumeration type.
        /// </summary>
        /// <value>
        /// The name of the enumeration type.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public string EnumerationTypeName { get; set; }

        /// <summary>
        /// Gets or sets the type of the entity.
        /// </summary>
        /// <value>
        /// The type of the entity.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public Type EntityType { get; set; }

        /// <summary>
        /// Gets or sets the type of the enumeration.
        /// </summary>
        /// <value>
        /// The type of the enumeration.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public Type EnumerationType { get; set; }

        /// <summary>
        /// Gets or sets the name of the view.
        /// </summary>
        /// <value>
        /// The name of the view.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public string ViewName { get; set; }

        /// <summary>
        /// Gets or sets the name of the method.
        /// </summary>
        /// <value>
        /// The name of the method.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public string MethodName { get; set; }

        /// <summary>
        /// Gets or sets the name of the culture.
        /// </summary>
        /// <value>
        /// The name of the culture.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public string CultureName { get; set; }

        /// <summary>
        /// Gets or sets the method options.
        /// </summary>
        /// <value>
        /// The method options.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public MethodDescriptorOptions MethodOptions { get; set; }

        /// <summary>
        /// Gets or sets the json serialization options.
        /// </summary>
        /// <value>
        /// The json serialization options.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public JsonSerializationOptions JsonSerializationOptions { get; set; }

        /// <summary>
        /// Gets or sets the index of the page.
        /// </summary>
        /// <value>
        /// The index of the page.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public int PageIndex { get; set; }

        /// <summary>
        /// Gets or sets the size of the page.
        /// </summary>
        /// <value>
        /// The size of the page.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public int PageSize { get; set; }

        /// <summary>
        /// Gets or sets the oreder by arguments.
        /// </summary>
        /// <value>
        /// The oreder by arguments.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public OrderByArgumentCollection OrderByArguments { get; set; }

        /// <summary>
        /// Gets or sets a combination of <see cref="CodeFluent.Runtime.Model.MethodCallOptions"/>.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public MethodCallOptions MethodCallOptions { get; set; }

        internal Dictionary<string, object> InputDictionary
        {
            get
            {
                return this._inputDictionary;
            }
            set
            {
                this._inputDictionary = value;
                // Setting the input also derives key parameters, so the value must be assigned
                // before key parameters are read.
                this.FillKeyParameters();
            }
        }

        internal T GetParameter<T>(string name, T defaultValue)
        {
            ProjectInvokeParameter p;
            if (!this._parameters.TryGetValue(name, out p))
            {
                return defaultValue;
            }
            // A value that cannot be converted to T yields the default instead of throwing.
            return ConvertUtilities.ChangeType<T>(p.Value, defaultValue);
        }

        internal void AddParameterIfMissing(string name, object value)
        {
            // Parameters that came from the address take precedence over keys derived from the
            // input dictionary.
            if (this._parameters.ContainsKey(name))
            {
                return;
            }

            ProjectInvokeParameter p = new ProjectInvokeParameter();
            p.Name = name;
            p.Value = value;
            AddParameter(p);
        }

        private static T GetValue<T>(IDictionary<string, object> dic, string name, T defaultValue)
        {
            if (dic == null)
            {
                return defaultValue;
            }
            object value;
            if (!dic.TryGetValue(name, out value))
            {
                return defaultValue;
            }
            return ConvertUtilities.ChangeType<T>(value, defaultValue);
        }

        private void FillKeyParameters()
        {
            string entityKey;
            byte[] rowVersion;

            // A "_rowid" carries both key and row version together; the separate EntityKey and
            // RowVersion entries are used only when it is absent.
            string _rowid = GetValue<string>(this._inputDictionary, "_rowid", null);

            if (_rowid == null)
            {
                entityKey = GetValue<string>(this._inputDictionary, "EntityKey", null);
                rowVersion = GetValue<byte[]>(this._inputDictionary, "RowVersion", null);
            }
            else
            {
                ViewPropertyDescriptor.ParseRowId(_rowid, out entityKey, out rowVersion);
            }

            if (entityKey != null)
            {
                this.AddParameterIfMissing("EntityKey", entityKey);
                // An empty row version is treated the same as none and not added.
                if (rowVersion != null && rowVersion.Length > 0)
                {
                    this.AddParameterIfMissing("RowVersion", rowVersion);
                }
            }
        }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        [System.Runtime.Serialization.DataMember]
        public ProjectInvokeParameter[] Parameters
        {
            get
            {
                // Sized from the count, so a null value left in the map would leave a null slot at
                // the end of the array.
                ProjectInvokeParameter[] ps = new ProjectInvokeParameter[this._parameters.Count];
                int i = 0;

                foreach (ProjectInvokeParameter p in this._parameters.Values)
                {
                    if (p == null)
                    {
                        continue;
                    }

                    ps[i++] = p;
                }
                return ps;
            }
            set
            {
                // Assigning replaces all parameters; null yields an empty set.
                this._parameters = new Dictionary<string, ProjectInvokeParameter>(StringComparer.OrdinalIgnoreCase);
                if (value == null)
                {
                    return;
                }
                foreach (ProjectInvokeParameter p in value)
                {
                    if (p == null)
                    {
                        continue;
                    }
                    this.AddParameter(p);
                }
            }
        }

        private void AddParameter(ProjectInvokeParameter parameter)
        {
            // Unnamed parameters are dropped because the map is keyed by name.
            if (parameter.Name == null)
            {
                return;
            }

            if (string.Compare(parameter.Name, "EntityKey", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string s = string.Format("{0}", parameter.Value);
                if (!string.IsNullOrEmpty(s))
                {
                    // An EntityKey carrying a row id keeps only the text before the last
                    // separator, trimmed, which drops the trailing row version part.
                    int i = s.LastIndexOf(ViewPropertyDescriptor.RowIdSeparator);
                    if (i >= 0)
                    {
                        parameter.Value = s.Substring(0, i).Trim();
                    }
                }
            }

            // A later parameter of the same name, ignoring case, replaces the earlier one.
            this._parameters[parameter.Name] = parameter;
        }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>The properties.</value>
        [System.Runtime.Serialization.DataMember]
        public ProjectInvokeProperty[] Properties
        {
            get
            {
                if (this._properties == null)
                {
                    return new ProjectInvokeProperty[0];
                }

                ProjectInvokeProperty[] ps = new ProjectInvokeProperty[this._properties.Count];
                int i = 0;

                foreach (ProjectInvokeProperty p in this._properties.Values)
                {
                    if (p == null)
                    {
                        continue;
                    }

                    ps[i++] = p;
                }
                return ps;
            }
            set
            {
                this._properties = new Dictionary<string, ProjectInvokeProperty>(StringComparer.OrdinalIgnoreCase);
                if (value == null)
                {
                    return;
                }
                foreach (ProjectInvokeProperty p in value)
                {
                    if (p == null)
                    {
                        continue;
                    }

                    // A property with a null name would throw here, since dictionary keys cannot
                    // be null.
                    this._properties[p.Name] = p;
                }
            }
        }
    }
}
