/*
 * Supplies computed default values for named settings of a Property through the
 * IDynamicDefaultValueProvider interface, so a setting with no stored value can be derived from
 * the property's other state. A single method dispatches on the setting name. It builds each
 * default from the property's UI type, its key and persistence flags, its owning or referenced
 * entity, and project-wide defaults. Many settings report no default (return false) when a user
 * type is attached and the backing element lacks an attribute of that name, even though value has
 * already been filled. A name it does not handle raises an exception rather than returning false.
 */
namespace GalreTo.Model
{
	using System.Data;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Runtime.BinaryServices;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Runtime.UI;

    partial class Property : IDynamicDefaultValueProvider
    {

        /// <summary>
        /// Each branch assigns value before any return, as the out parameter requires. True means
        /// the computed value stands, and false means no default is offered for that name. Names
        /// are matched by exact, case-sensitive string comparison, so a name spelled differently
        /// falls through to the exception at the end.
        /// </summary>
        bool IDynamicDefaultValueProvider.TryGetDefaultValue(string propertyName, out object value)
        {
            if (propertyName == "ClrFullTypeName")
            {
                // Only a few UI types map to a CLR type name. Labels and buttons hold text, a
                // check box holds a bool and a data grid holds a list; any other UI type leaves
                // null.
                if (UIType == UIType.Label)
                {
                    value = "System.String";
                }
                else if (UIType == UIType.Button || UIType == UIType.ImageButton)
                {
                    value = "System.String";
                }
                else if (UIType == UIType.CheckBox)
                {
                    value = "System.Boolean";
                }
                else if (UIType == UIType.DataGrid)
                {
                    value = "System.Collections.IList";
                }
                else
                {
                    value = null;
                }

                // When a user type is attached, the default is withheld unless the element carries
                // an explicit ClrFullTypeName attribute. Most branches below close with the same
                // test on their own attribute name.
                if((this.UserType != null) && (base.Element.Attributes["ClrFullTypeName"] == null))
                    return false;        
            }
            else if (propertyName == "IsExplicitPersistenceMapping")
            {
                // Without an owning entity the default is true; otherwise the entity's
                // DefaultMustTraceProperties decides.
                if (Entity != null)
                    value = Entity.DefaultMustTraceProperties;
                else
                    value = true;
            }
            else if (propertyName == "IsIntialized")
            {
                // The type is compared by full name, so a ClrFullTypeName of "System.Boolean"
                // yields false; every other type takes the entity's
                // DefaultMustUsePersistenceDefaultValue.
                if (ClrFullTypeName == typeof(bool).FullName)
                    value = false;
                else
                    value = Entity.DefaultMustUsePersistenceDefaultValue;

                if((this.UserType != null) && (base.Element.Attributes["IsIntialized"] == null))
                    return false;
            }
            else if (propertyName == "DefaultValue")
            {
                // DefaultValue, Method, MethodValue and Expression have no computed default. These
                // four branches differ only in which attribute the user-type check reads.
                value = null;

                if((this.UserType != null) && (base.Element.Attributes["DefaultValue"] == null))
                    return false;
            }
            else if (propertyName == "Method")
            {
                value = null;

                if((this.UserType != null) && (base.Element.Attributes["Method"] == null))
                    return false;
            }
            else if (propertyName == "MethodValue")
            {
                value = null;

                if((this.UserType != null) && (base.Element.Attributes["MethodValue"] == null))
                    return false;
            }
            else if (propertyName == "Expression")
            {
                value = null;

                if((this.UserType != null) && (base.Element.Attributes["Expression"] == null))
                    return false;
            }
            else if (propertyName == "IsSortable")
            {
                // These UI types get false without consulting the entity or the persistence state.
                if (UIType == UIType.Label || UIType == UIType.ListPanel || UIType == UIType.InputValidationLabel || UIType == UIType.Other || UIType == UIType.Button || UIType == UIType.SnippetButton || UIType == UIType.Hidden || UIType == UIType.HiddenSingleFile || UIType == UIType.HiddenMultipleFiles || UIType == UIType.Composition || UIType == UIType.SectionCommands)
                {
                    value = false;
                }
                else if (UIType == UIType.FileLink || UIType == UIType.HyperLink)
                {
                    if (ProjectSet != null)
                    {
                        value = false;
                    }
                    else
                    {
                        value = false;
                    }
                }
				else if (!IsPersistent && this.Entity.SortingMode == SortingMode.Store)
				{
					// A property that is not persistent gets false when the entity's sorting mode
					// is Store. A persistent property, or any other sorting mode, falls through to
					// the entity's DefaultSortable.
					value = false;
				}
                else
                {
                    value = Entity.DefaultSortable;
                }

                if((this.UserType != null) && (base.Element.Attributes["IsSortable"] == null))
                    return false;
            }
            else if (propertyName == "IsNullable")
            {
                // Starts from the current IsNullable value, and an identity column is forced to
                // false whatever that value is.
                value = IsNullable;
                if (IsPersistenceIdentity)
                    value = false;


                if((this.UserType != null) && (base.Element.Attributes["IsNullable"] == null))
                    return false;
            }
            else if (propertyName == "IsModelNullable")
            {
                // Key and collection-key properties are not nullable in the model; all others take
                // the project-wide default.
                if (IsKey)
                    value = false;
                else if (IsCollectionKey)
                    value = false;
                else
                    value = Project.DefaultPropertyIsNullable;

                if((this.UserType != null) && (base.Element.Attributes["IsModelNullable"] == null))
                    return false;
            }
            else if (propertyName == "DbType")
            {
                // This branch yields a boolean, not a DbType value. It is false unless the
                // property is a key whose DbType is Int16, Int32, Int64 or Decimal.
                value = false;
                if (IsKey)
                {
                    if (DbType == System.Data.DbType.Guid)
                    {
                        value = false;
                    }
                    else if (DbType == System.Data.DbType.Int16 || DbType == System.Data.DbType.Int32 || DbType == System.Data.DbType.Int64 || DbType == System.Data.DbType.Decimal)
                    {
                        // With a composite key only the first key property gets true. For example,
                        // with keys [Id, Version], both Int32, Id gets true and Version gets
                        // false. A single key, or no owning entity, gives true.
                        if ((this.Entity != null) && (this.Entity.KeyProperties.Count > 1))
                        {
                            value = (this.Entity.KeyProperties[0] == this);
                        }
                        else
                        {
                            value = true;
                        }
                    }
                    else
                    {
                        value = false;
                    }
                }

                // An explicit attribute overrides the computed result. For example, an attribute
                // value of "true" yields true.
                if(base.Element.Attributes["DbType"] != null)
                    value = ConvertUtilities.ChangeType(base.Element.Attributes["DbType"].Value, false);

                if((this.UserType != null) && (base.Element.Attributes["DbType"] == null))
                    return false;
            }
            else if (propertyName == "IsUnicode")
            {
                // The project default applies only to string properties. Any other CLR type
                // returns false at once, before the user-type check is reached.
                value = Project.DefaultPersistenceUnicode;
                if (ClrFullTypeName != typeof(string).FullName)
                    return false;

                if((this.UserType != null) && (base.Element.Attributes["IsUnicode"] == null))
                    return false;
            }
            else if (propertyName == "IsBinaryLargeObject")
            {
                // An explicit attribute is converted to bool, passing the current
                // IsBinaryLargeObject value as the conversion's default; without the attribute the
                // current value is used directly.
                if (base.Element.Attributes["IsBinaryLargeObject"] != null)
                    value = ConvertUtilities.ToBoolean(base.Element.Attributes["IsBinaryLargeObject"], IsBinaryLargeObject);
                else
                    value = IsBinaryLargeObject;

                if((this.UserType != null) && (base.Element.Attributes["IsBinaryLargeObject"] == null))
                    return false;
            }
            else if (propertyName == "BinaryLargeObjectMetaDatas")
            {
                // Only a binary large object shown as a label, other, input-validation label or
                // snippet button gets OriginalFileName. Every other case stays None.
                value = BinaryLargeObjectMetaDatas.None;
                if (IsBinaryLargeObject)
                {
                    if (UIType == UIType.Label || UIType == UIType.Other || UIType == UIType.InputValidationLabel || UIType == UIType.SnippetButton)
                    {
                        value = BinaryLargeObjectMetaDatas.OriginalFileName;
                    }
                }

                if((this.UserType != null) && (base.Element.Attributes["BinaryLargeObjectMetaDatas"] == null))
                    return false;
            }
            else if (propertyName == "ComputedExpression")
            {
                // An identity key gets the literal text "null", not a null reference.
                if (IsKey && IsPersistenceIdentity)
                {
                    value = "null";
                }
                else if (!IsModelNullable && IsEnumeration && ProjectEnumeration.DefaultValue != null)
                {
                    // For a non-nullable enumeration that declares a default, the default
                    // enumeration value's ClrFullTypeName is used. The null-conditional operator
                    // gives null when there is no such value.
                    value = ProjectEnumeration.DefaultEnumerationValue?.ClrFullTypeName;
                }
                else
                    value = null;

                if ((this.UserType != null) && (base.Element.Attributes["ComputedExpression"] == null))
                    return false;
            }
            else if (propertyName == "IsModelOnly")
            {
                // IsModelOnly and Order default to false and 0 under the same user-type rule.
                value = false;

                if ((this.UserType != null) && (base.Element.Attributes["IsModelOnly"] == null))
                    return false;
            }
            else if (propertyName == "Order")
            {
                value = 0;

                if ((this.UserType != null) && (base.Element.Attributes["Order"] == null))
                    return false;
            }
            else if (propertyName == "DefaultPageSearchStep")
            {
                // Each paging default comes from the project only when the matching Apply flag is
                // set. Otherwise fixed fallbacks are used: step 10 here, page size 100 and page
                // count 1 in the next two branches.
                if (Project.ApplyDefaultPageSearchStep)
                {
                    value = Project.DefaultPageSearchStep;
                }
                else
                {
                    value = 10;
                }

                if ((this.UserType != null) && (base.Element.Attributes["DefaultPageSearchStep"] == null))
                    return false;
            }
            else if (propertyName == "DefaultPageSize")
            {
                if (Project.ApplyDefaultPageSize)
                {
                    value = Project.DefaultPageSize;
                }
                else
                {
                    value = 100;
                }

                if ((this.UserType != null) && (base.Element.Attributes["DefaultPageSize"] == null))
                    return false;
            }
            else if (propertyName == "DefaultPageCount")
            {
                if (Project.ApplyDefaultPageCount)
                {
                    value = Project.DefaultPageCount;
                }
                else
                {
                    value = 1;
                }

                if ((this.UserType != null) && (base.Element.Attributes["DefaultPageCount"] == null))
                    return false;
            }
            else if (propertyName == "IsSettable")
            {
                // Settability is decided in this order: an existing CLR property without a public
                // setter, then reflection on an existing entity type, then binary large objects,
                // then sets and computed properties. The first rule that matches wins.
                // GetSetMethod with no arguments returns only a public setter.
                if (this.ExistingProperty != null && this.ExistingProperty.GetSetMethod() == null)
                {
                    value = false;
                }
                else if (Entity != null && Entity.IsExisting)
                {
                    // Looks up a public instance property by name. CanWrite is true if the
                    // property has any setter, whatever that setter's accessibility.
                    System.Reflection.PropertyInfo propertyInfo = Entity.ExistingType.GetProperty(this.Name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    if (propertyInfo != null)
                    {
                        value = propertyInfo.CanWrite;
                    }
                    else
                    {
                        // A name found only among non-public instance properties is not settable.
                        // A name found in neither lookup gets true.
                        propertyInfo = Entity.ExistingType.GetProperty(this.Name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        if (propertyInfo != null)
                        {
                            value = false;
                        }
                        else
                        {
                            value = true;
                        }
                    }
                }
                else if (IsBinaryLargeObject)
                {
                    value = false;
                }
                else
                {
                    // Set-valued properties get false and others get true. IsComputed then
                    // overrides both to false.
                    if (ProjectSet != null)
                    {
                        value = false;
                    }
                    else
                    {
                        value = true;
                    }

                    if (IsComputed)
                        value = false;
                }
            }
            else if (propertyName == "ExistingPropertyIndex")
            {
                // This branch and the next return current state rather than derive anything: the
                // stored existing-property index and the current SortOrder.
                value = this._existingPropertyIndex;
            }
            else if (propertyName == "SortOrder")
            {
                value = SortOrder;
            }
            else if (propertyName == "IsStored")
            {
                // An identity column that is not the key is not stored; every other property
                // follows IsPersistent.
                if (IsPersistenceIdentity && !IsKey)
                {
                    value = false;
                }
                else
                {
                    value = IsPersistent;
                }
            }
            else if (propertyName == "IsIncludedInInsertStoredProcedure")
            {
                // Insert inclusion is ruled out, in this order, for unspecified properties, for an
                // owning entity that is neither persistent nor lightweight, and for a referenced
                // entity that is neither persistent nor existing. Otherwise only computed
                // properties are left out.
                if (IsUnspecified)
                {
                    value = false;
                }
                else if (this.Entity != null && !this.Entity.IsPersistent && !this.Entity.IsLightWeight)
                {
                    value = false;
                }
                else if (ProjectEntity != null && !ProjectEntity.IsPersistent && !ProjectEntity.IsExisting)
                {
                    value = false;
                }
                else
                {
                    value = !IsComputed;
                }
            }
            else if (propertyName == "ExistingProperty")
            {
                if (!Entity.IsModel)
                    value = false;

                value = true;
            }
            else if (propertyName == "IsLabeled")
            {
                // Only key properties can be labeled by default, and only when they are Guid-typed
                // or identity columns.
                if (!IsKey)
                {
                    value = false;
                }
                else if (ClrFullTypeName == typeof(System.Guid).FullName || IsPersistenceIdentity)
                {
                    value = true;
                }
                else
                {
                    value = false;
                }
            }
            else if (propertyName == "IsApplicationDefaultCultureSensitive")
            {
                // Culture sensitivity is false for binary large objects, non-persistent
                // properties, Binary, Guid or Boolean columns, and set or entity properties. All
                // other properties get true.
                if (IsBinaryLargeObject || !IsPersistent || DbType == System.Data.DbType.Binary || DbType == System.Data.DbType.Guid || DbType == System.Data.DbType.Boolean || IsSet || IsEntity)
                {
                    value = false;
                }
                else
                {
                    value = true;
                }
            }
            else if (propertyName == "PropertyTrackingMode")
            {
                // The first matching case wins, so a key that is also a binary large object gets
                // CheckChanged only. Collection keys combine two flags with a bitwise OR.
                if (IsKey)
                {
                    value = PropertyTrackingModes.CheckChanged;
                }
                else if (IsCollectionKey)
                {
                    value = PropertyTrackingModes.CheckChanged | PropertyTrackingModes.SuppressNotifyPropertyChanged;
                }
                else if (IsBinaryLargeObject)
                {
                    value = PropertyTrackingModes.SuppressNotifyPropertyChanged;
                }
                else if (IsMetaData)
                {
                    value = PropertyTrackingModes.MetaData;
                }
                else if (ProjectSet != null)
                {
                    value = PropertyTrackingModes.Set;
                }
                else if (ProjectEntity != null)
                {
                    value = PropertyTrackingModes.Entity;
                }
                else
                {
                    value = 0;
                }
            }
            else if (propertyName == "CloneMode")
            {
                // Starts at PublicByReference. Non-model properties become None, and binary large
                // objects keep PublicByReference.
                value = PropertyCloneMode.PublicByReference;
                if (!IsModel)
                {
                    value = PropertyCloneMode.None;
                }
                else if (IsBinaryLargeObject)
                {
                    value = PropertyCloneMode.PublicByReference;
                }
                else
                {
                    // Without a public setter, an internal setter gives Internal and no setter
                    // gives None.
                    if (!HasSet)
                    {
                        if (HasInternalSet)
                        {
                            value = PropertyCloneMode.Internal;
                        }
                        else
                        {
                            value = PropertyCloneMode.None;
                        }
                    }

                    // A one-to-one relation whose related property is a key gives None. The entity
                    // and set checks below can still replace this value.
                    if (ProjectRelation != null && ProjectRelation.RelationType == RelationType.OneToOne && ProjectRelation.RelatedProperty.IsKey)
                    {
                        value = PropertyCloneMode.None;
                    }

                    // For entity references, serialization inclusion takes precedence. After that,
                    // lightweight entities are copied by value, and relations are copied by keys
                    // except in the one-to-one-to-key case. An entity reference with none of these
                    // gets None.
                    if (ProjectEntity != null)
                    {
                        if (IsIncludedInSerialization)
                        {
                            value = PropertyCloneMode.PublicByReference;
                        }
                        else if (ProjectEntity.IsLightWeight)
                        {
                            value = PropertyCloneMode.PublicByValue;
                        }
                        else if (ProjectRelation != null)
                        {
                            if (ProjectRelation.RelationType == RelationType.OneToOne && ProjectRelation.RelatedProperty.IsKey)
                            {
                                value = PropertyCloneMode.None;
                            }
                            else
                            {
                                value = PropertyCloneMode.PublicByKeys;
                            }
                        }
                        else
                        {
                            value = PropertyCloneMode.None;
                        }
                    }
                    else if (ProjectSet != null)
                    {
                        // Sets are copied by reference only when they are included in
                        // serialization.
                        if (IsIncludedInSerialization)
                        {
                            value = PropertyCloneMode.PublicByReference;
                        }
                        else
                        {
                            value = PropertyCloneMode.None;
                        }
                    }
                }

                // The casts unbox value, which holds a PropertyCloneMode on every path above. A
                // protected property turns any public mode into Internal; for example,
                // PublicByKeys becomes Internal, while None stays None.
                if (IsProtected && (((PropertyCloneMode)value) == PropertyCloneMode.PublicByKeys || ((PropertyCloneMode)value) == PropertyCloneMode.PublicByReference || ((PropertyCloneMode)value) == PropertyCloneMode.PublicByValue))
                {
                    value = PropertyCloneMode.Internal;
                }

            }
            else if (propertyName == "LoadAllMethodName")
            {
                // The set's item entity is checked before the directly referenced entity, so a set
                // property takes its item type's load-all method name.
                if (ProjectSet != null && ProjectSet.ItemEntity.LoadAllMethod != null)
                {
                    value = ProjectSet.ItemEntity.LoadAllMethod.Name;
                }
                else if (ProjectEntity != null && ProjectEntity.LoadAllMethod != null)
                {
                    value = ProjectEntity.LoadAllMethod.Name;
                }
                else
                {
                    value = null;
                }
            }
            else if (propertyName == "IsLarge")
            {
                // A property counts as large if it is a binary large object, a Binary column with
                // MaxLength 0, or shown as a data grid.
                value = false;
                if (IsBinaryLargeObject)
                {
                    value = true;
                }
                else if (DbType == System.Data.DbType.Binary && MaxLength == 0)
                {
                    value = true;
                }
                else if (UIType == UIType.DataGrid)
                {
                    value = true;
                }
            }
            else if (propertyName == "IsTracked")
            {
                // Non-model properties are untracked, and so is any set property unless its
                // relation is many-to-many.
                value = true;
                if (!IsModel)
                    value = false;

                if (this.ProjectSet != null && (this.ProjectRelation == null || this.ProjectRelation.RelationType != RelationType.ManyToMany))
                    value = false;
            }
            else if (propertyName == "CascadeSave")
            {
                // Cascades apply only to properties that reference an entity or a set; any other
                // property gets None. CascadeDelete below follows the same rule with the project's
                // delete default.
                if (ProjectEntity == null && ProjectSet == null)
                    value = CascadeType.None;
                else
                    value = Project.DefaultCascadeSave;
            }
            else if (propertyName == "CascadeDelete")
            {
                if (ProjectEntity == null && ProjectSet == null)
                    value = CascadeType.None;
                else
                value = Project.DefaultCascadeDelete;
            }
            else if (propertyName == "IsNullableValue")
            {
                // Any IsValueType value other than True counts as nullable.
                value = this.IsValueType != GalreTo.Runtime.UnknownBoolean.True;
            }
            else if (propertyName == "MaxCount")
            {
                Relation relation = this.ProjectRelation;
                // Only one-to-many and many-to-many relations carry a limit, taken from the
                // related entity. Every other property gets 0.
                if (relation != null && (relation.RelationType == RelationType.ManyToMany || relation.RelationType == RelationType.OneToMany))
                {
                    value = relation.RelatedEntity.MaxCount;
                }
                else
                {
                    value = 0;
                }
            }
            else if (propertyName == "TrackingModes")
            {
                // Begins from the entity's default flags, then clears
                // MemberwisePropertyNotification for binary large objects and adds CheckChanged
                // for collection keys. For example, defaults of
                // CheckChanged|MemberwisePropertyNotification on a binary large object leave only
                // CheckChanged.
                PropertyTrackingModes m = Entity.DefaultPropertyTrackingModes;

                if (IsBinaryLargeObject)
                {
                    m &= ~PropertyTrackingModes.MemberwisePropertyNotification;
                }

                if (IsCollectionKey)
                {
                    m |= PropertyTrackingModes.CheckChanged;
                }

                value = m;
            }
            else
            {
                // An unrecognised name throws rather than returning false, so callers must pass
                // only the names handled above.
                throw new CodeFluentInternalException("Unexpected property <" + propertyName + " in IDynamicDefaultValueProvider.");
            }


            // Reached by every branch that did not return false earlier, including the branches
            // that have no user-type check.
            return true;
        }
        
    }
}
