/*
 * Grid editor for the instances of an entity. It builds one column descriptor per non-design-time
 * property and records which columns hold keys. New rows get generated keys or declared default
 * values, and duplicate keys are flagged during validation. On commit, each row goes through
 * NewInstance.Edit, and instances whose rows were dropped are removed from the target collection.
 * The key index list is created only inside the Descriptors getter, so Descriptors must be read
 * before IsKeyCell or KeyPropertyIndexes are used.
 */
using GalreTo.Model.Design;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using GalreTo.Runtime.Utilities;
using System.Reflection;
using SytaRa.License;

namespace GalreTo.Model.Design
{
    internal class EntityInstanceTypeEditor : SortableBindingListTypeEditor
    {
        private List<DynamicObjectProperty> _descriptors;
        /// <summary>
        /// Positions within _descriptors of key properties, compared with grid column indexes by
        /// IsKeyCell; null until Descriptors is first read.
        /// </summary>
        private List<int> _keyPropertyIndexes;
        private Entity _entity;

        public EntityInstanceTypeEditor(ITypeDescriptorContext context)
            : base(context, typeof(Instance))
        {
            // The entity taken from the context drives descriptor construction, key generation and
            // the per-row edit on commit.
            this._entity = TypeNameEditor.GetObject<Entity>(context);
        }

        protected override ImageLibraryIndex IconLibraryIndex
        {
            get { return ImageLibraryIndex.CodeFluentInstance; }
        }

