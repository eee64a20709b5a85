/*
 * Backs ASP.NET data-bound controls with a single entity that is loaded, created, saved or deleted
 * through the owner's entity descriptor. Each Execute method builds an EntityDataSourceEventArgs
 * and raises a "-ing" event. It then performs the operation and raises the matching "-ed" event.
 * For insert, delete and update, the values or row version that handlers leave in the arguments
 * are what get applied. Static helpers split an incoming dictionary into key values and a row
 * version, bind values to a load method's parameters by name, and reduce the method's result to
 * one entity. The entity from the latest operation is kept in one shared field, which a select
 * returns as a set of at most one item.
 */
namespace GalreTo.Runtime.SharePoint.WebControls {
    using System;
    using System.Collections;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Web;
    using System.Text;
    using System.Collections.Specialized;
    using System.Reflection;
    using System.Globalization;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Runtime.SharePoint;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebPartPages;

    public class EntityDataSourceView : BaseDataSourceView {
        /// <summary>
        /// GetKeys matches this name case-insensitively and pulls its value out as a row version
        /// instead of keeping it as a key.
        /// </summary>
        internal const string RowVersionDictionaryEntryName = "RowVersion";
        /// <summary>
        /// Overwritten by every Execute call and by nothing else, so it always reflects the latest
        /// operation. ExecuteSelect returns it, and Instance exposes it.
        /// </summary>
        private IGalreToEntity _instance;

        internal EntityDataSourceView(EntityDataSourceControl owner, string viewName)
            : base(owner, viewName) {
        }

        /// <summary>
        /// For Creating, a handler that sets EntityInstance replaces the default creation, and
        /// Created is then not raised.
        /// </summary>
        public event EventHandler<EntityDataSourceEventArgs> Creating;
        public event EventHandler<EntityDataSourceEventArgs> Created;
        public event EventHandler<EntityDataSourceEventArgs> Deleting;
        public event EventHandler<EntityDataSourceEventArgs> Deleted;
        public event EventHandler<EntityDataSourceEventArgs> Inserting;
        public event EventHandler<EntityDataSourceEventArgs> Inserted;
        public event EventHandler<EntityDataSourceEventArgs> Selecting;
        public event EventHandler<EntityDataSourceEventArgs> Selected;
        public event EventHandler<EntityDataSourceEventArgs> Updating;
        public event EventHandler<EntityDataSourceEventArgs> Updated;

        /// <summary>
        /// Each On method raises its event only when a handler is attached. An override that does
        /// not call the base method suppresses the event.
        /// </summary>
        protected virtual void OnCreating(EntityDataSourceEventArgs e) {
            if (this.Creating != null) {
                this.Creating(this, e);
            }
        }

        protected virtual void OnCreated(EntityDataSourceEventArgs e) {
            if (this.Created != null) {
                this.Created(this, e);
            }
        }

        protected virtual void OnDeleting(EntityDataSourceEventArgs e) {
            if (this.Deleting != null) {
                this.Deleting(this, e);
            }
        }

        protected virtual void OnDeleted(EntityDataSourceEventArgs e) {
            if (this.Deleted != null) {
                this.Deleted(this, e);
            }
        }

        protected virtual void OnInserting(EntityDataSourceEventArgs e) {
            if (this.Inserting != null) {
                this.Inserting(this, e);
            }
        }

        protected virtual void OnInserted(EntityDataSourceEventArgs e) {
            if (this.Inserted != null) {
                this.Inserted(this, e);
            }
        }

        protected virtual void OnSelecting(EntityDataSourceEventArgs e) {
            if (this.Selecting != null) {
                this.Selecting(this, e);
            }
        }

        protected virtual void OnSelected(EntityDataSourceEventArgs e) {
            if (this.Selected != null) {
                this.Selected(this, e);
            }
        }

        protected virtual void OnUpdating(EntityDataSourceEventArgs e) {
            if (this.Updating != null) {
                this.Updating(this, e);
            }
        }

        protected virtual void OnUpdated(EntityDataSourceEventArgs e) {
            if (this.Updated != null) {
                this.Updated(this, e);
            }
        }

        /// <summary>
        /// Uses reflection but never enumerates, so a sequence with no Count gives -1.
        /// </summary>
        public static int GetCount(object enumerable) {
            return GetCount(enumerable, false, true);
        }

