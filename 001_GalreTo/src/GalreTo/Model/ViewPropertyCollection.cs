/*
 * Keeps each ViewProperty's View reference in step with the collection holding it: inserting a
 * property points it at the owning View, and removing or clearing sets it back to null. A
 * collection with no View parent, such as the empty clone made by CloneEmptyCollection, adds and
 * removes items without touching their View.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
namespace GalreTo.Model {
	[TypeConverter(typeof(GalreTo.Runtime.Design.CollectionTypeConverter))]
	public sealed class ViewPropertyCollection : ChildNodeCollection<ViewProperty> {
		internal ViewPropertyCollection(View view) : base(view) {
		}
		protected override SortableBindingCollection<ViewProperty, string> CloneEmptyCollection() {
			return new ViewPropertyCollection(null);
		}
		/// <summary>
		/// Items are detached before base.ClearItems runs, because afterwards the enumeration would
		/// find nothing.
		/// </summary>
		protected override void ClearItems() {
			View parent = Parent as View;
            if (parent != null) {
                foreach (ViewProperty item in this) {
                    item.View = null;
                }
            }
			base.ClearItems();
		}
		protected override void InsertItem(int index, ViewProperty property) {
			base.InsertItem(index, property);
            View parent = Parent as View;
            if (parent != null) {
                property.View = parent;
            }
		}
		public override void Remove(ViewProperty property) {
			base.Remove(property);
            View parent = Parent as View;
            if (parent != null) {
                property.View = null;
            }
		}
	}
}
