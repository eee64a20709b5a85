/*
 * Supplies the messages about declared nodes from the assembly's Strings resources, each under a
 * key of "NodeMessages_" plus the member's name. Two kinds of member are mixed together.
 * Properties take no arguments and return the stored text through the name-only overload. Methods
 * copy one to five arguments, in parameter order, into a new array and ask for the text in
 * CultureInfo.CurrentCulture at the time of the call. The kind decides who fills the message:
 * method results leave any filling to Strings.GetString, while property texts come back as stored
 * for the caller to use. The class keeps no state.
 */
using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Messages about declared nodes: names, duplicates and the relations between properties. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class NodeMessages
    {
        /// <summary>
        /// Takes one argument, like ErrorEnumerationAlreadyExists below; the two differ only in
        /// key.
        /// </summary>
        internal static string ErrorEntityAlreadyExists(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_ErrorEntityAlreadyExists", new object[] { arg0 });
        }

        internal static string ErrorEnumerationAlreadyExists(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_ErrorEnumerationAlreadyExists", new object[] { arg0 });
        }

        /// <summary>
        /// The two-argument form. ErrorPersistentNameSchemaFound below takes a third argument and
        /// has its own key, so the two are not overloads of one text.
        /// </summary>
        internal static string ErrorPersistentNameFound(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_ErrorPersistentNameFound", new object[] { arg0, arg1 });
        }

        /// <summary>
        /// Takes three arguments, in the order arg0, arg1, arg2, under a key distinct from
        /// ErrorPersistentNameFound.
        /// </summary>
        internal static string ErrorPersistentNameSchemaFound(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_ErrorPersistentNameSchemaFound", new object[] { arg0, arg1, arg2 });
        }

        /// <summary>
        /// Takes one argument, packed into a one-element array like ErrorEntityAlreadyExists.
        /// </summary>
        internal static string ErrorCategoryPathAttribute(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_ErrorCategoryPathAttribute", new object[] { arg0 });
        }

        /// <summary>
        /// Takes four arguments, placed in the array as arg0 to arg3, so reordering them at a call
        /// site reorders them in the message.
        /// </summary>
        internal static string ErrorTypeAlreadyExists(object arg0, object arg1, object arg2, object arg3)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_ErrorTypeAlreadyExists", new object[] { arg0, arg1, arg2, arg3 });
        }

        /// <summary>
        /// From here the properties take no arguments. The stored text is returned as it is, so any
        /// values are filled in by the caller.
        /// </summary>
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

        /// <summary>
        /// The Between2Entities and Between2Sets texts are two separate keys, and the digit is part
        /// of each name and key.
        /// </summary>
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

        /// <summary>
        /// Returns only the bare text; no limit is checked here.
        /// </summary>
        internal static string MaxReachedForKeyProperty
        {
            get { return Strings.GetString("NodeMessages_MaxReachedForKeyProperty"); }
        }

        /// <summary>
        /// Like every property here, it only looks up text and makes no check of its own.
        /// </summary>
        internal static string EntityDoNotContainKeyProperty
        {
            get { return Strings.GetString("NodeMessages_EntityDoNotContainKeyProperty"); }
        }

        internal static string RelationPropertyAlreadyUsed
        {
            get { return Strings.GetString("NodeMessages_RelationPropertyAlreadyUsed"); }
        }

        internal static string PropertyAttributeMissing
        {
            get { return Strings.GetString("NodeMessages_PropertyAttributeMissing"); }
        }

        /// <summary>
        /// Reading this text does not load or test any document; it is a lookup by key alone.
        /// </summary>
        internal static string XmlMergeableDocumentNotLoaded
        {
            get { return Strings.GetString("NodeMessages_XmlMergeableDocumentNotLoaded"); }
        }

        internal static string InvalidJoin
        {
            get { return Strings.GetString("NodeMessages_InvalidJoin"); }
        }

        internal static string With
        {
            get { return Strings.GetString("NodeMessages_With"); }
        }

        /// <summary>
        /// A method set among the properties; its two arguments go into the array in parameter
        /// order.
        /// </summary>
        internal static string UnknownNode(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_UnknownNode", new object[] { arg0, arg1 });
        }

        internal static string PropertyNameAlreadyUsedInEntity
        {
            get { return Strings.GetString("NodeMessages_PropertyNameAlreadyUsedInEntity"); }
        }

        internal static string ProjectDefaultNamespaceAttributeMissingInProject
        {
            get { return Strings.GetString("NodeMessages_ProjectDefaultNamespaceAttributeMissingInProject"); }
        }

        internal static string ProductFormattedInvalidElementInParent
        {
            get { return Strings.GetString("NodeMessages_ProductFormattedInvalidElementInParent"); }
        }

        internal static string ProductFormattedElementNameAlreadyExists
        {
            get { return Strings.GetString("NodeMessages_ProductFormattedElementNameAlreadyExists"); }
        }

        /// <summary>
        /// Only returns text; it does not itself test a name for null or emptiness.
        /// </summary>
        internal static string ObjectNameCannotBeNullOrEmpty
        {
            get { return Strings.GetString("NodeMessages_ObjectNameCannotBeNullOrEmpty"); }
        }

        internal static string NodeExpectedForXmlElement
        {
            get { return Strings.GetString("NodeMessages_NodeExpectedForXmlElement"); }
        }

        /// <summary>
        /// Takes two arguments, placed in order. Like UnknownNode it sits among properties but is a
        /// method, so a call needs parentheses and both values.
        /// </summary>
        internal static string MissingPropertyNode(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_MissingPropertyNode", new object[] { arg0, arg1 });
        }

        internal static string InvalidDefaultNamespace
        {
            get { return Strings.GetString("NodeMessages_InvalidDefaultNamespace"); }
        }

        /// <summary>
        /// The four InstanceImportError members share a prefix but take different counts of
        /// arguments: four here, two for NoKey, and three each for NoInstanceValue and
        /// InstanceValueNull.
        /// </summary>
        internal static string InstanceImportErrorNoMatchingInstanceValue(object arg0, object arg1, object arg2, object arg3)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_InstanceImportErrorNoMatchingInstanceValue", new object[] { arg0, arg1, arg2, arg3 });
        }

        internal static string InstanceImportErrorNoKey(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_InstanceImportErrorNoKey", new object[] { arg0, arg1 });
        }

        internal static string InstanceImportErrorNoInstanceValue(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_InstanceImportErrorNoInstanceValue", new object[] { arg0, arg1, arg2 });
        }

        internal static string InstanceImportErrorInstanceValueNull(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_InstanceImportErrorInstanceValueNull", new object[] { arg0, arg1, arg2 });
        }

        /// <summary>
        /// Takes a single argument, packed like the others into a one-element array.
        /// </summary>
        internal static string EntityDesignXmlSerializeErrorEntityMissingKey(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_EntityDesignXmlSerializeErrorEntityMissingKey", new object[] { arg0 });
        }

        /// <summary>
        /// A property again, returning the stored text with no arguments.
        /// </summary>
        internal static string DefaultStoreNameCannotBeChanged
        {
            get { return Strings.GetString("NodeMessages_DefaultStoreNameCannotBeChanged"); }
        }

        /// <summary>
        /// The widest member here, with five arguments placed as arg0 to arg4.
        /// </summary>
        internal static string CodeFluentInstanceCheckKeyNotNullOrDefault(object arg0, object arg1, object arg2, object arg3, object arg4)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "NodeMessages_CodeFluentInstanceCheckKeyNotNullOrDefault", new object[] { arg0, arg1, arg2, arg3, arg4 });
        }

        /// <summary>
        /// The last text in the class, a plain property read through the name-only overload like
        /// the others without arguments.
        /// </summary>
        internal static string CantResolveRelationOneManyInferenceOrAlreadyExists
        {
            get { return Strings.GetString("NodeMessages_CantResolveRelationOneManyInferenceOrAlreadyExists"); }
        }
    }
}
