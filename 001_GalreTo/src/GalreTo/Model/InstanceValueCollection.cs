/*
 * Keeps a collection of instance values in step with a case-insensitive lookup from property name
 * to value and with a lazily built Eval object that exposes every value as a typed property. Each
 * change goes through the InsertItem, RemoveItem or ClearItems overrides, which update the lookup
 * and drop the cached Eval so the next read rebuilds it from the current items. Inserting a value
 * also asks the parent Instance, when there is one, to recompute its keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using SytaRa.License;

namespace GalreTo.Model
{
    /// <summary>
    /// Collection of instance values.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class InstanceValueCollection : ChildNodeCollection<InstanceValue>
    {
        /// <summary>
        /// Maps a property name to its value using the current culture and ignoring case, so "Name"
        /// and "NAME" find the same entry; InsertItem overwrites an existing entry with the same
        /// name.
        /// </summary>
        private Dictionary<string, InstanceValue> names;
        /// <summary>
        /// Cached result of Eval; null means it must be rebuilt, and insert, remove and clear all
        /// set it back to null.
        /// </summary>
        private DynamicPropertiesObject eval;

        /// <summary>
        /// Inits this empty instance of the <see cref="InstanceValueCollection"/> class.
        /// </summary>
        /// <param name="parent">Parent node.</param>
        internal InstanceValueCollection(Instance parent) : base(parent)
        {
            this.names = new Dictionary<string, InstanceValue>(StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// The empty copy is created without a parent node.
        /// </summary>
        protected override SortableBindingCollection<InstanceValue, string> CloneEmptyCollection()
        {
            return new InstanceValueCollection(null);
        }

        /// <summary>
        /// Re-keys an entry after a rename: the old name is removed first, and Dictionary.Add
        /// throws if the new name already belongs to another value.
        /// </summary>
        internal void Update(string oldName, InstanceValue instanceValue)
        {
            this.names.Remove(oldName);
            this.names.Add(instanceValue.Name, instanceValue);
        }

        /// <summary>
        /// Gets all values as a <see cref="DynamicPropertiesObject"/>. Useful to eval the properties against any type (c# object, VB code etc.).
        /// </summary>
        public DynamicPropertiesObject Eval
        {
            get
            {
                // Built on first read only; later reads return the same object until an insert,
                // remove or clear resets the field.
                if (this.eval == null)
                {
                    this.eval = new DynamicPropertiesObject(true);
                    foreach (InstanceValue instanceValue in this)
                    {
                        // A null value has no runtime type to report, so its property is declared
                        // as string.
                        if (instanceValue.TypedValue == null)
                        {
                            this.eval.AddProperty(instanceValue.Name, typeof(string), instanceValue.TypedValue);
                        }
                        else
                        {
                            this.eval.AddProperty(instanceValue.Name, instanceValue.TypedValue.GetType(), instanceValue.TypedValue);
                        }
                    }
                }
                return this.eval;
            }
        }

        /// <summary>
        /// Gets the <see cref="InstanceValue"/> from its property input name. <c>null</c> if not found.
        /// </summary>
        public InstanceValue this[Property property]
        {
            get
            {
                if (property == null)
                {
                    throw new ArgumentNullException(Handler.GetValue<string>(236, Assembly.GetExecutingAssembly()));
                }
                InstanceValue instanceValue;
                // The lookup goes by property.Name through the case-insensitive dictionary; a name
                // with no value returns null rather than throwing.
                if (this.names.TryGetValue(property.Name, out instanceValue))
                {
                    return instanceValue;
                }
                return null;
            }
        }

        protected override void InsertItem(int index, InstanceValue instanceValue)
        {
            if (instanceValue == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2446, Assembly.GetExecutingAssembly()));
            }
            // Drops the Eval snapshot so it will include the new value.
            this.eval = null;

            base.InsertItem(index, instanceValue);
            if (instanceValue.Property == null)
            {
                throw new ArgumentException(Handler.GetValue<string>(241, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(2446, Assembly.GetExecutingAssembly()));
            }
            this.names[instanceValue.Property.Name] = instanceValue;
            var instance = this.Parent as Instance;
            if (instance != null)
            {
                // Only runs when the parent is an Instance; a collection with no parent skips the
                // key update.
                instance.ComputeKeys(true);
            }
        }

        protected override void ClearItems()
        {
            this.eval = null;
            base.ClearItems();
            this.names.Clear();
        }

        protected override void RemoveItem(int index)
        {
            // An index at or beyond Count skips the cache and lookup bookkeeping and goes straight
            // to base.RemoveItem.
            if (index < this.Count)
            {
                this.eval = null;
                InstanceValue instanceValue = this[index];
                if (instanceValue != null && instanceValue.Property != null)
                {
                    this.names.Remove(instanceValue.Property.Name);
                }
            }
            base.RemoveItem(index);
        }
    }
}
