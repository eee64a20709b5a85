/*
 * A property grid tab that shows only those properties of a component that
 * ModelLevelAttribute.GetLevelProperties assigns to this tab's level. The context and attribute
 * filters passed in are not used. The tab's icon and caption are derived from the concrete
 * subclass and from the level.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using GalreTo.Model.Common.Design;
using SytaRa.License;
using System.Reflection;

namespace GalreTo.Model.Design
{
	public abstract class LevelPropertyTab : PropertyTab
	{
		protected LevelPropertyTab(ModelLevel level)
		{
			Level = level;
		}

		private System.Drawing.Bitmap _bitmap;
		private ModelLevel _level;

		public ModelLevel Level
		{
			get { return _level; }
			set { _level = value; }
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, System.Attribute[] attributes)
		{
			List<PropertyDescriptor> properties = new List<PropertyDescriptor>();
			properties.AddRange(ModelLevelAttribute.GetLevelProperties(component, Level));
			return new PropertyDescriptorCollection(properties.ToArray());
		}

		public override PropertyDescriptorCollection GetProperties(object component, System.Attribute[] attributes)
		{
			return GetProperties(null, component, attributes);
		}

		public override System.Drawing.Bitmap Bitmap
		{
			get
			{
				if (_bitmap == null)
				{
					// Loads an embedded bitmap resource scoped to the subclass's type and named
					// after that type plus a suffix from Handler.GetValue; this happens once for
					// each tab instance.
					_bitmap = new System.Drawing.Bitmap(GetType(), GetType().Name + Handler.GetValue<string>(3088, Assembly.GetExecutingAssembly()));
				}
				return _bitmap;
			}
		}

		public override string TabName
		{
			// Looks up a localized caption keyed by the level's text; for example, a level that
			// prints as "Advanced" gives the key "AdvancedPropertyTab".
			get { return Localization.StringOf(Level + "PropertyTab"); }
		}
	}
}
