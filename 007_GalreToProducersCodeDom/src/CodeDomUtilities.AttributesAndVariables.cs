namespace GalreTo.Producers.CodeDom;

using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Code;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

/// <summary>
/// CodeDom Utilities.
/// </summary>
public sealed partial class CodeDomUtilities
{
    /// <summary>
    /// Gets a generic type with type arguments.
    /// </summary>
    /// <param name="baseType">Type to evaluate.</param>
    /// <param name="arguments">A params array containing the type names of the type arguments.</param>
    /// <returns>A generic type with type arguments.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="baseType"/> is null.- or -<paramref name="arguments"/> is null.</exception>
    /// <exception cref="ArgumentException">List<paramref name="arguments"/> is empty.</exception>
    public static CodeTypeReference GetGenericType(Type baseType, params string[]? arguments)
    {
        if (baseType is null)
        {
            throw new ArgumentNullException(nameof(baseType));
        }

        if (arguments is null)
        {
            throw new ArgumentNullException(nameof(arguments));
        }

        // An empty argument list would yield the plain base type rather than a generic one, so it
        // is rejected.
        if (arguments.Length == 0)
        {
            throw new ArgumentException(null, nameof(arguments));
        }

        CodeTypeReference result = new(baseType);

        foreach (string argument in arguments)
        {
            CodeTypeReference t;

            // A trailing "[]" becomes a rank-1 array of the element name, so "int[]" yields an
            // array of int. Only one trailing pair is removed, so "int[][]" becomes a rank-1 array
            // of "int[]".
            if (argument.EndsWith("[]", StringComparison.Ordinal))
            {
                // The length is 2 or more here because the suffix matched, so the substring cannot
                // go out of range. A bare "[]" gives an empty element name.
                t = new(argument.Substring(0, argument.Length - 2), 1);
            }
            else
            {
                t = new CodeTypeReference(argument);
            }

            result.TypeArguments.Add(t);
        }

        return result;
    }

    /// <summary>
    /// Gets a generic type with type arguments.
    /// </summary>
    /// <param name="baseType">Type to evaluate.</param>
    /// <param name="arguments">A params array containing CodeTypeReference objects that include type arguments.</param>
    /// <returns>A generic type with type arguments.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="baseType"/> is null.- or -<paramref name="arguments"/> is null.</exception>
    /// <exception cref="ArgumentException">List<paramref name="arguments"/> is empty.</exception>
    public static CodeTypeReference GetGenericType(Type baseType, params CodeTypeReference[]? arguments)
    {
        if (baseType is null)
        {
            throw new ArgumentNullException(nameof(baseType));
        }

        if (arguments is null)
        {
            throw new ArgumentNullException(nameof(arguments));
        }

        if (arguments.Length == 0)
        {
            throw new ArgumentException(null, nameof(arguments));
        }

        CodeTypeReference result = new(baseType);

        foreach (CodeTypeReference argument in arguments)
        {
            result.TypeArguments.Add(argument);
        }

        return result;
    }

    /// <summary>
    /// Gets a generic type with type arguments.
    /// </summary>
    /// <param name="baseType">Type to evaluate.</param>
    /// <param name="arguments">A params array containing the types of the type arguments.</param>
    /// <returns>A generic type with type arguments.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="baseType"/> is null.- or -<paramref name="arguments"/> is null.</exception>
    /// <exception cref="ArgumentException">List<paramref name="arguments"/> is empty.</exception>
    public static CodeTypeReference GetGenericType(Type baseType, params Type[]? arguments)
    {
        if (baseType is null)
        {
            throw new ArgumentNullException(nameof(baseType));
        }

        if (arguments is null)
        {
            throw new ArgumentNullException(nameof(arguments));
        }

        if (arguments.Length == 0)
        {
            throw new ArgumentException(null, nameof(arguments));
        }

        CodeTypeReference result = new(baseType);

        foreach (Type argument in arguments)
        {
            result.TypeArguments.Add(argument);
        }

        return result;
    }

