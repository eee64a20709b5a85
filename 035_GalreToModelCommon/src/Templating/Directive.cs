using System;
using System.Collections.Generic;
using System.Xml;
using GalreTo.Model.Common.Resources;
using System.Globalization;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Common.Templating
{
    /// <summary>
    /// Represents a directive.
    /// If a directive name is unknown, method <see cref="Template.ProcessDirective">Template.ProcessDirective</see> is called.
    /// </summary>
    public class Directive
    {
        /// <summary>
        /// Directive name (<see cref="Template">Template</see>).
        /// </summary>
        public const string TemplateDirectiveName = "Template";
        /// <summary>
        /// Directive name (<see cref="Reference">Reference</see>).
        /// </summary>
        public const string ReferenceDirectiveName = "Reference";
        /// <summary>
        /// Directive name (<see cref="Namespace">Namespace</see>).
        /// </summary>
        public const string NamespaceDirectiveName = "Namespace";
        /// <summary>
        /// Directive name (<see cref="NamespaceMember">NamespaceMember</see>).
        /// </summary>
        public const string NamespaceMemberDirectiveName = "NamespaceMember";
        /// <summary>
        /// Directive name (<see cref="Parameter">Parameter</see>).
        /// </summary>
        public const string ParameterDirectiveName = "Parameter";
        /// <summary>
        /// Directive name (<see cref="Remark">Remark</see>).
        /// </summary>
        public const string RemarkDirectiveName = "Remark";
        /// <summary>
        /// Directive name (<see cref="Member">Member</see>).
        /// </summary>
        public const string MemberDirectiveName = "Member";
        /// <summary>
        /// Directive name (<see href="http://msdn.microsoft.com/library/bcsd3fbe.aspx">Encoding directive</see>).
        /// </summary>
        public const string EncodingDirectiveName = "Encoding";

        /// <summary>
        /// text starts with the template's directive token, which is cut off before parsing.
        /// </summary>
        internal Directive(Template template, string text)
        {
            Attributes = new DirectiveAttributeCollection();

            string name = text.Substring(template.DirectiveToken.Length).Trim();

            // The name must be followed by whitespace, so a name that only starts with "Member"
            // goes to the XML branch. Member is tested first, and its text is kept whole as
            // MemberCode.
            if (name.Length > MemberDirectiveName.Length
                && string.Compare(name.Substring(0, MemberDirectiveName.Length), MemberDirectiveName, true, CultureInfo.CurrentCulture) == 0
                && (name[MemberDirectiveName.Length] == ' '
                || name[MemberDirectiveName.Length] == '\t'
                || name[MemberDirectiveName.Length] == '\n'
                || name[MemberDirectiveName.Length] == '\r'))
            {
                // code (usings + namespace style)
                string value = name.Substring(MemberDirectiveName.Length).Trim();

                Name = MemberDirectiveName;
                DirectiveAttribute att = new DirectiveAttribute("MemberCode", value);
                Attributes.Add(att);
            }
            else if (name.Length > NamespaceMemberDirectiveName.Length
                && string.Compare(name.Substring(0, NamespaceMemberDirectiveName.Length), NamespaceMemberDirectiveName, true, CultureInfo.CurrentCulture) == 0
                && (name[NamespaceMemberDirectiveName.Length] == ' '
                || name[NamespaceMemberDirectiveName.Length] == '\t'
                || name[NamespaceMemberDirectiveName.Length] == '\n'
                || name[NamespaceMemberDirectiveName.Length] == '\r'))
            {
                // The first line after the name is the namespace; a leading newline or no newline
                // at all gives the default namespace.
                string code = name.Substring(NamespaceMemberDirectiveName.Length);

                string namespaceName;
                int index = code.IndexOfAny(new char[] { '\n', '\r' });
                if (index <= 0)
                {
                    namespaceName = "CFTemplating.Auto";
                }
                else
                {
                    namespaceName = code.Substring(0, index);
                    if (namespaceName.Length == 0)
                    {
                        namespaceName = "CFTemplating.Auto";
                    }
                    else
                    {
                        // index + 1 drops a single line-break character only; in "\r\n" the "\n"
                        // stays and is removed by the Trim below.
                        code = code.Substring(index + 1);
                    }
                }

                code = code.Trim();

                Name = NamespaceMemberDirectiveName;

                string[] usings;
                code = ParseUsings(code, out usings);
                // Null here means the body had only using lines, and then no attributes are added
                // at all.
                if (code != null)
                {
                    DirectiveAttribute att = new DirectiveAttribute("NamespaceCode", code);
                    Attributes.Add(att);
                    att = new DirectiveAttribute("Name", namespaceName);
                    Attributes.Add(att);
                    if (usings != null && usings.Length > 0)
                    {
                        att = new DirectiveAttribute("Usings", usings);
                        Attributes.Add(att);
                    }
                }
            }
            else
            {
                // xml style

                XmlDocument document = new XmlDocument();
                // No resolver, so the directive text can never pull in external entities.
                document.XmlResolver = null;
                if (name != null)
                    name.Replace("<", "&lt;").Replace(">", "&gt;").Replace("&", "&amp;");
                // The directive must read as one XML element: for example Template Language="C#"
                // becomes <Template Language="C#"/>, and text that is not valid XML throws
                // XmlException.
                document.LoadXml("<" + name + "/>");

                Name = document.FirstChild.Name;
                foreach (XmlAttribute attribute in document.FirstChild.Attributes)
                {
                    DirectiveAttribute att = new DirectiveAttribute(attribute.Name, attribute.Value);
                    Attributes.Add(att);
                }
            }
        }

        /// <summary>
        /// Takes the leading "using" lines off the code; blank lines are skipped. Returns null when
        /// nothing but usings remain, otherwise the rest of the code.
        /// </summary>
        private static string ParseUsings(string code, out string[] usings)
        {
            usings = null;

            if (string.IsNullOrEmpty(code))
                return code;

            List<string> directives = new List<string>();

            using (System.IO.StringReader reader = new System.IO.StringReader(code))
            {
                string line;
                while (true)
                {
                    line = reader.ReadLine();

                    if (line == null)
                    {
                        if (directives.Count > 0)
                            usings = directives.ToArray();
                        return null;
                    }

                    line = ConvertUtilities.Nullify(line, true);
                    if (line != null)
                    {
                        if (!line.StartsWith("using ", StringComparison.OrdinalIgnoreCase))
                            break;

                        // 6 is the length of "using ", and every trailing semicolon is cut: "using
                        // System;;" gives "System".
                        string ns = line.Substring(6).Trim();
                        while (ns.EndsWith(";"))
                        {
                            ns = ns.Substring(0, ns.Length - 1);
                        }

                        directives.Add(ns);
                    }
                }

                if (directives.Count > 0)
                    usings = directives.ToArray();

                // (line + Environment.NewLine) because it has already been trimmed
                return line + Environment.NewLine + reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Returns the directive as displayed in the designer.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // DisplayName always ends with a space.
            return DisplayName;
        }

        /// <summary>
        /// Gets the directive name as displayed in the designer.
        /// </summary>
        /// <value>The display name of the directive.</value>
        public string DisplayName
        {
            get
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.Append('@');
                builder.Append(Name);
                builder.Append(" ");
                foreach (DirectiveAttribute att in Attributes)
                {
                    builder.Append(att.Name);
                    builder.Append("=\"");
                    builder.Append(att.Value);
                    builder.Append("\" ");
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Directive">Directive</see> class.
        /// </summary>
        /// <param name="name">Directive name.</param>
        public Directive(string name)
        {
            Name = name;
            Attributes = new DirectiveAttributeCollection();
        }

        /// <summary>
        /// Gets the directive name.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the attribute as the specified type.
        /// </summary>
        /// <typeparam name="T">Attribute type.</typeparam>
        /// <param name="name">Attribute name.</param>
        /// <param name="defaultValue">Default value to use if null.</param>
        /// <returns>Attribute value (<paramref name="defaultValue"/> if null).</returns>
        public T GetAttributeValue<T>(string name, T defaultValue)
        {
            return GetAttributeValue(name, defaultValue, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the attribute as the specified type.
        /// </summary>
        /// <typeparam name="T">Attribute type.</typeparam>
        /// <param name="name">Attribute name.</param>
        /// <param name="defaultValue">Default value to use if null.</param>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>Attribute value (<paramref name="defaultValue"/> if null).</returns>
        public T GetAttributeValue<T>(string name, T defaultValue, IFormatProvider provider)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // Lookup is case-insensitive; a missing attribute yields defaultValue without
            // conversion.
            DirectiveAttribute att = Attributes[name];
            if (att == null)
                return defaultValue;

            // string[] asks for the multi-value form, which is returned as is, even when it is
            // null.
            if (typeof(string[]) == typeof(T))
                return (T)(object)att.Values;

            return ConvertUtilities.ChangeType<T>(att.Value, defaultValue, provider);
        }

        /// <summary>
        /// Sets the attribute value.
        /// </summary>
        /// <param name="name">Attribute name.</param>
        /// <param name="values">Attribute values.</param>
        public void SetAttributeValue(string name, string[] values)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            DirectiveAttribute att = Attributes[name];
            if (att == null)
            {
                att = new DirectiveAttribute(name, values);
                Attributes.Add(att);
            }
            else
                att.Values = values;
        }

        /// <summary>
        /// Sets the attribute value.
        /// </summary>
        /// <param name="name">Attribute name.</param>
        /// <param name="value">Attribute value.</param>
        public void SetAttributeValue(string name, string value)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            DirectiveAttribute att = Attributes[name];
            if (att == null)
            {
                att = new DirectiveAttribute(name, value);
                Attributes.Add(att);
            }
            else
                att.Value = value;
        }

        /// <summary>
        /// Gets a collection of directive attributes.
        /// </summary>
        public DirectiveAttributeCollection Attributes
        {
            get;
            private set;
        }
    }
}
