using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Messages about declared nodes: names, duplicates and the relations between properties. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class NodeMessages
    {
        internal static string ErrorEntityAlreadyExists(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_ErrorEntityAlreadyExists", new object[] { arg0 });
        }

        internal static string ErrorEnumerationAlreadyExists(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_ErrorEnumerationAlreadyExists", new object[] { arg0 });
        }

        internal static string ErrorPersistentNameFound(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_ErrorPersistentNameFound", new object[] { arg0, arg1 });
        }

        internal static string ErrorPersistentNameSchemaFound(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_ErrorPersistentNameSchemaFound", new object[] { arg0, arg1, arg2 });
        }

        internal static string ErrorCategoryPathAttribute(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_ErrorCategoryPathAttribute", new object[] { arg0 });
        }

        internal static string ErrorTypeAlreadyExists(object arg0, object arg1, object arg2, object arg3)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_ErrorTypeAlreadyExists", new object[] { arg0, arg1, arg2, arg3 });
        }

        internal static string CantDeclareSelfElementInKey
        {
            get { return Strings.GetString("NodeMessages_CantDeclareSelfElementInKey"); }
        }

        internal static string CantPointToUnkownElement
        {
            get { return Strings.GetString("NodeMessages_CantPointToUnkownElement"); }
        }

        internal static string DuplicatedNameX
        {
            get { return Strings.GetString("NodeMessages_DuplicatedNameX"); }
        }

        internal static string EntityDeclaredWantedDoesntPointToEntityDeclaredProperty
        {
            get { return Strings.GetString("NodeMessages_EntityDeclaredWantedDoesntPointToEntityDeclaredProperty"); }
        }

        internal static string EntityDeclaredWantedDoesntPointToSetDeclaredProperty
        {
            get { return Strings.GetString("NodeMessages_EntityDeclaredWantedDoesntPointToSetDeclaredProperty"); }
        }

        internal static string EntityDeclaredWantedMissingProperty
        {
            get { return Strings.GetString("NodeMessages_EntityDeclaredWantedMissingProperty"); }
        }

        internal static string ForeignPropertyNameDoesNotExistsInEntity
        {
            get { return Strings.GetString("NodeMessages_ForeignPropertyNameDoesNotExistsInEntity"); }
        }

        internal static string HasAnEmptyName
        {
            get { return Strings.GetString("NodeMessages_HasAnEmptyName"); }
        }

        internal static string InvalidNameCantBeEmpty
        {
            get { return Strings.GetString("NodeMessages_InvalidNameCantBeEmpty"); }
        }

        internal static string InvalidNameX
        {
            get { return Strings.GetString("NodeMessages_InvalidNameX"); }
        }

        internal static string InvalidRelationTypeBetween2Entities
        {
            get { return Strings.GetString("NodeMessages_InvalidRelationTypeBetween2Entities"); }
        }

        internal static string InvalidRelationTypeBetween2Sets
        {
            get { return Strings.GetString("NodeMessages_InvalidRelationTypeBetween2Sets"); }
        }

        internal static string PropertyDeclaredWantedIsNeitherEntityNorSet
        {
            get { return Strings.GetString("NodeMessages_PropertyDeclaredWantedIsNeitherEntityNorSet"); }
        }

        internal static string PropertyHasTheEntityName
        {
            get { return Strings.GetString("NodeMessages_PropertyHasTheEntityName"); }
        }

        internal static string PropertyTypeCannotBeWithoutForeignPropertyDefined
        {
            get { return Strings.GetString("NodeMessages_PropertyTypeCannotBeWithoutForeignPropertyDefined"); }
        }

        internal static string ReservedPropertyNameUsed
        {
            get { return Strings.GetString("NodeMessages_ReservedPropertyNameUsed"); }
        }

        internal static string SetDeclaredWantedMissingProperty
        {
            get { return Strings.GetString("NodeMessages_SetDeclaredWantedMissingProperty"); }
        }

        internal static string AttributeMissing
        {
            get { return Strings.GetString("NodeMessages_AttributeMissing"); }
        }

        internal static string MaxReachedForKeyProperty
        {
            get { return Strings.GetString("NodeMessages_MaxReachedForKeyProperty"); }
        }

        internal static string EntityDoNotContainKeyProperty
        {
            get { return Strings.GetString("NodeMessages_EntityDoNotContainKeyProperty"); }
        }
    }
}
