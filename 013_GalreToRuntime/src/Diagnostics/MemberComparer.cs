/*
 * Reflection helpers and an IComparer for sorting the fields and properties of an object, used to
 * list or dump its members. GetMemberType, GetMemberTypeCode and GetMemberValue treat every
 * MemberInfo that is not a FieldInfo as a PropertyInfo. Any other kind of member makes the cast
 * throw InvalidCastException. Compare puts members with simple type codes first, then other
 * object-typed members, then enumerable ones, and sorts by name within each group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace GalreTo.Runtime.Diagnostics
{
    internal class MemberComparer : IComparer
    {
        internal static Type GetMemberType(MemberInfo mi)
        {
            return (mi is FieldInfo) ? ((FieldInfo)mi).FieldType :
                                       ((PropertyInfo)mi).PropertyType;
        }

        internal static TypeCode GetMemberTypeCode(MemberInfo mi)
        {
            return Type.GetTypeCode(GetMemberType(mi));
        }

        /// <summary>
        /// Fields are read directly. If a property getter throws, the message is returned as a
        /// string instead, so one failing getter does not stop a caller that walks every member.
        /// </summary>
        internal static object GetMemberValue(MemberInfo mi, object obj)
        {
            if (mi is FieldInfo)
            {
                return ((FieldInfo)mi).GetValue(obj);
            }

            try
            {
                return ((PropertyInfo)mi).GetValue(obj, null);
            }
            catch (Exception ex)
            {
                return "Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Members whose type code is not Object (int, string, DateTime and so on) sort before
        /// Object-typed ones. Among Object-typed members, those that do not implement IEnumerable
        /// come before those that do. Ties compare Name. Example: int Age, Address Home and List
        /// Items sort as Age, Home, Items.
        /// </summary>
        public int Compare(object x, object y)
        {
            MemberInfo xInfo = (MemberInfo)x, yInfo = (MemberInfo)y;
            Type xType = GetMemberType(xInfo), yType = GetMemberType(yInfo);
            TypeCode xTypeCode = Type.GetTypeCode(xType), yTypeCode = Type.GetTypeCode(yType);

            if (yTypeCode == TypeCode.Object)
            {
                if (xTypeCode == TypeCode.Object)
                {
                    // if either is an array
                    if (xType.GetInterface(typeof(IEnumerable).Name) != null)
                    {
                        // if both are arrays
                        if (yType.GetInterface(typeof(IEnumerable).Name) != null)
                        {
                            return xInfo.Name.CompareTo(yInfo.Name);
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        return (yType.GetInterface(typeof(IEnumerable).Name) != null) ? -1 : xInfo.Name.CompareTo(yInfo.Name);
                    }
                }
                else
                {
                    return -1;
                }
            }
            else if (xTypeCode == TypeCode.Object)
            {
                return 1;
            }
            
            return xInfo.Name.CompareTo(yInfo.Name);
        }
    }
}
