using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace GalreTo.Runtime
{
    /// <summary>
    /// Defines an object that can write a trace of itself.
    /// </summary>
    public interface ITraceable
    {
        /// <summary>Writes a trace of the object.</summary>
        void Trace(IndentedTextWriter writer);
    }

    /// <summary>
    /// Defines an object of the generated object model.
    /// </summary>
    public interface IGalreToObject
    {
        /// <summary>Writes a trace of the object.</summary>
        void Trace(IndentedTextWriter writer);
    }

    /// <summary>
    /// Defines the states of an entity.
    /// </summary>
    public enum GalreToEntityState
    {
        Unchanged,
        Created,
        Modified,
        ToBeDeleted,
        Deleted,
        ToBeUnlinked,
        New = Created,
    }

    /// <summary>
    /// Defines an entity of the generated object model.
    /// </summary>
    public interface IGalreToEntity : IGalreToObject
    {
        /// <summary>Gets or sets the serialized entity key.</summary>
        string EntityKey { get; set; }

        /// <summary>Gets the entity display name.</summary>
        string EntityDisplayName { get; }

        /// <summary>Reads the entity from the current record of a reader.</summary>
        void ReadRecord(IDataReader reader);

        /// <summary>Gets or sets the entity state.</summary>
        GalreToEntityState EntityState { get; set; }

        /// <summary>Saves the entity.</summary>
        bool Save();

        /// <summary>Deletes the entity.</summary>
        bool Delete();

        /// <summary>Validates the entity and throws on failure.</summary>
        void Validate();
    }

    /// <summary>
    /// Defines an entity held in a keyed collection (set type Lazy or Full); TKey is the type of
    /// its collection key property.
    /// </summary>
    public interface IGalreToCollectionEntity<TKey> : IGalreToEntity
    {
    }

    /// <summary>
    /// Defines a light entity filled from a data reader.
    /// </summary>
    public interface IGalreToLightEntity
    {
        /// <summary>Reads the current record of a reader.</summary>
        void ReadRecord(IDataReader reader);
    }

    /// <summary>
    /// Defines a set of entities.
    /// </summary>
    public interface IGalreToSet : IGalreToObject, IEnumerable
    {
        /// <summary>Gets the number of entities.</summary>
        int Count { get; }

        /// <summary>Removes all entities.</summary>
        void Clear();
    }

    /// <summary>
    /// Defines a graph of objects that loads its content on demand.
    /// </summary>
    public interface IGalreToGraph : IGalreToObject
    {
        /// <summary>Loads all the content of the graph.</summary>
        void LoadContent();
    }

    /// <summary>
    /// Defines an object that serializes itself for persistence.
    /// </summary>
    public interface IGalreToSerializable
    {
        /// <summary>Serializes the object.</summary>
        object Serialize(PersistenceSerializationMode mode);

        /// <summary>Deserializes the object.</summary>
        void Deserialize(object value, PersistenceSerializationMode mode);
    }

    /// <summary>
    /// Defines an object exposing an entity.
    /// </summary>
    public interface IGalreToEntitySource
    {
        /// <summary>Gets the entity.</summary>
        IGalreToEntity Entity { get; }

        /// <summary>Loads the entity named by values (its key values).</summary>
        void LoadEntity(IDictionary values);

        /// <summary>Creates a new entity.</summary>
        void NewEntity();

        /// <summary>Saves the entity.</summary>
        void SaveEntity();

        /// <summary>Deletes the entity.</summary>
        void DeleteEntity();
    }

    /// <summary>
    /// Defines an object exposing a set of entities.
    /// </summary>
    public interface IGalreToSetSource
    {
        /// <summary>Gets the set.</summary>
        IGalreToSet Set { get; }

        /// <summary>Loads a page of the set.</summary>
        void LoadSet(IDictionary values, int index, int size, PageOptions options);
    }

    /// <summary>
    /// Represents a set of entities of any type.
    /// </summary>
    public class GalreToSet : System.Collections.ObjectModel.Collection<object>, IGalreToSet
    {
        /// <summary>Writes a trace of the items.</summary>
        public virtual void Trace(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            foreach (object item in this)
            {
                writer.WriteLine(item);
            }
        }
    }

    /// <summary>
    /// Represents the method that handles an entity action event.
    /// </summary>
    public delegate void GalreToEntityActionEventHandler(object sender, GalreToEntityActionEventArgs e);

    /// <summary>
    /// Defines the actions raised by entities.
    /// </summary>
    public enum GalreToEntityAction
    {
        None,
        Defined,
        Custom,
        ReadRecord,
        RaiseLoaded,
        Saving,
        Saved,
        Deleting,
        Deleted,
        PostValidation,
        ForeignValidation,
        OnCopied,
        OnCopiedFrom,
    }

    /// <summary>
    /// Defines an object that validates itself.
    /// </summary>
    public interface IGalreToValidator
    {
        /// <summary>Validates the object, adding failures to the results.</summary>
        void Validate(System.Globalization.CultureInfo culture, IList<GalreToValidationException> results);
    }

    /// <summary>
    /// Defines an object whose members can be validated one by one.
    /// </summary>
    public interface IGalreToMemberValidator
    {
        /// <summary>Validates a member.</summary>
        string Validate(System.Globalization.CultureInfo culture, string memberName);
    }

    /// <summary>
    /// Defines an object that builds a summary of its validation failures.
    /// </summary>
    public interface IGalreToSummaryValidator
    {
        /// <summary>Validates the object and returns the summary of failures, or null.</summary>
        string Validate(System.Globalization.CultureInfo culture);
    }

    /// <summary>
    /// Defines an object that has a key.
    /// </summary>
    public interface IKeyable
    {
        /// <summary>Gets the key.</summary>
        string Key { get; }
    }

    /// <summary>
    /// Defines an object that has a typed key and tells when it changes.
    /// </summary>
    public interface IKeyable<T>
    {
        /// <summary>Gets the key.</summary>
        T Key { get; }

        /// <summary>Occurs when the key changed.</summary>
        event EventHandler<KeyChangedEventArgs<T>> KeyChanged;
    }

    /// <summary>
    /// Provides data for the key changed event.
    /// </summary>
    public class KeyChangedEventArgs<T> : EventArgs
    {
        /// <summary>Initializes a new instance with the old key.</summary>
        public KeyChangedEventArgs(T oldKey)
            : this(oldKey, default(T))
        {
        }

        /// <summary>Initializes a new instance of the <see cref="KeyChangedEventArgs{T}"/> class.</summary>
        public KeyChangedEventArgs(T oldKey, T newKey)
        {
            OldKey = oldKey;
            NewKey = newKey;
        }

        /// <summary>Gets the old key.</summary>
        public T OldKey { get; private set; }

        /// <summary>Gets the new key.</summary>
        public T NewKey { get; private set; }
    }

    /// <summary>
    /// Defines a method that can be invoked with settings and arguments.
    /// </summary>
    public interface IMethod
    {
        /// <summary>Invokes the method.</summary>
        object Invoke(IDictionary settings, IDictionary arguments);
    }

    /// <summary>
    /// Defines the paging options of a list.
    /// </summary>
    public class PageOptions
    {
        /// <summary>Initializes a new instance of the <see cref="PageOptions"/> class.</summary>
        public PageOptions()
        {
            PageSize = GalreToConfiguration.DefaultPageSize;
            DefaultPageSize = GalreToConfiguration.DefaultPageSize;
        }

        /// <summary>Initializes a new instance of the <see cref="PageOptions"/> class.</summary>
        public PageOptions(int pageIndex, int pageSize)
        {
            PageIndex = pageIndex;
            PageSize = pageSize;
        }

        /// <summary>Initializes a new instance sorted by names, each optionally followed by " desc".</summary>
        public PageOptions(params string[] orderByNames)
            : this()
        {
            if (orderByNames != null)
            {
                foreach (string name in orderByNames)
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        OrderByArguments.Add(name);
                    }
                }
            }
        }

        /// <summary>Initializes a new instance sorted by one property.</summary>
        public PageOptions(string orderByName, ListSortDirection direction)
            : this()
        {
            if (!string.IsNullOrEmpty(orderByName))
            {
                OrderByArguments.Add(orderByName, direction);
            }
        }

        /// <summary>Creates a copy of the options.</summary>
        public PageOptions Clone()
        {
            PageOptions clone = new PageOptions(PageIndex, PageSize);
            clone.DefaultPageSize = DefaultPageSize;
            clone.IndexParameterIsRowIndex = IndexParameterIsRowIndex;
            foreach (OrderByArgument argument in OrderByArguments)
            {
                clone.OrderByArguments.Add(argument.Clone());
            }
            return clone;
        }

        /// <summary>Gets or sets the page size used when none is given.</summary>
        public int DefaultPageSize { get; set; }

        /// <summary>Gets or sets the page index.</summary>
        public int PageIndex { get; set; }

        /// <summary>Gets or sets the page size.</summary>
        public int PageSize { get; set; }

        /// <summary>Gets the sort arguments of the page.</summary>
        public OrderByArgumentCollection OrderByArguments
        {
            get { return _orderByArguments ?? (_orderByArguments = new OrderByArgumentCollection()); }
        }

        private OrderByArgumentCollection _orderByArguments;

        /// <summary>Gets or sets a value indicating whether the page index is the index of the first row rather than of the page.</summary>
        public bool IndexParameterIsRowIndex { get; set; }
    }

    /// <summary>
    /// Represents a method run inside a transaction.
    /// </summary>
    public delegate void RunTransactionCallback();

    /// <summary>
    /// Represents a method run inside a transaction, returning a value.
    /// </summary>
    public delegate T RunTransactionCallback<T>();

    /// <summary>
    /// Defines how a value is serialized for persistence. The low word holds the mode, the high word the stored type.
    /// </summary>
    [Flags]
    public enum PersistenceSerializationMode
    {
        None = 0x0,
        Normal = None,
        Xml = 0x1,
        Soap = 0x2,
        Binary = 0x4,
        Custom = 0x8,
        SimpleString = 0x10,
        Serializable = 0x20,
        GalreTo = 0x40,
        Double = 0x80,
        ModeMask = 0xFFFF,
        CustomMask = ModeMask,
        All = ModeMask,
        StringType = 0x10000,
        ArrayOfBytesType = 0x20000,
        AnyString = 0x40000,
        String = StringType,
        ArrayOfBytes = ArrayOfBytesType,
        TypeMask = 0x7FFF0000,
        Default = Binary | ArrayOfBytesType,
    }
}

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Defines a list that can be sorted.
    /// </summary>
    public interface ISortableList<T> : IList<T>
    {
        /// <summary>Sorts the list with its default comparer.</summary>
        void Sort();

        /// <summary>Sorts the list with a comparer.</summary>
        void Sort(IComparer<T> comparer);

        /// <summary>Sorts a range of the list with a comparer.</summary>
        void Sort(int index, int count, IComparer<T> comparer);

        /// <summary>Sorts the list with a comparison.</summary>
        void Sort(Comparison<T> comparison);
    }

    /// <summary>
    /// Defines the console control events.
    /// </summary>
    public enum ConsoleEventType
    {
        CtrlC,
        CtrlBreak,
        CtrlClose,
        CtrlLogoff = 5,
        CtrlShutdown,
    }

    /// <summary>
    /// Defines the elevation types of a token.
    /// </summary>
    public enum TokenElevationType
    {
        Unknown = 0,
        Default = 1,
        Full = 2,
        Limited = 3,
    }

    /// <summary>
    /// Defines the Silverlight versions.
    /// </summary>
    [Flags]
    public enum SilverlightVersion
    {
        None = 0x0,
        Silverlight1 = 0x1,
        Silverlight2 = 0x2,
        Silverlight3 = 0x4,
        Silverlight4 = 0x8,
        WindowsPhone70 = 0x10,
        WindowsPhone71 = 0x20,
        SL = 0x40,
        NotSilverlight = None,
        Silverlight = Silverlight1,
        Version3 = Silverlight3,
        Version4 = Silverlight4,
        VersionWindowsPhone = WindowsPhone70,
        VersionWindowsPhone71 = WindowsPhone71,
    }

    /// <summary>
    /// Represents a pair of values.
    /// </summary>
    [Serializable]
    public class Pair<T1, T2>
    {
        /// <summary>Initializes a new instance of the <see cref="Pair{T1,T2}"/> class.</summary>
        public Pair()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="Pair{T1,T2}"/> class.</summary>
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        /// <summary>Gets or sets the first value.</summary>
        public T1 First { get; set; }

        /// <summary>Gets or sets the second value.</summary>
        public T2 Second { get; set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            return First + ", " + Second;
        }
    }
}

namespace GalreTo.Runtime.ServiceModel
{
    /// <summary>
    /// Defines an object that closes without throwing.
    /// </summary>
    public interface ISafeClosable
    {
        /// <summary>Closes the object; errors are swallowed.</summary>
        void SafeClose();
    }

    /// <summary>
    /// Defines an entity of a service client.
    /// </summary>
    public interface IGalreToEntity
    {
        /// <summary>Gets the serialized entity key.</summary>
        string EntityKey { get; }

        /// <summary>Gets the entity display name.</summary>
        string EntityDisplayName { get; }

        /// <summary>Saves the entity through the service.</summary>
        bool Save();

        /// <summary>Deletes the entity through the service.</summary>
        bool Delete();
    }

    /// <summary>
    /// Defines a service client entity held in a keyed collection; TKey is the type of its
    /// collection key property.
    /// </summary>
    public interface IGalreToCollectionEntity<TKey> : IGalreToEntity
    {
    }

    /// <summary>
    /// Where a service client entity runs a call (its validation): on the client, on the server.
    /// </summary>
    [Flags]
    public enum BindingFlags
    {
        Local = 0x1,
        Remote = 0x2,
    }


}
