using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections.Generic;
using System.Text;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides helpers for assemblies, types, type names, attributes and reflection.
    /// </summary>
    public static class AssemblyUtilities
    {
        #region Attributes

        /// <summary>Gets the first attribute of a type on a member, an assembly or a parameter, or null.</summary>
        public static T GetAttribute<T>(this ICustomAttributeProvider provider) where T : Attribute
        {
            if (provider == null)
                return null;

            object[] attributes;
            try
            {
                attributes = provider.GetCustomAttributes(typeof(T), true);
            }
            catch (FileNotFoundException)
            {
                // Another attribute of the provider names an assembly that is not there (WPF under Mono): none can be read.
                return null;
            }
            return attributes != null && attributes.Length > 0 ? (T)attributes[0] : null;
        }

        /// <summary>Gets the first attribute of a type on a component member, or null.</summary>
        public static T GetAttribute<T>(this MemberDescriptor descriptor) where T : Attribute
        {
            if (descriptor == null)
                return null;

            return GetAttribute<T>(descriptor.Attributes);
        }

        /// <summary>Gets the first attribute of a type in a collection, or null.</summary>
        public static T GetAttribute<T>(this AttributeCollection attributes) where T : Attribute
        {
            if (attributes == null)
                return null;

            foreach (Attribute att in attributes)
            {
                T t = att as T;
                if (t != null)
                    return t;
            }
            return null;
        }

        /// <summary>Gets the first attribute of a type on a public instance property of an object, or null.</summary>
        public static T GetPropertyAttribute<T>(this object obj, string propertyName) where T : Attribute
        {
            return GetPropertyAttribute<T>(obj, propertyName, BindingFlags.Public | BindingFlags.Instance);
        }

        /// <summary>Gets the first attribute of a type on a property of an object, or null.</summary>
        public static T GetPropertyAttribute<T>(object obj, string propertyName, BindingFlags bindingFlags) where T : Attribute
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            PropertyInfo pi = obj.GetType().GetProperty(propertyName, bindingFlags);
            return pi != null ? GetAttribute<T>(pi) : null;
        }

        /// <summary>Gets the informational version of an assembly, else its file version, else its version.</summary>
        public static string GetInformationalVersion(this Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            AssemblyInformationalVersionAttribute info = GetAttribute<AssemblyInformationalVersionAttribute>(assembly);
            if (info != null && !string.IsNullOrEmpty(info.InformationalVersion))
                return info.InformationalVersion;

            AssemblyFileVersionAttribute file = GetAttribute<AssemblyFileVersionAttribute>(assembly);
            if (file != null && !string.IsNullOrEmpty(file.Version))
                return file.Version;

            return assembly.GetName().Version.ToString();
        }

        /// <summary>Gets the display name of an object, a type or a member: its <see cref="DisplayNameAttribute"/>, else a default.</summary>
        public static string GetDisplayName(object obj, string defaultName)
        {
            if (obj == null)
                return defaultName;

            DisplayNameAttribute att;
            MemberDescriptor descriptor = obj as MemberDescriptor;
            if (descriptor != null)
            {
                att = GetAttribute<DisplayNameAttribute>(descriptor);
            }
            else
            {
                ICustomAttributeProvider provider = obj as ICustomAttributeProvider ?? obj.GetType();
                att = GetAttribute<DisplayNameAttribute>(provider);
            }
            return att != null && !string.IsNullOrEmpty(att.DisplayName) ? att.DisplayName : defaultName;
        }

        /// <summary>Gets the description of a member: its <see cref="DescriptionAttribute"/>, else a default.</summary>
        public static string GetDescription(ICustomAttributeProvider provider, string defaultDescription)
        {
            DescriptionAttribute att = GetAttribute<DescriptionAttribute>(provider);
            return att != null && !string.IsNullOrEmpty(att.Description) ? att.Description : defaultDescription;
        }

        #endregion

        #region Types

        /// <summary>Gets a type from its name; names without an assembly are also searched in the loaded assemblies. Returns null when not found.</summary>
        public static Type GetType(string typeName)
        {
            return GetType(typeName, false);
        }

        /// <summary>Gets a type from its name; names without an assembly are also searched in the loaded assemblies.</summary>
        public static Type GetType(this string typeName, bool throwOnError)
        {
            return GetType(typeName, throwOnError, null);
        }

        /// <summary>Gets a type from its name, searched first in an assembly, then as an assembly-qualified name, then in the loaded assemblies.</summary>
        public static Type GetType(string typeName, bool throwOnError, Assembly assembly)
        {
            if (typeName == null)
                throw new ArgumentNullException("typeName");

            Type type = null;
            if (assembly != null)
            {
                type = assembly.GetType(typeName.Trim(), false);
            }

            if (type == null)
            {
                try
                {
                    type = Type.GetType(typeName.Trim(), false);
                }
                catch (Exception)
                {
                    // malformed or unloadable name: searched below
                }
            }

            if (type == null)
            {
                string name = GetFullName(typeName);
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = asm.GetType(name, false);
                    if (type != null)
                        break;
                }
            }

            if (type == null)
            {
                string assemblyName = GetAssemblyName(typeName);
                if (assemblyName != null)
                {
                    try
                    {
                        Assembly asm = Assembly.Load(assemblyName);
                        type = asm.GetType(GetFullName(typeName), false);
                    }
                    catch (Exception)
                    {
                        // not loadable
                    }
                }
            }

            if (type == null && throwOnError)
                throw new TypeLoadException(typeName);

            return type;
        }

        /// <summary>Determines whether an instance of a type can be assigned to a variable of another type.</summary>
        public static bool IsAssignableFrom(Type type, Type from)
        {
            return type != null && from != null && type.IsAssignableFrom(from);
        }

        /// <summary>Determines whether an instance of a type can be assigned to a variable of a type given by name.</summary>
        public static bool IsAssignableFrom(string typeName, Type from)
        {
            Type type = typeName != null ? GetType(typeName) : null;
            return IsAssignableFrom(type, from);
        }

        /// <summary>Determines whether a type name names a value type.</summary>
        public static bool IsValueType(string typeName)
        {
            Type type = typeName != null ? GetType(typeName) : null;
            return type != null && type.IsValueType;
        }

        /// <summary>Determines whether a type name names <see cref="System.Void"/>.</summary>
        public static bool IsVoidType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return true;

            string name = GetFullName(typeName).Trim();
            return name == "void" || name == "System.Void" || string.Compare(name, "Void", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>Determines whether an assembly was built in memory.</summary>
        public static bool IsDynamic(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            return assembly is AssemblyBuilder || assembly.IsDynamic;
        }

        #endregion

        #region Type names

        private static int IndexOfAssemblySeparator(string typeName)
        {
            int depth = 0;
            for (int i = 0; i < typeName.Length; i++)
            {
                char c = typeName[i];
                if (c == '[' || c == '<')
                {
                    depth++;
                }
                else if (c == ']' || c == '>')
                {
                    depth--;
                }
                else if (c == ',' && depth == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Gets the full name of a type from an assembly-qualified name ("Ns.Type, Asm" gives "Ns.Type").</summary>
        public static string GetFullName(string typeName)
        {
            if (typeName == null)
                return null;

            int pos = IndexOfAssemblySeparator(typeName);
            return (pos < 0 ? typeName : typeName.Substring(0, pos)).Trim();
        }

        /// <summary>Gets the assembly name of an assembly-qualified type name, or null when it has none ("Ns.Type, Asm" gives "Asm").</summary>
        public static string GetAssemblyName(string typeName)
        {
            if (typeName == null)
                return null;

            if (typeName.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    return AssemblyName.GetAssemblyName(new Uri(typeName).LocalPath).Name;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            int pos = IndexOfAssemblySeparator(typeName);
            if (pos < 0)
                return null;

            string asm = typeName.Substring(pos + 1).Trim();
            int comma = asm.IndexOf(',');
            return (comma < 0 ? asm : asm.Substring(0, comma)).Trim();
        }

        /// <summary>Gets the short name of a type name ("Ns.Outer+Type, Asm" gives "Type").</summary>
        public static string GetName(string typeName)
        {
            if (typeName == null)
                return null;

            string full = GetFullName(typeName);
            int generic = full.IndexOfAny(new[] { '`', '<', '[' });
            string head = generic < 0 ? full : full.Substring(0, generic);
            int pos = head.LastIndexOfAny(new[] { '.', '+' });
            return pos < 0 ? full : full.Substring(pos + 1);
        }

        /// <summary>Gets the namespace of a type name ("Ns.Type, Asm" gives "Ns"), or null.</summary>
        public static string GetNamespace(string typeName)
        {
            if (typeName == null)
                return null;

            string full = GetFullName(typeName);
            int generic = full.IndexOfAny(new[] { '`', '<', '[' });
            string head = generic < 0 ? full : full.Substring(0, generic);
            int pos = head.LastIndexOf('.');
            return pos < 0 ? null : head.Substring(0, pos);
        }

        /// <summary>Gets the namespace of a type.</summary>
        public static string GetNamespace(Type type)
        {
            return type != null ? type.Namespace : null;
        }

        /// <summary>Gets the open generic form of a generic type name ("List&lt;int&gt;" gives "List`1"); other names are returned as they are.</summary>
        public static string GetOpenGenericTypeName(string typeName, bool keepAssemblyName)
        {
            if (typeName == null)
                return null;

            string full = GetFullName(typeName);
            string asm = keepAssemblyName ? GetAssemblyName(typeName) : null;
            int lt = full.IndexOf('<');
            if (lt > 0 && full.EndsWith(">"))
            {
                int depth = 0;
                int count = 1;
                for (int i = lt + 1; i < full.Length - 1; i++)
                {
                    char c = full[i];
                    if (c == '<')
                    {
                        depth++;
                    }
                    else if (c == '>')
                    {
                        depth--;
                    }
                    else if (c == ',' && depth == 0)
                    {
                        count++;
                    }
                }
                full = full.Substring(0, lt) + "`" + count.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                int bracket = full.IndexOf("[[", StringComparison.Ordinal);
                if (bracket > 0)
                {
                    full = full.Substring(0, bracket);
                }
            }
            return asm != null ? full + ", " + asm : full;
        }

        /// <summary>Splits an assembly-qualified type name into its short name, namespace and assembly name.</summary>
        public static void ParseAssemblyQualifiedTypeName(string typeName, out string name, out string ns, out string assemblyName)
        {
            name = GetName(typeName);
            ns = GetNamespace(typeName);
            assemblyName = GetAssemblyName(typeName);
        }

        /// <summary>Splits "Namespace, Assembly" into the namespace (kept in <paramref name="ns"/>) and the assembly name.</summary>
        public static void ParseAssemblyQualifiedNamespace(ref string ns, out string assemblyName)
        {
            assemblyName = null;
            if (ns == null)
                return;

            int pos = ns.IndexOf(',');
            if (pos < 0)
                return;

            assemblyName = ns.Substring(pos + 1).Trim();
            ns = ns.Substring(0, pos).Trim();
        }

        #endregion

        #region Assemblies

        /// <summary>Gets the full name of the assembly in a file.</summary>
        public static string GetAssemblyFullName(string path)
        {
            return GetAssemblyFullName(path, false);
        }

        /// <summary>Gets the full name of the assembly in a file; returns null on error when <paramref name="ignoreErrors"/> is set.</summary>
        public static string GetAssemblyFullName(string path, bool ignoreErrors)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            try
            {
                return AssemblyName.GetAssemblyName(path).FullName;
            }
            catch (Exception)
            {
                if (ignoreErrors)
                    return null;

                throw;
            }
        }

        /// <summary>Gets the file path of an assembly named by its name, a type name or a path; null when it cannot be loaded.</summary>
        public static string GetAssemblyPath(string name)
        {
            return GetAssemblyPath(name, false, false);
        }

        /// <summary>Gets the file path of an assembly named by its name, a type name or a path.</summary>
        public static string GetAssemblyPath(string name, bool throwOnError, bool reflectionOnly)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (File.Exists(name))
                return Path.GetFullPath(name);

            string assemblyName = GetAssemblyName(name) ?? name;
            try
            {
                Assembly asm = reflectionOnly ? Assembly.ReflectionOnlyLoad(assemblyName) : Assembly.Load(assemblyName);
                return asm.Location;
            }
            catch (Exception)
            {
                if (throwOnError)
                    throw;

                return null;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Sets a property (a dotted path such as "Window.Title" is followed) of an object, converting the value to the property type.
        /// Returns false when the property is not found and errors are not thrown.
        /// </summary>
        public static bool SetPropertyValue(object obj, string propertyPath, object value, bool throwOnError)
        {
            return SetPropertyValue(obj, propertyPath, value, BindingFlags.Instance | BindingFlags.Public, throwOnError);
        }

        /// <summary>
        /// Sets a property (a dotted path such as "Window.Title" is followed) of an object, converting the value to the property type.
        /// Returns false when the property is not found and errors are not thrown.
        /// </summary>
        public static bool SetPropertyValue(object obj, string propertyPath, object value, BindingFlags bindingFlags, bool throwOnError)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (propertyPath == null)
                throw new ArgumentNullException("propertyPath");

            try
            {
                string[] parts = propertyPath.Split('.');
                object target = obj;
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    PropertyInfo step = target.GetType().GetProperty(parts[i], bindingFlags);
                    if (step == null || (target = step.GetValue(target, null)) == null)
                    {
                        if (throwOnError)
                            throw new ArgumentException(null, "propertyPath");

                        return false;
                    }
                }

                PropertyInfo pi = target.GetType().GetProperty(parts[parts.Length - 1], bindingFlags);
                if (pi == null || !pi.CanWrite)
                {
                    if (throwOnError)
                        throw new ArgumentException(null, "propertyPath");

                    return false;
                }

                pi.SetValue(target, ConvertUtilities.ChangeType(value, pi.PropertyType, null, CultureInfo.InvariantCulture), null);
                return true;
            }
            catch (Exception)
            {
                if (throwOnError)
                    throw;

                return false;
            }
        }

        #endregion
    
        /// <summary>
        /// Represents a parsed type name: its name, its generic arguments and its assembly. Reads "List&lt;int&gt;",
        /// "List(Of Integer)", "List`1[[System.Int32, mscorlib]]" and "Type, Assembly".
        /// </summary>
        public sealed class ParsedType
        {
            /// <summary>Defines how a parsed type is written.</summary>
            [Flags]
            public enum OutputOptions
            {
                /// <summary>The reflection form: "Name`1[[Arg, Asm]], Asm".</summary>
                Default = 0x0,
                /// <summary>C# syntax: "Name&lt;Arg&gt;".</summary>
                CSharp = 0x1,
                /// <summary>Visual Basic syntax: "Name(Of Arg)".</summary>
                VbNet = 0x2,
                /// <summary>Visual Basic syntax.</summary>
                VisualBasic = VbNet,
                /// <summary>The name without generic arguments nor assembly.</summary>
                FullNameNoGeneric = 0x4,
                /// <summary>No assembly names.</summary>
                NoAssemblyInfo = 0x8,
            }

            private ParsedType()
            {
                Arguments = new ParsedType[0];
            }

            /// <summary>Gets the type name, without generic arity nor arguments.</summary>
            public string TypeName { get; private set; }

            /// <summary>Gets the assembly name, or null.</summary>
            public string AssemblyName { get; private set; }

            /// <summary>Gets the generic arguments.</summary>
            public ParsedType[] Arguments { get; private set; }

            /// <summary>Parses a type name.</summary>
            public static ParsedType Parse(string typeName)
            {
                if (typeName == null)
                    throw new ArgumentNullException("typeName");

                int pos = 0;
                ParsedType type = Parse(typeName, ref pos);
                return type;
            }

            private static ParsedType Parse(string text, ref int pos)
            {
                ParsedType type = new ParsedType();
                StringBuilder name = new StringBuilder();
                List<ParsedType> arguments = new List<ParsedType>();
                while (pos < text.Length)
                {
                    char c = text[pos];
                    if (c == '<' || (c == '(' && string.Compare(text, pos, "(Of ", 0, 4, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        pos += c == '<' ? 1 : 4;
                        ReadArguments(text, ref pos, c == '<' ? '>' : ')', arguments);
                        continue;
                    }

                    if (c == '`')
                    {
                        pos++;
                        while (pos < text.Length && char.IsDigit(text[pos]))
                        {
                            pos++;
                        }
                        if (pos < text.Length && text[pos] == '[' && pos + 1 < text.Length && text[pos + 1] != ']')
                        {
                            pos++;
                            ReadArguments(text, ref pos, ']', arguments);
                        }
                        continue;
                    }

                    if (c == '[' && pos + 1 < text.Length && text[pos + 1] == '[')
                    {
                        pos++;
                        ReadArguments(text, ref pos, ']', arguments);
                        continue;
                    }

                    if (c == ',' || c == '>' || c == ')' || c == ']')
                        break;

                    name.Append(c);
                    pos++;
                }

                // ", Assembly" directly after the name (not inside an argument list of the caller)
                if (pos < text.Length && text[pos] == ',')
                {
                    int depth = 0;
                    int start = pos + 1;
                    int end = start;
                    while (end < text.Length && !(depth == 0 && (text[end] == ']' || text[end] == '>' || text[end] == ')')))
                    {
                        if (text[end] == '[' || text[end] == '<')
                        {
                            depth++;
                        }
                        else if (text[end] == ']' || text[end] == '>')
                        {
                            depth--;
                        }
                        end++;
                    }
                    string asm = text.Substring(start, end - start).Trim();
                    if (asm.Length > 0)
                    {
                        type.AssemblyName = asm;
                        pos = end;
                    }
                }

                type.TypeName = name.ToString().Trim();
                type.Arguments = arguments.ToArray();
                return type;
            }

            private static void ReadArguments(string text, ref int pos, char close, List<ParsedType> arguments)
            {
                while (pos < text.Length)
                {
                    while (pos < text.Length && (text[pos] == ' ' || text[pos] == ','))
                    {
                        pos++;
                    }

                    if (pos < text.Length && text[pos] == close)
                    {
                        pos++;
                        return;
                    }

                    bool bracketed = close == ']' && pos < text.Length && text[pos] == '[';
                    if (bracketed)
                    {
                        pos++;
                        arguments.Add(Parse(text, ref pos));
                        if (pos < text.Length && text[pos] == ']')
                        {
                            pos++;
                        }
                    }
                    else
                    {
                        ParsedType argument = Parse(text, ref pos);
                        if (close != ']' && argument.AssemblyName != null)
                        {
                            // in C#/VB syntax a comma separates arguments, never an assembly
                            arguments.Add(argument.WithoutAssembly());
                            arguments.Add(Parse(argument.AssemblyName));
                            continue;
                        }
                        arguments.Add(argument);
                    }
                }
            }

            private ParsedType WithoutAssembly()
            {
                ParsedType type = new ParsedType();
                type.TypeName = TypeName;
                type.Arguments = Arguments;
                return type;
            }

            /// <summary>Writes the type in the reflection form.</summary>
            public override string ToString()
            {
                return ToString(OutputOptions.Default);
            }

            /// <summary>Writes the type.</summary>
            public string ToString(OutputOptions options)
            {
                if ((options & OutputOptions.FullNameNoGeneric) != 0)
                    return TypeName;

                StringBuilder sb = new StringBuilder(TypeName);
                if (Arguments.Length > 0)
                {
                    if ((options & OutputOptions.CSharp) != 0)
                    {
                        sb.Append('<');
                        sb.Append(string.Join(", ", Array.ConvertAll(Arguments, a => a.ToString(options))));
                        sb.Append('>');
                    }
                    else if ((options & OutputOptions.VbNet) != 0)
                    {
                        sb.Append("(Of ");
                        sb.Append(string.Join(", ", Array.ConvertAll(Arguments, a => a.ToString(options))));
                        sb.Append(')');
                    }
                    else
                    {
                        sb.Append('`').Append(Arguments.Length.ToString(CultureInfo.InvariantCulture)).Append('[');
                        sb.Append(string.Join(",", Array.ConvertAll(Arguments, a => "[" + a.ToString(options) + "]")));
                        sb.Append(']');
                    }
                }

                if (AssemblyName != null && (options & (OutputOptions.NoAssemblyInfo | OutputOptions.CSharp | OutputOptions.VbNet)) == 0)
                {
                    sb.Append(", ").Append(AssemblyName);
                }
                return sb.ToString();
            }
        }
    }
}