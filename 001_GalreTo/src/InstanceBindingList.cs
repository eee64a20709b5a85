using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Design;
using System.Windows.Forms;

/// <summary>
/// Models the initialization data of an object of an <see cref="Entity"/>.
/// </summary>
internal class InstanceBindingList : ModelPropertyGrid
{
	private List<DynamicObjectProperty> descriptors;
	private List<int> keyIndexes;
	private Entity ownerEntity;

	/// <summary>
	/// Creates a new <see cref="InstanceBindingList"/> object.
	/// </summary>
	public InstanceBindingList(ITypeDescriptorContext context)
		: base(context, typeof(Instance))
	{
		OwnerEntity = TypeNameEditor.GetObject<Entity>(context);
	}

	/// <summary>
	/// Gets the icon library index.
	/// </summary>
	protected override ImageLibraryIndex IconLibraryIndex
	{
		get
		{
			return ImageLibraryIndex.CodeFluentInstance;
		}
	}

	/// <summary>
	/// Overloadable. Gets a DataGridView cell value. Allow hooks to fix NULL values for columns that are not be nullable.
	/// </summary>
	/// <returns>true when value is valid, otherwise false.</returns>
	protected override bool ForceCellValid(DataGridViewCell cell)
	{
		// Only key cells of rows that exist in the binding source are considered; the new-row
		// placeholder and other columns are never forced valid.
		if (cell.RowIndex < 0 || cell.RowIndex >= BindingSource.Count || !IsKeyColumn(cell.OwningColumn))
			return false;

		object value = cell.Value;
		if (value == null)
		{
			// This assumes every key column descriptor carries a PropertyAttribute; a missing
			// one makes attribute null and throws.
			PropertyAttribute attribute = AssemblyUtilities.GetAttribute<PropertyAttribute>(((PropertyGridColumn)cell.OwningColumn).Descriptor);
			if (attribute.Property.IsModelNullable || attribute.Property.IsPersistenceNullable)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Overloadable. Gets a DataGridView cell error.
	/// </summary>
	protected override string ValidateCell(DataGridViewCell cell)
	{
		if (cell.RowIndex < 0 || cell.RowIndex >= BindingSource.Count || !IsKeyColumn(cell.OwningColumn))
			return null;

		InstanceDynamicObject instance = (InstanceDynamicObject)BindingSource[cell.RowIndex];
		string newName = instance.EntityKey;
		// Every other row is compared, so an edited name that matches any other row is reported.
		for (int i = BindingSource.Count - 1; i >= 0; i--)
		{
			InstanceDynamicObject iinstance = (InstanceDynamicObject)BindingSource[i];
			if (i != cell.RowIndex && newName == iinstance.EntityKey)
				return GalreTo.Model.Properties.Resources.GridInstanceNameError;
		}

		return null;
	}

	/// <summary>
	/// Overloadable. Commits the object.
	/// </summary>
	public override void Commit(IWin32Window owner, SortableBindingList<object> list, SortableBindingList<object> original, System.Collections.IList collection)
	{
		bool errorOccur = false;
		int index = 0;

		// Rows that fail creation get no SortOrder and do not consume an index, so saved instances
		// stay numbered 0, 1, 2 without gaps.
		foreach (InstanceDynamicObject instanceInstance in list)
		{
			Instance instance = instanceInstance.Instance;
			if (!NewInstance.Commit(owner, instanceInstance, OwnerEntity, ref instance))
				errorOccur = true;
			else
				instance.SortOrder = index++;

			// Every row still in the list is removed from original, so what remains afterwards is
			// exactly the rows the user deleted.
			original.Remove(instanceInstance);
		}

		// Rows without an Instance were never saved, so there is nothing to remove from the
		// collection for them.
		foreach (InstanceDynamicObject instanceInstance in original)
		{
			if (instanceInstance.Instance != null)
				collection.Remove(instanceInstance.Instance);
		}

		// One warning is shown after the whole loop, however many rows failed.
		if (errorOccur)
			MessageBox.Show(owner, GalreTo.Model.Properties.Resources.GridInstanceKeyMissing, "CodeFluent Genesis", MessageBoxButtons.OK, MessageBoxIcon.Warning);
	}

	/// <summary>
	/// Gets a value indicating the provided column is a key column.
	/// </summary>
	public bool IsKeyColumn(DataGridViewColumn column)
	{
		return KeyIndexes.FindIndex(delegate(int keyIndex)
		{
			return keyIndex == column.Index;
		}) >= 0;
	}

	/// <summary>
	/// Gets a list of indices identifying key columns.
	/// </summary>
	public List<int> KeyIndexes
	{
		get
		{
			// Null until Descriptors has been read once, because that getter fills this list.
			return keyIndexes;
		}
	}

	/// <summary>
	/// Gets the named property.
	/// </summary>
	/// <param name="name">Property name.</param>
	/// <returns><see cref="DynamicObjectProperty"/> if found, otherwise null.</returns>
	public DynamicObjectProperty FindDescriptor(string name)
	{
		foreach (DynamicObjectProperty property in Descriptors)
		{
			if (property.Name == name)
				return property;
		}
		return null;
	}

	/// <summary>
	/// Gets the PropertyGridView model descriptors.
	/// </summary>
	public override List<DynamicObjectProperty> Descriptors
	{
		get
		{
			// Built once and cached; later changes to the entity's properties are not picked up by
			// this grid.
			if (descriptors == null)
			{
				List<Pair<DynamicObjectProperty, Property>> pairs;
				NewInstance.CreateBrowsableObject(OwnerEntity, out pairs);

				descriptors = new List<DynamicObjectProperty>();
				keyIndexes = new List<int>();

				foreach (Pair<DynamicObjectProperty, Property> p in pairs)
				{
					// Design-time-only descriptors are skipped before the key index is taken, so
					// indices match the grid columns that are actually shown.
					if (p.First.DesignTimeOnly)
						continue;

					// Clearing the default here keeps the descriptor from supplying it;
					// ApplyDefaultValues reads the DefaultValueAttribute instead.
					p.First.DefaultValue = null;

					if (p.Second.IsKey)
						keyIndexes.Add(descriptors.Count);

					descriptors.Add(p.First);
				}
			}

			return descriptors;
		}
	}

	/// <summary>
	/// Gets the entity.
	/// </summary>
	public Entity OwnerEntity
	{
		get
		{
			return ownerEntity;
		}
		private set
		{
			ownerEntity = value;
		}
	}

	/// <summary>
	/// Initializes the default values.
	/// </summary>
	public void ApplyDefaultValues(InstanceDynamicObject row)
	{
		foreach (System.ComponentModel.PropertyDescriptor descriptor in Descriptors)
		{
			// Key columns get a generated value and skip the attribute default entirely.
			if (TrySetKeyValue(row, descriptor))
				continue;

			DefaultValueAttribute attribute = AssemblyUtilities.GetAttribute<DefaultValueAttribute>(descriptor.Attributes);
			if (attribute != null)
			{
				object value;
				if (ConvertUtilities.TryChangeType(attribute.Value, descriptor.PropertyType, null, out value))
					descriptor.SetValue(row, value);
			}
		}
	}

	private bool TrySetKeyValue(InstanceDynamicObject row, System.ComponentModel.PropertyDescriptor descriptor)
	{
		Property property = PropertyAttribute.GetProperty(descriptor);
		// A generated Guid key gets a fresh Guid instead of a value computed from the existing
		// rows.
		if (property.ClrFullTypeName == typeof(Guid).FullName && property.IsGeneratedKey)
		{
			row.SetPropertyValue(property.Name, Guid.NewGuid());
			return true;
		}
		else if (property.IsKey && !property.Entity.IsLightWeight)
		{
			// Collects the non-null key values of all current rows so the next key can be computed
			// past them; this includes the row being filled if it is already in the binding
			// source.
			List<object> list = new List<object>();
			foreach (InstanceDynamicObject instance in BindingSource)
			{
				object value = instance.GetPropertyValue(property.Name, FindDescriptor(property.Name).PropertyType, null);
				if (value != null)
					list.Add(value);
			}

			row.SetPropertyValue(property.Name, property.Entity.GetNextEntityKey(property, list.ToArray()));
			return true;
		}

		return false;
	}

	/// <summary>
	/// Overloadable. Adds a new item from source (when an external source is provided).
	/// </summary>
	/// <returns>Added instance.</returns>
	protected override object AddNewFromSource()
	{
		// Every descriptor is attached before the row is added to the binding source, so the grid
		// sees all columns on the new row.
		InstanceDynamicObject instance = new InstanceDynamicObject(null);

		foreach (DynamicObjectProperty pd in Descriptors)
			instance.Properties.Add(pd);

		BindingSource.Add(instance);
		return instance;
	}

	/// <summary>
	/// Overloadable. Setup default values for new object.
	/// </summary>
	protected override void SetupDefaultValues(object newObject)
	{
		ApplyDefaultValues((InstanceDynamicObject)newObject);
	}
}
