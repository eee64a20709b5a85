/*
 * Helpers for a CodeDom-based code producer that add serialization, XML and designer attributes to
 * generated members, render type references as C# or VB source names, and decide whether two code
 * elements describe the same member. The IsSame overloads form a recursive tree. Member-level
 * checks call parameter, type-parameter and attribute checks, and all of these end in the
 * CodeTypeReference comparison of base type, array shape and type arguments. GetTypeMember and its
 * per-kind finders use that tree to look up a member inside a CodeTypeDeclaration.
 * GetInterfaceImplementationMissingMembers builds on those finders to list the interface members a
 * class lacks. The methods shown keep no fields of their own; their results go into, or come from,
 * the CodeDom objects passed in.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using GalreTo.Model.Code;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Provides utilities to use with CodeDom.
    /// </summary>
    public sealed partial class CodeDomUtilities
    {
        #region AddTypeConverterAttribute
        /// <summary>
        /// Ensures Attribute
        /// </summary>
        public static void AddTypeConverterAttribute(CodeTypeMember member, CodeTypeReference type)
        {
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // Builds a declaration equal to [TypeConverter(typeof(T))], where T is the given
            // reference, and passes it to EnsureAttribute instead of adding it to CustomAttributes
            // directly.
            CodeAttributeDeclaration del = new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.ComponentModel.TypeConverterAttribute)));
            del.Arguments.Add(new CodeAttributeArgument(new CodeTypeOfExpression(type)));

            EnsureAttribute(member, del, true);
        }
        #endregion

        #region AddNonSerializedAttribute

        /// <summary>
        /// Marks a member as excluded from binary serialization. Only events get special handling:
        /// for them the language decides whether anything is added, while every other member kind
        /// gets the plain attribute whatever the language. A null member throws
        /// ArgumentNullException before the language is looked at.
        /// </summary>
        public static void AddNonSerializedAttribute(LanguageCode language, CodeTypeMember member)
        {
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            if (member is CodeMemberEvent)
            {
                // Visual Basic events get no attribute at all; the method returns without touching
                // CustomAttributes.
                if (language == LanguageCode.VisualBasic)
                {
                    // KBA E58913 - Compiler error with Custom Serialization of Events
                    return;
                }

                // The type name carries the field: attribute target, so a C# generator emits
                // [field: System.NonSerializedAttribute()] and the attribute lands on the event's
                // backing field, where NonSerialized is allowed.
                member.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference("field:" + typeof(NonSerializedAttribute).FullName)));
            }
            else
            {
                // Non-event members, such as fields, take the attribute by type, with no target
                // prefix.
                member.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(NonSerializedAttribute))));
            }
        }
        #endregion

        /// <summary>
        /// Adds an XmlIgnore attribute, named by its full type name, so XmlSerializer skips the
        /// member. Nothing checks for an existing one, so calling twice adds it twice.
        /// </summary>
        public static void AddXmlIgnoreAttribute(CodeTypeMember member)
        {
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            member.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(XmlIgnoreAttribute).FullName));
        }

        #region GetTypeName

        /// <summary>
        /// Gets the type name.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="language">The language.</param>
        /// <returns></returns>
        public static string GetTypeName(CodeTypeReference type, LanguageCode language)
        {
            // Renders the reference through GetTypeNameInternal, then turns every opening
            // parenthesis into the VB generic form. For VB, Dictionary`2 of String and Int32 comes
            // back as System.Collections.Generic.Dictionary(System.String,System.Int32) and leaves
            // here as System.Collections.Generic.Dictionary(Of System.String,System.Int32). A
            // nested generic argument gets its own Of, because every ( is replaced. C# output uses
            // angle brackets, so it has no parenthesis to replace.
            string name = GetTypeNameInternal(type, language);

            if (name == null)
            {
                return null;
            }

            // VB generics
            return name.Replace("(", "(Of ");
        }

        /// <summary>
        /// Builds a source-style name recursively. The CLR arity suffix is cut, type arguments are
        /// rendered by recursive calls and joined with commas without spaces, and array references
        /// are rebuilt from their element type. The bracket pair depends only on whether the
        /// language is Visual Basic; every other LanguageCode gets angle brackets.
        /// </summary>
        private static string GetTypeNameInternal(CodeTypeReference type, LanguageCode language)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            string name = type.BaseType;
            // Remove generic base number
            int i = name.IndexOf('`');
            // For System.Collections.Generic.List`1 the name becomes
            // System.Collections.Generic.List; a name without a backtick is kept whole.
            if (i >= 0)
            {
                name = name.Substring(0, i);
            }

            char openType, closeType;
            if (language == LanguageCode.VisualBasic)
            {
                openType = '(';
                closeType = ')';
            }
            else
            {
                openType = '<';
                closeType = '>';
            }

            // Arguments are appended in order: List`1 of System.Int32 gives
            // System.Collections.Generic.List<System.Int32> for C#. An argument that is itself
            // generic is expanded by the same recursion.
            if (type.TypeArguments.Count > 0)
            {
                name += openType;
                for (int j = 0; j < type.TypeArguments.Count; j++)
                {
                    if (j > 0)
                    {
                        name += ",";
                    }

                    name += GetTypeNameInternal(type.TypeArguments[j], language);
                }
                name += closeType;
            }

            // For an array reference, the name built above is discarded and rebuilt from
            // ArrayElementType, and one [] pair is appended per rank. A rank-1 reference to
            // System.Int32 yields System.Int32[].
            if (type.ArrayRank > 0)
            {
                name = GetTypeNameInternal(type.ArrayElementType, language);
                for (int j = 0; j < type.ArrayRank; j++)
                {
                    name += "[]";
                }
            }

            return name;
        }

        #endregion

        #region AddDefaultValueAttribute

        /// <summary>
        /// Adds [DefaultValue(value)] to a property unless the value cannot be written as an
        /// attribute argument. A null property throws. A char-typed property, a primitive holding
        /// null, or a non-primitive expression in a language that cannot take one makes the method
        /// return without adding anything.
        /// </summary>
        public static void AddDefaultValueAttribute(CodeMemberProperty property, CodeExpression value, bool languageSupportsNonConstantAttributeValues)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            // C#bug: error CS0655: 'Char' is not a supported type for an attribute argument; try using 'Int16' instead
            if (property.Type.BaseType == typeof(char).FullName)
            {
                return;
            }

            // A CodePrimitiveExpression holding null is skipped. Any non-null primitive, such as
            // 5, falls through and becomes [DefaultValue(5)].
            if (value is CodePrimitiveExpression)
            {
                if (((CodePrimitiveExpression)value).Value == null)
                {
                    return;
                }
            }
            else if (!languageSupportsNonConstantAttributeValues)
            {
                // DefaultValue may not involve public properties in VB.NET or C#
                return;
            }

            // Reached for non-null primitives, and for any other expression, such as a field
            // reference, only when languageSupportsNonConstantAttributeValues is true. A null
            // value is not a CodePrimitiveExpression, so it also reaches this line when that flag
            // is true.
            property.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DefaultValueAttribute).FullName, new CodeAttributeArgument[] { new CodeAttributeArgument(value) }));
        }

        #endregion

        /// <summary>
        /// Adds one [XmlElement(Type = typeof(X))] for each of the 17 types in the fixed list
        /// below, so XmlSerializer knows each listed runtime type for this member. The attributes
        /// are appended in list order and existing ones are not checked, so a second call adds all
        /// of them again.
        /// </summary>
        public static void AddXmlElementObjectTypeAttribute(CodeTypeMember member)
        {
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            System.Collections.ArrayList l = new System.Collections.ArrayList(new Type[]{
				typeof(byte),
				typeof(sbyte),
				typeof(char),
				typeof(short),
				typeof(System.UInt16),
				typeof(int),
				typeof(System.UInt32),
				typeof(long),
				typeof(System.UInt64),
				typeof(string),
				typeof(System.DateTime),
				typeof(decimal),
				typeof(double),
				typeof(float),
				typeof(byte[]),
				typeof(System.Guid),
				typeof(bool)
			});

            foreach (Type type in l)
            {
                // Each attribute uses only the named argument Type, holding a typeof expression;
                // no element name is set.
                member.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(XmlElementAttribute).FullName, new CodeAttributeArgument[] { new CodeAttributeArgument("Type", new CodeTypeOfExpression(type)) }));
            }

        }


        #region ReferenceFromDeclaration

        /// <summary>
        /// Gets the reference from declaration.
        /// </summary>
        /// <param name="codeType">The code type.</param>
        /// <returns></returns>
        public static CodeTypeReference ReferenceFromDeclaration(CodeTypeDeclaration codeType)
        {
            if (codeType == null)
            {
                throw new ArgumentNullException("codeType");
            }

            // Builds a reference from the declaration's simple Name only; the namespace is not
            // part of the result. Each type parameter becomes a type argument of the same name. A
            // declaration Foo with parameters T and U yields a reference Foo with arguments T and
            // U, which IsSame treats as equal to another reference built the same way.
            CodeTypeReference reference = new CodeTypeReference();
            reference.BaseType = codeType.Name;

            foreach (CodeTypeParameter p in codeType.TypeParameters)
            {
                reference.TypeArguments.Add(new CodeTypeReference(p.Name));
            }

            return reference;
        }

        #endregion

        #region GetInterfaceImplementationMissingMembers

        /// <summary>
        /// Yields each member of the interface declaration that GetTypeMember cannot find in
        /// codeType, in the interface's member order. This is an iterator, so the null checks and
        /// the search run only when the result is enumerated, not at the call. Passing true for
        /// allowPrivateImplementation means a same-named member with another type is skipped
        /// instead of throwing. An interface member kind that GetTypeMember does not handle still
        /// throws ArgumentException during enumeration.
        /// </summary>
        public static IEnumerable<CodeTypeMember> GetInterfaceImplementationMissingMembers(CodeTypeDeclaration ifaceType, CodeTypeDeclaration codeType)
        {
            if (ifaceType == null)
            {
                throw new ArgumentNullException("ifaceType");
            }

            if (codeType == null)
            {
                throw new ArgumentNullException("codeType");
            }

            foreach (CodeTypeMember ifaceMember in ifaceType.Members)
            {
                // The interface reference is rebuilt for every member. It is what explicit
                // implementations in codeType are matched against, through their
                // PrivateImplementationType.
                CodeTypeMember presence = GetTypeMember(codeType, ifaceMember, ReferenceFromDeclaration(ifaceType), true);

                if (presence == null)
                {
                    yield return ifaceMember;
                }
            }
        }

        #endregion

        #region IsSame

        #region Type-based

        /// <summary>
        /// Determines whether the specified method reference is the same.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="methodReference">The method reference.</param>
        /// <param name="checkReturnType">Type of the check return.</param>
        /// <param name="sameReturnType">Type of the same return.</param>
        /// <returns>Returns true if methods are the same</returns>
        public static bool IsSame(MethodInfo method, CodeMemberMethod methodReference, bool checkReturnType, out bool sameReturnType)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (methodReference == null)
            {
                throw new ArgumentNullException("methodReference");
            }

            // Compares a reflected method with a CodeDom method by return type, name, parameter
            // count and each parameter type in order. sameReturnType is always set first, so the
            // caller learns whether the return types agree even when the result is false for
            // another reason, or when checkReturnType is false and the result ignores the return
            // type.
            sameReturnType = IsSame(method.ReturnType, methodReference.ReturnType);

            if (checkReturnType && !sameReturnType)
            {
                return false;
            }

            if (methodReference.Name != method.Name)
            {
                return false;
            }

            // Only parameter types are compared, not names or direction, apart from the by-ref
            // form carried in the reflected type.
            ParameterInfo[] pars = method.GetParameters();
            if (pars.Length != methodReference.Parameters.Count)
            {
                return false;
            }

            for (int i = 0; i < pars.Length; i++)
            {
                // An ref/out parameter is a by ref - type
                if (!IsSame(pars[i].ParameterType, methodReference.Parameters[i].Type))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified method reference is the same.
        /// </summary>
        /// <param name="property">The property reference to check.</param>
        /// <param name="propertyReference">The property reference to check against.</param>
        /// <param name="checkReturnType">Type of the check return.</param>
        /// <param name="sameReturnType">Type of the same return.</param>
        /// <returns>Returns true if methods are the same</returns>
        public static bool IsSame(PropertyInfo property, CodeMemberProperty propertyReference, bool checkReturnType, out bool sameReturnType)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            if (propertyReference == null)
            {
                throw new ArgumentNullException("propertyReference");
            }

            // Same scheme as the method overload, with the property type as the return type and
            // the index parameters as the parameter list. A reflected non-indexer has no index
            // parameters, so it matches only a CodeMemberProperty whose Parameters collection is
            // empty.
            sameReturnType = IsSame(property.PropertyType, propertyReference.Type);

            if (checkReturnType && !sameReturnType)
            {
                return false;
            }

            if (propertyReference.Name != property.Name)
            {
                return false;
            }

            ParameterInfo[] pars = property.GetIndexParameters();
            if (pars.Length != propertyReference.Parameters.Count)
            {
                return false;
            }

            for (int i = 0; i < pars.Length; i++)
            {
                if (!IsSame(pars[i].ParameterType, propertyReference.Parameters[i].Type))
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Matches a reflected Type against a CodeDom reference on four points: the CLR FullName
        /// against BaseType, the array rank, the element type, and the type arguments in order.
        /// Element types and type arguments are compared by recursion.
        /// </summary>
        public static bool IsSame(Type type, CodeTypeReference typeReference)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (typeReference == null)
            {
                throw new ArgumentNullException("typeReference");
            }

            // Arrays are settled entirely here. A reflected int[] matches a reference with
            // ArrayRank 1 whose element is System.Int32, given either as a nested ArrayElementType
            // or, when there is none, directly in BaseType.
            if (type.IsArray)
            {
                if (type.GetArrayRank() != typeReference.ArrayRank)
                {
                    return false;
                }

                if (typeReference.ArrayElementType == null)
                {
                    if (type.GetElementType().FullName != typeReference.BaseType)
                        return false;
                }
                else if (!IsSame(type.GetElementType(), typeReference.ArrayElementType))
                {
                    return false;
                }

                return true;
            }

            // A non-array Type never matches a reference that declares an array rank.
            if (typeReference.ArrayRank > 0)
            {
                return false;
            }

            if (type.FullName != typeReference.BaseType)
            {
                return false;
            }

            // GetGenericArguments returns an empty array for a non-generic type, so such a type
            // matches only a reference with no TypeArguments.
            Type[] typeArguments = type.GetGenericArguments();

            if (typeArguments.Length != typeReference.TypeArguments.Count)
            {
                return false;
            }

            for (int i = 0; i < typeArguments.Length; i++)
            {
                if (!IsSame(typeArguments[i], typeReference.TypeArguments[i]))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Code-based

        /// <summary>
        /// Dispatches to the finder for the member's kind and returns the matching member of
        /// codeType, or null. Constructors and entry points derive from CodeMemberMethod in
        /// CodeDom, so they take the method path. Fields ignore privateType and
        /// allowPrivateImplementation. A null member, or any other kind such as a nested type
        /// declaration, ends in ArgumentException.
        /// </summary>
        public static CodeTypeMember GetTypeMember(CodeTypeDeclaration codeType, CodeTypeMember member, CodeTypeReference privateType, bool allowPrivateImplementation)
        {
            if (codeType == null)
            {
                throw new ArgumentNullException("codeType");
            }

            CodeMemberMethod method = member as CodeMemberMethod;
            if (method != null)
            {
                return GetTypeMethod(codeType, method, privateType, allowPrivateImplementation);
            }

            CodeMemberProperty property = member as CodeMemberProperty;
            if (property != null)
            {
                return GetTypeProperty(codeType, property, privateType, allowPrivateImplementation);
            }

            CodeMemberField field = member as CodeMemberField;
            if (field != null)
            {
                return GetTypeField(codeType, field);
            }

            CodeMemberEvent evt = member as CodeMemberEvent;
            if (evt != null)
            {
                return GetTypeEvent(codeType, evt, privateType, allowPrivateImplementation);
            }

            throw new ArgumentException(null, "member");
        }

        /// <summary>
        /// Returns the first property whose name equals name exactly (ordinal, case-sensitive),
        /// whatever its type and parameters, or null when none does.
        /// </summary>
        public static CodeMemberProperty GetExistingProperty(CodeTypeDeclaration codeType, string name)
        {
            if (codeType == null)
            {
                throw new ArgumentNullException("codeType");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            foreach (CodeTypeMember member in codeType.Members)
            {
                CodeMemberProperty property = member as CodeMemberProperty;
                if (property != null && name == property.Name)
                {
                    return property;
                }
            }

            return null;
        }

        /// <summary>
        /// Field counterpart of GetExistingProperty: returns the first exact name match, or null.
        /// </summary>
        public static CodeMemberField GetExistingField(CodeTypeDeclaration codeType, string name)
        {
            if (codeType == null)
            {
                throw new ArgumentNullException("codeType");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            foreach (CodeTypeMember member in codeType.Members)
            {
                CodeMemberField field = member as CodeMemberField;
                if (field != null && name == field.Name)
                {
                    return field;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the member of codeType that matches property by name and parameter types. When
        /// privateType is given, explicit implementations are examined first. The general pass runs
        /// when there is no privateType or when the first pass finds no candidate, and it accepts
        /// the first property whose type also matches.
        /// </summary>
        public static CodeMemberProperty GetTypeProperty(CodeTypeDeclaration codeType, CodeMemberProperty property, CodeTypeReference privateType, bool allowPrivateImplementation)
        {
            if (codeType == null)
            {
                throw new ArgumentNullException("codeType");
            }
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            // The first explicit implementation with the same name and parameters decides the
            // outcome. It is returned if it implements privateType with the same type; otherwise
            // the search ends with null, and a public property further down is never considered.
            if (privateType != null)
            {
                foreach (CodeTypeMember member in codeType.Members)
                {
                    CodeMemberProperty other = member as CodeMemberProperty;
                    if (other != null && property.Name == other.Name && IsSame(property.Parameters, other.Parameters) && other.PrivateImplementationType != null)
                    {
                        if (IsSame(other.PrivateImplementationType, privateType) && IsSame(other.Type, property.Type))
                        {
                            return other;
                        }
                        // found but not matching; we stop here
                        return null;
                    }
                }
            }

            // This pass does not exclude explicit implementations. A candidate with matching name
            // and parameters but a different type throws NotSupportedException, unless
            // allowPrivateImplementation is true. In that case the candidate is skipped and the
            // search goes on to later members.
            foreach (CodeTypeMember member in codeType.Members)
            {
                CodeMemberProperty other = member as CodeMemberProperty;
                if (other != null && property.Name == other.Name && IsSame(property.Parameters, other.Parameters))
                {
                    if (!IsSame(property.Type, other.Type))
                    {
                        if (!allowPrivateImplementation)
                        {
                            throw new NotSupportedException();
                        }
                    }
                    else
                    {
                        return other;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fields are matched by name alone, and there is no allow flag here. A same-named field of
        /// another type always throws NotSupportedException.
        /// </summary>
        public static CodeMemberField GetTypeField(CodeTypeDeclaration codeType, CodeMemberField field)
        {
            if (codeType == null)
            {
                throw new ArgumentNullException("codeType");
            }

            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            foreach (CodeTypeMember member in codeType.Members)
            {
                CodeMemberField otherMember = member as CodeMemberField;
                if (otherMember != null && field.Name == otherMember.Name)
                {
                    if (!IsSame(field.Type, otherMember.Type))
                    {
                        throw new NotSupportedException();
                    }
                    return otherMember;
                }
            }

            return null;
        }

        /// <summary>
        /// Event counterpart of GetTypeProperty, with two differences. Events carry no parameters.
        /// The privateType pass returns an explicit implementation on name and implemented type
        /// alone, without comparing the event type, and when nothing matches it goes on to the
        /// general pass instead of returning null.
        /// </summary>
        public static CodeMemberEvent GetTypeEvent(CodeTypeDeclaration codeType, CodeMemberEvent evt, CodeTypeReference privateType, bool allowPrivateImplementation)
        {
            if (codeType == null)
            {
                throw new ArgumentNullException("codeType");
            }
            if (evt == null)
            {
                throw new ArgumentNullException("evt");
            }

            if (privateType != null)
            {
                foreach (CodeTypeMember member in codeType.Members)
                {
                    CodeMemberEvent otherMember = member as CodeMemberEvent;
                    // When privateType is set, an event with no PrivateImplementationType never
                    // passes this test, because IsSame treats a null reference and a non-null one
                    // as different.
                    if (otherMember != null && evt.Name == otherMember.Name && IsSame(otherMember.PrivateImplementationType, privateType))
                    {
                        return otherMember;
                    }
                }
            }

            foreach (CodeTypeMember member in codeType.Members)
            {
                CodeMemberEvent otherMember = member as CodeMemberEvent;
                if (otherMember != null && evt.Name == otherMember.Name)
                {
                    if (!IsSame(evt.Type, otherMember.Type))
                    {
                        if (!allowPrivateImplementation)
                        {
                            throw new NotSupportedException();
                        }
                    }
                    else
                    {
                        return otherMember;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Method counterpart of GetTypeProperty. Candidates must agree on name, parameter types
        /// and type-parameter constraints. As with events, an explicit-implementation pass that
        /// finds nothing falls through to the general pass. There, a different return type throws
        /// NotSupportedException unless allowPrivateImplementation lets the search continue.
        /// </summary>
        public static CodeMemberMethod GetTypeMethod(CodeTypeDeclaration codeType, CodeMemberMethod method, CodeTypeReference privateType, bool allowPrivateImplementation)
        {
            if (codeType == null)
            {
                throw new ArgumentNullException("codeType");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (privateType != null)
            {
                foreach (CodeTypeMember member in codeType.Members)
                {
                    CodeMemberMethod otherMethod = member as CodeMemberMethod;
                    // The return type is not compared here; name, signature and implemented
                    // interface reference are enough to return the explicit implementation.
                    if (otherMethod != null && method.Name == otherMethod.Name && IsSame(method.Parameters, otherMethod.Parameters, method.TypeParameters, otherMethod.TypeParameters) && IsSame(otherMethod.PrivateImplementationType, privateType))
                    {
                        return otherMethod;
                    }
                }
            }

            foreach (CodeTypeMember member in codeType.Members)
            {
                CodeMemberMethod otherMethod = member as CodeMemberMethod;
                if (otherMethod != null && method.Name == otherMethod.Name && IsSame(method.Parameters, otherMethod.Parameters, method.TypeParameters, otherMethod.TypeParameters))
                {
                    if (!IsSame(method.ReturnType, otherMethod.ReturnType))
                    {
                        if (!allowPrivateImplementation)
                        {
                            throw new NotSupportedException();
                        }
                    }
                    else
                    {
                        return otherMethod;
                    }
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Signature test used by the method finders: both the parameter types and the generic type
        /// parameters must agree.
        /// </summary>
        public static bool IsSame(CodeParameterDeclarationExpressionCollection parameters1, CodeParameterDeclarationExpressionCollection parameters2, CodeTypeParameterCollection typeParameters1, CodeTypeParameterCollection typeParameters2)
        {
            return IsSame(parameters1, parameters2) && IsSame(typeParameters1, typeParameters2);
        }

        /// <summary>
        /// Compares two parameter lists position by position, on type only; names and directions
        /// are ignored, so (int a) and (int b) match. Two null lists match, and a null list never
        /// matches a non-null one, not even an empty one.
        /// </summary>
        public static bool IsSame(CodeParameterDeclarationExpressionCollection parameters1, CodeParameterDeclarationExpressionCollection parameters2)
        {
            if (parameters1 != null)
            {
                if (parameters2 == null)
                {
                    return false;
                }

                if (parameters1.Count != parameters2.Count)
                {
                    return false;
                }

                for (int i = 0; i < parameters1.Count; i++)
                {
                    if (!IsSame(parameters1[i].Type, parameters2[i].Type))
                    {
                        return false;
                    }
                }

                return true;
            }
            else
            {
                return parameters2 == null;
            }
        }

        /// <summary>
        /// Turns the string into a CodeTypeReference through the library's name parsing, then
        /// compares structurally. For example, "System.String" matches a reference built from
        /// typeof(string).
        /// </summary>
        public static bool IsSame(CodeTypeReference type1, string type2)
        {
            return IsSame(type1, new CodeTypeReference(type2));
        }

        /// <summary>
        /// Wraps the Type in a CodeTypeReference, which carries its full name, array shape and type
        /// arguments, and compares that.
        /// </summary>
        public static bool IsSame(CodeTypeReference type1, Type type2)
        {
            return IsSame(type1, new CodeTypeReference(type2));
        }

        /// <summary>
        /// The structural comparison the other overloads fall back on. Base type name, array rank,
        /// element type and type arguments must all agree, recursively. Names are compared as text,
        /// so two spellings of one type count as different. Other reference settings, such as
        /// Options, play no part. Null matches only null.
        /// </summary>
        public static bool IsSame(CodeTypeReference type1, CodeTypeReference type2)
        {
            if (type1 != null)
            {
                if (type2 == null)
                {
                    return false;
                }

                if (type1.BaseType != type2.BaseType || type1.ArrayRank != type2.ArrayRank)
                {
                    return false;
                }

                // Element types must be both absent, or both present and equal. For two
                // List<int>[] references, this recursion compares the List<int> element
                // references, including their arguments.
                if (type1.ArrayElementType != null)
                {
                    if (type2.ArrayElementType == null)
                    {
                        return false;
                    }

                    if (!IsSame(type1.ArrayElementType, type2.ArrayElementType))
                    {
                        return false;
                    }
                }
                else if (type2.ArrayElementType != null)
                {
                    return false;
                }
                return IsSame(type1.TypeArguments, type2.TypeArguments);
            }
            else
            {
                return type2 == null;
            }
        }

        /// <summary>
        /// Compares type-reference lists pair by pair, in order. Null equals null, null never
        /// equals non-null, and two empty lists match.
        /// </summary>
        public static bool IsSame(CodeTypeReferenceCollection types1, CodeTypeReferenceCollection types2)
        {
            if (types1 != null)
            {
                if (types2 == null)
                {
                    return false;
                }

                if (types1.Count != types2.Count)
                {
                    return false;
                }

                for (int i = 0; i < types1.Count; i++)
                {
                    if (!IsSame(types1[i], types2[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                if (types2 != null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Compares generic type parameters by position, on the constructor-constraint flag and on
        /// the constraint types in order. Parameter names are ignored, so &lt;T&gt; and &lt;U&gt;
        /// without constraints are the same. Null lists match only each other.
        /// </summary>
        public static bool IsSame(CodeTypeParameterCollection parameters1, CodeTypeParameterCollection parameters2)
        {
            if (parameters1 != null)
            {
                if (parameters2 == null)
                {
                    return false;
                }

                if (parameters1.Count != parameters2.Count)
                {
                    return false;
                }

                for (int i = 0; i < parameters1.Count; i++)
                {

                    if (parameters1[i].HasConstructorConstraint != parameters2[i].HasConstructorConstraint)
                    {
                        return false;
                    }

                    if (parameters1[i].Constraints.Count != parameters2[i].Constraints.Count)
                    {
                        return false;
                    }

                    for (int j = 0; j < parameters1[i].Constraints.Count; j++)
                    {
                        if (!IsSame(parameters1[i].Constraints[j], parameters2[i].Constraints[j]))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            else
            {
                return parameters2 == null;
            }
        }

        /// <summary>
        /// Two property declarations are the same when they have the same name, the same
        /// explicit-implementation reference (two nulls count as the same) and the same parameter
        /// types. The type counts only when includeType is true. Null matches only null.
        /// </summary>
        public static bool IsSame(CodeMemberProperty property1, CodeMemberProperty property2, bool includeType)
        {
            if (property1 == null)
            {
                return (property2 == null);
            }
            else if (property2 == null)
            {
                return false;
            }

            if (property1.Name != property2.Name)
            {
                return false;
            }

            if (!IsSame(property1.PrivateImplementationType, property2.PrivateImplementationType))
            {
                return false;
            }

            if (!IsSame(property1.Parameters, property2.Parameters))
            {
                return false;
            }

            if (includeType && !IsSame(property1.Type, property2.Type))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Method counterpart of the property test; the return type counts only when
        /// includeReturnType is true. Generic type parameters are not part of this overload's
        /// comparison.
        /// </summary>
        public static bool IsSame(CodeMemberMethod method1, CodeMemberMethod method2, bool includeReturnType)
        {
            if (method1 == null)
            {
                return (method2 == null);
            }
            else if (method2 == null)
            {
                return false;
            }

            if (method1.Name != method2.Name)
            {
                return false;
            }

            if (!IsSame(method1.PrivateImplementationType, method2.PrivateImplementationType))
            {
                return false;
            }

            if (!IsSame(method1.Parameters, method2.Parameters))
            {
                return false;
            }

            if (includeReturnType && !IsSame(method1.ReturnType, method2.ReturnType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fields compare by name, plus type when includeType is true.
        /// </summary>
        public static bool IsSame(CodeMemberField field1, CodeMemberField field2, bool includeType)
        {
            if (field1 == null)
            {
                return (field2 == null);
            }
            else if (field2 == null)
            {
                return false;
            }

            if (field1.Name != field2.Name)
            {
                return false;
            }

            if (includeType && !IsSame(field1.Type, field2.Type))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attributes compare by Name and AttributeType, and by their arguments in order unless
        /// onlyType is true. With onlyType, [DefaultValue(1)] and [DefaultValue(2)] count as the
        /// same.
        /// </summary>
        public static bool IsSame(CodeAttributeDeclaration att1, CodeAttributeDeclaration att2, bool onlyType)
        {
            if (att1 == null)
            {
                return (att2 == null);
            }
            else if (att2 == null)
            {
                return false;
            }

            if (att1.Name != att2.Name)
            {
                return false;
            }

            if (!IsSame(att1.AttributeType, att2.AttributeType))
            {
                return false;
            }

            if (!onlyType && !IsSame(att1.Arguments, att2.Arguments))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An argument matches when its name (empty for a positional argument) and its value
        /// expression both match.
        /// </summary>
        public static bool IsSame(CodeAttributeArgument att1, CodeAttributeArgument att2)
        {
            if (att1 == null)
            {
                return (att2 == null);
            }
            else if (att2 == null)
            {
                return false;
            }

            if (att1.Name != att2.Name)
            {
                return false;
            }

            if (!IsSame(att1.Value, att2.Value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both expressions must be of the exact same runtime class before any content is compared;
        /// each supported class is then handed to its own overload. Any other expression class
        /// throws NotImplementedException naming both operands. So comparing attributes whose
        /// arguments are, for example, method call expressions throws instead of returning false.
        /// </summary>
        public static bool IsSame(CodeExpression expr1, CodeExpression expr2)
        {
            if (expr1 == null)
            {
                return (expr2 == null);
            }
            else if (expr2 == null)
            {
                return false;
            }

            if (expr1.GetType() != expr2.GetType())
            {
                return false;
            }

            CodePrimitiveExpression p = expr1 as CodePrimitiveExpression;
            if (p != null)
            {
                return IsSame(p, (CodePrimitiveExpression)expr2);
            }

            CodeTypeOfExpression t = expr1 as CodeTypeOfExpression;
            if (t != null)
            {
                return IsSame(t, (CodeTypeOfExpression)expr2);
            }

            CodeFieldReferenceExpression f = expr1 as CodeFieldReferenceExpression;
            if (f != null)
            {
                return IsSame(f, (CodeFieldReferenceExpression)expr2);
            }

            CodeTypeReferenceExpression tr = expr1 as CodeTypeReferenceExpression;
            if (tr != null)
            {
                return IsSame(tr, (CodeTypeReferenceExpression)expr2);
            }

            // Snippets match on their literal text only, so any whitespace or formatting
            // difference makes them different.
            CodeSnippetExpression sn = expr1 as CodeSnippetExpression;
            if (sn != null)
            {
                CodeSnippetExpression sn2 = (CodeSnippetExpression)expr2;
                return sn.Value == sn2.Value;
            }

            throw new NotImplementedException("expr1=" + expr1 + ", expr2=" + expr2);
        }

        /// <summary>
        /// Type reference expressions match when the types they reference match structurally.
        /// </summary>
        public static bool IsSame(CodeTypeReferenceExpression expr1, CodeTypeReferenceExpression expr2)
        {
            if (expr1 == null)
            {
                return (expr2 == null);
            }
            else if (expr2 == null)
            {
                return false;
            }

            return IsSame(expr1.Type, expr2.Type);
        }

        /// <summary>
        /// Field references need the same field name and equal target objects. The target goes back
        /// through the general expression overload, so a null target matches only a null target,
        /// and the target must be a kind that overload handles.
        /// </summary>
        public static bool IsSame(CodeFieldReferenceExpression expr1, CodeFieldReferenceExpression expr2)
        {
            if (expr1 == null)
            {
                return (expr2 == null);
            }
            else if (expr2 == null)
            {
                return false;
            }

            if (expr1.FieldName != expr2.FieldName)
            {
                return false;
            }

            return IsSame(expr1.TargetObject, expr2.TargetObject);
        }

        /// <summary>
        /// typeof expressions compare by the type they name.
        /// </summary>
        public static bool IsSame(CodeTypeOfExpression expr1, CodeTypeOfExpression expr2)
        {
            if (expr1 == null)
            {
                return (expr2 == null);
            }
            else if (expr2 == null)
            {
                return false;
            }

            return IsSame(expr1.Type, expr2.Type);
        }

        /// <summary>
        /// Primitives compare through Equals on the boxed values, so the CLR type of the value
        /// matters. A primitive of 1 (Int32) and one of 1L (Int64) are different, while two
        /// primitives of 1 are the same. Two null values match.
        /// </summary>
        public static bool IsSame(CodePrimitiveExpression expr1, CodePrimitiveExpression expr2)
        {
            if (expr1 == null)
            {
                return (expr2 == null);
            }
            else if (expr2 == null)
            {
                return false;
            }

            if (expr1.Value == null)
            {
                return (expr2.Value == null);
            }
            else if (expr2.Value == null)
            {
                return false;
            }

            return expr1.Value.Equals(expr2.Value);
        }

        /// <summary>
        /// Attribute argument lists compare position by position. Order matters, so the same named
        /// arguments listed in a different order do not match.
        /// </summary>
        public static bool IsSame(CodeAttributeArgumentCollection args1, CodeAttributeArgumentCollection args2)
        {
            if (args1 != null)
            {
                if (args2 == null)
                {
                    return false;
                }

                if (args1.Count != args2.Count)
                {
                    return false;
                }

                for (int i = 0; i < args1.Count; i++)
                {
                    if (!IsSame(args1[i], args2[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
            else
            {
                return args2 == null;
            }
        }

        /// <summary>
        /// Events compare by name and explicit-implementation reference, plus type when includeType
        /// is true.
        /// </summary>
        public static bool IsSame(CodeMemberEvent evt1, CodeMemberEvent evt2, bool includeType)
        {
            if (evt1 == null)
            {
                return (evt2 == null);
            }
            else if (evt2 == null)
            {
                return false;
            }

            if (evt1.Name != evt2.Name)
            {
                return false;
            }

            if (!IsSame(evt1.PrivateImplementationType, evt2.PrivateImplementationType))
            {
                return false;
            }

            if (includeType && !IsSame(evt1.Type, evt2.Type))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// General member test. The runtime classes must be identical, so a CodeConstructor never
        /// matches a CodeMemberMethod even though it derives from it. The kind-specific overload
        /// then runs with includeType. Any other member class, such as a nested type declaration,
        /// throws NotSupportedException.
        /// </summary>
        public static bool IsSame(CodeTypeMember member1, CodeTypeMember member2, bool includeType)
        {
            if (member1 == null)
            {
                return (member2 == null);
            }
            else if (member2 == null)
            {
                return false;
            }

            if (member1.GetType() != member2.GetType())
            {
                return false;
            }

            CodeMemberProperty property = member1 as CodeMemberProperty;
            if (property != null)
            {
                return IsSame(property, (CodeMemberProperty)member2, includeType);
            }

            CodeMemberMethod method = member1 as CodeMemberMethod;
            if (method != null)
            {
                return IsSame(method, (CodeMemberMethod)member2, includeType);
            }

            CodeMemberField field = member1 as CodeMemberField;
            if (field != null)
            {
                return IsSame(field, (CodeMemberField)member2, includeType);
            }

            CodeMemberEvent evt = member1 as CodeMemberEvent;
            if (evt != null)
            {
                return IsSame(evt, (CodeMemberEvent)member2, includeType);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the first method, in declaration order, named name with exactly argumentsCount
        /// parameters, or null when none fits. Parameter types are not looked at, so among
        /// overloads with the same number of parameters the first declared one wins.
        /// </summary>
        public static CodeMemberMethod GetCallableMethod(CodeTypeDeclaration type, string name, int argumentsCount)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            foreach (CodeTypeMember member in type.Members)
            {
                if (member.Name == name)
                {
                    CodeMemberMethod method = member as CodeMemberMethod;
                    if (method != null && method.Parameters.Count == argumentsCount)
                    {
                        return method;
                    }
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// True when any member's name equals name under ordinal case-insensitive comparison, so
        /// Value and value count as the same name.
        /// </summary>
        public static bool HasSameMemberName(CodeTypeDeclaration type, string name)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            foreach (CodeTypeMember member in type.Members)
            {
                // enable for case sensitive languages as well
                if (string.Compare(member.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first member of type for which the general IsSame test holds, or null. If
        /// member belongs to a class that test does not support, the first member of that same
        /// class makes it throw NotSupportedException.
        /// </summary>
        public static CodeTypeMember GetSameMember(CodeTypeDeclaration type, CodeTypeMember member, bool includeType)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            foreach (CodeTypeMember m in type.Members)
            {
                if (IsSame(member, m, includeType))
                {
                    return m;
                }
            }

            return null;
        }

        #region Throws Collection

        /// <summary>
        /// Records that the given code object throws the given exception type, in a
        /// CodeTypeReferenceCollection handled through UserData. When GetThrowsCollection yields no
        /// collection, a new one is created and registered with SetThrowsCollection before the type
        /// is appended. Nothing checks for an equal entry already present, so adding a type twice
        /// lists it twice.
        /// </summary>
        public static void AddThrowsExceptionToCollection(CodeObject method, CodeTypeReference type)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            CodeTypeReferenceCollection col = UserData.GetThrowsCollection(method);

            if (col == null)
            {
                col = new CodeTypeReferenceCollection();
                UserData.SetThrowsCollection(method, col);
            }

            col.Add(type);
        }
        #endregion
    }
}
