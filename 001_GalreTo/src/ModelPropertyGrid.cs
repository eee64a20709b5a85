/*
 * Grid view base that edits objects of one item type and builds its columns from that type's
 * writable, browsable properties. GetDescriptors filters these properties by ModelLevel flags.
 * Descriptors caches the result for one level read from Handler, and GetItemProperties hands it to
 * the binding source. New rows come from the item type's parameterless constructor, and the icon
 * is built on demand and disposed with the grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Design;
using GalreTo.Model;
using GalreTo.Model.Design;
using SytaRa.License;

internal abstract class ModelPropertyGrid : PropertyGridView
	{
	// Members
	private Type itemType;
	private Icon icon;
	private List<DynamicObjectProperty> descriptors;
	private ITypeDescriptorContext context;

	// Methods
	public ModelPropertyGrid(ITypeDescriptorContext context, Type itemType)
		{
		this.Context = context;
		this.itemType = itemType;
		}

	protected override void Dispose(bool disposing)
		{
		base.Dispose(disposing);
		// The icon wraps an HICON made on demand, so it is disposed here and the field is cleared.
		if (this.icon != null)
			{
			this.icon.Dispose();
			this.icon = null;
			}
		}

	// Properties
	public virtual string Title
		{
		get { return this.Context.PropertyDescriptor.Name; }
		}
	protected virtual ImageLibraryIndex IconLibraryIndex
		{
		get { return ImageLibraryIndex.CodeFluentProject; }
		}

	public Icon Icon
		{
		get
			{
			if (this.icon == null)
				{
				// Built once from the library bitmap; the same Icon instance is returned on every
				// later read.
				this.icon = Icon.FromHandle(((Bitmap)ImageLibrary.GetImage(this.IconLibraryIndex)).GetHicon());
				}
			return this.icon;
			}
		}
	public ITypeDescriptorContext Context
		{
		get { return this.context; }
		private set { this.context = value; }
		}

	// Overrides
	protected override object AddNewFromSource()
		{
		// itemType needs a public parameterless constructor; otherwise Activator throws
		// MissingMethodException.
		return Activator.CreateInstance(this.itemType);
		}

	// Methods
	public virtual void Commit(IWin32Window owner, SortableBindingList<object> list, SortableBindingList<object> original, IList collection)
		{
		}

	protected virtual List<DynamicObjectProperty> GetDescriptors(params ModelLevel[] filters)
		{
		List<DynamicObjectProperty> list = new List<DynamicObjectProperty>();
		foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(this.itemType))
			{
			if (!descriptor.IsReadOnly && descriptor.IsBrowsable)
				{
				// A property is kept only if every bit of some filter is set in its level: level 6
				// passes filter 2 and fails filter 1. A zero filter passes every property, and
				// null or empty filters keep none.
				bool flag = false;
				ModelLevel modelLevel = ModelLevelAttribute.GetModelLevel(descriptor);
				if (filters != null)
					{
					foreach (ModelLevel level2 in filters)
						{
						if ((modelLevel & level2) == level2)
							{
							flag = true;
							break;
							}
						}
					}
				if (flag)
					{
					list.Add(new DynamicObjectProperty(descriptor));
					}
				}
			}
		return list;
		}

	// Properties
	public virtual List<DynamicObjectProperty> Descriptors
		{
		get
			{
			if (this.descriptors == null)
				{
				// Computed on first read and reused after that, so the columns are fixed once
				// built.
				this.descriptors = this.GetDescriptors(new ModelLevel[] { ((ModelLevel) Handler.GetValue<int>(0x960, Assembly.GetExecutingAssembly())) });
				}
			return this.descriptors;
			}
		}

	// Overrides
	protected override PropertyDescriptorCollection GetItemProperties(BindingSource source)
		{
		// Columns come from Descriptors, so a subclass that overrides it changes the columns.
		return new PropertyDescriptorCollection(this.Descriptors.ToArray());
		}
	}