    /// <summary>
    /// Creates a CodePrimitiveExpression, a TimeSpan creation, an enum value or a ConvertUtilities.ChangeType cast.
    /// </summary>
    /// <param name="value">Value to parse.</param>
    /// <returns>A CodeDom expression.</returns>
    public static CodeExpression CreateCodePrimitiveExpression(object? value)
    {
        // allowed types
        return value is null
            || value is string
            || value is char
            || value is byte
            || value is short
            || value is int
            || value is long
            || value is float
            || value is double
            || value is decimal
            || value is sbyte
            || value is ushort
            || value is uint
            || value is ulong
            || value is bool
                ? (CodeExpression)new CodePrimitiveExpression(value)
                : value is TimeSpan time
                    ? new CodeObjectCreateExpression(typeof(TimeSpan), new CodePrimitiveExpression(time.Ticks))
                    : value.GetType().IsEnum ? GetEnumValueExpression(value) : (CodeExpression)new CodeCastExpression(value.GetType(), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities)), nameof(ConvertUtilities.ChangeType), new CodePrimitiveExpression(string.Format(CultureInfo.InvariantCulture, "{0}", value)), new CodeTypeOfExpression(value.GetType()), new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(CultureInfo)), nameof(CultureInfo.InvariantCulture))));
    }

    /// <summary>
    /// Creates a throw statement.
    /// </summary>
    /// <param name="exceptionType">Type of exception.</param>
    /// <param name="name">Name of the error.</param>
    /// <param name="parameters">Parameters of the creation operation.</param>
    /// <returns>A throw statement.</returns>
    public static CodeThrowExceptionStatement CreateThrow(Type exceptionType, string? name, params CodeExpression[]? parameters)
    {
        return CreateThrow(new CodeTypeReference(exceptionType), name, parameters);
    }
    
    /// <summary>
    /// Creates a throw statement.
    /// </summary>
    /// <param name="exceptionTypeName">Type name of exception.</param>
    /// <param name="name">Name of the error.</param>
    /// <param name="parameters">Parameters of the creation operation.</param>
    /// <returns>A throw statement.</returns>
    public static CodeThrowExceptionStatement CreateThrow(string exceptionTypeName, string? name, params CodeExpression[]? parameters)
    {
        return CreateThrow(new CodeTypeReference(exceptionTypeName), name, parameters);
    }

    /// <summary>
    /// Creates a throw statement.
    /// </summary>
    /// <param name="exceptionType">Type of exception.</param>
    /// <param name="name">Name of the error.</param>
    /// <param name="parameters">Parameters of the creation operation.</param>
    /// <returns>A throw statement.</returns>
    public static CodeThrowExceptionStatement CreateThrow(CodeTypeReference exceptionType, string? name, params CodeExpression[]? parameters)
    {
        if (name is null)
        {
            throw new ArgumentNullException(nameof(name));
        }

        // Slot 0 always holds the name literal, and the caller's expressions follow in order. A
        // null parameters array gives a one-argument constructor call, new T(name).
        CodeExpression[] expressions;

        if (parameters is not null)
        {
            expressions = new CodeExpression[1 + parameters.Length];
        }
        else
        {
            expressions = new CodeExpression[1];
        }

        // The name goes through CreateCodePrimitiveExpression, so it is emitted as a string
        // literal.
        expressions[0] = CreateCodePrimitiveExpression(name);

        if (parameters is not null)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                expressions[i + 1] = parameters[i];
            }
        }

        return new CodeThrowExceptionStatement(new CodeObjectCreateExpression(exceptionType, expressions));
    }

    /// <summary>
    /// Checks if type is void.
    /// </summary>
    /// <param name="type">Type to check.</param>
    /// <returns>Whether type is void or not.</returns>
    public static bool IsVoidType(CodeTypeReference? type)
    {
        // Null counts as void. For an array reference, both the base type and the element type
        // must be void. A non-array reference has a null ArrayElementType, so it only needs a void
        // base type.
        return type is null || (AssemblyUtilities.IsVoidType(type.BaseType) && IsVoidType(type.ArrayElementType));
    }

    /// <summary>
    /// Adds a description attribute.
    /// </summary>
    /// <param name="member">Member to add description to.</param>
    /// <param name="description">Description to add.</param>
    /// <exception cref="ArgumentNullException"><paramref name="member"/> is null.- or -<paramref name="description"/> is null.</exception>
    public static void AddDescriptionAttribute(CodeTypeMember member, string? description)
    {
        if (member is null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        if (description is null)
        {
            throw new ArgumentNullException(nameof(description));
        }

        member.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DescriptionAttribute).FullName, new CodeAttributeArgument(CreateCodePrimitiveExpression(description))));
    }

    /// <summary>
    /// Adds a category attribute.
    /// </summary>
    /// <param name="member">Member to add category to.</param>
    /// <param name="category">Category to add.</param>
    /// <exception cref="ArgumentNullException"><paramref name="member"/> is null.- or -<paramref name="category"/> is null.</exception>
    public static void AddCategoryAttribute(CodeTypeMember member, string? category)
    {
        if (member is null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        if (category is null)
        {
            throw new ArgumentNullException(nameof(category));
        }

        member.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(CategoryAttribute).FullName, new CodeAttributeArgument(CreateCodePrimitiveExpression(category))));
    }

    /// <summary>
    /// Adds a default value attribute.
    /// </summary>
    /// <param name="member">Member to add default value to.</param>
    /// <param name="defaultValue">Default value to add to member.</param>
    /// <exception cref="ArgumentNullException"><paramref name="member"/> is null.</exception>
    public static void AddDefaultValueAttribute(CodeTypeMember member, object? defaultValue)
    {
        if (member is null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        member.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DefaultValueAttribute).FullName, new CodeAttributeArgument(CreateCodePrimitiveExpression(defaultValue))));
    }

    /// <summary>
    /// Adds a designer serialization visibility attribute.
    /// </summary>
    /// <param name="member">Member to add designer serialization visibility to.</param>
    /// <param name="visibility">Designer serialization visibility value to add to member.</param>
    /// <exception cref="ArgumentNullException"><paramref name="member"/> is null.</exception>
    public static void AddDesignerSerializationVisibilityAttribute(CodeTypeMember member, DesignerSerializationVisibility visibility)
    {
        if (member is null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        member.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DesignerSerializationVisibilityAttribute).FullName, new CodeAttributeArgument(GetEnumValueExpression(typeof(DesignerSerializationVisibility), visibility.ToString()))));
    }

    /// <summary>
    /// Gets the value of a CodeAttributeArgument matching a name.
    /// </summary>
    /// <param name="att">Attribute declaration.</param>
    /// <param name="name">Name of the argument.</param>
    /// <param name="defaultValue">Value returned if there is no match.</param>
    /// <returns>The primitive value of the argument, its expression if it is not primitive, or the default value.</returns>
    public static object? GetAttributeArgumentValue(CodeAttributeDeclaration att, string name, object? defaultValue)
    {
        if (att is null)
        {
            throw new ArgumentNullException(nameof(att));
        }

        if (name is null)
        {
            throw new ArgumentNullException(nameof(name));
        }

        // The first argument with an exact, case-sensitive name match wins. Positional arguments
        // have an empty name, so asking for "" finds the first of those.
        foreach (CodeAttributeArgument arg in att.Arguments)
        {
            if (arg.Name == name)
            {
                // A literal argument is unwrapped to its raw value, but other expressions are
                // returned as the CodeExpression itself. Callers must therefore handle both
                // shapes.
                if (arg.Value is CodePrimitiveExpression pexpr)
                {
                    return pexpr.Value;
                }

                return arg.Value;
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Get a CodeAttributeArgument match a name.
    /// </summary>
    /// <param name="att">Attribute declaration.</param>
    /// <param name="name">Name of the argument.</param>
    /// <returns>CodeAttributeArgument match given name (null if there is no match).</returns>
    public static CodeAttributeArgument? GetArgument(CodeAttributeDeclaration att, string name)
    {
        if (att is null)
        {
            throw new ArgumentNullException(nameof(att));
        }

        if (name is null)
        {
            throw new ArgumentNullException(nameof(name));
        }

        foreach (CodeAttributeArgument arg in att.Arguments)
        {
            if (arg.Name == name)
            {
                return arg;
            }
        }

        return null;
    }

    /// <summary>
    /// Remove an attribute from a member.
    /// </summary>
    /// <param name="member">Member.</param>
    /// <param name="attributeType">Attribute type.</param>
    /// <returns>Nnumber of removed attributes.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="member"/> is null.- or -<paramref name="attributeType"/> is null.</exception>
    public static int RemoveAttribute(CodeTypeMember member, Type? attributeType)
    {
        // A null attributeType reaches the CodeTypeReference constructor here and is not caught by
        // the null check in the other overload.
        return RemoveAttribute(member, new CodeTypeReference(attributeType!));
    }

    /// <summary>
    /// Remove an attribute from a member.
    /// </summary>
    /// <param name="member">Member.</param>
    /// <param name="attributeType">Attribute type.</param>
    /// <returns>Nnumber of removed attributes.</returns>
    public static int RemoveAttribute(CodeTypeMember member, CodeTypeReference? attributeType)
    {
        if (member is null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        if (attributeType is null)
        {
            throw new ArgumentNullException(nameof(attributeType));
        }

        // Matches are gathered first and removed afterwards, because removing from
        // CustomAttributes while enumerating it would invalidate the enumerator. Every match is
        // removed, not just the first.
        List<CodeAttributeDeclaration> attributesToRemove = new();

        foreach (CodeAttributeDeclaration att in member.CustomAttributes)
        {
            if (IsSame(att.AttributeType, attributeType))
            {
                attributesToRemove.Add(att);
            }
        }

        foreach (CodeAttributeDeclaration att in attributesToRemove)
        {
            member.CustomAttributes.Remove(att);
        }

        return attributesToRemove.Count;
    }

    /// <summary>
    /// Gets an attribute in a type.
    /// </summary>
    /// <param name="type">Declared type.</param>
    /// <param name="attribute">Attribute to find.</param>
    /// <param name="onlyType">Compare only attribute type.</param>
    /// <returns>Attribute found (or null).</returns>
    /// <exception cref="ArgumentNullException"><paramref name="type"/> is null.</exception>
    public static CodeAttributeDeclaration? GetAttribute(CodeTypeDeclaration type, CodeAttributeDeclaration? attribute, bool onlyType)
    {
        if (type is null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        foreach (CodeAttributeDeclaration att in type.CustomAttributes)
        {
            if (IsSame(att, attribute, onlyType))
            {
                return att;
            }

        }
        return null;
    }

    /// <summary>
    /// Ensure given data annotations attribute exists.
    /// </summary>
    /// <param name="attributes">Attributes.</param>
    /// <param name="typeName">Attribute name (without Attribute).</param>
    /// <param name="parameters">Attribute initialization parameters (can be null).</param>
    public static void EnsureDataAnnotationsAttribute(CodeAttributeDeclarationCollection? attributes, string? typeName, params Pair<string, CodeExpression?>[]? parameters)
    {
        if (attributes is null)
        {
            throw new ArgumentNullException(nameof(attributes));
        }

        if (typeName is null)
        {
            throw new ArgumentNullException(nameof(typeName));
        }

        // The given name is expanded to a full DataAnnotations attribute name, so "Required"
        // becomes System.ComponentModel.DataAnnotations.RequiredAttribute.
        CodeAttributeDeclaration att = new("System.ComponentModel.DataAnnotations." + typeName + "Attribute");

        if (parameters is not null)
        {
            foreach (Pair<string, CodeExpression?> p in parameters)
            {
                CodeAttributeArgument arg = new(p.First, p.Second);
                att.Arguments.Add(arg);
            }
        }

        // Compares by type only. If the attribute already exists, the new arguments are dropped
        // and the existing one is left unchanged.
        EnsureAttribute(attributes, att, true);
    }

    /// <summary>
    /// Ensure given attribute have one parameter with value (and change value if attribute exists).
    /// </summary>
    /// <typeparam name="T">Value type.</typeparam>
    /// <param name="member">Member on which the attribute is in.</param>
    /// <param name="type">Type of the attribute.</param>
    /// <param name="value">Unique parameter for the attribute to ensure.</param>
    /// <exception cref="ArgumentNullException"><paramref name="member"/> is null.</exception>
    public static void EnsureSimpleAttributeValue<T>(CodeTypeMember member, Type? type, T value)
    {
        if (member is null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        if (type is null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        // Only the first matching attribute is updated, and the method then returns.
        foreach (CodeAttributeDeclaration att in member.CustomAttributes)
        {
            if (IsSame(type, att.AttributeType))
            {
                // With no arguments, the value is added. With exactly one literal argument, it is
                // overwritten. With two or more arguments, or one non-literal argument, the
                // attribute is left as it is.
                if (att.Arguments.Count == 0)
                {
                    att.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression(value)));
                }
                else if (att.Arguments.Count == 1)
                {
                    if (att.Arguments[0].Value is CodePrimitiveExpression pexpr)
                    {
                        pexpr.Value = value;
                    }
                }
                return;
            }
        }

        // Reached only when no attribute of this type exists, so the method never adds a
        // duplicate.
        CodeAttributeDeclaration cad = new(new CodeTypeReference(type));
        cad.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression(value)));
        member.CustomAttributes.Add(cad);
    }

    /// <summary>
    /// Ensure attribute exists.
    /// </summary>
    /// <param name="attributes">Attributes.</param>
    /// <param name="attribute">Attribute to ensure.</param>
    /// <param name="onlyType">Compare only attribute type.</param>
    public static void EnsureAttribute(CodeAttributeDeclarationCollection attributes, CodeAttributeDeclaration attribute, bool onlyType)
    {
        // Adds the attribute only when no existing one matches. With onlyType true, matching
        // ignores the arguments.
        foreach (CodeAttributeDeclaration att in attributes)
        {
            if (IsSame(att, attribute, onlyType))
            {
                return;
            }

        }
        attributes.Add(attribute);
    }

    /// <summary>
    /// Ensure attribute exist.
    /// </summary>
    /// <param name="type">Declared type.</param>
    /// <param name="attribute">Attribute to check.</param>
    /// <param name="onlyType">Compare only attribute type.</param>
    /// <exception cref="ArgumentNullException"><paramref name="type"/> is null.</exception>
    public static void EnsureAttribute(CodeTypeDeclaration type, CodeAttributeDeclaration attribute, bool onlyType)
    {
        if (type is null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        foreach (CodeAttributeDeclaration att in type.CustomAttributes)
        {
            if (IsSame(att, attribute, onlyType))
            {
                return;
            }
        }

        type.CustomAttributes.Add(attribute);
    }

    /// <summary>
    /// Ensure attribute exists on member.
    /// </summary>
    /// <param name="member">Declared member.</param>
    /// <param name="attribute">Attribute to ensure.</param>
    /// <param name="onlyType">Compare only attribute type.</param>
    /// <exception cref="ArgumentNullException"><paramref name="member"/> is null.</exception>
    public static void EnsureAttribute(CodeTypeMember member, CodeAttributeDeclaration attribute, bool onlyType)
    {
        if (member is null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        foreach (CodeAttributeDeclaration att in member.CustomAttributes)
        {
            if (IsSame(att, attribute, onlyType))
            {
                return;
            }
        }

        member.CustomAttributes.Add(attribute);
    }

    /// <summary>
    /// Ensure attribute exists on parameter.
    /// </summary>
    /// <param name="parameter">Declarated parameter.</param>
    /// <param name="attribute">Attribute to find.</param>
    /// <param name="onlyType">Compare only attribute type.</param>
    /// <exception cref="ArgumentNullException"><paramref name="parameter"/> is null.</exception>
    public static void EnsureAttribute(CodeParameterDeclarationExpression parameter, CodeAttributeDeclaration attribute, bool onlyType)
    {
        if (parameter is null)
        {
            throw new ArgumentNullException(nameof(parameter));
        }

        foreach (CodeAttributeDeclaration att in parameter.CustomAttributes)
        {
            if (IsSame(att, attribute, onlyType))
            {
                return;
            }
        }

        parameter.CustomAttributes.Add(attribute);
    }

    /// <summary>
    /// Gets an attribute.
    /// </summary>
    /// <param name="attributes">Attributes</param>
    /// <param name="attributeType">Attribute type to find.</param>
    /// <returns>Attribute (or null).</returns>
    /// <exception cref="ArgumentNullException"><paramref name="attributes"/> is null.</exception>
    public static CodeAttributeDeclaration? GetAttribute(CodeAttributeDeclarationCollection? attributes, Type attributeType)
    {
        if (attributes is null)
        {
            throw new ArgumentNullException(nameof(attributes));
        }

        // A probe declaration with no arguments is built just to compare by type, with onlyType
        // set to true.
        return GetAttribute(attributes, new CodeAttributeDeclaration(new CodeTypeReference(attributeType)), true);
    }

    /// <summary>
    /// Gets an attribute on member.
    /// </summary>
    /// <param name="member">Declared member.</param>
    /// <param name="attributeType">Attribute type.</param>
    /// <returns>Attribute (or null).</returns>
    /// <exception cref="ArgumentNullException"><paramref name="member"/> is null.</exception>
    public static CodeAttributeDeclaration? GetAttribute(CodeTypeMember? member, Type attributeType)
    {
        if (member is null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        return GetAttribute(member, new CodeAttributeDeclaration(new CodeTypeReference(attributeType)), true);
    }

    /// <summary>
    /// Gets attribute in attributes.
    /// </summary>
    /// <param name="attributes">Attributes.</param>
    /// <param name="attribute">Attribute to find.</param>
    /// <param name="onlyType">Compare only attribute type.</param>
    /// <returns>Attribute found (or null).</returns>
    /// <exception cref="ArgumentNullException"><paramref name="attributes"/> is null.</exception>
    public static CodeAttributeDeclaration? GetAttribute(CodeAttributeDeclarationCollection attributes, CodeAttributeDeclaration? attribute, bool onlyType)
    {
        if (attributes is null)
        {
            throw new ArgumentNullException(nameof(attributes));
        }

        foreach (CodeAttributeDeclaration att in attributes)
        {
            if (IsSame(att, attribute, onlyType))
            {
                return att;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets an attribute on member.
    /// </summary>
    /// <param name="member">Declared member.</param>
    /// <param name="attribute">Attribute to find.</param>
    /// <param name="onlyType">Compare only attribute type.</param>
    /// <returns>Attribute (or null).</returns>
    /// <exception cref="ArgumentNullException"><paramref name="member"/> is null.</exception>
    public static CodeAttributeDeclaration? GetAttribute(CodeTypeMember member, CodeAttributeDeclaration attribute, bool onlyType)
    {
        if (member is null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        foreach (CodeAttributeDeclaration att in member.CustomAttributes)
        {
            if (IsSame(att, attribute, onlyType))
            {
                return att;
            }
        }

        return null;
    }

    /// <summary>
    /// Adds a browsable attribute.
    /// </summary>
    /// <param name="member">Member to add browsable to.</param>
    /// <param name="browsable">Browsable value to add to member.</param>
    /// <exception cref="ArgumentNullException"><paramref name="member"/> is null.</exception>
    public static void AddBrowsableAttribute(CodeTypeMember member, bool browsable)
    {
        AddBrowsableAttribute(member, browsable, null);
    }

    /// <summary>
    /// Adds a browsable attribute.
    /// </summary>
    /// <param name="member">Member to add browsable to.</param>
    /// <param name="browsable">Browsable value to add to member.</param>
    /// <param name="editorState">Editor state to apply (if any).</param>
    /// <exception cref="ArgumentNullException"><paramref name="member"/> is null.</exception>
    public static void AddBrowsableAttribute(CodeTypeMember member, bool browsable, EditorBrowsableState? editorState)
    {
        if (member is null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        // Always appends, with no existence check, so calling twice gives duplicate Browsable
        // attributes. The same holds for the other Add*Attribute helpers.
        member.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(BrowsableAttribute).FullName, new CodeAttributeArgument(CreateCodePrimitiveExpression(browsable))));

        // EditorBrowsable is emitted only when a state is supplied. The parameterless overload
        // passes null and so adds only Browsable.
        if (editorState is not null)
        {
            member.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(EditorBrowsableAttribute).FullName, new CodeAttributeArgument(GetEnumValueExpression(editorState.Value))));
        }
    }

    /// <summary>
    /// Gets an string field empty code expression.
    /// </summary>
    /// <returns>String empty expression.</returns>
    public static CodeExpression GetStringEmpty()
    {
        return new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(string)), nameof(string.Empty));
    }

    /// <summary>
    /// Gets a unique parameter.
    /// </summary>
    /// <param name="method">Method.</param>
    /// <param name="type">Type of the parameter.</param>
    /// <param name="preferredVariableName">Preferred variable name.</param>
    /// <returns>A parameter declaration.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="method"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="type"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="preferredVariableName"/> is null.</para>
    /// </exception>
    public static CodeParameterDeclarationExpression GetUniqueParameter(CodeMemberMethod? method, string? type, string? preferredVariableName)
    {
        return GetUniqueParameter(method, new CodeTypeReference(type!), preferredVariableName);
    }

    /// <summary>
    /// Gets a unique parameter.
    /// </summary>
    /// <param name="method">Method.</param>
    /// <param name="type">Type of the parameter.</param>
    /// <param name="preferredVariableName">Preferred variable name.</param>
    /// <returns>A parameter declaration.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="method"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="type"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="preferredVariableName"/> is null.</para>
    /// </exception>
    public static CodeParameterDeclarationExpression GetUniqueParameter(CodeMemberMethod? method, Type? type, string? preferredVariableName)
    {
        return GetUniqueParameter(method, new CodeTypeReference(type!), preferredVariableName);
    }

    /// <summary>
    /// Gets a unique parameter.
    /// </summary>
    /// <param name="method">Method.</param>
    /// <param name="type">Type of the parameter.</param>
    /// <param name="preferredVariableName">Preferred variable name.</param>
    /// <returns>A parameter declaration.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="method"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="type"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="preferredVariableName"/> is null.</para>
    /// </exception>
    public static CodeParameterDeclarationExpression GetUniqueParameter(CodeMemberMethod? method, CodeTypeReference? type, string? preferredVariableName)
    {
        if (method is null)
        {
            throw new ArgumentNullException(nameof(method));
        }

        if (type is null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        if (preferredVariableName is null)
        {
            throw new ArgumentNullException(nameof(preferredVariableName));
        }

        int suffixId = 0;
        string uniqueName = preferredVariableName;
        bool retry;

        // Keeps bumping the numeric suffix until no parameter of the method matches, ignoring
        // case. With "id" and parameters "id" and "id1", the result is "id2". Local variables in
        // the body are not checked, only parameters.
        do
        {
            retry = false;
            foreach (CodeParameterDeclarationExpression p in method.Parameters)
            {
                // Ignores case, so an existing parameter "Name" forces "name1" even though C# is
                // case sensitive.
                if (string.Compare(p.Name, uniqueName, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    retry = true;
                    break;
                }
            }
            if (retry)
            {
                suffixId++;
                // The suffix is appended to the original preferred name, never to the previous
                // candidate, giving "x1", "x2" and not "x12".
                uniqueName = preferredVariableName + suffixId;
            }
        }
        while (retry);

        return new CodeParameterDeclarationExpression(type, uniqueName);
    }

    /// <summary>
    /// Gets a unique variable.
    /// </summary>
    /// <param name="member">Member.</param>
    /// <param name="type">Type of the variable.</param>
    /// <param name="preferredVariableName">Preferred variable name.</param>
    /// <returns>A variable declaration.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="member"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="type"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="preferredVariableName"/> is null.</para>
    /// </exception>
    public static CodeVariableDeclarationStatement GetUniqueVariable(CodeTypeMember? member, string? type, string? preferredVariableName)
    {
        return GetUniqueVariable(member, type, preferredVariableName, (CodeExpression?)null);
    }

    /// <summary>
    /// Gets a unique variable.
    /// </summary>
    /// <param name="member">Member.</param>
    /// <param name="type">Type of the variable.</param>
    /// <param name="preferredVariableName">Preferred variable name.</param>
    /// <param name="initExpression">Init expression.</param>
    /// <returns>A variable declaration.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="member"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="type"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="preferredVariableName"/> is null.</para>
    /// </exception>
    public static CodeVariableDeclarationStatement GetUniqueVariable(CodeTypeMember? member, string? type, string? preferredVariableName, CodeExpression? initExpression)
    {
        return GetUniqueVariable(member, new CodeTypeReference(type!), preferredVariableName, initExpression);
    }

    /// <summary>
    /// Gets a unique variable.
    /// </summary>
    /// <param name="member">Member.</param>
    /// <param name="type">Type of the variable.</param>
    /// <param name="preferredVariableName">Preferred variable name.</param>
    /// <returns>A variable declaration.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="member"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="type"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="preferredVariableName"/> is null.</para>
    /// </exception>
    public static CodeVariableDeclarationStatement GetUniqueVariable(CodeTypeMember? member, Type? type, string? preferredVariableName)
    {
        return GetUniqueVariable(member, type, preferredVariableName, (CodeExpression?)null);
    }

    /// <summary>
    /// Gets a unique variable.
    /// </summary>
    /// <param name="member">Member.</param>
    /// <param name="type">Type of the variable.</param>
    /// <param name="preferredVariableName">Preferred variable name.</param>
    /// <param name="initExpression">Init expression.</param>
    /// <returns>A variable declaration.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="member"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="type"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="preferredVariableName"/> is null.</para>
    /// </exception>
    public static CodeVariableDeclarationStatement GetUniqueVariable(CodeTypeMember? member, Type? type, string? preferredVariableName, CodeExpression? initExpression)
    {
        return GetUniqueVariable(member, new CodeTypeReference(type!), preferredVariableName, initExpression);
    }

    /// <summary>
    /// Gets a unique variable.
    /// </summary>
    /// <param name="member">Member.</param>
    /// <param name="type">Type of the variable.</param>
    /// <param name="preferredVariableName">Preferred variable name.</param>
    /// <returns>A variable declaration.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="member"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="type"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="preferredVariableName"/> is null.</para>
    /// </exception>
    public static CodeVariableDeclarationStatement GetUniqueVariable(CodeTypeMember? member, CodeTypeReference? type, string? preferredVariableName)
    {
        return GetUniqueVariable(member, type, preferredVariableName, (CodeExpression?)null);
    }

    /// <summary>
    /// Gets a unique variable.
    /// </summary>
    /// <param name="member">Member.</param>
    /// <param name="type">Type of the variable.</param>
    /// <param name="preferredVariableName">Preferred variable name.</param>
    /// <param name="initExpression">Init expression.</param>
    /// <returns>A variable declaration.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="member"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="type"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="preferredVariableName"/> is null.</para>
    /// </exception>
    public static CodeVariableDeclarationStatement GetUniqueVariable(CodeTypeMember? member, CodeTypeReference? type, string? preferredVariableName, CodeExpression? initExpression)
    {
        if (member is null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        if (type is null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        if (preferredVariableName is null)
        {
            throw new ArgumentNullException(nameof(preferredVariableName));
        }

        CodeParameterDeclarationExpressionCollection? parameters;
        // Only methods and properties carry a parameter list. Any other member kind is rejected
        // with ArgumentNullException, even though it is not null.
        if (member is CodeMemberMethod cm)
        {
            parameters = cm.Parameters;
        }
        else if (member is CodeMemberProperty cp)
        {
            parameters = cp.Parameters;
        }
        else
        {
            throw new ArgumentNullException(nameof(member));
        }

        // Both branches use the same unique name. Only the presence of an init expression differs,
        // so the declaration has no initializer when initExpression is null.
        return initExpression is null ? new CodeVariableDeclarationStatement(type, GetUniqueVariableName(member, parameters, preferredVariableName)) : new CodeVariableDeclarationStatement(type, GetUniqueVariableName(member, parameters, preferredVariableName), initExpression);
    }

    /// <summary>
    /// Gets a unique variable name (in method context).
    /// </summary>
    /// <param name="obj">Code object.</param>
    /// <param name="parameters">Object parameters to browse to find a unique name (can be null).</param>
    /// <param name="tryName">Variable name to check.</param>
    /// <returns>An unused variable name, using tryName as prefix.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="obj"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="tryName"/> is null.</para>
    /// </exception>
    public static string GetUniqueVariableName(CodeObject? obj, CodeParameterDeclarationExpressionCollection? parameters, string? tryName)
    {
        if (obj is null)
        {
            throw new ArgumentNullException(nameof(obj));
        }

        if (tryName is null)
        {
            throw new ArgumentNullException(nameof(tryName));
        }

        int suffix = 0;
        bool found = false;
        string varName = tryName;

        // Each pass either bumps the suffix on a parameter clash, bumps it on a body clash, or
        // succeeds. A parameter clash skips the body check so the new candidate is tested against
        // the parameters again first. With tryName "item" and a parameter "Item", the next
        // candidate is "item1".
        do
        {
            int last = suffix;

            if (parameters is not null)
            {
                foreach (CodeParameterDeclarationExpression p in parameters)
                {
                    // The comparison ignores case, so "Value" blocks "value". This keeps names
                    // distinct in case-insensitive target languages too.
                    if (string.Compare(p.Name, varName, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        suffix++;
                        varName = tryName + suffix;
                        break;
                    }
                }
            }

            // An unchanged suffix means no parameter clashed with the current candidate, so only
            // then is the member body searched. Otherwise the next pass tests the new candidate
            // against the parameters first.
            if (last == suffix)
            {
                if (ExistsVariable(obj, varName))
                {
                    suffix++;
                    varName = tryName + suffix;
                }
                else
                {
                    found = true;
                }
            }
        }
        while (!found);

        return varName;
    }

    /// <summary>
    /// Checks if variable exists within a code object.
    /// </summary>
    /// <param name="obj">Code object.</param>
    /// <param name="name">Varaible to find.</param>
    /// <returns>Variable exists or not.</returns>
    private static bool ExistsVariable(CodeObject obj, string name)
    {
        if (obj is CodeVariableDeclarationStatement v)
        {
            return string.Compare(v.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        if (obj is CodeMemberMethod csm)
        {
            foreach (CodeStatement statement in csm.Statements)
            {
                if (ExistsVariable(statement, name))
                {
                    return true;
                }
            }

            return false;
        }

        if (obj is CodeMemberProperty cmp)
        {
            if (cmp.HasGet)
            {
                foreach (CodeStatement statement in cmp.GetStatements)
                {
                    if (ExistsVariable(statement, name))
                    {
                        return true;
                    }
                }
            }
            if (cmp.HasSet)
            {
                foreach (CodeStatement statement in cmp.SetStatements)
                {
                    if (ExistsVariable(statement, name))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        if (obj is CodeConditionStatement cs)
        {
            foreach (CodeStatement statement in cs.TrueStatements)
            {
                if (ExistsVariable(statement, name))
                {
                    return true;
                }
            }
            foreach (CodeStatement statement in cs.FalseStatements)
            {
                if (ExistsVariable(statement, name))
                {
                    return true;
                }
            }

            return false;
        }

        if (obj is CodeIterationStatement fs)
        {
            // Init and increment statements may be null on a CodeIterationStatement. A null falls
            // through every type test here and returns false.
            if (ExistsVariable(fs.InitStatement, name))
            {
                return true;
            }

            if (ExistsVariable(fs.IncrementStatement, name))
            {
                return true;
            }

            foreach (CodeStatement statement in fs.Statements)
            {
                if (ExistsVariable(statement, name))
                {
                    return true;
                }
            }

            return false;
        }

        if (obj is CodeTryCatchFinallyStatement tc)
        {
            foreach (CodeStatement statement in tc.TryStatements)
            {
                if (ExistsVariable(statement, name))
                {
                    return true;
                }
            }

            foreach (CodeCatchClause catchClause in tc.CatchClauses)
            {
                // A catch variable counts as taken even though its scope is only the catch block.
                if (string.Compare(catchClause.LocalName, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return true;
                }

                foreach (CodeStatement statement in catchClause.Statements)
                {
                    if (ExistsVariable(statement, name))
                    {
                        return true;
                    }
                }
            }

            foreach (CodeStatement statement in tc.FinallyStatements)
            {
                if (ExistsVariable(statement, name))
                {
                    return true;
                }
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Adds a dispose statement.
    /// </summary>
    /// <param name="statements">Statements collection.</param>
    /// <param name="expression">Expression variable to dispose.</param>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="statements"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="expression"/> is null.</para>
    /// </exception>
    public static void AddDispose(CodeStatementCollection statements, CodeExpression expression)
    {
        if (statements is null)
        {
            throw new ArgumentNullException(nameof(statements));
        }

        if (expression is null)
        {
            throw new ArgumentNullException(nameof(expression));
        }

        // The expression is cast to IDisposable before Dispose is called, so the generated call
        // also reaches explicit interface implementations. A generated value that does not
        // implement IDisposable fails at run time with InvalidCastException.
        statements.Add(new CodeMethodInvokeExpression(new CodeCastExpression(typeof(IDisposable), expression), nameof(IDisposable.Dispose)));
    }

    /// <summary>
    /// Gets a parameter from its name.
    /// </summary>
    /// <param name="parameters">Parameters collection.</param>
    /// <param name="name">Name of the parameter to find.</param>
    /// <returns>Parameter found.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="parameters"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="name"/> is null.</para>
    /// </exception>
    public static CodeParameterDeclarationExpression? GetNamedParameter(CodeParameterDeclarationExpressionCollection? parameters, string? name)
    {
        if (parameters is null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        if (name is null)
        {
            throw new ArgumentNullException(nameof(name));
        }

        foreach (CodeParameterDeclarationExpression cpd in parameters)
        {
            // Returns the first parameter whose name matches ignoring case, or null if none does.
            if (string.Compare(cpd.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                return cpd;
            }
        }

        return null;
    }

    /// <summary>
    /// Copies source comments to destination.
    /// </summary>
    /// <param name="language">Language code.</param>
    /// <param name="source">CodeMemberMehod with source comments.</param>
    /// <param name="destination">CodeMemberMehod for destination comments.</param>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="source"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="destination"/> is null.</para>
    /// </exception>
    public static void CopyComments(LanguageCode language, CodeTypeMember? source, CodeTypeMember? destination)
    {
        if (source is null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        if (destination is null)
        {
            throw new ArgumentNullException(nameof(destination));
        }

        // Copying a member onto itself would add to Comments while enumerating it, and would
        // double every comment, so this case does nothing.
        if (source == destination)
        {
            return;
        }

        foreach (CodeCommentStatement c in source.Comments)
        {
            // Builds new comment statements, so the two members do not share CodeCommentStatement
            // instances. The "!" means a statement without a Comment throws here.
            CodeCommentStatement cm = new(c.Comment!.Text, c.Comment.DocComment);
            destination.Comments.Add(cm);
        }
    }

    /// <summary>
    /// Clone a method (params, type, custom attributes...) only (no code).
    /// </summary>
    /// <param name="language">Language code.</param>
    /// <param name="method">Method to copy signature.</param>
    /// <returns>Recopied signature.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="method"/> is null.</para>
    /// </exception>
    public static CodeMemberMethod CopySignature(LanguageCode language, CodeMemberMethod? method)
    {
        return CopySignature(language, method, true);
    }

    /// <summary>
    /// Clone a method (params, type, custom attributes...) only (no code).
    /// </summary>
    /// <param name="language">Language code.</param>
    /// <param name="method">Method to copy signature.</param>
    /// <param name="copyComments">Copy method comments.</param>
    /// <returns>Recopied signature.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="method"/> is null.</para>
    /// </exception>
    public static CodeMemberMethod CopySignature(LanguageCode language, CodeMemberMethod? method, bool copyComments)
    {
        if (method is null)
        {
            throw new ArgumentNullException(nameof(method));
        }

        // ReturnType is assigned by reference, not cloned, so changing it on the copy also changes
        // the source method. Parameter types, by contrast, are cloned below.
        CodeMemberMethod result = new()
        {
            Name = method.Name,
            ReturnType = method.ReturnType,
        };

        foreach (CodeParameterDeclarationExpression p in method.Parameters)
        {
            // Direction and name are copied as is, while attributes and type go through Clone.
            // Method body, attributes and modifiers are not copied at all.
            CodeParameterDeclarationExpression arg = new()
            {
                CustomAttributes = Clone(language, p.CustomAttributes, CodeCloneMode.CustomAttributes),
                Direction = p.Direction,
                Name = p.Name,
                Type = Clone(language, p.Type, CodeCloneMode.TypeArguments)
            };
            // Carries the model parameter link stored in the source parameter's user data over to
            // the copy, only when one is present.
            GalreTo.Model.Code.MethodParameter? cp = UserData.GetParameter(p);
            if (cp is not null)
            {
                UserData.SetParameter(arg, cp);
            }

            result.Parameters.Add(arg);
        }

        if (copyComments)
        {
            CopyComments(language, method, result);
        }

        return result;
    }

    /// <summary>
    /// Sets a type reference to interface.
    /// </summary>
    /// <param name="type">Type to set to interface.</param>
    /// <exception cref="ArgumentNullException"><paramref name="type"/> is null.</exception>
    public static void SetInterface(CodeTypeReference? type)
    {
        if (type is null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        // Sets a private field of the CodeTypeReference by reflection, since no public member
        // marks a reference as an interface. The "!" means a runtime without a field named
        // "isInterface" throws NullReferenceException here instead of silently doing nothing.
        type.GetType().GetField("isInterface", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(type, true);
    }

    /// <summary>
    /// Concat expression.
    /// </summary>
    /// <param name="expressions">Expression to concat (string.Concat(args)).</param>
    /// <returns>A code method invoke expression.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="expressions"/> is null.</exception>
    public static CodeMethodInvokeExpression StringConcat(params CodeExpression[]? expressions)
    {
        if (expressions is null)
        {
            throw new ArgumentNullException(nameof(expressions));
        }

        // Emits string.Concat with the expressions in the order given. An empty array is allowed
        // and produces a call with no arguments.
        return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(string)), nameof(string.Concat), expressions);
    }

    /// <summary>
    /// Adds a type converter attribute.
    /// </summary>
    /// <param name="member">Member to add type converter to.</param>
    /// <param name="typeName">Type name converter value to add to member.</param>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="member"/> is null.</para>
    ///   <para>- or -</para>
    ///   <para><paramref name="typeName"/> is null.</para>
    /// </exception>
    public static void AddTypeConverterAttribute(CodeTypeMember member, string typeName)
    {
        if (member is null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        if (typeName is null)
        {
            throw new ArgumentNullException(nameof(typeName));
        }

        // The string overload wraps the name in a CodeTypeReference. Null is checked first so the
        // error names typeName rather than coming from the constructor.
        AddTypeConverterAttribute(member, new CodeTypeReference(typeName));
    }

    /// <summary>
    /// Adds a type converter attribute.
    /// </summary>
    /// <param name="member">Member to add type converter to.</param>
    /// <param name="type">Type converter value to add to member.</param>
    /// <exception cref="ArgumentNullException"><paramref name="member"/> is null.</exception>
    public static void AddTypeConverterAttribute(CodeTypeMember member, Type? type)
    {
        if (member is null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        if (type is null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        AddTypeConverterAttribute(member, new CodeTypeReference(type));
    }
}
