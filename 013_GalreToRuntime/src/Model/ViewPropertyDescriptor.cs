/*
 * Describes one property of a view and computes its value for an object, either raw and converted
 * to the property type or as display text when the projection asks for formatting. Values are read
 * through DataBinder.Eval on Expression, which falls back to Name. Lazy, one-time reflection on
 * the entity type supplies the PropertyInfo, any declared TypeConverter, and whether the property
 * holds a binary large object. Row ids join an entity key and its row version in hex, and
 * ParseRowId splits them back apart.
 */
namespace GalreTo.Runtime.Model {
	using System;
	using System.ComponentModel;
	using System.Reflection;

	using GalreTo.Runtime.BinaryServices;
	using GalreTo.Runtime.Design;
	using GalreTo.Runtime.Utilities;
	
	public class ViewPropertyDescriptor : IComparable, IComparable<ViewPropertyDescriptor> {
		public const string RowId = "_rowid";
		public const string EntityKey = "EntityKey";
		public const string EntityDisplayName = "EntityDisplayName";
		public const string RowVersion = "RowVersion";
		public const string TypeName = "TypeName";
		public const string EntityState = "EntityState";
		
		/// <summary>
		/// The entity key separator written twice, placed between the key and the hex row version.
		/// </summary>
		internal static readonly string RowIdSeparator = GalreToConfiguration.EntityKeySeparator + GalreToConfiguration.EntityKeySeparator.ToString();
		
		private string _expression;

		private bool _propertyInfoResolved;
		private PropertyInfo _propertyInfo;
		private TypeConverter _typeConverter;

		public ViewPropertyDescriptor(ViewDescriptor view, string name, Type type, ViewPropertyDescriptorOptions options) {
			if (view == null) {
				throw new ArgumentNullException("view");
			}
			
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			if (type == null) {
				throw new ArgumentNullException("type");
			}

			View = view;
			Name = name;
			Options = options;
			PropertyType = type;

			// EntityKey always sorts first; any other name gets the count of properties already in
			// the view, so the third property added gets 2.
			if (string.Compare(name, EntityKey, StringComparison.OrdinalIgnoreCase) == 0) {
				SortOrder = int.MinValue;
			} else {
				SortOrder = view.Properties.Count;
			}
			view.Properties[name] = this;
			
			// Entity-valued properties default to the EntityDisplayName format, which
			// InternalEvaluate places inside a "{0:...}" format string.
			if ((Options & ViewPropertyDescriptorOptions.IsEntity) == ViewPropertyDescriptorOptions.IsEntity) {
				Format = EntityDisplayName;
			}
		}

		public override string ToString() {
			return Name;
		}
		
		public virtual string EvaluateRowId(object component, ViewProjection projection) {
			if (component == null) {
				throw new ArgumentNullException("component");
			}
			
			if (projection == null) {
				throw new ArgumentNullException("projection");
			}
			
			IGalreToEntity entity = component as IGalreToEntity;
			if (entity == null) {
				return null;
			}

			string entityKey = entity.EntityKey;
			byte[] rowVersion = View.Entity.GetRowVersion(entity);
			
			return BuildRowId(entityKey, rowVersion);
		}

		/// <summary>
		/// With a null or empty row version the row id is just the key; otherwise a key "42" and a
		/// two-byte version give "42", the separator, then the bytes as hex.
		/// </summary>
		public static string BuildRowId(string entityKey, byte[] rowVersion) {
			string result = entityKey;

			if (rowVersion != null && rowVersion.Length > 0) {
				result += RowIdSeparator + ConvertUtilities.ToHexa(rowVersion);
			}
			
			return result;
		}
		
		public static void ParseRowId(string text, out string entityKey, out byte[] rowVersion) {
			entityKey = text;
			rowVersion = null;
			if (text == null) {
				return;
			}
			
			// LastIndexOf splits at the final separator, so a key that contains the separator
			// stays whole; text without any separator is all key, with a null row version.
			int index = text.LastIndexOf(RowIdSeparator);
			if (index < 0) {
				return;
			}
			
			entityKey = text.Substring(0, index);
			string tmp = text.Substring(index + RowIdSeparator.Length);
			rowVersion = ConvertUtilities.ToBytesFromHexa(tmp);
		}

		public virtual object Evaluate(object component, ViewProjection projection) {
			if (projection == null) {
				throw new ArgumentNullException("projection");
			}
			
			// Masking comes first, so a password property returns the mask even for a null
			// component, unless the project outputs passwords.
			if ((Options & ViewPropertyDescriptorOptions.IsPassword) == ViewPropertyDescriptorOptions.IsPassword) {
				if (!View.Entity.Project.OutputsPasswords) {
					return "********";
				}
			}

			if ((Options & ViewPropertyDescriptorOptions.IsRowId) == ViewPropertyDescriptorOptions.IsRowId) {
				return EvaluateRowId(component, projection);
			}
		
			if (component == null) {
				throw new ArgumentNullException("component");
			}
		
			// Without ContinueOnEvaluateException failures propagate; with it, any exception
			// becomes ChangeType of null to PropertyType, or plain null when formatting.
			if ((projection.Options & ViewProjectionOptions.ContinueOnEvaluateException) != ViewProjectionOptions.ContinueOnEvaluateException) {
				return InternalEvaluate(component, projection);
			} else {
				try {
					return InternalEvaluate(component, projection);
				} catch {
					if ((projection.Options & ViewProjectionOptions.UsesFormat) != ViewProjectionOptions.UsesFormat) {
						return ConvertUtilities.ChangeType((object)null, PropertyType);
					} else {
						return null;
					}
				}
			}
		}

