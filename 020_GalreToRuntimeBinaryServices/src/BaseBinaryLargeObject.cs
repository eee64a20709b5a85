/*
 * Describes a binary object bound to a required context: file-like metadata (name, content type,
 * size, attributes, timestamps) that only this assembly can set, a growable list of identifier
 * values, and the owning entity's type name and property name. The two names are resolved lazily
 * from abstract hooks that subclasses supply. Setters raise PropertyChanged, and Action is raised
 * through a protected virtual helper.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;

namespace GalreTo.Runtime.BinaryServices
{
	public abstract class BaseBinaryLargeObject
	{
		#region Constructor

		/// <summary>
		/// A null context throws ArgumentNullException. All three timestamps start at
		/// DefaultDateTime and keep that value until internal code sets them.
		/// </summary>
		public BaseBinaryLargeObject(GalreToContext configurationContext)
		{
			if (configurationContext == null)
				throw new ArgumentNullException("configurationContext");

			_configurationContext = configurationContext;
			this.LastWriteTimeUtc = DefaultDateTime;
			this.LastAccessTimeUtc = DefaultDateTime;
			this.CreationTimeUtc = DefaultDateTime;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Sets the array to null, not to an empty array, so IdentifiersValues reads null
		/// afterwards. Unlike the setter, this raises no PropertyChanged.
		/// </summary>
		public virtual void ClearIdentifiersValues()
		{
			_identifiersValues = null;
		}

		/// <summary>
		/// Copies the current values into a list, appends the new one, and stores a fresh array.
		/// For example, with two values stored the field becomes a new three-element array, so an
		/// array a caller read earlier is left unchanged. Null input throws, and no PropertyChanged
		/// is raised.
		/// </summary>
		public virtual void AddIdentifierValue(object identifierValue)
		{
			if (identifierValue == null)
				throw new ArgumentNullException("identifierValue");

			List<object> ll;

			if (_identifiersValues != null)
				ll = new List<object>(_identifiersValues);
			else
				ll = new List<object>();

			ll.Add(identifierValue);

			_identifiersValues = new object[ll.Count];
			ll.CopyTo(_identifiersValues);
		}

        public void SavePostedFile(object input)
        {
        }

		/// <summary>
		/// Passes the context given at construction.
		/// </summary>
		public byte[] ToArray()
		{
			return this.ToArray(this.ConfigurationContext);
		}

		public byte[] ToArray(GalreToContext context)
		{
			return null;
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}

        protected virtual void OnAction(BinaryLargeObjectActionEventArgs e)
        {
            if (Action != null)
                Action(this, e);
        }

		protected abstract string GetEntityClrFullTypeName();

		protected abstract string GetPropertyName();

		#endregion      

		#region Properties

		public GalreToContext ConfigurationContext { get { return _configurationContext; } }

		public FileAttributes Attributes { get; internal set; }

		public string ContentType { get; internal set; }

		public string FileName { get; internal set; }

		public DateTime LastAccessTimeUtc { get; internal set; }

		public DateTime CreationTimeUtc { get; internal set; }

		public DateTime LastWriteTimeUtc { get; internal set; }

		public BinaryLargeObjectMetaDatas MetaDatasMask { get; internal set; }

		public int Size { get; internal set; }

		public bool IsMetaDataLoaded { get; internal set; }

		public object[] IdentifiersValues
		{
			get
			{
				return _identifiersValues;
			}
			set
			{
				_identifiersValues = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs("IdentifiersValues"));
			}
		}

		/// <summary>
		/// A null field means not yet resolved: the first read calls GetEntityClrFullTypeName and
		/// caches the result. If the hook returns null, it is called again on the next read. The
		/// setter raises PropertyChanged only when the value differs, and setting null makes the
		/// next read fall back to the hook.
		/// </summary>
		public string EntityClrFullTypeName
		{
			get
			{
				if (_entityClrFullTypeName == null)
				{
					_entityClrFullTypeName = this.GetEntityClrFullTypeName();
				}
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

		/// <summary>
		/// Uses the same lazy caching and change check as EntityClrFullTypeName, with
		/// GetPropertyName as the hook.
		/// </summary>
		public string PropertyName
		{
			get
			{
				if (_propertyName == null)
				{
					_propertyName = this.GetPropertyName();
				}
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

		#endregion

		#region Events

		public event EventHandler<BinaryLargeObjectActionEventArgs> Action;
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Fields

		/// <summary>
		/// DateTime.MinValue marks timestamps that have not been set.
		/// </summary>
		public static readonly DateTime DefaultDateTime = DateTime.MinValue;

		private readonly GalreToContext _configurationContext;
		private object[] _identifiersValues;
		private string _propertyName;
		private string _entityClrFullTypeName;

		#endregion
	}
}
