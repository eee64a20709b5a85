/*
 * Represents one property of a model concept type as a column. The internal constructor copies
 * name, category, type, read-only flag and model level from a PropertyDescriptor. The XML
 * serializer keeps only Name and SortOrder, so a deserialized column needs Concept set before
 * Descriptor, Info or IsMandatory can say anything about it. Descriptor and Info are found lazily
 * by Name and cached. Sorting puts custom sort orders first, and equality depends on Name alone.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Serialization;

using GalreTo.Model.Common.Design;

#pragma warning disable 1591

namespace GalreTo.Modeler.Design
{
	[XmlType("column")]
	[DebuggerDisplay("Name:{Name} Order:{SortOrder}")]
	public class ModelConceptColumn : IComparable, IComparable<ModelConceptColumn>, IEquatable<ModelConceptColumn>
	{
		private string _displayName;
		private PropertyDescriptor _descriptor;
		private PropertyInfo _info;

		public ModelConceptColumn()
		{
			// A negative SortOrder means no custom order, which CompareTo sorts after every column
			// that has one.
			this.SortOrder = -1;
		}

		internal ModelConceptColumn(ModelConcept concept, PropertyDescriptor property)
			: this()
		{
			this.Concept = concept;
			LoadFromDescriptor(property);
		}

		private void LoadFromDescriptor(PropertyDescriptor property)
		{
			_descriptor = property;
			Name = property.Name;
			ReadOnly = property.IsReadOnly;
			_displayName = property.DisplayName;
			Category = property.Category;
			ColumnType = property.PropertyType;
			Level = ModelLevelAttribute.GetModelLevel(property);
		}

		public PropertyInfo Info
		{
			get
			{
				if (_info == null && Concept != null)
				{
					// DeclaredOnly makes a property inherited from a base type come back null, so
					// IsEditable then returns false for it.
					_info = Concept.ConceptType.GetProperty(Name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
				}
				return _info;
			}
		}

		public PropertyDescriptor Descriptor
		{
			get
			{
				if (_descriptor == null && Concept != null)
				{
					// The first descriptor whose name matches is cached. If none matches, the
					// field stays null and the search runs again on every access.
					var ps = TypeDescriptor.GetProperties(Concept.ConceptType);
					foreach (PropertyDescriptor p in ps)
					{
						if (p.Name == Name)
						{
							_descriptor = p;
							break;
						}
					}
				}
				return _descriptor;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				PropertyDescriptor descriptor = this.Descriptor;
				if (descriptor != null && descriptor.IsReadOnly)
				{
					return true;
				}
				return false;
			}
		}

		public bool IsEditable
		{
			get
			{
				PropertyDescriptor descriptor = this.Descriptor;
				if (descriptor == null)
				{
					return false;
				}
				// This check runs before the IsReadOnly check, so a read-only collection property
				// still counts as editable.
				if (typeof(IEnumerable).IsAssignableFrom(descriptor.PropertyType))
				{
					return true;
				}
				if (descriptor.IsReadOnly)
				{
					return false;
				}
				if (Info == null)
				{
					return false;
				}
				return Info.CanWrite;
			}
		}

		public bool IsMandatory
		{
			get
			{
				if (Concept == null)
				{
					// A column with no Concept, such as one just deserialized, cannot answer this
					// question.
					throw new InvalidOperationException();
				}
				return Concept.IsMandatoryColumn(Name);
			}
		}

		[XmlIgnore]
		public string Category { get; private set; }

		[XmlIgnore]
		public string Description { get; private set; }

		[XmlIgnore]
		public string DisplayName
		{
			get
			{
				if (_displayName == null)
				{
					// Loading from the descriptor also overwrites Name, ReadOnly, Category,
					// ColumnType and Level with the descriptor's values.
					LoadFromDescriptor(Concept.GetDescriptor(Name));
				}
				return _displayName;
			}
		}

		[XmlIgnore]
		public bool ReadOnly { get; private set; }
		[XmlIgnore]
		public Type ColumnType { get; private set; }
		[XmlIgnore]
		public ModelConcept Concept
		{
			get;
			internal set;
		}
		[XmlIgnore]
		public ModelLevel Level { get; internal set; }

		[XmlAttribute("sortOrder")]
		public int SortOrder { get; set; }

		[XmlAttribute("name")]
		public string Name { get; set; }

		int IComparable.CompareTo(object obj)
		{
			return this.CompareTo(obj as ModelConceptColumn);
		}

		public int CompareTo(ModelConceptColumn other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			// custom sortOrder <  0 no custom order

			if (this.SortOrder >= 0)
			{
				// Example: sort orders 2 and 5 give a negative result; sort orders 2 and -1 give
				// -1, so the custom-ordered column comes first.
				if (other.SortOrder >= 0)
					return this.SortOrder.CompareTo(other.SortOrder);
				return -1;
			}
			if (other.SortOrder >= 0)
				return 1;
			// Without custom order, a column with no category or the same category sorts by name;
			// otherwise by category.
			if (string.IsNullOrEmpty(this.Category) || this.Category == other.Category)
				return this.Name.CompareTo(other.Name);
			// Example: a column with category "B" against one with category "A" returns a positive
			// value, whatever their names are.
			return this.Category.CompareTo(other.Category);
		}

		public override int GetHashCode()
		{
			if (this.Name == null)
				return base.GetHashCode();
			// The hash uses Name to match Equals, which compares Name only.
			return this.Name.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			ModelConceptColumn column = obj as ModelConceptColumn;
			if (object.ReferenceEquals(column, null))
				return false;
			return this.Equals(column);
		}
		public static bool operator ==(ModelConceptColumn x, ModelConceptColumn y)
		{
			if (object.ReferenceEquals(x, null))
				return object.ReferenceEquals(y, null);
			return x.Equals(y);
		}

		public static bool operator !=(ModelConceptColumn x, ModelConceptColumn y)
		{
			// Defining this through == lets it reuse the null handling there.
			return ((x == y) == false);
		}

		public bool Equals(ModelConceptColumn obj)
		{
			if (object.ReferenceEquals(obj, null))
				return false;
			if (object.ReferenceEquals(this, obj))
				return true;
			// Columns with the same Name are equal even when they belong to different concepts.
			return this.Name == obj.Name;
		}
	}
}
#pragma warning restore
