/*
 * Base for a binary large object attached to an entity. It holds file-like metadata (attributes,
 * content type, name, size, UTC times, metadata mask), the identifier values that locate the
 * object, and the configuration context. Derived classes supply the entity type name and the
 * property name through two abstract methods, which the matching properties call lazily and then
 * cache. Setters and the action event notify listeners through overridable On… methods.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace GalreTo.Runtime.BinaryServices
{
    public abstract class BaseBinaryLargeObject
    {
        /// <summary>
        /// Sentinel for timestamps that are not set; all three UTC times start at this value.
        /// </summary>
        public static readonly DateTime DefaultDateTime = DateTime.MinValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseBinaryLargeObject"/> class.
        /// </summary>
        /// <param name="configurationContext">The configuration context (can't be <c>null</c>).</param>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Guid.Parse(System.String)")]
        public BaseBinaryLargeObject(GalreToContext configurationContext)
        {
            if (configurationContext == null)
                throw new ArgumentNullException("configurationContext");

            _configurationContext = configurationContext;
            // A timestamp still equal to DefaultDateTime therefore means it was never set.
            this.LastWriteTimeUtc = DefaultDateTime;
            this.LastAccessTimeUtc = DefaultDateTime;
            this.CreationTimeUtc = DefaultDateTime;
        }

        #region Properties

        public GalreToContext ConfigurationContext
        {
            get
            {
                return _configurationContext;
            }
        }

        public FileAttributes Attributes
        {
            get;
            internal set;
        }

        public string ContentType
        {
            get;
            internal set;
        }

        public string FileName
        {
            get;
            internal set;
        }

        public DateTime LastAccessTimeUtc
        {
            get;
            internal set;
        }

        public DateTime CreationTimeUtc
        {
            get;
            internal set;
        }

        public DateTime LastWriteTimeUtc
        {
            get;
            internal set;
        }

        /// <summary>
        /// ServiceBinaryLargeObject sets this from its constructor argument.
        /// </summary>
        public BinaryLargeObjectMetaDatas MetaDatasMask
        {
            get;
            internal set;
        }

        public int Size
        {
            get;
            internal set;
        }

        public bool IsMetaDataLoaded
        {
            get;
            internal set;
        }

        private object[] _identifiersValues;
        /// <summary>
        /// The setter stores the array reference as given and raises PropertyChanged every time,
        /// even when the value is unchanged.
        /// </summary>
        public object[] IdentifiersValues
        {
            get
            {
                return _identifiersValues;
            }
            set
            {
                _identifiersValues = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IdentifiersValues"));
            }
        }

        private string _propertyName;
        /// <summary>
        /// Null means not yet known: the getter then asks GetPropertyName and caches the answer.
        /// The setter raises PropertyChanged only on an actual change, and setting null makes the
        /// next read call GetPropertyName again.
        /// </summary>
        public string PropertyName
        {
            get
            {
                if (_propertyName == null)
                    _propertyName = GetPropertyName();

                return _propertyName;
            }
            set
            {
                if (_propertyName != value)
                {
                    _propertyName = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("PropertyName"));
                }
            }
        }

        private string _entityClrFullTypeName;
        /// <summary>
        /// Same lazy, cached pattern as PropertyName, backed by GetEntityClrFullTypeName.
        /// </summary>
        public string EntityClrFullTypeName
        {
            get
            {
                if (_entityClrFullTypeName == null)
                    _entityClrFullTypeName = GetEntityClrFullTypeName();

                return _entityClrFullTypeName;
            }
            set
            {
                if (_entityClrFullTypeName != value)
                {
                    _entityClrFullTypeName = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("EntityClrFullTypeName"));
                }
            }
        }

        protected abstract string GetEntityClrFullTypeName();

        protected abstract string GetPropertyName();

        #endregion

        /// <summary>
        /// Resets to null without raising PropertyChanged, unlike the IdentifiersValues setter.
        /// </summary>
        public virtual void ClearIdentifiersValues()
        {
            _identifiersValues = null;
        }

        /// <summary>
        /// Appends by copying into a list and building a new array, so an array read earlier from
        /// IdentifiersValues stays unchanged; e.g. [42] plus "A" gives a new [42, "A"]. Null values
        /// are rejected, and no PropertyChanged is raised.
        /// </summary>
        public virtual void AddIdentifierValue(object identifierValue)
        {
            if (identifierValue == null)
                throw new ArgumentNullException("identifierValue");

            System.Collections.Generic.List<object> identifiersValues;
            if (_identifiersValues != null)
            {
                identifiersValues = new System.Collections.Generic.List<object>((System.Collections.Generic.IEnumerable<object>)_identifiersValues);
            }
            else
            {
                identifiersValues = new System.Collections.Generic.List<object>();
            }

            identifiersValues.Add(identifierValue);

            _identifiersValues = new object[identifiersValues.Count];
            identifiersValues.CopyTo(_identifiersValues);
        }

        public void SavePostedFile(object input)
        {
        }

        public byte[] ToArray()
        {
            return ToArray(ConfigurationContext);
        }

        public byte[] ToArray(GalreToContext context)
        {
            return null;
        }

        private readonly GalreToContext _configurationContext;

        #region Events

        public event EventHandler<BinaryLargeObjectActionEventArgs> Action;

        /// <summary>
        /// Raises Action only when there are subscribers; derived classes can override it to
        /// intercept or extend the notification.
        /// </summary>
        protected virtual void OnAction(BinaryLargeObjectActionEventArgs e)
        {
            if (Action != null)
                Action(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when there are subscribers; every notifying setter in this
        /// hierarchy goes through here.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        #endregion
    }
}
