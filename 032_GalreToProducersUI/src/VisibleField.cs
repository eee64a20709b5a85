/*
 * Wraps a model Field for UI generation and derives what a page needs from the field's typed
 * object: the entity it links to, the method that fills a choice list, the default value, the
 * format, and the UIType that IsRelation, IsChoice and IsBinaryLargeObject classify. When the
 * field has no typed object, each of these falls back to null, UIType.None or false. Instances
 * sort by display name.
 */
using System;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.UI;
using GalreTo.Runtime;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.UI
{
    public class VisibleField : IComparable, IComparable<VisibleField>, INamedObject, IDisplayNamedObject
    {        
        public VisibleField(Field field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            this.Field = field;
        }

        public Field Field
        {
            get;
            private set;
        }

        public virtual string Name
        {
            get
            {
                return this.Field.Name;
            }
        }

        public bool IsRelatedEntityLightWeight
        {
            get
            {
                return (this.RelatedEntity != null) && this.RelatedEntity.IsLightWeight;
            }
        }

        /// <summary>
        /// Looks the CLR type name up as an entity first, then as a set, returning the set's item
        /// entity. A name that matches neither gives null.
        /// </summary>
        public Entity RelatedEntity
        {
            get
            {
                if (this.Field.TypedObject == null)
                {
                    return null;
                }

                Entity relatedEntity = this.Field.Project.Entities[this.Field.TypedObject.ClrFullTypeName];
                if (relatedEntity != null)
                {
                    return relatedEntity;
                }

                Set set = this.Field.Project.Sets[this.Field.TypedObject.ClrFullTypeName];
                if (set != null)
                {
                    return set.ItemEntity;
                }

                return null;
            }
        }

        /// <summary>
        /// An explicit choice method on the typed object takes precedence; otherwise the related
        /// entity's load-all method is used.
        /// </summary>
        public Method ChoiceMethod
        {
            get
            {
                if (this.Field.TypedObject == null)
                {
                    return null;
                }

                if (this.Field.TypedObject.ChoiceMethod != null)
                {
                    return this.Field.TypedObject.ChoiceMethod;
                }

                if (this.RelatedEntity != null)
                {
                    return this.RelatedEntity.LoadAllMethod;
                }
                return null;
            }
        }

        public string DefaultValue
        {
            get
            {
                if (this.Field.TypedObject == null)
                {
                    return null;
                }
                // String.Format turns a null default value into an empty string before Nullify is
                // applied.
                return String.Format("{0}", this.Field.TypedObject.TypedDefaultValue).Nullify(true);
            }
        }

        public string Format
        {
            get
            {
                if (this.Field.TypedObject == null)
                {
                    return null;
                }
                return this.Field.TypedObject.Format;
            }
        }

        public virtual bool IsRelation
        {
            get
            {
                UIType uiType = this.UIType;
                return (uiType == UIType.ObjectLink || uiType == UIType.ObjectLinkCollection);
            }
        }

        public virtual bool IsChoice 
        {
            get
            {
                UIType uiType = this.UIType;
                return (uiType == UIType.Choice || uiType == UIType.MultiChoice);
            }
        }

        public virtual bool IsBinaryLargeObject
        {
            get
            {
                UIType uiType = this.UIType;
                return (uiType == UIType.Image || uiType == UIType.Video || uiType == UIType.Audio || uiType == UIType.Pdf || uiType == UIType.File || uiType == UIType.Rtf);
            }
        }

        /// <summary>
        /// The three classification properties all read this virtual getter, so an override changes
        /// them too.
        /// </summary>
        public virtual UIType UIType
        {
            get
            {
                if (this.Field.TypedObject == null)
                {
                    return UIType.None;
                }
                return this.Field.TypedObject.UIType;
            }
        }

        public virtual string DisplayName
        {
            get
            {
                return this.Field.DisplayName;
            }
        }

        /// <summary>
        /// Always false here; the property is virtual, so subclasses can return otherwise.
        /// </summary>
        public virtual bool IsFocused
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Any object that is not a VisibleField becomes null and causes an ArgumentNullException.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as VisibleField);
        }

        /// <summary>
        /// Orders by DisplayName using culture-sensitive string comparison; two null names compare
        /// equal.
        /// </summary>
        public virtual int CompareTo(VisibleField other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            if (this.DisplayName == null)
            {
                if (other.DisplayName == null)
                {
                    return 0;
                }
                return 1;
            }
            return this.DisplayName.CompareTo(other.DisplayName);
        }
    }
}
