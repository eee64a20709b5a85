/*
 * Returns ten message texts from the assembly's Strings resources, each under "MessageResources_"
 * plus the property's name. Every member is a property with no arguments and goes through the
 * name-only overload. The class therefore keeps no state and does no formatting of its own.
 */
using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Messages about derived properties, parameters and the property grid. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class MessageResources
    {
        internal static string DerivedPropertyBasePropertyNotFound
        {
            get { return Strings.GetString("MessageResources_DerivedPropertyBasePropertyNotFound"); }
        }

        /// <summary>
        /// Reads a key of its own, separate from DerivedPropertyBasePropertyNotFound. The trailing
        /// 2 is part of the key, not an overload.
        /// </summary>
        internal static string DerivedPropertyBasePropertyNotFound2
        {
            get { return Strings.GetString("MessageResources_DerivedPropertyBasePropertyNotFound2"); }
        }

        internal static string DerivedPropertyEntityNotFound
        {
            get { return Strings.GetString("MessageResources_DerivedPropertyEntityNotFound"); }
        }

        internal static string DerivedPropertyNameNull
        {
            get { return Strings.GetString("MessageResources_DerivedPropertyNameNull"); }
        }

        internal static string EntityParameterAlreadyExist
        {
            get { return Strings.GetString("MessageResources_EntityParameterAlreadyExist"); }
        }

        internal static string MethodParameterAlreadyExist
        {
            get { return Strings.GetString("MessageResources_MethodParameterAlreadyExist"); }
        }

        /// <summary>
        /// Likewise a separate key from MethodParameterAlreadyExist, so editing one text leaves the
        /// other as it was.
        /// </summary>
        internal static string MethodParameterAlreadyExist2
        {
            get { return Strings.GetString("MessageResources_MethodParameterAlreadyExist2"); }
        }

        internal static string PropertyGridErrorsToolTip
        {
            get { return Strings.GetString("MessageResources_PropertyGridErrorsToolTip"); }
        }

        internal static string PropertyNameArgumentNullException
        {
            get { return Strings.GetString("MessageResources_PropertyNameArgumentNullException"); }
        }

        internal static string ResetToDefaultTemplate
        {
            get { return Strings.GetString("MessageResources_ResetToDefaultTemplate"); }
        }
    }
}
