using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms.Design;

using GalreTo.Runtime.Resources;

namespace GalreTo.Runtime.Design {
    /// <summary>
    /// Base class for property tabs that display properties at specific design levels.
    /// </summary>
    public abstract class LevelPropertyTab : PropertyTab {
        /// <summary>
        /// Stays null until the Bitmap getter first runs.
        /// </summary>
        private Bitmap _bitmap;

        /// <summary>
        /// Initializes a new instance of the <see cref="LevelPropertyTab"/> class.
        /// </summary>
        /// <param name="level">The design level to display.</param>
        protected LevelPropertyTab(DesignLevel level) {
            Level = level;
        }

        /// <summary>
        /// Gets the design level this tab displays.
        /// </summary>
        /// <value>The design level.</value>
        public DesignLevel Level { get; protected set; }

        /// <summary>
        /// Returns a collection of property descriptors for the object specified, using a type descriptor context as a filter.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that indicates the context used for filtering attributes on the component.</param>
        /// <param name="component">The component to retrieve properties for.</param>
        /// <param name="attributes">An array of <see cref="Attribute"/> that describes the properties of the component to be filtered out.</param>
        /// <returns>A collection of property descriptors for the object specified.</returns>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attributes)
        {
            var list = new List<PropertyDescriptor>();

            // The context and attributes are ignored; which properties appear is decided only by
            // the component's design-level markings for this tab's level.
            list.AddRange(DesignLevelAttribute.GetLevelProperties(component, Level));

            return new PropertyDescriptorCollection(list.ToArray());
        }

        /// <summary>
        /// Returns a collection of property descriptors for the object specified.
        /// </summary>
        /// <param name="component">The component to retrieve properties for.</param>
        /// <param name="attributes">An array of <see cref="Attribute"/> that describes the properties of the component to be filtered out.</param>
        /// <returns>A collection of property descriptors for the object specified.</returns>
        public override PropertyDescriptorCollection GetProperties(object component, Attribute[] attributes) {
            // Forwards with a null context, so both overloads return the same properties.
            return GetProperties(null, component, attributes);
        }

        /// <summary>
        /// Gets the tab's image.
        /// </summary>
        /// <value>The tab's image.</value>
        public override Bitmap Bitmap {
            // Created on first read and cached for the tab's lifetime. The image is loaded from a
            // resource in the derived type's assembly, scoped to that type's namespace and named
            // after it, so each subclass needs its own embedded bitmap, for example
            // AdvancedPropertyTab.bmp.
            get { return _bitmap ?? (_bitmap = new Bitmap(GetType(), GetType().Name + ".bmp")); }
        }

        /// <summary>
        /// Gets the tab's name.
        /// </summary>
        /// <value>The tab's name.</value>
        public override string TabName {
            // The resource key is built from the level's enum name, so the Advanced level looks up
            // "AdvancedPropertyTab"; renaming an enum member needs a matching resource entry.
            get { return SR.GetString(Level + "PropertyTab"); }
        }
    }
}
