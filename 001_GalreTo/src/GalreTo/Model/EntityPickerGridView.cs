/*
 * Abstract PropertyGridView base for editing a list of items of one runtime type. Its columns come
 * from the item type's writable, browsable properties that pass a ModelLevel filter. New rows come
 * from the type's parameterless constructor, and the window icon comes from the image library. The
 * descriptor list and the icon are built on first read and then cached, and the icon is released
 * in Dispose. Commit does nothing here; subclasses override it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common;

namespace GalreTo.Model
{
    internal abstract class EntityPickerGridView : PropertyGridView
    {
        private Type _itemType;

        private Icon _windowIcon;

        private List<DynamicObjectProperty> _descriptors;

        private ITypeDescriptorContext _descriptorContext;

        /// <summary>
        /// DescriptorContext and its PropertyDescriptor must be non-null for this default title.
        /// </summary>
        public virtual string Title => DescriptorContext.PropertyDescriptor.Name;

        protected virtual ImageLibraryIndex IconLibraryIndex => ImageLibraryIndex.GalreToProject;

        public Icon WindowIcon
        {
            get
            {
                if (_windowIcon == null)
                {
                    // Built once from the library bitmap and reused until Dispose clears it.
                    _windowIcon = Icon.FromHandle(((Bitmap)ImageLibrary.GetImage(IconLibraryIndex)).GetHicon());
                }
                return _windowIcon;
            }
        }

        public ITypeDescriptorContext DescriptorContext
        {
            get
            {
                return _descriptorContext;
            }
            private set
            {
                _descriptorContext = value;
            }
        }

        public virtual List<DynamicObjectProperty> Descriptors
        {
            get
            {
                if (_descriptors == null)
                {
                    // Only ModelLevel.Common is requested. The list is cached, so later changes to
                    // the type are not picked up.
                    _descriptors = GetDescriptors(ModelLevel.Common);
                }
                return _descriptors;
            }
        }

        public EntityPickerGridView(ITypeDescriptorContext context, Type itemType)
        {
            DescriptorContext = context;
            _itemType = itemType;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Clearing the field after disposing stops a second Dispose from disposing it again,
            // and a later read of WindowIcon would build a new icon.
            if (_windowIcon != null)
            {
                _windowIcon.Dispose();
                _windowIcon = null;
            }
        }

        protected override object AddNewFromSource()
        {
            // Activator.CreateInstance(Type) needs a public parameterless constructor on the item
            // type and throws MissingMethodException otherwise.
            return Activator.CreateInstance(_itemType);
        }

        public virtual void Commit(IWin32Window owner, SortableBindingList<object> list, SortableBindingList<object> original, IList collection)
        {
        }

        /// <summary>
        /// A property is kept when its level contains every bit of at least one filter. For
        /// example, level Common plus another flag passes filter Common, because (level &amp;
        /// Common) == Common. A filter of 0 matches every property. Null or empty filters match
        /// none, so the result is an empty list.
        /// </summary>
        protected virtual List<DynamicObjectProperty> GetDescriptors(params ModelLevel[] filters)
        {
            List<DynamicObjectProperty> list = new List<DynamicObjectProperty>();
            bool matches;
            ModelLevel level;
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(_itemType))
            {
                if (!property.IsReadOnly && property.IsBrowsable)
                {
                    matches = false;
                    level = ModelLevelAttribute.GetModelLevel(property);
                    if (filters != null)
                    {
                        foreach (ModelLevel filter in filters)
                        {
                            if ((level & filter) == filter)
                            {
                                matches = true;
                                break;
                            }
                        }
                    }
                    if (matches)
                    {
                        list.Add(new DynamicObjectProperty(property));
                    }
                }
            }
            return list;
        }

        protected override PropertyDescriptorCollection GetItemProperties(BindingSource source)
        {
            // Columns use the cached Descriptors list, in the order TypeDescriptor reported the
            // properties.
            return new PropertyDescriptorCollection(Descriptors.ToArray());
        }
    }
}