		private object InternalEvaluate(object component, ViewProjection projection) {
			bool usesFormat = (projection.Options & ViewProjectionOptions.UsesFormat) == ViewProjectionOptions.UsesFormat;
		
			if (IsBinaryLargeObject) {
				// Blobs are returned raw when not formatting, or when no Format is set and the
				// projection's blob default is "bytes" in any case.
				if (!usesFormat || (string.IsNullOrEmpty(Format) && projection.BlobDefaultFormat != null && string.Compare(projection.BlobDefaultFormat, "bytes", StringComparison.OrdinalIgnoreCase) == 0)) {
					return System.Web.UI.DataBinder.Eval(component, Expression);
				}
			}
			
			string format = Format;
			// Unformatted values, and ByteArrayConverter properties formatted as "bytes", are
			// converted to PropertyType rather than turned into text.
			if (!usesFormat || (TypeConverter is ByteArrayConverter && format != null && string.Compare(format, "bytes", StringComparison.OrdinalIgnoreCase) == 0)) {
				return System.Web.UI.DataBinder.Eval(component, Expression).ChangeType(PropertyType);					
			}
		
			// A blob with no Format of its own borrows the projection's default format.
			if (string.IsNullOrEmpty(format) && IsBinaryLargeObject && !string.IsNullOrEmpty(projection.BlobDefaultFormat)) {
				format = projection.BlobDefaultFormat;
			}

			if (!string.IsNullOrEmpty(format)) {
				return System.Web.UI.DataBinder.Eval(component, Expression, "{0:" + format + "}");
			}
			
			object value = System.Web.UI.DataBinder.Eval(component, Expression);
			// Text fallbacks in order: the declared TypeConverter, then hex text of a byte array
			// limited by MaximumByteDumpSize, then plain "{0}" formatting.
			TypeConverter converter = TypeConverter;
			if (converter != null && converter.CanConvertTo(typeof(string))) {
				return converter.ConvertToString(value);
			}

			byte[] bytes = value as byte[];
			if (bytes != null) {
				return ConvertUtilities.ToHexa(bytes, 0, projection.MaximumByteDumpSize);
			}

			return string.Format("{" + 0 + "}", value);
		}

		public TypeConverter TypeConverter {
			get {
				ResolvePropertyInfo(false);
				return _typeConverter;
			}
		}
	
		public PropertyInfo PropertyInfo {
			get {
				ResolvePropertyInfo(false);
				return _propertyInfo;
			}
		}
		
		/// <summary>
		/// Resolution runs once unless refresh is true; the flag is set even when no public
		/// instance property matches Name, so a miss is not retried.
		/// </summary>
		protected virtual void ResolvePropertyInfo(bool refresh) {
			if (_propertyInfoResolved && !refresh) {
				return;
			}
			
			_propertyInfo = View.Entity.EntityType.GetProperty(Name, BindingFlags.Public | BindingFlags.Instance);
			if (_propertyInfo != null) {
				TypeConverterAttribute typeConverterAttribute = _propertyInfo.GetAttribute<TypeConverterAttribute>();
				if (typeConverterAttribute != null && typeConverterAttribute.ConverterTypeName != null) {
					// The converter type is loaded by name ignoring case, and Type.GetType throws
					// if it cannot be found.
					_typeConverter = Activator.CreateInstance(Type.GetType(typeConverterAttribute.ConverterTypeName, true, true)) as TypeConverter;
				}
				
				// For dynamic descriptors the reflected type replaces the constructor's type, so
				// PropertyType can change the first time PropertyInfo, TypeConverter or
				// IsBinaryLargeObject is read.
				if ((Options & ViewPropertyDescriptorOptions.IsDynamic) == ViewPropertyDescriptorOptions.IsDynamic) {
					this.PropertyType = _propertyInfo.PropertyType;
				}
			}

			_propertyInfoResolved = true;
		}

		public bool IsBinaryLargeObject {
			get {
				PropertyInfo pi = PropertyInfo;
				if (pi == null) {
					return false;
				}
				
				return typeof(BaseBinaryLargeObject).IsAssignableFrom(pi.PropertyType);
			}
		}

		public ViewDescriptor View {
			get;
			private set;
		}

		public Type PropertyType {
			get;
			private set;
		}
		
		public string Name {
			get;
			private set;
		}

		public ViewPropertyDescriptorOptions Options {
			get;
			set;
		}

		public int SortOrder {
			get;
			set;
		}

		public string Format {
			get;
			set;
		}

		public string Expression {
			// A null expression means the value is read by the property's own name.
			get {
				if (_expression == null) {
					return Name;
				}
				return _expression;
			}
			set {
				_expression = value;
			}
		}
		
		#region IComparable Members

		int IComparable.CompareTo(object obj) {
			return CompareTo(obj as ViewPropertyDescriptor);
		}

		public int CompareTo(ViewPropertyDescriptor other) {
			if (other == null) {
				throw new ArgumentNullException("other");
			}
			
			return SortOrder.CompareTo(other.SortOrder);
		}
		#endregion
	}
}
