/*
 * Describes a named view over an entity as a set of property descriptors, and projects entity
 * objects into dynamic property bags holding one value per descriptor. A view not flagged Dynamic
 * registers itself in its entity's Views under its name when built. Project walks a sequence,
 * eagerly for collections and lazily otherwise, and projects each item by evaluating every
 * property descriptor against it in sort order.
 */
namespace GalreTo.Runtime.Model {
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using GalreTo.Runtime.Utilities;

	public class ViewDescriptor {
		/// <summary>
		/// Keys ignore case, so "Price" and "price" name the same property;
		/// ViewPropertyDescriptor's constructor adds itself here.
		/// </summary>
		private readonly Dictionary<string, ViewPropertyDescriptor> _properties = new Dictionary<string, ViewPropertyDescriptor>(StringComparer.OrdinalIgnoreCase); 

		public ViewDescriptor(EntityDescriptor entity, string name, ViewDescriptorOptions options) {
			if (entity == null) {
				throw new ArgumentNullException("entity");
			}
			
			if (name == null) {
				throw new ArgumentNullException("name");
			}
			
			Entity = entity;
			Name = name;
			Options = options;

			// A Dynamic view stays out of the entity's Views map, while a non-dynamic view
			// replaces any earlier view registered under the same name.
			if ((Options & ViewDescriptorOptions.Dynamic) != ViewDescriptorOptions.Dynamic) {
				entity.Views[name] = this;
			}
		}

		public override string ToString() {
			return "" + Entity + ";" + Name;
		}

		public EntityDescriptor Entity {
			get;
			private set;
		}

		public string Name {
			get;
			private set;
		}

		public ViewDescriptorOptions Options {
			get;
			set;
		}

		public IDictionary<string, ViewPropertyDescriptor> Properties {
			get {
				return _properties;
			}
		}
	
		/// <summary>
		/// Returns the descriptor already stored under name in this view; otherwise builds one for
		/// the given view, whose constructor adds it to that view's Properties.
		/// </summary>
		public ViewPropertyDescriptor EnsurePropertyDescriptor(ViewDescriptor view, string name, Type type, ViewPropertyDescriptorOptions options) {
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			ViewPropertyDescriptor result;
			if (!_properties.TryGetValue(name, out result)) {
				result = new ViewPropertyDescriptor(view, name, type, options);
			}
			
			return result;
		}
		
		public IEnumerable Project(IEnumerable enumerable, ViewProjection projection) {
			if (projection == null) {
				throw new ArgumentNullException("projection");
			}

			// Collections are projected at once into a list; a null or other sequence goes to the
			// lazy iterator, which yields nothing for null.
			ICollection col = enumerable as ICollection;
			if (col != null) {
				List<object> result = new List<object>();
				foreach (object obj in enumerable) {
					object line = Project(obj, projection);
					result.Add(line);
				}
				return result;
			}
			
			return ProjectEnumerable(enumerable, projection);
		}
		
		private IEnumerable ProjectEnumerable(IEnumerable enumerable, ViewProjection projection) {
			if (enumerable == null) {
				yield break;
			}

			foreach (object obj in enumerable)	{
				object line = this.Project(obj, projection);
				yield return line;
			}
		}

		public virtual object Project(object obj, ViewProjection projection) {
			if (projection == null) {
				throw new ArgumentNullException("projection");
			}
		
			if (obj == null) {
				return null;
			}
			DynamicPropertiesObject result = new DynamicPropertiesObject(true);
			List<ViewPropertyDescriptor> list = new List<ViewPropertyDescriptor>(_properties.Values);
			// Sorting by SortOrder puts EntityKey first (int.MinValue) and the rest in the order
			// they were added.
			list.Sort();

			foreach (ViewPropertyDescriptor descriptor in list) {	
				Type type;
				// With UsesFormat every projected property is declared as string instead of its
				// own type.
				if ((projection.Options & ViewProjectionOptions.UsesFormat) == ViewProjectionOptions.UsesFormat) {
					type = typeof(string);	
				} else {
					type = descriptor.PropertyType;	
				}
				result.AddProperty(descriptor.Name, type, descriptor.Evaluate(obj, projection));
			}
			return result;
		}
	}
}
