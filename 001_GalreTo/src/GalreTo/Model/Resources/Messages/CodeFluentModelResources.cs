/*
 * Looks up the model's message texts by key in the Strings class. Each property asks for one fixed
 * key, and each Format or Get method with parameters asks for a fixed key together with
 * CultureInfo.CurrentCulture and its arguments packed, in order, into an object array. Every key
 * is the string CodeFluentModelResources_ followed by the member's name, written out as a literal
 * rather than derived from the name. Nothing is cached, so each access performs a fresh lookup,
 * and culture-dependent results follow whatever culture is current at the moment of the call.
 */
using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Messages and fixed texts of the model (entities, instance values). The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class CodeFluentModelResources
    {
        /// <summary>
        /// Gets the text of a resource of the model.
        /// </summary>
        internal static string GetString(string name)
        {
            // Passes the name through unchanged, without adding the CodeFluentModelResources_
            // prefix that the members below carry in their keys, so callers must give the complete
            // key; for example GetString("CodeFluentModelResources_NoTypedValueText") asks for the
            // same key as the NoTypedValueText property.
            return Strings.GetString(name);
        }

        internal static string DynamicDefaultValueProvider_PreserveEscapingProperty
        {
            // The key is a literal string, not computed from the property name, so renaming the
            // property leaves the key as it is, while editing the string changes which resource is
            // read.
            get { return Strings.GetString("CodeFluentModelResources_DynamicDefaultValueProvider_PreserveEscapingProperty"); }
        }

        internal static string GetDynamicDefaultValueException
        {
            get { return Strings.GetString("CodeFluentModelResources_GetDynamicDefaultValueException"); }
        }

        internal static string GetDynamicDefaultValueNotSupported
        {
            get { return Strings.GetString("CodeFluentModelResources_GetDynamicDefaultValueNotSupported"); }
        }

        internal static string InstanceValue_NameNull
        {
            get { return Strings.GetString("CodeFluentModelResources_InstanceValue_NameNull"); }
        }

        internal static string InstanceValue_TypedValueText
        {
            get { return Strings.GetString("CodeFluentModelResources_InstanceValue_TypedValueText"); }
        }

        internal static string NoTypedValueText
        {
            // Like the other parameterless properties, this uses the one-argument lookup with no
            // culture and no arguments, so the text comes back exactly as stored.
            get { return Strings.GetString("CodeFluentModelResources_NoTypedValueText"); }
        }

        internal static string LightWeightEntityName
        {
            get { return Strings.GetString("CodeFluentModelResources_LightWeightEntityName"); }
        }

        internal static string PropertyListSeparator
        {
            get { return Strings.GetString("CodeFluentModelResources_PropertyListSeparator"); }
        }

        internal static string GetAlreadyDefinedException(object arg0, object arg1)
        {
            // Unlike the properties, the members that take arguments pass
            // CultureInfo.CurrentCulture with the key, so the same call can return different text
            // on threads with different cultures; here arg0 and arg1 become elements 0 and 1 of
            // the array.
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_GetAlreadyDefinedException", new object[] { arg0, arg1 });
        }

        internal static string FormatAbstractEntityMustHaveAtLeatOneDescendant(object arg0)
        {
            // A one-argument member still builds an array of length one, even when arg0 is null,
            // so the lookup always receives exactly one element at index 0.
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatAbstractEntityMustHaveAtLeatOneDescendant", new object[] { arg0 });
        }

        internal static string FormatCollectionKeyNotDefinedInBase(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatCollectionKeyNotDefinedInBase", new object[] { arg0, arg1 });
        }

        internal static string FormatCyclicInheritanceDetectedForEntities(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatCyclicInheritanceDetectedForEntities", new object[] { arg0, arg1 });
        }

        internal static string FormatDisplayPropertyCannotBeSet(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatDisplayPropertyCannotBeSet", new object[] { arg0 });
        }

        internal static string FormatLightWeightEntityShouldHavePublicProperties(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatLightWeightEntityShouldHavePublicProperties", new object[] { arg0 });
        }

        internal static string FormatMissingExtendForEntity(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatMissingExtendForEntity", new object[] { arg0 });
        }

        internal static string FormatMissingKeyForEntity(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatMissingKeyForEntity", new object[] { arg0 });
        }

        internal static string FormatMustBeLightWeightBecauseBaseEntityIsLightWeight(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatMustBeLightWeightBecauseBaseEntityIsLightWeight", new object[] { arg0, arg1 });
        }

        internal static string FormatPropertyCannotBeIdSet(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatPropertyCannotBeIdSet", new object[] { arg0 });
        }

        internal static string FormatPropertyCannotBeJoinKeyTypeHasToBe(object arg0, object arg1, object arg2, object arg3)
        {
            // The only member with four arguments; arg0 to arg3 go in that order as elements 0 to
            // 3, so callers must pass them in the positions the stored text expects.
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatPropertyCannotBeJoinKeyTypeHasToBe", new object[] { arg0, arg1, arg2, arg3 });
        }

        internal static string FormatPropertyCannotBeKeyAndCollectionKey(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatPropertyCannotBeKeyAndCollectionKey", new object[] { arg0 });
        }

        internal static string FormatPropertyNameConflictWithBaseEntityOrBaseEntityMember(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatPropertyNameConflictWithBaseEntityOrBaseEntityMember", new object[] { arg0, arg1 });
        }

        internal static string FormatPropertyNameConflictsWithExtensionPropertyName(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatPropertyNameConflictsWithExtensionPropertyName", new object[] { arg0, arg1 });
        }

        internal static string FormatSetMustContainUniqueIDentifier(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatSetMustContainUniqueIDentifier", new object[] { arg0 });
        }

        internal static string FormatTwoPropertiesCannotBePersistedWithSameName(object arg0, object arg1, object arg2)
        {
            // The only member with three arguments, passed as elements 0 to 2 in the order given.
            return Strings.GetString(CultureInfo.CurrentCulture, "CodeFluentModelResources_FormatTwoPropertiesCannotBePersistedWithSameName", new object[] { arg0, arg1, arg2 });
        }
    }
}