        /// <summary>
        /// Tries, in order, ICollection.Count, then a public readable instance property named Count
        /// (matched ignoring case), then, if allowed, a full enumeration. It returns -1 when every
        /// allowed step fails. For example, an iterator block with enumerateIfNeeded false yields
        /// -1, and with it true yields its item count.
        /// </summary>
        public static int GetCount(object enumerable, bool enumerateIfNeeded, bool useReflection) {
            // get as ICollection
            ICollection col = enumerable as ICollection;
            if (col != null) {
                return col.Count;
            }

            if (useReflection) {
                PropertyInfo count = enumerable.GetType().GetProperty("Count", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty);
                if (count != null && count.CanRead) {
                    return ConvertUtilities.ChangeType<int>(count.GetValue(enumerable, null), 0);
                }
            }

            if (enumerateIfNeeded) {
                IEnumerable e = enumerable as IEnumerable;
                if (e != null) {
                    int i = 0;
                    // Counting costs one full pass and consumes a one-shot sequence.
                    foreach (object o in e) {
                        i++;
                    }

                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// All four capabilities are advertised unconditionally, so bound controls offer insert,
        /// update, delete and paging counts whatever entity is configured.
        /// </summary>
        public override bool CanDelete {
            get {
                return true;
            }
        }

        public override bool CanInsert {
            get {
                return true;
            }
        }

        public override bool CanRetrieveTotalRowCount {
            get {
                return true;
            }
        }

        public override bool CanUpdate {
            get {
                return true;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when there is no owner or no entity descriptor. If a
        /// Creating handler supplies an instance, it must be assignable to the descriptor's
        /// EntityType or an exception naming both types is thrown. That instance is returned as is.
        /// Otherwise the owner's EntityPart creates the entity and Created is raised with it.
        /// </summary>
        public IGalreToEntity CreateInstance(DataSourceOperation operation) {
            if (this.Owner == null) {
                throw new InvalidOperationException();
            }

            if (this.Owner.Entity == null) {
                throw new InvalidOperationException();
            }

            EntityDataSourceEventArgs arguments = new EntityDataSourceEventArgs(operation);
            OnCreating(arguments);

            if (arguments.EntityInstance != null) {
                if (!this.Owner.Entity.EntityType.IsAssignableFrom(arguments.EntityInstance.GetType())) {
                    throw new GalreToRuntimeSharePointException(GalreTo.Runtime.SharePoint.Resources.SR.GetString("unexpectedType", arguments.EntityInstance.GetType().FullName, this.Owner.Entity.EntityType.FullName));
                }

                return arguments.EntityInstance;
            }

            IGalreToEntity instance = this.Owner.EntityPart.CreateInstance(this);
            arguments.EntityInstance = instance;
            OnCreated(arguments);
            return instance;
        }

        /// <summary>
        /// Null before any operation, and after a load that finds nothing.
        /// </summary>
        public IGalreToEntity Instance {
            get {
                return _instance;
            }
        }

        /// <summary>
        /// Returns 1 when Save reports success and 0 otherwise. Inserted is raised in both cases,
        /// so handlers also see failed saves.
        /// </summary>
        protected override int ExecuteInsert(IDictionary values) {
            _instance = CreateInstance(DataSourceOperation.Insert);

            EntityDataSourceEventArgs localArguments = new EntityDataSourceEventArgs(DataSourceOperation.Insert);
            localArguments.EntityInstance = _instance;
            localArguments.Values = values;
            OnInserting(localArguments);

            // Reads Values back from the arguments rather than the parameter, so a dictionary
            // substituted by an Inserting handler is the one copied.
            this.Owner.Entity.CopyFrom(_instance, localArguments.Values);
            bool result = _instance.Save();

            OnInserted(localArguments);

            if (!result) {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Uses the descriptor's LoadByKeyMethod.
        /// </summary>
        public static IGalreToEntity Load(Control caller, GalreToEntityDescriptor entity, IDictionary arguments) {
            return Load(caller, entity, null, arguments);
        }

        /// <summary>
        /// Binds each parameter of the chosen static method by parameter name and invokes it with
        /// no target. When that method is LoadByKeyMethod, arguments first pass through GetKeys,
        /// which drops reserved entries and the row version. Entity-typed parameters receive an
        /// entity, and all others are converted with the current UI culture. A null method falls
        /// back to LoadByKeyMethod.
        /// </summary>
        public static IGalreToEntity Load(Control caller, GalreToEntityDescriptor entity, GalreToMethodDescriptor method, IDictionary arguments) {
            if (entity == null) {
                throw new ArgumentNullException("entity");
            }

            if (method == null) {
                method = entity.LoadByKeyMethod;
            }

            IDictionary keys = null;

            // Reference comparison, true when no method was given or the given one is the
            // descriptor's own key loader.
            if (method == entity.LoadByKeyMethod) {
                keys = GetKeys(arguments);
            }

            object[] parameters = new object[method.MethodInfoParameters.Length];

            for (int i = 0; i < method.MethodInfoParameters.Length; i++) {
                object value;

                if (keys != null) {
                    // The filtered keys use a case-insensitive OrderedDictionary, so parameter
                    // "id" finds key "ID". A missing key gives null.
                    value = keys[method.MethodInfoParameters[i].Name];
                }
                else if (arguments == null) {
                    value = null;
                }
                else {
                    // Here the caller's dictionary does the lookup, so name casing must match
                    // unless that dictionary ignores case.
                    value = arguments[method.MethodInfoParameters[i].Name];
                }

                // Looking up the parameter type's full name in the project decides whether the
                // parameter is itself an entity.
                GalreToEntityDescriptor entityDescriptor = entity.Project.GetEntity(method.MethodInfoParameters[i].ParameterType.FullName);

                if (entityDescriptor != null && value != null) {
                    IGalreToEntity paramEntity = value as IGalreToEntity;

                    if (paramEntity == null) {
                        // A non-entity value is turned into an entity through its string form. For
                        // example, 42 becomes LoadByEntityKey(..., "42"), and an empty string
                        // yields null.
                        paramEntity = LoadByEntityKey(caller, entityDescriptor, value.ToString());
                    }

                    parameters[i] = paramEntity;
                }
                else {
                    parameters[i] = ConvertUtilities.ChangeType(value, method.MethodInfoParameters[i].ParameterType, CultureInfo.CurrentUICulture);
                }
            }

            return CoerceEntity(method.Invoke(null, parameters));
        }

        /// <summary>
        /// Null gives null and an entity gives itself. Any other enumerable gives its first item as
        /// an entity, or null when it is empty or that item is not an entity; later items are
        /// ignored. A string counts as enumerable, so it yields null. Anything else throws with its
        /// type name.
        /// </summary>
        public static IGalreToEntity CoerceEntity(object obj) {
            if (obj == null) {
                return null;
            }

            IGalreToEntity entity = obj as IGalreToEntity;

            if (entity != null) {
                return entity;
            }

            IEnumerable enumerable = obj as IEnumerable;

            if (enumerable != null) {
                foreach (object item in enumerable) {
                    return item as IGalreToEntity;
                }

                return null;
            }

            throw new GalreToRuntimeSharePointException(GalreTo.Runtime.SharePoint.Resources.SR.GetString("cannotCoerceAsEntity", obj.GetType().FullName));
        }

        /// <summary>
        /// A null or empty key returns null without any call. Otherwise it invokes a public static
        /// LoadByEntityKey on the entity type by reflection, with the key as the single argument.
        /// </summary>
        public static IGalreToEntity LoadByEntityKey(Control caller, GalreToEntityDescriptor entity, string entityKey) {
            if (entity == null) {
                throw new ArgumentNullException("entity");
            }

            if (String.IsNullOrEmpty(entityKey)) {
                return null;
            }

            return CoerceEntity(entity.EntityType.InvokeMember("LoadByEntityKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, new object[] { entityKey }));
        }

        /// <summary>
        /// Builds a new instance with Activator, which requires a public parameterless constructor.
        /// It copies the whole keys dictionary onto it, sets the row version extracted by GetKeys,
        /// and calls Delete. The filtered keys themselves are not used here.
        /// </summary>
        public static bool Delete(Control caller, GalreToEntityDescriptor entity, IDictionary keys) {
            if (entity == null) {
                throw new ArgumentNullException("entity");
            }

            if (keys == null) {
                throw new ArgumentNullException("keys");
            }

            IGalreToEntity instance = (IGalreToEntity)Activator.CreateInstance(entity.EntityType);

            entity.CopyFrom(instance, keys);

            byte[] rowversion;
            GetKeys(keys, out rowversion);
            entity.SetRowVersion(instance, rowversion);

            return instance.Delete();
        }

        /// <summary>
        /// Same filtering, with the row version discarded.
        /// </summary>
        public static IDictionary GetKeys(IDictionary dictionary) {
            byte[] dummy;
            return GetKeys(dictionary, out dummy);
        }

        /// <summary>
        /// Always returns a new case-insensitive ordered dictionary, never null. Null names, names
        /// starting with ":", and the exact names "_method", "_methodObject" and "_entity" are
        /// skipped. For a RowVersion entry, a byte array is taken as is, a string is read as
        /// hexadecimal, and any other value leaves rowVersion null. Example: {ID=5,
        /// rowversion="00FF", ":page"=2} gives keys {ID=5} and rowVersion from "00FF".
        /// </summary>
        public static IDictionary GetKeys(IDictionary dictionary, out byte[] rowVersion) {
            OrderedDictionary keys = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);

            if (dictionary == null) {
                rowVersion = null;
                return keys;
            }

            rowVersion = null;

            foreach (DictionaryEntry entry in dictionary) {
                // A non-string key makes this cast throw InvalidCastException.
                string name = (string)entry.Key;

                if (name == null || name.StartsWith(":") || name == "_method" || name == "_methodObject" || name == "_entity") {
                    continue;
                }

                if (String.Compare(name, RowVersionDictionaryEntryName, StringComparison.OrdinalIgnoreCase) == 0) {
                    byte[] by = entry.Value as byte[];

                    if (by != null) {
                        rowVersion = by;
                        continue;
                    }

                    string st = entry.Value as string;

                    if (st != null) {
                        rowVersion = ConvertUtilities.ToBytesFromHexa(st);
                    }

                    continue;
                }

                // Because the comparer ignores case, a later name differing only in case
                // overwrites an earlier one.
                keys[entry.Key] = entry.Value;
            }

            return keys;
        }

        /// <summary>
        /// Key values and the row version are separated for handlers, but Values carries the whole
        /// unfiltered keys dictionary. OldValues only reaches handlers.
        /// </summary>
        protected override int ExecuteDelete(IDictionary keys, IDictionary oldValues) {
            _instance = CreateInstance(DataSourceOperation.Delete);

            EntityDataSourceEventArgs localArguments = new EntityDataSourceEventArgs(DataSourceOperation.Delete);
            localArguments.EntityInstance = _instance;

            byte[] rowVersion;
            localArguments.Keys = GetKeys(keys, out rowVersion);
            localArguments.RowVersion = rowVersion;
            localArguments.Values = keys;

            localArguments.OldValues = oldValues;
            OnDeleting(localArguments);

            // Values and RowVersion are read back after Deleting, so handler changes to either
            // reach the entity before Delete.
            Owner.Entity.CopyFrom(_instance, localArguments.Values);
            Owner.Entity.SetRowVersion(_instance, localArguments.RowVersion);

            // Returns 1 or 0 from the Delete result, and Deleted is raised either way.
            bool result = _instance.Delete();

            OnDeleted(localArguments);

            if (!result) {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// With no key values left after filtering, a fresh instance is created. Otherwise the
        /// entity is loaded through LoadByKeyMethod between Selecting and Selected, and the row
        /// version is carried only in those arguments. Then Updating runs, the possibly replaced
        /// Values are copied, Save runs and Updated is raised. The result is 1 or 0.
        /// </summary>
        protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues) {
            if (this.Owner == null) {
                throw new InvalidOperationException();
            }

            if (this.Owner.Entity == null) {
                throw new InvalidOperationException();
            }

            byte[] rowVersion;
            IDictionary keyValues = GetKeys(keys, out rowVersion);

            // GetKeys never returns null, so in practice only the count decides.
            if (keyValues == null || keyValues.Count == 0) {
                _instance = CreateInstance(DataSourceOperation.Update);
            }
            else {
                EntityDataSourceEventArgs selectArgs = new EntityDataSourceEventArgs(DataSourceOperation.Update);
                selectArgs.EntityInstance = null;
                selectArgs.Keys = keyValues;
                selectArgs.RowVersion = rowVersion;
                OnSelecting(selectArgs);
                _instance = Load(this.Owner, this.Owner.Entity, keyValues);
                selectArgs.EntityInstance = _instance;
                OnSelected(selectArgs);

                if (_instance == null) {
                    // Lists the keys for the error message, for example "ID=5, Code=A".
                    StringBuilder buffer = new StringBuilder();

                    foreach (DictionaryEntry entry in keyValues) {
                        if (buffer.Length > 0) {
                            buffer.Append(", ");
                        }

                        buffer.Append(entry.Key + "=" + entry.Value);
                    }

                    throw new GalreToRuntimeSharePointException(GalreTo.Runtime.SharePoint.Resources.SR.GetString("entityNotFound", this.Owner.Entity.EntityType.FullName, buffer.ToString()));
                }
            }

            EntityDataSourceEventArgs eventArguments = new EntityDataSourceEventArgs(DataSourceOperation.Update);
            eventArguments.EntityInstance = _instance;

            eventArguments.Values = values;
            OnUpdating(eventArguments);
            this.Owner.Entity.CopyFrom(_instance, eventArguments.Values);

            bool result = _instance.Save();

            OnUpdated(eventArguments);

            if (!result) {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Returns null without an owner. Loads through the owner's Method, where null falls back
        /// to the key loader, and the owner's Values. The DataSourceSelectArguments do not affect
        /// the load.
        /// </summary>
        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments) {
            if (this.Owner == null) {
                return null;
            }

            if (this.Owner.Entity != null) {
                try {
                    EntityDataSourceEventArgs localArguments = new EntityDataSourceEventArgs(DataSourceOperation.Select);

                    localArguments.EntityInstance = null;
                    byte[] rowVersion;
                    // Keys and the row version are computed only for Selecting handlers, because
                    // Load derives its own keys from Owner.Values.
                    localArguments.Keys = GetKeys(this.Owner.Values, out rowVersion);
                    localArguments.RowVersion = rowVersion;
                    localArguments.Values = this.Owner.Values;
                    OnSelecting(localArguments);

                    _instance = Load(this.Owner, this.Owner.Entity, this.Owner.Method, this.Owner.Values);
                    localArguments.EntityInstance = _instance;
                    OnSelected(localArguments);
                }
                catch (Exception ex) {
                    StringBuilder buffer = new StringBuilder();

                    if (this.Owner.Values != null) {
                        foreach (DictionaryEntry entry in this.Owner.Values) {
                            string name = entry.Key != null ? entry.Key.ToString() : null;

                            // The filter is case-sensitive and does not skip RowVersion, so that
                            // entry still appears in the message.
                            if (name != null && (name.StartsWith(":") || name == "_entity" || name == "_methodObject" || name == "_method")) {
                                continue;
                            }

                            if (buffer.Length > 0) {
                                buffer.Append(',');
                            }

                            // Each entry renders as name and type, for example
                            // "ID(System.String)=5(System.Int32)".
                            buffer.Append(entry.Key + "(" + (entry.Key == null ? null : entry.Key.GetType().FullName) + ")");
                            buffer.Append('=');
                            buffer.Append(entry.Value + "(" + (entry.Value == null ? null : entry.Value.GetType().FullName) + ")");
                        }
                    }

                    string entityType = null;

                    // entityType stays null when there is no EntityPart.
                    if (this.Owner.EntityPart != null && this.Owner.Entity != null) {
                        entityType = this.Owner.Entity.EntityType.FullName;
                    }

                    throw new GalreToRuntimeSharePointException(GalreTo.Runtime.SharePoint.Resources.SR.GetString("cannotInvokeMethod", "Load(" + buffer + ")", entityType), ex);
                }
            }

            // Holds zero or one item. When Owner.Entity is null nothing is loaded, so whatever an
            // earlier operation left in _instance is returned.
            GalreToSet list = new GalreToSet();

            if (_instance != null) {
                list.Add(_instance);
            }

            return list;
        }
    }
}