        /// <summary>
        /// Returns true only for a key cell in a bound row whose value is null while its property
        /// is nullable in the model or in persistence; every other cell gives false.
        /// </summary>
        protected override bool ForceCellValid(DataGridViewCell cell)
        {
            // The row index is checked because the grid can report cells whose index is negative
            // or beyond the bound list.
            if (cell.RowIndex >= 0 && cell.RowIndex < this.BindingSource.Count && this.IsKeyCell(cell.OwningColumn))
            {
                InstanceWrapper wrapper = (InstanceWrapper)this.BindingSource[cell.RowIndex];
                object value = cell.Value;
                if (value == null)
                {
                    // corner case for null value on key
                    CodeFluentPropertyAttribute attribute = AssemblyUtilities.GetAttribute<CodeFluentPropertyAttribute>(
                        ((PropertyGridView.PropertyGridColumn)cell.OwningColumn).Descriptor);
                    if (attribute.Property.IsModelNullable || attribute.Property.IsPersistenceNullable)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the text fetched by id 309 when the edited row's UniqueKey equals another row's,
        /// and null for a non-key column or a unique key.
        /// </summary>
        protected override string ValidateCell(DataGridViewCell cell)
        {
            if (cell.RowIndex >= 0 && cell.RowIndex < this.BindingSource.Count && this.IsKeyCell(cell.OwningColumn))
            {
                InstanceWrapper wrapper = (InstanceWrapper)this.BindingSource[cell.RowIndex];
                string key = wrapper.UniqueKey;

                // Every other row is compared, so an edited key that matches any other row is
                // flagged.
                for (int index = this.BindingSource.Count - 1; index >= 0; index--)
                {
                    if (index != cell.RowIndex && key == ((InstanceWrapper)this.BindingSource[index]).UniqueKey)
                    {
                        return Handler.GetValue<string>(309, Assembly.GetExecutingAssembly());
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Rows are processed in list order, and SortOrder counts only accepted rows: with A
        /// accepted, B cancelled and C accepted, A gets 0 and C gets 1. Every processed wrapper is
        /// removed from original, so what remains there afterwards are rows deleted in the grid.
        /// </summary>
        public override void Commit(IWin32Window owner, SortableBindingList<object> list, SortableBindingList<object> original, System.Collections.IList collection)
        {
            bool cancel = false;
            int columnIndex = 0;

            Instance inst;
            foreach (InstanceWrapper wrapper in list)
            {
                inst = wrapper.Instance;
                if (!NewInstance.Edit(owner, wrapper, this._entity, ref inst))
                {
                    cancel = true;
                }
                else
                {
                    inst.SortOrder = columnIndex++;
                }
                original.Remove(wrapper);
            }

            // Only instances of deleted rows are removed from the target collection; deleted rows
            // with no instance are ignored.
            foreach (InstanceWrapper wrapper in original)
            {
                if (wrapper.Instance != null)
                {
                    collection.Remove(wrapper.Instance);
                }
            }

            // One message is shown after all rows are handled, however many edits were cancelled,
            // and the accepted rows remain committed.
            if (cancel)
            {
                MessageBox.Show(owner, Handler.GetValue<string>(2651, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1952, Assembly.GetExecutingAssembly()), MessageBoxButtons.OK, (MessageBoxIcon)Handler.GetValue<int>(1557, Assembly.GetExecutingAssembly()));
            }
        }

        public bool IsKeyCell(DataGridViewColumn column)
        {
            return _keyPropertyIndexes.FindIndex(findColumn) >= 0;

            bool findColumn(int id)
            {
                return id == column.Index;
            }
        }

        public List<int> KeyPropertyIndexes
        {
            get { return _keyPropertyIndexes; }
        }

        public DynamicObjectProperty FindDescriptor(string name)
        {
            foreach (DynamicObjectProperty pd in this.Descriptors)
            {
                if (pd.Name == name)
                    return pd;
            }
            return null;
        }

        /// <summary>
        /// Built once, on first read, from NewInstance.GetDescriptors. Design-time-only descriptors
        /// are dropped, and the rest have their DefaultValue cleared. A key's index is recorded as
        /// _descriptors.Count before the descriptor is added, so it matches the descriptor's
        /// position: properties Id (key), Name and Code (key) give indexes 0 and 2.
        /// </summary>
        public override List<DynamicObjectProperty> Descriptors
        {
            get
            {
                if (_descriptors == null)
                {
                    List<Pair<DynamicObjectProperty, Model.Property>> descriptors;
                    NewInstance.GetDescriptors(_entity, out descriptors);

                    _descriptors = new List<DynamicObjectProperty>();
                    _keyPropertyIndexes = new List<int>();

                    foreach (Pair<DynamicObjectProperty, Model.Property> pair in descriptors)
                    {
                        if (!pair.First.DesignTimeOnly)
                        {
                            pair.First.DefaultValue = null;
                            if (pair.Second.IsKey)
                                _keyPropertyIndexes.Add(_descriptors.Count);
                            _descriptors.Add(pair.First);
                        }
                    }
                }
                return _descriptors;
            }
        }

        public Entity Entity
        {
            get { return this._entity; }
            private set { this._entity = value; }
        }

        /// <summary>
        /// Key properties get a generated value from SetupKeyProperty. Other properties get their
        /// DefaultValueAttribute value when it converts to the property type; with no attribute, or
        /// when conversion fails, the property is left unchanged.
        /// </summary>
        public void OnDefaultNewObject(InstanceWrapper newObject)
        {
            foreach (System.ComponentModel.PropertyDescriptor pd in this.Descriptors)
            {
                if (!SetupKeyProperty(newObject, pd))
                {
                    DefaultValueAttribute dva = AssemblyUtilities.GetAttribute<DefaultValueAttribute>(pd.Attributes);
                    object value;
                    if (dva != null && ConvertUtilities.TryChangeType(dva.Value, pd.PropertyType, null, out value))
                        pd.SetValue(newObject, value);
                }
            }
        }

        /// <summary>
        /// A Guid property marked as a generated key receives a fresh Guid. Any other key on an
        /// entity that is not lightweight gets GetNextEntityKey, computed from the key values
        /// already in the grid. For all other properties it returns false, so the caller applies
        /// defaults instead.
        /// </summary>
        private bool SetupKeyProperty(InstanceWrapper uniqueKey, System.ComponentModel.PropertyDescriptor descriptor)
        {
            Model.Property property = CodeFluentPropertyAttribute.GetProperty(descriptor);
            if (property.ClrFullTypeName == typeof(Guid).FullName && property.IsGeneratedKey)
            {
                uniqueKey.SetPropertyValue(property.Name, Guid.NewGuid());
                return true;
            }
            else if (property.IsKey && !property.Entity.IsLightWeight)
            {
                List<object> ks = new List<object>();
                foreach (InstanceWrapper existing in this.BindingSource)
                {
                    // Each row's value is read as the matching descriptor's type, which requires a
                    // descriptor with the property's name; null values are left out of the
                    // existing keys.
                    object k = existing.GetPropertyValue(property.Name, FindDescriptor(property.Name).PropertyType, null);
                    if (k != null)
                        ks.Add(k);
                }
                uniqueKey.SetPropertyValue(property.Name, property.Entity.GetNextEntityKey(property, ks.ToArray()));
                return true;
            }
            return false;
        }

        /// <summary>
        /// The new wrapper carries every descriptor as a property and is added to BindingSource
        /// before being returned.
        /// </summary>
        protected override object AddNewFromSource()
        {
            InstanceWrapper wrapper = new InstanceWrapper(null);
            foreach (PropertyDescriptor pd in this.Descriptors)
            {
                wrapper.Properties.Add(pd);
            }
            this.BindingSource.Add(wrapper);
            return wrapper;
        }

        protected override void SetupDefaultValues(object newObject)
        {
            OnDefaultNewObject((InstanceWrapper)newObject);
        }
    }
}
