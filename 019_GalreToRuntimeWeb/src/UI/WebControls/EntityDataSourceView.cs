/*
 * Backs a data-bound control with entity operations. Selects call a named load method of the
 * entity through reflection, and inserts, updates and deletes work on single instances that the
 * descriptor resolved from TypeName creates or loads. Select fills the method's arguments from the
 * declared Parameters and the request values that GetValues gathers, and it flattens the method's
 * result into a list. Writes pass through LoadOrCreate and Save, which raise their events in a
 * fixed order, and handlers may cancel at each step. Each Execute method hands exceptions to the
 * Error event or rethrows them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Model;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// The view of an <see cref="EntityDataSource"/>: selects through an entity method, and inserts, updates and deletes through the entity instances.
    /// </summary>
    public class EntityDataSourceView : DataSourceView, IStateManager
    {
        /// <summary>
        /// The owning control, passed to the parameters when their values are read.
        /// </summary>
        private readonly EntityDataSource _owner;
        private ParameterCollection _parameters;
        /// <summary>
        /// Set by TrackViewState, so a parameter collection created later starts tracking at once.
        /// </summary>
        private bool _tracking;
        /// <summary>
        /// Cached descriptor, cleared whenever TypeName changes.
        /// </summary>
        private EntityDescriptor _entityDescriptor;
        private string _typeName;

        public event EventHandler<EntityDataSourceErrorEventArgs> Error;
        public event EventHandler<EntityDataSourceCreatingEventArgs> Creating;
        public event EventHandler<EntityDataSourceEventArgs> Deleted;
        public event EventHandler<EntityDataSourceEventArgs> Deleting;
        public event EventHandler<EntityDataSourceEventArgs> Copying;
        public event EventHandler<EntityDataSourceEventArgs> Saved;
        public event EventHandler<EntityDataSourceEventArgs> Saving;
        public event EventHandler<EntityDataSourceMethodCalledEventArgs> MethodCalled;
        public event EventHandler<EntityDataSourceMethodCallingEventArgs> MethodCalling;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityDataSourceView"/> class.
        /// </summary>
        /// <param name="owner">The data source that owns the view.</param>
        public EntityDataSourceView(EntityDataSource owner) : base(owner, "DefaultView")
        {
            _owner = owner;
            Method = string.Empty;
            // Updates load the stored entity by default. Deletes do not, because LoadBeforeDelete
            // stays false.
            LoadBeforeSave = true;
            MethodOptions = MethodDescriptorOptions.Save | MethodDescriptorOptions.PageLoad;
            PageSize = EntityDataSource.DefaultPageSize;
            CreateInstanceMappings = string.Empty;
        }

        public string Method { get; set; }
        public bool LoadBeforeSave { get; set; }
        public bool LoadBeforeDelete { get; set; }
        public bool AddFakeRowIfEmpty { get; set; }
        public AutoParametersModes AutoParametersModes { get; set; }
        public string AutoParametersPrefix { get; set; }
        public MethodDescriptorOptions MethodOptions { get; set; }
        public int PageSize { get; set; }
        public string CreateInstanceMappings { get; set; }

        public string TypeName
        {
            get
            {
                return _typeName ?? string.Empty;
            }
            set
            {
                _typeName = value;
                // Dropping the cache makes the next EntityDescriptor read resolve the new type
                // name.
                _entityDescriptor = null;
            }
        }

        /// <summary>
        /// Gets the descriptor of the entity named by <see cref="TypeName"/>, or null when no type is named.
        /// </summary>
        public EntityDescriptor EntityDescriptor
        {
            get
            {
                // Resolved only on first use and only when a type name is set, so an empty
                // TypeName leaves the descriptor null.
                if (_entityDescriptor == null && !string.IsNullOrEmpty(_typeName))
                {
                    _entityDescriptor = ProjectDescriptor.Current.GetEntityDescriptor(_typeName, true);
                }
                return _entityDescriptor;
            }
        }

        public ParameterCollection Parameters
        {
            get
            {
                if (_parameters == null)
                {
                    _parameters = new ParameterCollection();
                    // Any change to a parameter raises DataSourceViewChanged, so bound controls
                    // select again.
                    _parameters.ParametersChanged += delegate { OnDataSourceViewChanged(EventArgs.Empty); };
                    // Keeps the collection in step when it is created after tracking has already
                    // begun.
                    if (_tracking)
                    {
                        ((IStateManager)_parameters).TrackViewState();
                    }
                }
                return _parameters;
            }
        }

        public override bool CanDelete { get { return true; } }
        public override bool CanInsert { get { return true; } }
        public override bool CanUpdate { get { return true; } }
        public override bool CanPage { get { return true; } }

        /// <summary>
        /// Gets the values of the parameters, then those of the request named by <see cref="AutoParametersModes"/> (with <see cref="AutoParametersPrefix"/> cut off).
        /// </summary>
        protected virtual IOrderedDictionary GetValues()
        {
            // Keys match case-insensitively, so "Id" and "ID" are one value.
            IOrderedDictionary values = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
            HttpContext context = HttpContext.Current;
            if (_parameters != null)
            {
                foreach (DictionaryEntry entry in _parameters.GetValues(context, _owner))
                {
                    values[entry.Key] = entry.Value;
                }
            }

            // Returns only the declared parameters when no request source is chosen or when there
            // is no HTTP context.
            if (AutoParametersModes == AutoParametersModes.None || context == null)
                return values;

            // Sources are read in the order query string, form, cookies, session. Since
            // AddAutoValue keeps the first value, a query string value hides a form value of the
            // same name.
            if ((AutoParametersModes & AutoParametersModes.QueryString) != 0)
                AddAutoValues(values, context.Request.QueryString);
            if ((AutoParametersModes & AutoParametersModes.Form) != 0)
                AddAutoValues(values, context.Request.Form);
            if ((AutoParametersModes & AutoParametersModes.Cookie) != 0)
            {
                foreach (string name in context.Request.Cookies.AllKeys)
                {
                    AddAutoValue(values, name, context.Request.Cookies[name].Value);
                }
            }
            if ((AutoParametersModes & AutoParametersModes.Session) != 0 && context.Session != null)
            {
                foreach (string name in context.Session.Keys)
                {
                    AddAutoValue(values, name, context.Session[name]);
                }
            }
            return values;
        }

        private void AddAutoValues(IOrderedDictionary values, System.Collections.Specialized.NameValueCollection collection)
        {
            foreach (string name in collection.AllKeys)
            {
                AddAutoValue(values, name, collection[name]);
            }
        }

        private void AddAutoValue(IOrderedDictionary values, string name, object value)
        {
            if (name == null)
                return;

            // Example: with prefix "p_", "P_Id=5" becomes "Id" = 5, and "Other=1" is ignored.
            string prefix = AutoParametersPrefix;
            if (!string.IsNullOrEmpty(prefix))
            {
                if (!name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return;

                // A name equal to the prefix itself yields an empty key.
                name = name.Substring(prefix.Length);
            }

            // Declared parameters win over request values.
            if (!values.Contains(name))
            {
                values[name] = value;
            }
        }

        /// <summary>
        /// Returns null when no mappings are set, and Save then uses the plain copy.
        /// </summary>
        private IDictionary<Type, Type> GetCreateInstanceTypeMappings()
        {
            // "BaseType=DerivedType;OtherType=OtherDerivedType"
            if (string.IsNullOrEmpty(CreateInstanceMappings))
                return null;

            Dictionary<Type, Type> mappings = new Dictionary<Type, Type>();
            // Empty entries are dropped, so a trailing ';' is harmless.
            foreach (string pair in CreateInstanceMappings.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] types = pair.Split('=');
                // A pair without exactly one '=' is skipped silently.
                if (types.Length == 2)
                {
                    // Type names match case-insensitively and an unknown name throws. A repeated
                    // base type keeps its last mapping.
                    mappings[BuildManager.GetType(types[0].Trim(), true, true)] = BuildManager.GetType(types[1].Trim(), true, true);
                }
            }
            return mappings;
        }

        protected virtual bool OnError(Exception exception, Type expectedResultType, out object result)
        {
            result = null;
            EventHandler<EntityDataSourceErrorEventArgs> handler = Error;
            // Returning false with no handler makes the callers rethrow the exception.
            if (handler == null)
                return false;

            EntityDataSourceErrorEventArgs e = new EntityDataSourceErrorEventArgs(exception, expectedResultType);
            handler(this, e);
            // The handler's Result becomes the operation's result, and the callers turn a wrong
            // type into 0 or null.
            result = e.Result;
            return true;
        }

        protected virtual IGalreToEntity CreateInstance()
        {
            IGalreToEntity instance = EntityDescriptor.CreateInstance();
            EventHandler<EntityDataSourceCreatingEventArgs> handler = Creating;
            if (handler != null)
            {
                EntityDataSourceCreatingEventArgs e = new EntityDataSourceCreatingEventArgs(instance);
                handler(this, e);
                // A Creating handler may replace the instance the descriptor built.
                instance = e.NewInstance;
            }
            return instance;
        }

        /// <summary>
        /// Returns false when a handler set Cancel, which tells the caller to stop.
        /// </summary>
        private bool Raise(EventHandler<EntityDataSourceEventArgs> handler, EntityDataSourceEventArgs e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
            return !e.Cancel;
        }

        private IGalreToEntity LoadOrCreate(IDictionary keys, bool load)
        {
            // When load is false, nothing is looked up and a new instance is always made.
            IGalreToEntity instance = load ? EntityDescriptor.LoadOrCreateInstance(keys) : null;
            if (instance == null || instance.EntityState == GalreToEntityState.Created)
            {
                // Nothing stored under these keys (or no load asked): a new instance carries them.
                instance = CreateInstance();
                // A fresh instance gets the keys copied onto it, so saving it targets those keys.
                if (keys != null)
                {
                    EntityDescriptor.CopyFrom(instance, keys);
                }
            }
            return instance;
        }

        private int Save(IGalreToEntity instance, IDictionary keys, IDictionary values, IDictionary oldValues)
        {
            EntityDataSourceEventArgs e = new EntityDataSourceEventArgs(instance, keys, values, oldValues);
            // Cancelling Copying returns 0 before any value reaches the instance.
            if (!Raise(Copying, e))
                return 0;

            // The mappings are parsed again on every save.
            IDictionary<Type, Type> mappings = GetCreateInstanceTypeMappings();
            if (mappings != null)
            {
                EntityDescriptor.CopyFrom(instance, values, true, mappings);
            }
            else
            {
                EntityDescriptor.CopyFrom(instance, values);
            }

            // Cancelling Saving returns 0 after the values were copied but before anything is
            // stored.
            if (!Raise(Saving, e))
                return 0;

            // The row count is 1 or 0 and depends only on whether Save succeeded. Saved handlers
            // see it in e.AffectedRows.
            e.AffectedRows = instance.Save() ? 1 : 0;
            Raise(Saved, e);
            // Fires even when Save returned false.
            OnDataSourceViewChanged(EventArgs.Empty);
            return e.AffectedRows;
        }

        protected override int ExecuteInsert(IDictionary values)
        {
            try
            {
                // No keys are passed, so only the values are copied onto a new instance.
                return Save(CreateInstance(), null, values, null);
            }
            catch (Exception ex)
            {
                object result;
                if (!OnError(ex, typeof(int), out result))
                    throw;

                return result is int ? (int)result : 0;
            }
        }

        protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
        {
            try
            {
                // With LoadBeforeSave set, the stored entity is updated. Otherwise, or when
                // nothing is stored under the keys, a new instance carrying the keys is saved.
                return Save(LoadOrCreate(keys, LoadBeforeSave), keys, values, oldValues);
            }
            catch (Exception ex)
            {
                object result;
                if (!OnError(ex, typeof(int), out result))
                    throw;

                return result is int ? (int)result : 0;
            }
        }

        protected override int ExecuteDelete(IDictionary keys, IDictionary oldValues)
        {
            try
            {
                // Without LoadBeforeDelete, Delete runs on a new instance that holds only the
                // keys.
                IGalreToEntity instance = LoadOrCreate(keys, LoadBeforeDelete);
                EntityDataSourceEventArgs e = new EntityDataSourceEventArgs(instance, keys, null, oldValues);
                if (!Raise(Deleting, e))
                    return 0;

                // Deleting may cancel before this step and returns 0 when it does.
                e.AffectedRows = instance.Delete() ? 1 : 0;
                Raise(Deleted, e);
                OnDataSourceViewChanged(EventArgs.Empty);
                return e.AffectedRows;
            }
            catch (Exception ex)
            {
                object result;
                if (!OnError(ex, typeof(int), out result))
                    throw;

                return result is int ? (int)result : 0;
            }
        }

        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            try
            {
                // An empty Method falls back to the load method named "PageLoadAll".
                string name = string.IsNullOrEmpty(Method) ? "PageLoadAll" : Method;
                MethodDescriptor md = EntityDescriptor.GetMethodDescriptor(name, MethodOptions, Type.EmptyTypes, true);

                int pageSize = PageSize;
                int pageIndex = 0;
                // Paging from the control overrides PageSize. Example: MaximumRows 10 and
                // StartRowIndex 25 give page 2 (25 / 10, rounded down), which is rows 20 to 29.
                if (arguments != null && arguments.MaximumRows > 0)
                {
                    pageSize = arguments.MaximumRows;
                    pageIndex = arguments.StartRowIndex / pageSize;
                }

                IEnumerable res = Select(this, md, GetValues(), pageIndex, pageSize, new PageOptions(pageIndex, pageSize), AddFakeRowIfEmpty);
                if (arguments != null && arguments.RetrieveTotalRowCount)
                {
                    // The count is taken from the list Select returned.
                    arguments.TotalRowCount = Count(res);
                }
                return res;
            }
            catch (Exception ex)
            {
                object result;
                if (!OnError(ex, typeof(IEnumerable), out result))
                    throw;

                // An Error result that is not enumerable becomes null.
                return result as IEnumerable;
            }
        }

        private static int Count(IEnumerable enumerable)
        {
            // Lists are counted without enumerating them, and any other sequence is walked once.
            ICollection collection = enumerable as ICollection;
            if (collection != null)
                return collection.Count;

            int count = 0;
            foreach (object o in enumerable)
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Calls a load method and returns its result as a list. Parameters named pageIndex, pageSize and pageOptions get the paging values, the others the values of the same name.
        /// </summary>
        /// <param name="view">The view whose MethodCalling and MethodCalled events are raised; may be null.</param>
        public static IEnumerable Select(EntityDataSourceView view, MethodDescriptor md, IOrderedDictionary values, int pageIndex, int pageSize, PageOptions pageOptions, bool addFakeRowIfEmpty)
        {
            if (md == null)
                throw new ArgumentNullException("md");

            // One argument is built per method parameter, in declaration order.
            ParameterInfo[] infos = md.Method.GetParameters();
            object[] parameters = new object[infos.Length];
            for (int i = 0; i < infos.Length; i++)
            {
                string name = infos[i].Name;
                object value = null;
                // A value with the parameter's name comes first. After that the names pageIndex
                // and pageSize are tried, and then any parameter of type PageOptions. A parameter
                // matching none of these gets null.
                if (values != null && values.Contains(name))
                {
                    value = values[name];
                }
                else if (string.Equals(name, "pageIndex", StringComparison.OrdinalIgnoreCase))
                {
                    value = pageIndex;
                }
                else if (string.Equals(name, "pageSize", StringComparison.OrdinalIgnoreCase))
                {
                    value = pageSize;
                }
                else if (infos[i].ParameterType == typeof(PageOptions))
                {
                    value = pageOptions;
                }
                // Each value, including null, is converted to the parameter's type.
                parameters[i] = ConvertUtilities.ChangeType(value, infos[i].ParameterType, null);
            }

            if (view != null && view.MethodCalling != null)
            {
                EntityDataSourceMethodCallingEventArgs calling = new EntityDataSourceMethodCallingEventArgs(md, null, parameters);
                view.MethodCalling(view, calling);
                // A cancelled call returns an empty list and never invokes the method.
                if (calling.Cancel)
                    return new ArrayList();

                // A MethodCalling handler may substitute the argument array.
                parameters = calling.Parameters;
            }

            // Invoked with a null target, so the method is called as a static method.
            object result = md.Invoke(null, parameters);

            if (view != null && view.MethodCalled != null)
            {
                view.MethodCalled(view, new EntityDataSourceMethodCalledEventArgs(md, null, parameters, result));
            }

            ArrayList list = new ArrayList();
            IEnumerable enumerable = result as IEnumerable;
            // A string is enumerable but is kept as a single item rather than split into
            // characters.
            if (enumerable != null && !(result is string))
            {
                foreach (object o in enumerable)
                {
                    list.Add(o);
                }
            }
            else if (result != null)
            {
                // A single non-list result becomes a one-item list, and a null result leaves the
                // list empty.
                list.Add(result);
            }

            // An empty grid shows nothing, not even its header: a blank instance gives it one row.
            if (list.Count == 0 && addFakeRowIfEmpty)
            {
                // Built by the entity descriptor directly, so the view's Creating event is not
                // raised.
                list.Add(md.Entity.CreateInstance());
            }
            return list;
        }

        #region IStateManager Members

        bool IStateManager.IsTrackingViewState
        {
            get
            {
                return _tracking;
            }
        }

        void IStateManager.LoadViewState(object state)
        {
            // Reading Parameters creates the collection if needed before state is loaded into it.
            if (state != null)
            {
                ((IStateManager)Parameters).LoadViewState(state);
            }
        }

        object IStateManager.SaveViewState()
        {
            // Returns null when the parameters were never touched.
            return _parameters != null ? ((IStateManager)_parameters).SaveViewState() : null;
        }

        void IStateManager.TrackViewState()
        {
            // Setting the flag first makes a collection created later track too.
            _tracking = true;
            if (_parameters != null)
            {
                ((IStateManager)_parameters).TrackViewState();
            }
        }

        #endregion
    }
}
