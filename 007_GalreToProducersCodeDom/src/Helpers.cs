using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using GalreTo.Model.Rules;
using GalreTo.Model.UI;
using GalreTo.Runtime;
using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Rules;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web;
using IGalreToEntity = GalreTo.Runtime.IGalreToEntity;
using Column = GalreTo.Model.Persistence.Column;
using Attribute = GalreTo.Model.Attribute;
using Rule = GalreTo.Model.Rule;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Holds static helpers only; the private constructor blocks instantiation, and the nested
    /// comparer classes are the only parts meant to be created.
    /// </summary>
    public sealed class Helpers
    {
        /// <summary>
        /// Represents a method that checks changes on a property..
        /// </summary>
        public delegate void CheckChangedCallback(CodeConditionStatement condition, PropertyDefinition propertyDefinition, CodeExpression propertyRef);

        /// <summary>
        /// Sorts CodeDOM type declarations by Name with string.CompareTo, which is
        /// culture-sensitive, so "Order" comes before "Product". A null declaration sorts before
        /// any non-null one, and two nulls compare equal. Every declaration is expected to have a
        /// non-null Name, since x.Name.CompareTo would throw on a null name.
        /// </summary>
        public class CodeTypeDeclarationComparer : IComparer<CodeTypeDeclaration>
        {
            #region IComparer<CodeTypeDeclaration> Members

            /// <summary>
            /// Implemented explicitly, so Compare is reachable only through an
            /// IComparer&lt;CodeTypeDeclaration&gt; reference, such as when the instance is handed
            /// to List.Sort.
            /// </summary>
            int IComparer<CodeTypeDeclaration>.Compare(CodeTypeDeclaration x, CodeTypeDeclaration y)
            {
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }

                    return -1;
                }

                if (y == null)
                {
                    return 1;
                }

                return x.Name.CompareTo(y.Name);
            }

            #endregion
        }

        /// <summary>
        /// Generic twin of the declaration comparer for any CodeTypeMember subtype, such as
        /// CodeMemberMethod or CodeMemberField. Compare is public here, and the same null-first and
        /// by-name ordering applies.
        /// </summary>
        public class CodeTypeMemberComparer<T> : IComparer<T> where T : CodeTypeMember
        {
            #region IComparer<CodeTypeMember> Members

            public int Compare(T x, T y)
            {
                CodeTypeMember xx = x;
                CodeTypeMember yy = y;

                if (xx == null)
                {
                    if (yy == null)
                    {
                        return 0;
                    }

                    return -1;
                }

                if (yy == null)
                {
                    return 1;
                }

                return xx.Name.CompareTo(yy.Name);
            }

            #endregion
        }

        /// <summary>
        /// Name passed to GetUniqueVariable for the generated local that holds the persistence
        /// object. It is also the parameter name reported when GetCurrentUserNameExpression rejects
        /// a null declaration.
        /// </summary>
        public const string PersistenceVariableName = "persistence";
        /// <summary>
        /// Namespace of the tableTypeColumn model attribute, which IsTableTypeColumn reads.
        /// </summary>
        private const string SqlServerProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.sqlserver/2005/1";
        /// <summary>
        /// Namespace of the model attributes read here: debuggerText, setDebuggerText,
        /// debuggerDisplay, isEnum, parameterTypeName, addParameterExpression and
        /// addParameterMethodName.
        /// </summary>
        private const string ModelProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.model/2005/1";
        /// <summary>
        /// Fixed version string used under ProductionFlags.RemoveDiffs, both by the version getter
        /// below and by AddGeneratedCodeAttribute.
        /// </summary>
        private const string DefaultVersion = "1.0.01234.05678";
        /// <summary>
        /// Tool name written as the first GeneratedCodeAttribute argument when the caller passes
        /// none.
        /// </summary>
        private const string ToolName = "CodeFluent Entities";

        /// <summary>
        /// Initializes a new instance of the <see cref="Helpers"/>class.
        /// </summary>
        private Helpers() { }

        /// <summary>
        /// Gets the version of Code Fluent Entities initially used to generate the entities.
        /// </summary>
        /// <param name="flags">The flags that describe the production.</param>
        /// <returns>The CodeFluentVersion.</returns>
        public static string GetGeneratedCodeFluentVersion(ProductionFlags flags)
        {
            // With RemoveDiffs, the fixed DefaultVersion is reported instead of the running
            // version, so the generated text does not change from one tool version to the next.
            if ((flags & ProductionFlags.RemoveDiffs) == ProductionFlags.RemoveDiffs)
            {
                return DefaultVersion;
            }

            // Without RemoveDiffs, the version of the running context is reported, so the output
            // changes whenever that version does.
            return GalreToContext.GalreToVersion;
        }

        /// <summary>
        /// Shorthand that lets AddGeneratedCodeAttribute pick both the tool name and the version
        /// from its defaults.
        /// </summary>
        public static CodeAttributeDeclaration AddGeneratedCodeAttribute(CodeTypeDeclaration type, ProductionFlags flags)
        {
            return AddGeneratedCodeAttribute(type, null, null, flags);
        }

        /// <summary>
        /// Appends [GeneratedCode(toolName, toolVersion)] to the type and returns the declaration
        /// so callers can inspect or extend it. A null name becomes ToolName. A null version
        /// becomes DefaultVersion under RemoveDiffs and the context version otherwise. Each call
        /// adds a new declaration without looking for one already on the type.
        /// </summary>
        public static CodeAttributeDeclaration AddGeneratedCodeAttribute(CodeTypeDeclaration type, string toolName, string toolVersion, ProductionFlags flags)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (toolName == null)
            {
                toolName = ToolName;
            }

            if (toolVersion == null)
            {
                // This repeats the RemoveDiffs choice of the version getter above, so an explicit
                // toolVersion bypasses it entirely.
                if ((flags & ProductionFlags.RemoveDiffs) == ProductionFlags.RemoveDiffs)
                {
                    toolVersion = DefaultVersion;
                }
                else
                {
                    toolVersion = GalreToContext.GalreToVersion;
                }
            }

            // The reference is built from typeof, so the generated code names the attribute by its
            // full type name.
            CodeAttributeDeclaration attribute = new CodeAttributeDeclaration(new CodeTypeReference(typeof(GeneratedCodeAttribute)));
            attribute.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression(toolName)));
            attribute.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression(toolVersion)));
            type.CustomAttributes.Add(attribute);
            return attribute;
        }

        /// <summary>
        /// Turns a display format that has property names in braces into a composite format string
        /// plus one property reference per placeholder. The first element of the result is the
        /// rewritten format as a string literal. Each later element reads a property of
        /// targetObject, in the order the placeholders appear. Both arguments are required.
        /// </summary>
        public static CodeExpression[] ParseComputedFormat(CodeExpression targetObject, string format)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException("targetObject");
            }

            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            // "1992-04-08T15:45:00.000Z".FormatWith(null, "{Date:d} T {Start:t} (Z = {Timeshift})");
            List<CodeExpression> parameters = new List<CodeExpression>();
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();

            // Set between an opening brace and its closing brace. While it is set, characters go
            // to sb2, the name being read, instead of sb1, the rewritten format.
            bool buildingName = false;

            // Trace for "{Date:d} T {Start:t}": the '{' is copied to sb1 and "Date:d" collects in
            // sb2. At '}' it becomes "0:d}", so sb1 reads "{0:d}". " T " is copied as is, and the
            // second placeholder becomes "{1:t}". The result is ["{0:d} T {1:t}", target.Date,
            // target.Start].
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];
                if (buildingName)
                {
                    if (c == '}')
                    {
                        string text = sb2.ToString();
                        string suffix = null;
                        // Only the first '.' or ':' splits the text. The part before it is the
                        // property name, and everything after it, dots included, is kept as the
                        // format specifier, so "{Total:N2}" becomes "{0:N2}" reading target.Total.
                        int indexOfAny = text.IndexOfAny(new char[] { '.', ':' });
                        if (indexOfAny >= 0)
                        {
                            suffix = text.Substring(indexOfAny + 1);
                            text = text.Substring(0, indexOfAny);
                        }

                        string propertyName = text;
                        CodeExpression targetExpression = new CodePropertyReferenceExpression(targetObject, propertyName);

                        // parameters.Count is read before the Add below, so it is the 0-based
                        // argument index the property will have after the format literal, which is
                        // inserted ahead of all arguments at the end.
                        sb1.Append(parameters.Count);

                        if (suffix != null)
                        {
                            sb1.Append(':');
                            sb1.Append(suffix);
                        }

                        sb1.Append(c);

                        parameters.Add(targetExpression);

                        buildingName = false;
                        // Clearing sb2 readies it for the next name. A name with no closing brace
                        // is never flushed, so its text is dropped while its '{' stays in the
                        // format.
                        sb2.Length = 0;
                    }
                    else
                    {
                        sb2.Append(c);
                    }
                }
                else
                {
                    // The opening brace is also copied to sb1, so the rewritten format keeps
                    // braces around the new index. A doubled "{{" is not treated as an escape: the
                    // second brace becomes the first character of the name.
                    if (c == '{')
                    {
                        buildingName = true;
                    }

                    sb1.Append(c);
                }
            }

            // the normalized text goes first:
            parameters.Insert(0, new CodePrimitiveExpression(sb1.ToString()));

            // An empty format yields a single element, the empty string literal.
            return parameters.ToArray();
        }

        /// <summary>
        /// Returns the field initializer taken from the property's Init rules. It returns null when
        /// the property is null, when the producer does not allow external code, or when no enabled
        /// Init rule carries a non-empty expression. AddProperty passes the result to
        /// CreateProperty, which falls back to GetDefaultValue on null. The producer must be
        /// non-null whenever the property is.
        /// </summary>
        public static CodeExpression GetInitExpression(CodeDomBaseProducer producer, Property property)
        {
            if (property == null)
            {
                return null;
            }

            if (!producer.MustAllowExternalCode)
            {
                return null;
            }

            // Rules are scanned in the order AllRules returns them. The first enabled rule with an
            // expression wins, and later Init rules are ignored.
            foreach (Rule rule in property.AllRules.GetPropertyEvents(PropertyEventType.Init))
            {
                if (!producer.IsEnabled(rule.Element))
                {
                    continue;
                }

                string expressionText = XmlUtilities.GetAttribute(rule.Element, "expression", (string)null);
                if (!string.IsNullOrEmpty(expressionText))
                {
                    string typeName = XmlUtilities.GetAttribute(rule.Element, "expressionTypeName", (string)null);
                    CodeExpression expression;
                    // Without expressionTypeName, the text is inserted verbatim as a snippet, so
                    // it must already be valid source in the target language. With a type name,
                    // the text is converted at generation time using the project culture and
                    // emitted as a literal of that type.
                    if (string.IsNullOrEmpty(typeName))
                    {
                        // snippet
                        expression = new CodeSnippetExpression(expressionText);
                    }
                    else
                    {
                        expression = CodeDomUtilities.CreateCodePrimitiveExpression(ConvertUtilities.ChangeType(expressionText, typeName, producer.Project.Culture));
                    }

                    // Records the originating rule on the expression through UserData before it is
                    // returned.
                    UserData.SetRule(expression, rule);
                    return expression;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses one default for both a missing and a null property, and no postfix.
        /// </summary>
        public static void WritePropertyRef(LanguageCode code, TextWriter writer, string prefix, Property property, string defaultIfMissingOrNull)
        {
            WritePropertyRef(code, writer, prefix, property, null, defaultIfMissingOrNull, defaultIfMissingOrNull);
        }

        /// <summary>
        /// Like the overload above, with a postfix applied in the nullable form.
        /// </summary>
        public static void WritePropertyRef(LanguageCode code, TextWriter writer, string prefix, Property property, string postfix, string defaultIfMissingOrNull)
        {
            WritePropertyRef(code, writer, prefix, property, postfix, defaultIfMissingOrNull, defaultIfMissingOrNull);
        }

        /// <summary>
        /// Writes source text, not CodeDOM, for reading a property through an optional prefix. For
        /// a model-nullable property it writes a conditional: with prefix "this", property Age, no
        /// postfix and default "0", the output is "(this.Age.HasValue ? this.Age.Value: 0)". A
        /// non-nullable Age gives just "this.Age".
        /// </summary>
        public static void WritePropertyRef(LanguageCode code, TextWriter writer, string prefix, Property property, string postfix, string defaultIfMissing, string defaultIfNull)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // A null property is accepted only together with defaultIfMissing. With both null, the
            // next test reads a member of the null property and throws.
            if (property == null && defaultIfMissing != null)
            {
                writer.Write(defaultIfMissing);
                return;
            }

            if (property.IsModelNullable)
            {
                if (defaultIfNull == null)
                {
                    // A nullable property needs a fallback for the null case, because the
                    // conditional needs a second branch.
                    throw new ArgumentNullException("defaultIfNull");
                }

                // ({0}.HasValue ? {0}.Value: {1})

                writer.Write('(');

                if (prefix != null)
                {
                    writer.Write(prefix);
                    // The dot is added only when it is missing, so "this" and "this." both produce
                    // "this.Age".
                    if (!prefix.EndsWith("."))
                    {
                        writer.Write('.');
                    }
                }

                writer.Write(property.Name);
                writer.Write(".HasValue ? ");

                if (prefix != null)
                {
                    writer.Write(prefix);
                    if (!prefix.EndsWith("."))
                    {
                        writer.Write('.');
                    }
                }

                writer.Write(property.Name);
                writer.Write(".Value");

                if (postfix != null)
                {
                    // The postfix follows .Value, and its leading dot is optional: "Ticks" and
                    // ".Ticks" both give "Age.Value.Ticks". The non-nullable form never writes the
                    // postfix.
                    if (!postfix.StartsWith("."))
                    {
                        writer.Write('.');
                    }

                    writer.Write(postfix);
                }

                writer.Write(": ");

                writer.Write(defaultIfNull);
                writer.Write(')');
                return;
            }

            if (prefix != null)
            {
                writer.Write(prefix);
                if (!prefix.EndsWith("."))
                {
                    writer.Write('.');
                }
            }

            writer.Write(property.Name);
        }

        /// <summary>
        /// Rewrites statements in place into a transaction of this shape: the persistence local is
        /// declared from the entity's store, then persistence.BeginTransaction(IsolationLevel.X),
        /// then try { original statements; persistence.CommitTransaction(); } catch {
        /// persistence.RollbackTransaction(); throw; }. member is passed to GetUniqueVariable when
        /// the local is declared.
        /// </summary>
        public static void CreateWrappingAdoTransaction(CodeDomProducer codeDomProducer, Entity entity, CodeMemberMethod member, CodeStatementCollection statements, IsolationLevel isolationLevel)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            if (statements == null)
            {
                throw new ArgumentNullException("statements");
            }

            CodeVariableDeclarationStatement persistence = CodeDomUtilities.GetUniqueVariable(member, GetPersistenceReference(codeDomProducer), PersistenceVariableName, GetPersistencePropertyReference(entity.Project, entity.Store.Name));

            CodeTryCatchFinallyStatement tryCatchFinallyStatement = new CodeTryCatchFinallyStatement();

            List<CodeStatement> newStatements = new List<CodeStatement>();

            // The original statements are copied out first because the collection is cleared and
            // refilled below. They end up inside the try block in the same order.
            foreach (CodeStatement statement in statements)
            {
                newStatements.Add(statement);
            }

            statements.Clear();

            statements.Add(persistence);

            // The isolation level is emitted by its enum field name, for example
            // IsolationLevel.ReadCommitted, matching the value passed in.
            statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(persistence.Name), "BeginTransaction", CodeDomUtilities.GetEnumValueExpression(typeof(IsolationLevel), isolationLevel.ToString())));

            statements.Add(tryCatchFinallyStatement);

            foreach (CodeStatement statement in newStatements)
            {
                tryCatchFinallyStatement.TryStatements.Add(statement);
            }

            // CommitTransaction has to run before any return inside the try, or the generated
            // method would leave without committing. AddCodeBeforeReturn reports whether it placed
            // the call there; if it did not, the call becomes the last try statement.
            if (!CodeDomUtilities.AddCodeBeforeReturn(tryCatchFinallyStatement.TryStatements, new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), "CommitTransaction"))))
            {
                tryCatchFinallyStatement.TryStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), "CommitTransaction"));
            }

            // A catch clause with no exception type catches everything thrown inside the try.
            CodeCatchClause catchClause = new CodeCatchClause();
            tryCatchFinallyStatement.CatchClauses.Add(catchClause);

            catchClause.Statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), "RollbackTransaction"));
            // A throw with no expression rethrows the caught exception after the rollback, so
            // callers still see the original failure.
            catchClause.Statements.Add(new CodeThrowExceptionStatement());
        }

        /// <summary>
        /// Attaches an XML documentation comment built from the node's "_doc" message. The text is
        /// looked up in the production culture first and in the invariant culture if missing. A
        /// null node adds nothing, and a node with no text in either culture gets no comment.
        /// </summary>
        public static void AddCodeDoc(CodeDomBaseProducer codeDomProducer, Node node, System.CodeDom.CodeTypeMember member)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            if (node == null)
            {
                return;
            }

            string text = node.GetMessageValue("_doc", codeDomProducer.ProductionCulture.CultureInfo, null);

            if (text == null)
            {
                text = node.GetMessageValue("_doc", CultureInfo.InvariantCulture, null);
            }

            // Keys are compared ignoring case, so "Comment" and "comment" name the same entry.
            Hashtable table = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

            table.Add("comment", text);
            table.Add("node", node);
            table.Add("member", member);

            // NodeCodeComment is raised before the table entry is read back below.
            CodeDomProductionEventArgs args = new CodeDomProductionEventArgs(CodeDomProductionEventType.NodeCodeComment, node, false);
            codeDomProducer.RaiseCodeDomProduction(codeDomProducer, args);

            // The entry can hold a ready CodeCommentStatement, which is used as is, or a string,
            // which is turned into documentation XML.
            CodeCommentStatement stmt = table["comment"] as CodeCommentStatement;

            if (stmt == null)
            {
                text = table["comment"] as string;

                if (text != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml("<doc/>");

                    try
                    {
                        // Setting InnerXml keeps markup such as <see cref="..."/> as real
                        // elements. Text that is not well-formed, such as "a < b", throws and is
                        // stored through InnerText instead, which escapes it.
                        doc.DocumentElement.InnerXml = text;
                    }
                    catch
                    {
                        doc.DocumentElement.InnerText = text;
                    }

                    // Content that does not start with a summary element is wrapped in one, so
                    // Gets the name becomes <summary>Gets the name</summary>. Content whose first
                    // node is already summary is kept as is, with any elements after it. Empty
                    // text leaves the document empty, and nothing is wrapped.
                    if (doc.DocumentElement.FirstChild != null && doc.DocumentElement.FirstChild.LocalName != "summary")
                    {
                        // Reloading replaces the whole document, so the summary wrapper starts
                        // empty and the text is parsed again inside it, with the same
                        // XML-then-text fallback.
                        doc.LoadXml("<doc><summary/></doc>");
                        try
                        {
                            doc.DocumentElement.FirstChild.InnerXml = text;
                        }
                        catch
                        {
                            doc.DocumentElement.FirstChild.InnerText = text;
                        }
                    }

                    // true marks the statement as a documentation comment, so it is written with
                    // the language's doc-comment prefix, such as "///" in C#.
                    stmt = new CodeCommentStatement(XmlUtilities.IndentContent(doc.DocumentElement), true);
                }
            }

            if (stmt != null)
            {
                member.Comments.Add(stmt);
            }
        }

        /// <summary>
        /// Generates the code for an expression.
        /// </summary>
        /// <param name="codeDomProducer">The CodeDOM producer.</param>
        /// <param name="expression">The expression.</param>
        /// <returns>The code.</returns>
        public static string GenerateCode(CodeDomBaseProducer codeDomProducer, CodeExpression expression)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            using (StringWriter writer = new StringWriter())
            {
                // Uses the producer's own provider and generator options, so the text is in the
                // target language with its configured formatting.
                codeDomProducer.CodeDomProvider.GenerateCodeFromExpression(expression, writer, codeDomProducer.CodeGeneratorOptions);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Generates the code for a member.
        /// </summary>
        /// <param name="codeDomProducer">The CodeDOM producer.</param>
        /// <param name="member">The member.</param>
        /// <returns>The code.</returns>
        public static string GenerateCode(CodeDomBaseProducer codeDomProducer, CodeTypeMember member)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            using (StringWriter writer = new StringWriter())
            {
                codeDomProducer.CodeDomProvider.GenerateCodeFromMember(member, writer, codeDomProducer.CodeGeneratorOptions);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Converts C# generic brackets to Visual Basic syntax and returns the name unchanged for
        /// any other language or for null. "List&lt;Int32&gt;" becomes "List(Of Int32)", and nested
        /// "A&lt;B&lt;C&gt;&gt;" becomes "A(Of B(Of C))". Every '&lt;' and '&gt;' is replaced,
        /// wherever it appears.
        /// </summary>
        public static string NormalizeTypeName(LanguageCode language, string typeName)
        {
            if (typeName == null || language != LanguageCode.VisualBasic)
            {
                return typeName;
            }

            return typeName.Replace("<", "(Of ").Replace(">", ")");
        }

        public static string GenerateCode(CodeDomBaseProducer codeDomProducer, CodeTypeReference type)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // The type is wrapped in a type reference expression so the expression generator
            // writes its name in target-language syntax.
            return GenerateCode(codeDomProducer, new CodeTypeReferenceExpression(type));
        }

        /// <summary>
        /// Builds a prefix from the type's full name by turning '.' and generic markers into '_'
        /// and appending '_'. For example, System.IDisposable gives "System_IDisposable_".
        /// </summary>
        public static string GetPrivateImplementationPrefix(LanguageCode language, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return type.FullName.Replace('.', '_').Replace("(Of ", "_").Replace(")", "_").Replace("<", "_").Replace(">", "_") + "_";
        }

        /// <summary>
        /// Builds a reference to a closed generic type by text. With baseType IList&lt;&gt; and
        /// argument "Foo", C# gives "System.Collections.Generic.IList&lt;Foo&gt;". Visual Basic
        /// gives "System.Collections.Generic.IList_Foo_", because "(Of " and ")" are turned into
        /// underscores. Other languages go to GetGenericType. Several arguments are joined with
        /// commas, each escaped as an identifier of the target language.
        /// </summary>
        public static CodeTypeReference GetPrivateImplementationGenericType(LanguageCode language, Type baseType, params string[] arguments)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }

            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }

            if (arguments.Length == 0)
            {
                throw new ArgumentException(null, "arguments");
            }

            // A generic type carries a backtick before its arity in FullName, as in
            // "System.Collections.Generic.IList`1". A type without one is rejected, and the text
            // before the backtick is the base name used below.
            int pos = baseType.FullName.IndexOf('`');

            if (pos < 0)
            {
                throw new ArgumentException(null, "baseType");
            }

            if (language == LanguageCode.CSharp)
            {
                string prefix = baseType.FullName.Substring(0, pos) + "<";

                for (int i = 0; i < arguments.Length; i++)
                {
                    if (i > 0)
                    {
                        prefix += ",";
                    }

                    prefix += CodeDomUtilities.CreateCSharpEscapedIdentifier(arguments[i]);
                }

                prefix += ">";

                return new CodeTypeReference(prefix);
            }
            else if (language == LanguageCode.VisualBasic)
            {
                string prefix = baseType.FullName.Substring(0, pos) + "(Of ";

                for (int i = 0; i < arguments.Length; i++)
                {
                    if (i > 0)
                    {
                        prefix += ",";
                    }

                    prefix += CodeDomUtilities.CreateVisualBasicEscapedIdentifier(arguments[i]);
                }

                prefix += ")";

                prefix = prefix.Replace("(Of ", "_").Replace(")", "_");

                return new CodeTypeReference(prefix);
            }
            else
            {
                return CodeDomUtilities.GetGenericType(baseType, arguments);
            }
        }

        /// <summary>
        /// Adds [DefaultValue(typeof(type), "value")], the DefaultValueAttribute constructor that
        /// takes a type and a string and converts the string to that type at run time.
        /// </summary>
        public static void AddDefaultValueAttribute(CodeDomProducer modelProducer, CodeTypeMember member, Type type, string value)
        {
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            member.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DefaultValueAttribute).FullName, new CodeAttributeArgument(new CodeTypeOfExpression(type)), new CodeAttributeArgument(CodeDomUtilities.CreateCodePrimitiveExpression(value))));
        }

        /// <summary>
        /// Writes a C# verbatim string literal. Quotes are doubled and everything else, line breaks
        /// included, is kept as is, so He said "hi" becomes @"He said ""hi""". value must not be
        /// null.
        /// </summary>
        private static string QuoteString(LanguageCode language, string value)
        {
            if (language != LanguageCode.CSharp)
            {
                throw new NotSupportedException();
            }

            StringBuilder builder = new StringBuilder(value.Length + 5);
            builder.Append("@\"");
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '"')
                {
                    builder.Append("\"\"");
                }
                else
                {
                    builder.Append(value[i]);
                }
            }

            builder.Append("\"");
            return builder.ToString();
        }

        private static void AppendEscapedChar(LanguageCode language, StringBuilder sb, char value)
        {
            if (language != LanguageCode.CSharp)
            {
                throw new NotSupportedException();
            }

            sb.Append(@"\u");
            sb.Append(((int)value).ToString("X4", CultureInfo.InvariantCulture));
        }

        private static string GetCharExpression(LanguageCode language, char c)
        {
            if (language != LanguageCode.CSharp)
            {
                throw new NotSupportedException();
            }

            StringBuilder builder = new StringBuilder(39);
            builder.Append('\'');
            switch (c)
            {
                case '\0':
                    builder.Append(@"\0");
                    break;

                case '\t':
                    builder.Append(@"\t");
                    break;

                case '\n':
                    builder.Append(@"\n");
                    break;

                case '\r':
                    builder.Append(@"\r");
                    break;

                case '\x0084':
                case '\x0085':
                case '\x2028':
                case '\x2029':
                    AppendEscapedChar(language, builder, c);
                    break;

                case '"':
                    builder.Append(@"\""");
                    break;

                case '\'':
                    builder.Append(@"\'");
                    break;

                case '\\':
                    builder.Append(@"\\");
                    break;

                default:
                    if (char.IsSurrogate(c))
                    {
                        AppendEscapedChar(language, builder, c);
                    }
                    else
                    {
                        builder.Append(c);
                    }

                    break;
            }

            builder.Append('\'');
            return builder.ToString();
        }

        /// <summary>
        /// Writes a C# double. NaN and the infinities have no literal form, so they are written as
        /// the named constants. Any other value uses the round-trip "R" format with the invariant
        /// culture, so 0.1 gives "0.1" and 1e20 gives "1E+20" whatever the machine's decimal
        /// separator.
        /// </summary>
        private static string GetDoubleExpression(LanguageCode language, double d)
        {
            if (language != LanguageCode.CSharp)
            {
                throw new NotSupportedException();
            }

            if (double.IsNaN(d))
            {
                return @"double.NaN";
            }

            if (double.IsNegativeInfinity(d))
            {
                return @"double.NegativeInfinity";
            }

            if (double.IsPositiveInfinity(d))
            {
                return @"double.PositiveInfinity";
            }

            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes a C# float with an F suffix, so 1.5f gives "1.5F". NaN and the infinities use the
        /// named float constants, and the invariant culture keeps the decimal point a dot.
        /// </summary>
        private static string GetSingleExpression(LanguageCode language, float f)
        {
            if (language != LanguageCode.CSharp)
            {
                throw new NotSupportedException();
            }

            if (float.IsNaN(f))
            {
                return @"float.NaN";
            }

            if (float.IsNegativeInfinity(f))
            {
                return @"float.NegativeInfinity";
            }

            if (float.IsPositiveInfinity(f))
            {
                return @"float.PositiveInfinity";
            }

            return f.ToString(CultureInfo.InvariantCulture) + "F";
        }

        /// <summary>
        /// Rebuilds the value from its tick count, so DateTime.MinValue gives "new
        /// System.DateTime(0)". That constructor yields DateTimeKind.Unspecified, whatever the
        /// original Kind was.
        /// </summary>
        private static string GetDateTimeExpression(LanguageCode language, DateTime dt)
        {
            if (language != LanguageCode.CSharp)
            {
                throw new NotSupportedException();
            }

            return @"new System.DateTime(" + dt.Ticks.ToString(CultureInfo.InvariantCulture) + ")";
        }

        /// <summary>
        /// Uses the same tick approach for TimeSpan: one second is 10,000,000 ticks and gives "new
        /// System.TimeSpan(10000000)".
        /// </summary>
        private static string GetTimeSpanExpression(LanguageCode language, TimeSpan ts)
        {
            if (language != LanguageCode.CSharp)
            {
                throw new NotSupportedException();
            }

            return @"new System.TimeSpan(" + ts.Ticks.ToString(CultureInfo.InvariantCulture) + ")";
        }

        /// <summary>
        /// Writes a C# expression for an enum value using the type's full name, with '+' replaced
        /// by '.', so a nested Outer+Inner is written Outer.Inner. Flags enums are spelled as an OR
        /// of named single-bit members plus a cast for any leftover bits. Other enums use the
        /// member name, or a cast when the value has no name.
        /// </summary>
        private static string GetEnumExpression(LanguageCode language, Enum value)
        {
            if (language != LanguageCode.CSharp)
            {
                throw new NotSupportedException();
            }

            Type type = value.GetType();
            string underlyingTypeName = type.FullName.Replace('+', '.');

            if (ConvertUtilities.IsFlagsEnum(type))
            {
                // Kept so that a zero input can be written by name instead of as a cast.
                string value0 = null; // to use if the 0 value exists

                Array values = Enum.GetValues(type);
                string[] names = Enum.GetNames(type);

                ulong inputValueAsUInt64 = ConvertUtilities.EnumToUInt64(value);
                // Holds the bits of the input not yet covered by a member name. Each single-bit
                // member that matches clears its bits here.
                ulong valuesOR = inputValueAsUInt64;
                StringBuilder builder = new StringBuilder();

                // Bounds the bit loop below, using ConvertUtilities.GetEnumMaxPower minus one.
                ulong maxPower = (ulong)ConvertUtilities.GetEnumMaxPower(type) - 1;

                for (int i = 0; i < names.Length; i++)
                {
                    string name = names[i];

                    ulong intValue = ConvertUtilities.EnumToUInt64(values.GetValue(i));

                    // A zero member can never match a bit test, so it is set aside instead of
                    // being compared.
                    if (intValue == 0)
                    {
                        value0 = name;
                        continue;
                    }

                    if ((intValue & inputValueAsUInt64) != 0)
                    {
                        // intValue is a subset of it :
                        // check that it is a "power of 2"

                        ulong x = 1;
                        ulong count = 0;
                        bool moreThanOnePowerOf2 = false;

                        // count keeps the first set bit found. A second set bit within the loop's
                        // range marks the member as a combination of others, and the member is
                        // skipped. For A=1, B=2, AB=3 and input 3, A and B are written and AB is
                        // passed over, as long as the range covers those bits.
                        for (ulong j = 1; j < maxPower; j++)
                        {
                            if ((intValue & x) != 0)
                            {
                                if (count != 0)
                                {
                                    moreThanOnePowerOf2 = true;
                                    break;
                                }

                                count |= x;
                            }

                            x *= 2;
                        }

                        if (!moreThanOnePowerOf2)
                        {
                            if (builder.Length > 0)
                            {
                                builder.Append(" | ");
                            }

                            builder.Append(underlyingTypeName);
                            builder.Append('.');
                            builder.Append(name);
                            // Clearing the member's bits here leaves valuesOR non-zero only for
                            // bits that no single-bit member names.
                            valuesOR &= ~intValue; // remove the bits
                        }
                    }
                }

                // Leftover bits are written as a cast. With A=1 and input 9, where 8 has no
                // member, the result is "T.A | ((T)8)".
                if (valuesOR != 0)
                {
                    // try with a cast:
                    if (builder.Length > 0)
                    {
                        builder.Append(" | ");
                    }

                    builder.Append("((");
                    builder.Append(underlyingTypeName);
                    builder.Append(')');
                    builder.Append(valuesOR);
                    builder.Append(')');
                }

                // Only a zero input reaches this point with nothing written. It becomes T.Zero
                // when a zero member exists, and "((T)0)" otherwise.
                if (builder.Length == 0)
                {
                    if (value0 != null)
                    {
                        return underlyingTypeName + "." + value0;
                    }
                    else
                    {
                        return "((" + underlyingTypeName + ")0)";
                    }
                }

                return builder.ToString();
            }
            else
            {
                // classic enum
                string innerValue = value.ToString();

                if (int.TryParse(innerValue, out int intValue))
                {
                    return @"((" + underlyingTypeName + ")" + intValue + ")";
                }

                return underlyingTypeName + "." + innerValue;
            }
        }

        /// <summary>
        /// Returns C# source text for a constant value. Only C# is supported: any other language,
        /// and any value type not handled below, throws NotSupportedException. A null value gives
        /// "null".
        /// </summary>
        public static string GetValueExpression(LanguageCode language, object value)
        {
            if (language != LanguageCode.CSharp)
            {
                throw new NotSupportedException();
            }

            if (value == null)
            {
                return @"null";
            }

            // Enums are tested before the type code because Type.GetTypeCode reports an enum as
            // its underlying type, so an enum would otherwise come out as a bare number.
            if (value.GetType().IsEnum)
            {
                return GetEnumExpression(language, (Enum)value);
            }

            TypeCode tc = Type.GetTypeCode(value.GetType());
            TypeCode code;

            switch (code = tc)
            {
                case TypeCode.Boolean:
                    if ((bool)value == false)
                    {
                        return @"false";
                    }

                    return @"true";

                case TypeCode.Byte:
                    return ((byte)value).ToString(CultureInfo.InvariantCulture);

                case TypeCode.Char:
                    return GetCharExpression(language, (char)value);

                case TypeCode.DBNull:
                    return "System.DBNull.Value";

                case TypeCode.DateTime:
                    return GetDateTimeExpression(language, (DateTime)value);

                case TypeCode.Decimal:
                    // The m suffix keeps the value decimal in source, and the decimal's own scale
                    // is kept: 1.50m gives "1.50m".
                    return ((decimal)value).ToString(CultureInfo.InvariantCulture) + 'm';

                case TypeCode.Double:
                    return GetDoubleExpression(language, (double)value);

                case TypeCode.Int16:
                    return ((short)value).ToString(CultureInfo.InvariantCulture);

                case TypeCode.Int32:
                    return ((int)value).ToString(CultureInfo.InvariantCulture);

                case TypeCode.Int64:
                    return ((long)value).ToString(CultureInfo.InvariantCulture);

                // Guid and TimeSpan get constructor calls. Any other object's ToString text is
                // used directly as source, and an empty text falls through to the
                // NotSupportedException.
                case TypeCode.Object:

                    if (value is Guid)
                    {
                        // Guid's default format is 32 hex digits in hyphenated groups, which the
                        // string constructor reads back.
                        return @"new System.Guid(""" + (Guid)value + @""")";
                    }

                    if (value is TimeSpan)
                    {
                        return GetTimeSpanExpression(language, (TimeSpan)value);
                    }

                    if (string.IsNullOrEmpty(value.ToString()) == false)
                    {
                        return value.ToString();
                    }

                    break;

                case TypeCode.SByte:
                    return ((sbyte)value).ToString(CultureInfo.InvariantCulture);

                case TypeCode.Single:
                    return GetSingleExpression(language, (float)value);

                case TypeCode.String:
                    return QuoteString(language, (string)value);

                case TypeCode.UInt16:
                    return ((ushort)value).ToString(CultureInfo.InvariantCulture);

                case TypeCode.UInt32:
                    return ((uint)value).ToString(CultureInfo.InvariantCulture);

                case TypeCode.UInt64:
                    return ((ulong)value).ToString(CultureInfo.InvariantCulture);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns true only for a type that resolves to a non-nullable value type, such as
        /// System.Int32. Arrays, Nullable&lt;T&gt;, reference types and type names that
        /// AssemblyUtilities cannot resolve all return false.
        /// </summary>
        private static bool CannotBeXmlNullable(CodeTypeReference type, LanguageCode languageCode)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (type.ArrayRank > 0)
            {
                return false; // an array is not a value type
            }

            string typeName = CodeDomUtilities.GetTypeName(type, languageCode);

            AssemblyUtilities.ParsedType pt = AssemblyUtilities.ParsedType.Parse(typeName);

            if (pt.Arguments.Length == 1)
            {
                // A single-argument type named Nullable in any casing, or named System.Nullable,
                // counts as Nullable<T>, which XML serialization can mark nullable.
                if (string.Compare(pt.TypeName, "Nullable", StringComparison.OrdinalIgnoreCase) == 0 || pt.TypeName == "System.Nullable")
                {
                    return false; // Nullable<>
                }
            }

            // A null result means the type could not be resolved, which counts as false.
            bool? types = AssemblyUtilities.IsValueType(typeName);

            return types.HasValue && types.Value;
        }

        /// <summary>
        /// Adds [XmlElement(IsNullable = ..., Type = typeof(typeName))] to a generated property,
        /// leaving out Type when typeName is null. A requested IsNullable is set to false for
        /// non-nullable value types and for project enumerations; XmlSerializer rejects IsNullable
        /// = true on a non-nullable value type.
        /// </summary>
        public static void AddXmlElementAttribute(CodeDomProducer producer, CodeMemberProperty property, bool isNullable, string typeName, LanguageCode languageCode)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            if (isNullable)
            {
                if (CannotBeXmlNullable(property.Type, languageCode))
                {
                    isNullable = false; // no need, handled with a custom type
                }
                else
                {
                    string innerTypeName = CodeDomUtilities.GetTypeName(property.Type, languageCode);
                    // The enumeration is looked up by the type's printed name, so this catches
                    // only project enumerations.
                    Enumeration enumeration = producer.Project.Enumerations[innerTypeName];

                    if (enumeration != null)
                    {
                        isNullable = false; // no need, handled with a custom type
                    }
                }
            }

            CodeAttributeArgument[] arguments;

            if (typeName != null)
            {
                arguments = new CodeAttributeArgument[2];
            }
            else
            {
                arguments = new CodeAttributeArgument[1];
            }

            arguments[0] = new CodeAttributeArgument("IsNullable", CodeDomUtilities.CreateCodePrimitiveExpression(isNullable));

            if (typeName != null)
            {
                // The Visual Basic spelling of generics is applied to typeName before it goes into
                // typeof.
                arguments[1] = new CodeAttributeArgument("Type", new CodeTypeOfExpression(NormalizeTypeName(producer.LanguageCode, typeName)));
            }

            property.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(XmlElementAttribute).FullName, arguments));
        }

        /// <summary>
        /// Builds the interface name by prefixing 'I' to the type name in the same namespace:
        /// namespace "Sales" and name "Order" give "Sales.IOrder".
        /// </summary>
        public static string GetInterfaceClrFullTypeName(BaseType baseType)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }

            return baseType.Namespace + '.' + 'I' + baseType.Name;
        }

        public static CodeTypeReference GetType(BaseProducer producer, BaseType baseType)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }

            return new CodeTypeReference(baseType.ClrFullTypeName);
        }

        public static CodeTypeReference GetType(BaseProducer producer, ITypedObject typedObject)
        {
            return GetType(producer, typedObject, true);
        }

        /// <summary>
        /// For a model-nullable object with nullableOk true, wraps the plain type in
        /// Nullable&lt;&gt;. The inner call passes false, so the wrapping happens only once. A
        /// model-nullable Int32 property gives System.Nullable&lt;System.Int32&gt;.
        /// </summary>
        public static CodeTypeReference GetType(BaseProducer producer, ITypedObject typedObject, bool nullableOk)
        {
            if (typedObject == null)
            {
                throw new ArgumentNullException("typedObject");
            }

            if (nullableOk)
            {
                if (typedObject.IsModelNullable)
                {
                    return CodeDomUtilities.GetGenericType(typeof(Nullable<>), GetType(producer, typedObject, false));
                }
            }

            return new CodeTypeReference(typedObject.ClrFullTypeName);
        }

        /// <summary>
        /// Fills four parallel lists with one entry per key column at the same index: a property
        /// reference, its name literal, a typeof expression and a default value. A key property
        /// that is itself an entity is expanded into that entity's keys, with its name added to the
        /// prefix. For example, key Customer on an entity whose key is Id gives "CustomerId", and
        /// the recursion goes as deep as such keys are nested.
        /// </summary>
        private static void CreateKeyProperties(CodeDomProducer producer, ArrayList properties, ArrayList propertiesNames, ArrayList types, ArrayList defaultValues, Entity entity, CodeExpression propertiesTargetObject, string propertyName)
        {
            foreach (Property property in entity.KeyProperties)
            {
                if (property.ProjectEntity != null)
                {
                    CreateKeyProperties(producer, properties, propertiesNames, types, defaultValues, property.ProjectEntity, propertiesTargetObject, propertyName + property.Name);
                    continue;
                }

                CodePropertyReferenceExpression ex = new CodePropertyReferenceExpression(propertiesTargetObject, propertyName + property.Name);
                // Stores the model property on the expression under "keyProperty".
                ex.UserData["keyProperty"] = property;

                properties.Add(ex);
                propertiesNames.Add(CodeDomUtilities.CreateCodePrimitiveExpression(propertyName + property.Name));
                types.Add(new CodeTypeOfExpression(NormalizeTypeName(producer.LanguageCode, property.ClrFullTypeName)));
                defaultValues.Add(GetDefaultValue(producer, property, false));
            }
        }

        /// <summary>
        /// Public wrapper that copies the four lists into arrays. A null propertyName acts as an
        /// empty prefix, because concatenating null with a string gives just the string.
        /// </summary>
        public static void CreateKeyProperties(CodeDomProducer producer, out CodeExpression[] properties, out CodeExpression[] propertiesNames, out CodeExpression[] types, out CodeExpression[] defaultValues, Entity entity, CodeExpression propertiesTargetObject, string propertyName)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            ArrayList propertiesList = new ArrayList();
            ArrayList propertiesNamesList = new ArrayList();
            ArrayList typesList = new ArrayList();
            ArrayList defaultValuesList = new ArrayList();

            CreateKeyProperties(producer, propertiesList, propertiesNamesList, typesList, defaultValuesList, entity, propertiesTargetObject, propertyName);

            properties = new CodeExpression[propertiesList.Count];
            propertiesList.CopyTo(properties);

            propertiesNames = new CodeExpression[propertiesNamesList.Count];
            propertiesNamesList.CopyTo(propertiesNames);

            types = new CodeExpression[typesList.Count];
            typesList.CopyTo(types);

            defaultValues = new CodeExpression[defaultValuesList.Count];
            defaultValuesList.CopyTo(defaultValues);
        }

        /// <summary>
        /// Returns a reference to the property that feeds a column, and returns that property's
        /// default value through the out argument. A null target means this. Without a key
        /// property, the column's own property is used; with one, the lookup is delegated along the
        /// column's relations. A column with neither raises an internal error.
        /// </summary>
        internal static CodeExpression GetPropertyExpression(CodeDomProducer producer, CodeExpression targetObject, Column column, out CodeExpression defaultValueExpression)
        {
            if (targetObject == null)
            {
                targetObject = new CodeThisReferenceExpression();
            }

            if (column.KeyProperty == null)
            {
                if (column.Property == null)
                {
                    throw new CodeFluentInternalException();
                }

                defaultValueExpression = GetDefaultValue(producer, column.Property, false);
                return new CodePropertyReferenceExpression(targetObject, column.Property.Name);
            }

            return GetPropertyExpression(producer, targetObject, column.KeyProperty, column.Property, column.Relations, out defaultValueExpression);
        }

        /// <summary>
        /// Flattens a relation path into one property name: the names of the relation properties
        /// along the path, followed by the key property name. One-to-one and zero-or-one-to-one
        /// relations are skipped. Relations [Order] with key Id give target.OrderId, and the
        /// default value is the key property's.
        /// </summary>
        internal static CodeExpression GetPropertyExpression(CodeDomProducer producer, CodeExpression targetObject, Property keyProperty, Property property, RelationCollection relations, out CodeExpression defaultValueExpression)
        {
            if (targetObject == null)
            {
                targetObject = new CodeThisReferenceExpression();
            }

            if (keyProperty == null)
            {
                if (property == null)
                {
                    throw new CodeFluentInternalException();
                }

                defaultValueExpression = GetDefaultValue(producer, property, false);
                return new CodePropertyReferenceExpression(targetObject, property.Name);
            }

            if (targetObject is CodeParameterDeclarationExpression decl)
            {
                // A parameter declaration in expression position would print as a declaration, so
                // it is replaced by a reference to the argument of the same name.
                targetObject = new CodeArgumentReferenceExpression(decl.Name);
                UserData.GetParameter(decl);
            }

            StringBuilder inner = new StringBuilder();

            foreach (Relation relation in relations)
            {
                if (relation.RelationType == RelationType.OneToOne || relation.RelationType == RelationType.ZeroOrOneToOne)
                {
                    continue;
                }

                inner.Append(relation.Property.Name);
            }

            inner.Append(keyProperty.Name);

            defaultValueExpression = GetDefaultValue(producer, keyProperty, false);

            return new CodePropertyReferenceExpression(targetObject, inner.ToString());
        }

        /// <summary>
        /// Emits the cancelable form of an entity action. It returns the if statement so callers
        /// can add to its body, and returns evt so they can refer to the event-args variable. The
        /// argument is handled three ways: null uses the three-argument constructor, a
        /// CodeExpression is passed as is, and any other object becomes a literal.
        /// </summary>
        public static CodeConditionStatement AddCancelableRaiseAction(CodeDomProducer codeDomProducer, CodeTypeMember member, CodeStatementCollection statements, GalreToEntityAction action, object argument, CodeExpression returnExpression, CodeExpression cultureExpression, out CodeVariableDeclarationStatement evt)
        {
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            if (statements == null)
            {
                throw new ArgumentNullException("statements");
            }

            // Generated shape: evt = new GalreToEntityActionEventArgs(this, action, true[,
            // argument]); [evt.Culture = culture;] this.OnEntityAction(evt); if (evt.Cancel ==
            // true) { return returnExpression; }. The returned if lets callers add to its body.
            // Without a returnExpression, that body starts empty.
            evt = CodeDomUtilities.GetUniqueVariable(member, typeof(GalreToEntityActionEventArgs), "evt");
            statements.Add(evt);

            if (cultureExpression != null)
            {
                statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(evt.Name), "Culture"), cultureExpression));
            }

            // The declaration was already added to statements, but the initializer is set on that
            // same object, so the generated declaration still carries it.
            if (argument == null)
            {
                evt.InitExpression = new CodeObjectCreateExpression(typeof(GalreToEntityActionEventArgs), new CodeThisReferenceExpression(), CodeDomUtilities.GetEnumValueExpression(action.GetType().FullName, action.ToString()), CodeDomUtilities.CreateCodePrimitiveExpression(true));
            }
            else if (argument is CodeExpression argumentAsExpr)
            {
                evt.InitExpression = new CodeObjectCreateExpression(typeof(GalreToEntityActionEventArgs), new CodeThisReferenceExpression(), CodeDomUtilities.GetEnumValueExpression(action.GetType().FullName, action.ToString()), CodeDomUtilities.CreateCodePrimitiveExpression(true), argumentAsExpr);
            }
            else
            {
                evt.InitExpression = new CodeObjectCreateExpression(typeof(GalreToEntityActionEventArgs), new CodeThisReferenceExpression(), CodeDomUtilities.GetEnumValueExpression(action.GetType().FullName, action.ToString()), CodeDomUtilities.CreateCodePrimitiveExpression(true), CodeDomUtilities.CreateCodePrimitiveExpression(argument));
            }

            // OnEntityAction is called on this, so the generated type must have that method.
            statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "OnEntityAction", new CodeVariableReferenceExpression(evt.Name)));

            CodeConditionStatement ifStatement = new CodeConditionStatement();
            ifStatement.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(evt.Name), "Cancel"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(true));
            statements.Add(ifStatement);

            if (returnExpression != null)
            {
                ifStatement.TrueStatements.Add(new CodeMethodReturnStatement(returnExpression));
            }

            return ifStatement;
        }

        /// <summary>
        /// Shorthand for a Custom action that carries the given argument.
        /// </summary>
        public static void AddRaiseCustomAction(CodeDomProducer producer, Entity entity, CodeStatementCollection statements, object customArgument)
        {
            AddRaiseAction(producer, entity, statements, GalreToEntityAction.Custom, customArgument);
        }

        public static void AddRaiseAction(CodeDomProducer producer, Entity entity, CodeStatementCollection statements, GalreToEntityAction action)
        {
            AddRaiseAction(producer, entity, statements, action, null);
        }

        /// <summary>
        /// Emits a single call, this.OnEntityAction(new GalreToEntityActionEventArgs(this, action[,
        /// false, argument])), and emits nothing for lightweight entities. With an argument, false
        /// fills the slot that the cancelable form sets to true. entity must not be null.
        /// </summary>
        public static void AddRaiseAction(CodeDomProducer producer, Entity entity, CodeStatementCollection statements, GalreToEntityAction action, object argument)
        {
            if (statements == null)
            {
                throw new ArgumentNullException("statements");
            }

            if (entity.IsLightWeight)
            {
                return;
            }

            if (argument == null)
            {
                statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "OnEntityAction", new CodeObjectCreateExpression(typeof(GalreToEntityActionEventArgs), new CodeThisReferenceExpression(), CodeDomUtilities.GetEnumValueExpression(action.GetType().FullName, action.ToString()))));
                return;
            }

            if (argument is CodeExpression argumentAsExpr)
            {
                statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "OnEntityAction", new CodeObjectCreateExpression(typeof(GalreToEntityActionEventArgs), new CodeThisReferenceExpression(), CodeDomUtilities.GetEnumValueExpression(action.GetType().FullName, action.ToString()), CodeDomUtilities.CreateCodePrimitiveExpression(false), argumentAsExpr)));
                return;
            }

            statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "OnEntityAction", new CodeObjectCreateExpression(typeof(GalreToEntityActionEventArgs), new CodeThisReferenceExpression(), CodeDomUtilities.GetEnumValueExpression(action.GetType().FullName, action.ToString()), CodeDomUtilities.CreateCodePrimitiveExpression(false), CodeDomUtilities.CreateCodePrimitiveExpression(argument))));
        }

        /// <summary>
        /// Text for a set's DebuggerDisplay attribute, taken from the setDebuggerText attribute on
        /// the entity element, or "Count={Count}" when that attribute is missing or empty.
        /// </summary>
        public static string GetSetDebuggerText(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            string s = XmlUtilities.GetAttribute<string>(entity.Element, "setDebuggerText", ModelProducerNamespaceUri, null, CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(s))
            {
                return s;
            }

            return @"Count={Count}";
        }

        /// <summary>
        /// Builds an entity's DebuggerDisplay text unless the debuggerText attribute supplies one.
        /// The parts are joined with ", ": the entity key, the display property, the collection key
        /// when its name differs from the display property, then each model property marked
        /// debuggerDisplay. With display Name, collection key Code and a marked Price, the text is
        /// "EK={EntityKey}, Name={Name}, Code={Code}, Price={Price}".
        /// </summary>
        public static string GetEntityDebuggerText(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            string s = XmlUtilities.GetAttribute<string>(entity.Element, "debuggerText", ModelProducerNamespaceUri, null, CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(s))
            {
                return s;
            }

            s = "EK={EntityKey}";

            if (!string.IsNullOrEmpty(entity.DisplayPropertyExpression))
            {
                s += ", ";
                s += entity.DisplayPropertyExpression;
                s += "={";
                s += entity.DisplayPropertyExpression;
                s += '}';
            }

            if (entity.CollectionKeyProperty != null && entity.CollectionKeyProperty.Name != entity.DisplayPropertyExpression)
            {
                s += ", ";
                s += entity.CollectionKeyProperty.Name;
                s += "={";
                s += entity.CollectionKeyProperty.Name;
                s += '}';
            }

            // Collection-key, non-model and metadata properties are skipped. Only properties with
            // debuggerDisplay set to true are added, and the attribute defaults to false.
            foreach (Property property in entity.Properties)
            {
                if (property.IsCollectionKey)
                {
                    continue;
                }

                if (!property.IsModel)
                {
                    continue;
                }

                if (property.IsMetaData)
                {
                    continue;
                }

                if (!XmlUtilities.GetAttribute(property.Element, "debuggerDisplay", ModelProducerNamespaceUri, false))
                {
                    continue;
                }

                s += ", ";
                s += property.Name;
                s += "={";
                s += property.Name;
                s += '}';
            }

            return s;
        }

        /// <summary>
        /// An attribute with no Class counts as one to emit as a .NET attribute;
        /// AddCustomAttributes filters on this.
        /// </summary>
        public static bool IsCustomAttribute(Attribute attribute)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException("attribute");
            }

            return string.IsNullOrEmpty(attribute.Class);
        }

        /// <summary>
        /// Routes a node to the annotation overload for its kind, unless the producer's modes for
        /// it are NoAnnotations. The first matching type test wins, and a node of any other kind
        /// gets nothing.
        /// </summary>
        private static void AddDataAnnotations(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, Node node)
        {
            DataAnnotationsProductionModes modes = producer.GetDataAnnotationsProductionModes(node);

            if (modes == DataAnnotationsProductionModes.NoAnnotations)
            {
                return;
            }

            if (node is Property prop)
            {
                AddDataAnnotations(producer, attributes, prop);
                return;
            }

            if (node is Method method)
            {
                AddDataAnnotations(producer, attributes, method);
                return;
            }

            if (node is MethodParameter mp)
            {
                AddDataAnnotations(producer, attributes, mp);
                return;
            }

            if (node is Entity entity)
            {
                AddDataAnnotations(producer, attributes, entity);
                return;
            }

            if (node is Enumeration enumeration)
            {
                AddDataAnnotations(producer, attributes, enumeration);
            }
        }

        private static void AddDataAnnotations(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, Method method)
        {
        }

        /// <summary>
        /// Parameters need AddOnParameters in their modes. The seven helpers then run in a fixed
        /// order, each applying its own conditions: StringLength, Required, RegularExpression,
        /// EnumDataType, Range, DataType and UIHint.
        /// </summary>
        private static void AddDataAnnotations(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, MethodParameter parameter)
        {
            DataAnnotationsProductionModes modes = producer.GetDataAnnotationsProductionModes(parameter);

            if ((modes & DataAnnotationsProductionModes.AddOnParameters) != DataAnnotationsProductionModes.AddOnParameters)
            {
                return;
            }

            AddDataAnnotationsStringLength(producer, attributes, parameter);
            AddDataAnnotationsRequired(producer, attributes, parameter);
            AddDataAnnotationsRegularExpression(producer, attributes, parameter);
            AddDataAnnotationsEnum(producer, attributes, parameter);
            AddDataAnnotationsRange(producer, attributes, parameter);
            AddDataAnnotationsDataType(producer, attributes, parameter);
            AddDataAnnotationsUIHint(producer, attributes, parameter);
        }

        private static void AddDataAnnotations(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, Entity entity)
        {
        }

        private static void AddDataAnnotations(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, Enumeration enumeration)
        {
        }

        /// <summary>
        /// Properties run the same seven helpers in the same order as parameters, without the
        /// AddOnParameters test.
        /// </summary>
        private static void AddDataAnnotations(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, Property property)
        {
            AddDataAnnotationsStringLength(producer, attributes, property);
            AddDataAnnotationsRequired(producer, attributes, property);
            AddDataAnnotationsRegularExpression(producer, attributes, property);
            AddDataAnnotationsEnum(producer, attributes, property);
            AddDataAnnotationsRange(producer, attributes, property);
            AddDataAnnotationsDataType(producer, attributes, property);
            AddDataAnnotationsUIHint(producer, attributes, property);
        }

        /// <summary>
        /// Adds one UIHint per named renderer, so several renderers give several attributes. The
        /// presentation-layer argument comes from the first layer flag matched, in the order the
        /// tests are written: a renderer "Money" for Html gives UIHint("Money", "HTML"). A renderer
        /// with none of the tested flags gets the one-argument form, and nothing is added without
        /// the AddUIHint mode.
        /// </summary>
        private static void AddDataAnnotationsUIHint(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, IRendererCollectionNode node)
        {
            // The cast requires the node to be a Node as well as a renderer collection.
            DataAnnotationsProductionModes modes = producer.GetDataAnnotationsProductionModes((Node)node);

            if ((modes & DataAnnotationsProductionModes.AddUIHint) != DataAnnotationsProductionModes.AddUIHint)
            {
                return;
            }

            foreach (Renderer r in node.Renderers)
            {
                if (string.IsNullOrEmpty(r.Name))
                {
                    continue;
                }

                String presentationLayer;

                if ((r.PresentationLayer & PresentationLayer.Html) == PresentationLayer.Html)
                {
                    presentationLayer = "HTML";
                }
                else if ((r.PresentationLayer & PresentationLayer.Silverlight) == PresentationLayer.Silverlight)
                {
                    presentationLayer = "Silverlight";
                }
                else if ((r.PresentationLayer & PresentationLayer.WinForms) == PresentationLayer.WinForms)
                {
                    presentationLayer = "Winforms";
                }
                else if ((r.PresentationLayer & PresentationLayer.WPF) == PresentationLayer.WPF)
                {
                    presentationLayer = "Wpf";
                }
                else
                {
                    presentationLayer = null;
                }

                CodeAttributeDeclaration decl = new CodeAttributeDeclaration("System.ComponentModel.DataAnnotations.UIHintAttribute");
                decl.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression(r.Name)));

                if (presentationLayer != null)
                {
                    decl.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression(presentationLayer)));
                }

                attributes.Add(decl);
            }
        }

        /// <summary>
        /// Adds [DataType(DataType.X)] when the AddDataType mode is on, the node is typed and its
        /// UI type has a mapping; UIType.Email gives DataType.EmailAddress.
        /// </summary>
        private static void AddDataAnnotationsDataType(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, IRuleCollectionNode node)
        {
            DataAnnotationsProductionModes modes = producer.GetDataAnnotationsProductionModes((Node)node);

            if ((modes & DataAnnotationsProductionModes.AddDataType) != DataAnnotationsProductionModes.AddDataType)
            {
                return;
            }

            if (!(node is ITypedObject typedObject))
            {
                return;
            }

            string dataType = UITypeToDataType(typedObject.UIType);

            if (dataType == null)
            {
                return;
            }

            CodeDomUtilities.EnsureDataAnnotationsAttribute(attributes, "DataType", new Pair<string, CodeExpression>(null, CodeDomUtilities.GetEnumValueExpression("System.ComponentModel.DataAnnotations.DataType", dataType)));
        }

        /// <summary>
        /// Maps UI types to member names of System.ComponentModel.DataAnnotations.DataType. Most
        /// keep their own name. Countdown maps to Duration, Email to EmailAddress, Web to Url and
        /// TextArea to MultilineText. Any other UI type returns null, which means no attribute.
        /// </summary>
        private static string UITypeToDataType(UIType uiType)
        {
            switch (uiType)
            {
                case UIType.DateTime:
                    {
                        return "DateTime";
                    }

                case UIType.Date:
                    {
                        return "Date";
                    }

                case UIType.Time:
                    {
                        return "Time";
                    }

                case UIType.Countdown:
                    {
                        return "Duration";
                    }

                case UIType.Currency:
                    {
                        return "Currency";
                    }

                case UIType.Email:
                    {
                        return "EmailAddress";
                    }

                case UIType.Password:
                    {
                        return "Password";
                    }

                case UIType.Web:
                    {
                        return "Url";
                    }

                case UIType.TextArea:
                    {
                        return "MultilineText";
                    }

                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Adds Required once when either source applies: the AddRequiredWithoutRule mode with a
        /// non-nullable typed node, or at least one enabled Required validation rule.
        /// </summary>
        private static void AddDataAnnotationsRequired(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, IRuleCollectionNode node)
        {
            bool addRequiredAttribute = false;

            DataAnnotationsProductionModes modes = producer.GetDataAnnotationsProductionModes((Node)node);

            if ((modes & DataAnnotationsProductionModes.AddRequiredWithoutRule) == DataAnnotationsProductionModes.AddRequiredWithoutRule)
            {
                if (node is ITypedObject typedObject)
                {
                    if (!typedObject.IsNullable)
                    {
                        addRequiredAttribute = true;
                    }
                }
            }

            // One enabled rule is enough, so the loop stops at the first.
            foreach (Rule v in node.Rules.GetTypedObjectValidations(TypedObjectValidationType.Required))
            {
                if (!producer.IsEnabled(v.Element))
                {
                    continue;
                }

                addRequiredAttribute = true;
                break;
            }

            if (addRequiredAttribute)
            {
                CodeDomUtilities.EnsureDataAnnotationsAttribute(attributes, "Required");
            }
        }

        /// <summary>
        /// Emits [Range(typeof(T), "min", "max")], the constructor that takes the bounds as strings
        /// and converts them to T when validating. The operator read from each enabled Range rule
        /// defaults to the one read before it, so a rule without an operator attribute inherits the
        /// previous operator. The loop stops at the first Range-operator rule with a minimum or
        /// maximum, and the attribute is emitted only when the last operator read is Range. Bounds
        /// 1 and 10 on an Int32 give Range(typeof(System.Int32), "1", "10").
        /// </summary>
        private static void AddDataAnnotationsRange(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, IRuleCollectionNode node)
        {
            if (!(node is ITypedObject typedObject))
            {
                return;
            }

            CompareValidatorOperator op = CompareValidatorOperator.None;
            string min = null;
            string max = null;

            foreach (Rule v in node.Rules.GetTypedObjectValidations(TypedObjectValidationType.Range))
            {
                if (!producer.IsEnabled(v.Element))
                {
                    continue;
                }

                op = XmlUtilities.GetAttribute(v.Element, "operator", op);

                if (op == CompareValidatorOperator.Range)
                {
                    min = XmlUtilities.GetAttribute(v.Element, "minimumValue", (string)null).Nullify(true);
                    max = XmlUtilities.GetAttribute(v.Element, "maximumValue", (string)null).Nullify(true);

                    if (min != null || max != null)
                    {
                        break;
                    }
                }
            }

            if (op == CompareValidatorOperator.Range)
            {
                CodeDomUtilities.EnsureDataAnnotationsAttribute(attributes, "Range", new Pair<string, CodeExpression>(null, new CodeTypeOfExpression(typedObject.ClrFullTypeName)), new Pair<string, CodeExpression>(null, new CodePrimitiveExpression(min)), new Pair<string, CodeExpression>(null, new CodePrimitiveExpression(max)));
            }
        }

        /// <summary>
        /// Emits [EnumDataType(typeof(name))] from the first enabled Enum rule whose enumTypeName
        /// is still non-null after Nullify(true); later rules are not read.
        /// </summary>
        private static void AddDataAnnotationsEnum(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, IRuleCollectionNode node)
        {
            string enumTypeName = null;

            foreach (Rule v in node.Rules.GetTypedObjectValidations(TypedObjectValidationType.Enum))
            {
                if (!producer.IsEnabled(v.Element))
                {
                    continue;
                }

                enumTypeName = XmlUtilities.GetAttribute(v.Element, "enumTypeName", (string)null).Nullify(true);
                if (enumTypeName != null)
                {
                    break;
                }
            }

            if (enumTypeName != null)
            {
                CodeDomUtilities.EnsureDataAnnotationsAttribute(attributes, "EnumDataType", new Pair<string, CodeExpression>(null, new CodeTypeOfExpression(enumTypeName)));
            }
        }

        /// <summary>
        /// An expression from an enabled RegEx rule takes priority and ends the method. Only when
        /// there is none does an enabled EmailAddress rule add RegularExpression with the built-in
        /// pattern below. Each loop adds at most one attribute.
        /// </summary>
        private static void AddDataAnnotationsRegularExpression(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, IRuleCollectionNode node)
        {
            string expression = null;

            foreach (Rule v in node.Rules.GetTypedObjectValidations(TypedObjectValidationType.RegEx))
            {
                if (!producer.IsEnabled(v.Element))
                {
                    continue;
                }

                expression = XmlUtilities.GetAttribute(v.Element, "expression", (string)null).Nullify(true);
                if (expression != null)
                {
                    break;
                }
            }

            if (expression != null)
            {
                CodeDomUtilities.EnsureDataAnnotationsAttribute(attributes, "RegularExpression", new Pair<string, CodeExpression>(null, new CodePrimitiveExpression(expression)));
                return;
            }

            foreach (Rule v in node.Rules.GetTypedObjectValidations(TypedObjectValidationType.EmailAddress))
            {
                if (!producer.IsEnabled(v.Element))
                {
                    continue;
                }

                CodeDomUtilities.EnsureDataAnnotationsAttribute(attributes, "RegularExpression", new Pair<string, CodeExpression>(null, new CodePrimitiveExpression("(?<localPart>[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*)@(?<domain>(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)")));
                break;
            }
        }

        /// <summary>
        /// Computes StringLength bounds. maxLength starts at -1, meaning no limit, and minLength at
        /// 0. With AddStringLengthWithoutRule, a typed node's MaxLength sets the maximum unless it
        /// is int.MaxValue. Enabled Length rules then override these, each read defaulting to the
        /// values so far.
        /// </summary>
        private static void AddDataAnnotationsStringLength(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, IRuleCollectionNode node)
        {
            int maxLength = -1;
            int minLength = 0;

            DataAnnotationsProductionModes modes = producer.GetDataAnnotationsProductionModes((Node)node);

            if ((modes & DataAnnotationsProductionModes.AddStringLengthWithoutRule) == DataAnnotationsProductionModes.AddStringLengthWithoutRule)
            {
                if (node is ITypedObject typedObject)
                {
                    if (typedObject.MaxLength != int.MaxValue)
                    {
                        maxLength = typedObject.MaxLength;
                    }
                }
            }

            foreach (Rule v in node.Rules.GetTypedObjectValidations(TypedObjectValidationType.Length))
            {
                if (!producer.IsEnabled(v.Element))
                {
                    continue;
                }

                maxLength = XmlUtilities.GetAttribute(v.Element, "maxLength", maxLength);
                minLength = XmlUtilities.GetAttribute(v.Element, "minLength", minLength);

                // The loop stops at the first valid pair, one with a non-negative maximum at least
                // as large as the minimum. For example, MaxLength 50 from the node and a rule with
                // only minLength 2 give 50 and 2, so the attribute is StringLength(50,
                // MinimumLength = 2).
                if (maxLength >= 0 && maxLength >= minLength)
                {
                    break;
                }
            }

            // No maximum, or a maximum below the minimum, means no attribute.
            if (maxLength < 0)
            {
                return;
            }

            if (maxLength < minLength)
            {
                return;
            }

            // A zero minimum is the attribute's default, so only the maximum is written.
            if (minLength == 0)
            {
                CodeDomUtilities.EnsureDataAnnotationsAttribute(attributes, "StringLength", new Pair<string, CodeExpression>(null, new CodePrimitiveExpression(maxLength)));
                return;
            }

            CodeDomUtilities.EnsureDataAnnotationsAttribute(attributes, "StringLength", new Pair<string, CodeExpression>(null, new CodePrimitiveExpression(maxLength)), new Pair<string, CodeExpression>("MinimumLength", new CodePrimitiveExpression(minLength)));
        }

        /// <summary>
        /// Adds to the member's own attribute collection and passes the member, so each added
        /// declaration is linked back to its model attribute.
        /// </summary>
        public static void AddCustomAttributes(CodeDomBaseProducer producer, CodeTypeMember member, Node node, AttributeContext context)
        {
            AddCustomAttributes(producer, member.CustomAttributes, member, node, context);
        }

        /// <summary>
        /// Without a member, the declarations are added but not linked through UserData.
        /// </summary>
        public static void AddCustomAttributes(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, Node node, AttributeContext context)
        {
            AddCustomAttributes(producer, attributes, null, node, context);
        }

        /// <summary>
        /// Emits a node's enabled model attributes that have an empty Class and apply in the given
        /// context, then adds defaults. A DebuggerDisplay, a NameTypeConverter on an entity or a
        /// CollectionTypeConverter on a set is added only if the collection holds no attribute of
        /// that kind; everything else goes through EnsureAttribute. A default DebuggerDisplay text
        /// and a default TypeConverter are added only when the model gave none and the producer
        /// asks for them. Data annotations come last.
        /// </summary>
        public static void AddCustomAttributes(CodeDomBaseProducer producer, CodeAttributeDeclarationCollection attributes, CodeTypeMember member, Node node, AttributeContext context)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Lightweight entities skip the default DebuggerDisplay and TypeConverter. A model
            // DebuggerDisplay or NameTypeConverter on such an entity takes the general
            // EnsureAttribute path below.
            bool isLightWeight = node is Entity && ((Entity)node).IsLightWeight;
            // These flags record that the model supplied the attribute, even when an existing one
            // blocked adding it, so the defaults below are not stacked on top.
            bool debuggerDisplayAdded = false;
            bool designerAdded = false;

            foreach (Attribute attribute in node.Attributes)
            {
                if (producer.IsEnabled(attribute.Element))
                {
                    if (IsCustomAttribute(attribute) && attribute.UseInContext(context))
                    {
                        // The model attribute's Name is used directly as the attribute type name.
                        CodeAttributeDeclaration decl = new CodeAttributeDeclaration(new CodeTypeReference(attribute.Name));
                        foreach (AttributeArgument argument in attribute.Arguments)
                        {
                            // Disabled arguments are left out, so an attribute can be emitted with
                            // fewer arguments than the model lists.
                            if (producer.IsEnabled(argument.Element))
                            {
                                CodeAttributeArgument arg = new CodeAttributeArgument(argument.Name, argument.CodeExpression);
                                decl.Arguments.Add(arg);
                            }
                        }

                        CodeAttributeDeclaration existingAttribute;

                        if (attribute.Name == typeof(DebuggerDisplayAttribute).FullName && !isLightWeight)
                        {
                            debuggerDisplayAdded = true;
                            existingAttribute = CodeDomUtilities.GetAttribute(attributes, typeof(DebuggerDisplayAttribute));
                            if (existingAttribute == null)
                            {
                                attributes.Add(decl);
                                if (member != null)
                                {
                                    UserData.SetAttribute(member, decl, attribute);
                                }
                            }
                        }
                        else if (node.NodeType == NodeType.Entity && attribute.Name == typeof(NameTypeConverter).FullName && !isLightWeight)
                        {
                            designerAdded = true;
                            existingAttribute = CodeDomUtilities.GetAttribute(attributes, typeof(TypeConverterAttribute));
                            if (existingAttribute == null)
                            {
                                attributes.Add(decl);
                                if (member != null)
                                {
                                    UserData.SetAttribute(member, decl, attribute);
                                }
                            }
                        }
                        else if (node.NodeType == NodeType.Set && attribute.Name == typeof(CollectionTypeConverter).FullName)
                        {
                            designerAdded = true;
                            existingAttribute = CodeDomUtilities.GetAttribute(attributes, typeof(TypeConverterAttribute));
                            if (existingAttribute == null)
                            {
                                attributes.Add(decl);
                                if (member != null)
                                {
                                    UserData.SetAttribute(member, decl, attribute);
                                }
                            }
                        }
                        else
                        {
                            CodeDomUtilities.EnsureAttribute(attributes, decl, false);
                            if (member != null)
                            {
                                UserData.SetAttribute(member, decl, attribute);
                            }
                        }
                    }
                }
            }

            if (!debuggerDisplayAdded)
            {
                if (producer.MustAddDebuggerDisplayAttribute)
                {
                    if (!isLightWeight)
                    {
                        if (CodeDomUtilities.GetAttribute(attributes, typeof(DebuggerDisplayAttribute)) == null)
                        {
                            string text = null;

                            // Only entities and sets have default debugger text; other node kinds
                            // end with null text and get no attribute.
                            switch (node.NodeType)
                            {
                                case NodeType.Entity:
                                    text = GetEntityDebuggerText((Entity)node);
                                    break;

                                case NodeType.Set:
                                    // A set's text comes from its item entity's element, where
                                    // setDebuggerText is read.
                                    text = GetSetDebuggerText(((Set)node).ItemEntity);
                                    break;
                            }

                            if (text != null)
                            {
                                attributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(DebuggerDisplayAttribute)), new CodeAttributeArgument(new CodePrimitiveExpression(text))));
                            }
                        }
                    }
                }
            }

            if (!designerAdded)
            {
                if (producer.MustAddRuntimeDesignAttributes)
                {
                    if (!isLightWeight)
                    {
                        // The default converter is NameTypeConverter for entities and
                        // CollectionTypeConverter for sets, each added only when no TypeConverter
                        // is present.
                        CodeAttributeArgument argument = null;

                        switch (node.NodeType)
                        {
                            case NodeType.Entity:
                                if (CodeDomUtilities.GetAttribute(attributes, typeof(TypeConverterAttribute)) == null)
                                {
                                    argument = new CodeAttributeArgument(new CodeTypeOfExpression(typeof(NameTypeConverter)));
                                }

                                break;

                            case NodeType.Set:
                                if (CodeDomUtilities.GetAttribute(attributes, typeof(TypeConverterAttribute)) == null)
                                {
                                    argument = new CodeAttributeArgument(new CodeTypeOfExpression(typeof(CollectionTypeConverter)));
                                }

                                break;
                        }

                        if (argument != null)
                        {
                            attributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(TypeConverterAttribute)), argument));
                        }
                    }
                }
            }

            // Annotations run for every node, after the custom and default attributes are in
            // place.
            AddDataAnnotations(producer, attributes, node);
        }

        /// <summary>
        /// Pairs the parameter with the typed object and produces the same cast conversion as the
        /// overload below.
        /// </summary>
        public static CodeExpression CreateChangeType(CodeDomProducer producer, CodeParameterDeclarationExpression parameter, ITypedObject typedObject, CodeExpression value, CodeDomEntity.TranslateClrFullTypeNameCallback translateType)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            if (typedObject == null)
            {
                throw new ArgumentNullException("typedObject");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (translateType == null)
            {
                throw new ArgumentNullException("translateType");
            }

            return CreateChangeType(producer, new TypedCodeObject(parameter, typedObject), value, translateType);
        }

        /// <summary>
        /// Produces (T)ConvertUtilities.ChangeType(value, typeof(T), default). T is the name
        /// returned by translateType, written in Visual Basic syntax when needed, and default comes
        /// from GetDefaultValue for the typed object.
        /// </summary>
        public static CodeExpression CreateChangeType(CodeDomProducer producer, ITypedObject typedObject, CodeExpression value, CodeDomEntity.TranslateClrFullTypeNameCallback translateType)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (typedObject == null)
            {
                throw new ArgumentNullException("typedObject");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (translateType == null)
            {
                throw new ArgumentNullException("translateType");
            }

            return new CodeCastExpression(NormalizeTypeName(producer.LanguageCode, translateType(producer, typedObject)), CreateChangeType(producer, typedObject, value, GetDefaultValue(producer, typedObject), translateType));
        }

        /// <summary>
        /// Produces the ChangeType call without the outer cast, using a caller-supplied default.
        /// ConvertUtilities is referenced by its short name, so the generated file must import its
        /// namespace.
        /// </summary>
        public static CodeExpression CreateChangeType(CodeDomProducer producer, ITypedObject typedObject, CodeExpression value, CodeExpression defaultValue, CodeDomEntity.TranslateClrFullTypeNameCallback translateType)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (typedObject == null)
            {
                throw new ArgumentNullException("typedObject");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (defaultValue == null)
            {
                throw new ArgumentNullException("defaultValue");
            }

            if (translateType == null)
            {
                throw new ArgumentNullException("translateType");
            }

            // MUST NOT TranslateType here! it's a dynamic type conversion

            return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities).Name), "ChangeType", value, new CodeTypeOfExpression(NormalizeTypeName(producer.LanguageCode, translateType(producer, typedObject))), defaultValue);
        }

        /// <summary>
        /// Takes the type by name. The default argument is appended only when given, so a null
        /// default gives the three-argument call.
        /// </summary>
        public static CodeExpression CreateChangeType(CodeDomProducer producer, string clrFullTypeName, CodeExpression value, CodeExpression defaultValue)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (defaultValue != null)
            {
                return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities).Name), "ChangeType", value, new CodeTypeOfExpression(NormalizeTypeName(producer.LanguageCode, clrFullTypeName)), defaultValue);
            }

            return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities).Name), "ChangeType", value, new CodeTypeOfExpression(NormalizeTypeName(producer.LanguageCode, clrFullTypeName)));
        }

        /// <summary>
        /// Uses the given typeof expression as is, without Visual Basic normalization; a null
        /// default again gives the shorter call.
        /// </summary>
        public static CodeExpression CreateChangeType(CodeDomProducer producer, CodeTypeOfExpression conversionType, CodeExpression value, CodeExpression defaultValue)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (conversionType == null)
            {
                throw new ArgumentNullException("conversionType");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (defaultValue == null)
            {
                return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities).Name), "ChangeType", value, conversionType);
            }

            return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities).Name), "ChangeType", value, conversionType, defaultValue);
        }

        /// <summary>
        /// Returns only the call expression; the caller decides where it goes.
        /// </summary>
        public static CodeMethodInvokeExpression CreateRuntimeThrow(CodeDomProducer producer, string name, params CodeExpression[] parameters)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // The name always comes first: ("Foo", a, b) gives
            // GalreToRuntimeException.Throw("Foo", a, b), and null parameters give
            // Throw("Foo").
            CodeExpression[] es;

            if (parameters != null)
            {
                es = new CodeExpression[1 + parameters.Length];
            }
            else
            {
                es = new CodeExpression[1];
            }

            es[0] = CodeDomUtilities.CreateCodePrimitiveExpression(name);

            if (parameters != null)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    es[i + 1] = parameters[i];
                }
            }

            return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(GalreToRuntimeException)), "Throw", es);
        }

        /// <summary>
        /// Emits if (param == default) throw new ArgumentNullException("param"); for a parameter of
        /// the given type. For System.Int32 the comparison is against
        /// GalreToPersistence.DefaultInt32Value, with the operator chosen by
        /// CreateEqualsValueExpression.
        /// </summary>
        internal static CodeConditionStatement CreateThrowIfDefaultValue(CodeDomProducer producer, string parameterName, string fullTypeName)
        {
            return new CodeConditionStatement(CreateEqualsValueExpression(producer, new CodeArgumentReferenceExpression(parameterName), GetDefaultValue(producer, fullTypeName), fullTypeName),
                new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeof(ArgumentNullException), CodeDomUtilities.CreateCodePrimitiveExpression(parameterName))));
        }

        /// <summary>
        /// The same check, with the default taken from the property, so a model default value
        /// replaces the type's default.
        /// </summary>
        internal static CodeConditionStatement CreateThrowIfDefaultValue(CodeDomProducer producer, string parameterName, Property property)
        {
            return new CodeConditionStatement(CreateEqualsValueExpression(producer, new CodeArgumentReferenceExpression(parameterName), GetDefaultValue(producer, property), property.ClrFullTypeName),
                new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeof(ArgumentNullException), CodeDomUtilities.CreateCodePrimitiveExpression(parameterName))));
        }

        internal static CodeBinaryOperatorExpression CreateNotEqualsDefaultValueExpression(CodeDomProducer producer, CodeExpression left, ITypedObject typedObject)
        {
            return CreateNotEqualsValueExpression(producer, left, GetDefaultValue(producer, typedObject), typedObject.ClrFullTypeName);
        }

        internal static CodeBinaryOperatorExpression CreateNotEqualsDefaultValueExpression(CodeDomProducer producer, CodeExpression left, string fullTypeName)
        {
            return CreateNotEqualsValueExpression(producer, left, GetDefaultValue(producer, fullTypeName), fullTypeName);
        }

        /// <summary>
        /// CodeDOM has no value-inequality operator, only IdentityInequality, so "not equal" is
        /// written as (left == right) == false.
        /// </summary>
        internal static CodeBinaryOperatorExpression CreateNotEqualsValueExpression(CodeDomProducer producer, CodeExpression left, CodeExpression right, string fullTypeName)
        {
            return new CodeBinaryOperatorExpression(CreateEqualsValueExpression(producer, left, right, fullTypeName), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(false));
        }

        internal static CodeBinaryOperatorExpression CreateEqualsDefaultValueExpression(CodeDomProducer producer, CodeExpression left, ITypedObject typedObject)
        {
            return CreateEqualsValueExpression(producer, left, GetDefaultValue(producer, typedObject), typedObject.ClrFullTypeName);
        }

        internal static CodeBinaryOperatorExpression CreateEqualsDefaultValueExpression(CodeDomProducer producer, CodeExpression left, string fullTypeName)
        {
            return CreateEqualsValueExpression(producer, left, GetDefaultValue(producer, fullTypeName), fullTypeName);
        }

        /// <summary>
        /// Chooses how a generated comparison is written for a type. Project entities and sets use
        /// IdentityEquality, while project enumerations and the listed primitives use
        /// ValueEquality. Guid compares with left.Equals(right) == true. Any other name is resolved
        /// at generation time: value types use ValueEquality, and reference types or names that do
        /// not resolve use IdentityEquality.
        /// </summary>
        internal static CodeBinaryOperatorExpression CreateEqualsValueExpression(CodeDomProducer producer, CodeExpression left, CodeExpression right, string fullTypeName)
        {
            CodeBinaryOperatorExpression e = new CodeBinaryOperatorExpression();

            // In C# both operators print as ==, but Visual Basic prints IdentityEquality as Is and
            // ValueEquality as =, so the choice matters there.
            if (producer.Project.Entities[fullTypeName] != null || producer.Project.Sets[fullTypeName] != null)
            {
                // entity
                e.Left = left;
                e.Right = right;
                e.Operator = CodeBinaryOperatorType.IdentityEquality;
            }
            else if (producer.Project.Enumerations[fullTypeName] != null)
            {
                e.Left = left;
                e.Right = right;
                e.Operator = CodeBinaryOperatorType.ValueEquality;
            }
            else
            {
                switch (fullTypeName.ToLower(CultureInfo.CurrentCulture))
                {
                    case "system.boolean":
                    case "system.char":
                    case "system.byte":
                    case "system.datetime":
                    case "system.timespan":
                    case "system.decimal":
                    case "system.double":
                    case "system.int16":
                    case "system.int32":
                    case "system.int64":
                    case "system.sbyte":
                    case "system.single":
                    case "system.uint16":
                    case "system.uint32":
                    case "system.uint64":
                        e.Left = left;
                        e.Right = right;
                        e.Operator = CodeBinaryOperatorType.ValueEquality;
                        break;

                    case "system.guid":
                        //equals method
                        e.Left = new CodeMethodInvokeExpression(left, "Equals", right);
                        e.Operator = CodeBinaryOperatorType.ValueEquality;
                        e.Right = CodeDomUtilities.CreateCodePrimitiveExpression(true);
                        break;

                    // System.String is not listed above, so it reaches this branch and, once
                    // resolved as a reference type, gets IdentityEquality.
                    default:
                        e.Left = left;
                        e.Right = right;

                        Type type = AssemblyUtilities.GetType(fullTypeName, false);

                        if (type != null && type.IsValueType)
                        {
                            e.Operator = CodeBinaryOperatorType.ValueEquality;
                        }
                        else
                        {
                            e.Operator = CodeBinaryOperatorType.IdentityEquality;
                        }

                        break;
                }
            }

            return e;
        }

        /// <summary>
        /// Creates the as.
        /// </summary>
        /// <param name="codeDomProducer">The code DOM producer.</param>
        /// <param name="rootObject">The root object.</param>
        /// <param name="leftName">The left name.</param>
        /// <param name="rightName">The right name.</param>
        /// <param name="targetTypeName">Name of the target type.</param>
        /// <returns></returns>
        public static CodeStatement CreateVariableAsStatement(CodeDomBaseProducer codeDomProducer, CodeObject rootObject, CodeParameterDeclarationExpressionCollection parameters, string leftName, string rightName, string targetTypeName)
        {
            return CreateVariableAsStatement(codeDomProducer, rootObject, parameters, leftName, rightName, targetTypeName, 0);
        }

        /// <summary>
        /// Creates the variable as statement.
        /// </summary>
        /// <param name="codeDomProducer">The code DOM producer.</param>
        /// <param name="rootObject">The root object.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="leftName">The left name.</param>
        /// <param name="rightName">The right name.</param>
        /// <param name="targetTypeName">Name of the target type.</param>
        /// <param name="indents">The indents.</param>
        /// <returns></returns>
        public static CodeStatement CreateVariableAsStatement(CodeDomBaseProducer codeDomProducer, CodeObject rootObject, CodeParameterDeclarationExpressionCollection parameters, string leftName, string rightName, string targetTypeName, int indents)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (rootObject == null)
            {
                throw new ArgumentNullException("rootObject");
            }

            if (leftName == null)
            {
                throw new ArgumentNullException("leftName");
            }

            if (rightName == null)
            {
                throw new ArgumentNullException("rightName");
            }

            if (targetTypeName == null)
            {
                throw new ArgumentNullException("targetTypeName");
            }

            // Both names become variable references and the target type is referenced by name;
            // CreateAsStatement then picks the form for the language.
            return CreateAsStatement(codeDomProducer, rootObject, parameters, new CodeVariableReferenceExpression(leftName), new CodeVariableReferenceExpression(rightName), new CodeTypeReference(targetTypeName), indents);
        }

        /// <summary>
        /// Adds the argument cast.
        /// </summary>
        /// <param name="codeDomProducer">The code DOM producer.</param>
        /// <param name="rootObject">The root object.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="statements">The statements.</param>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="targetTypeName">Name of the target type.</param>
        public static CodeTryCatchFinallyStatement AddArgumentCast(CodeDomBaseProducer codeDomProducer, CodeObject rootObject, CodeParameterDeclarationExpressionCollection parameters, CodeStatementCollection statements, string variableName, string parameterName, string targetTypeName)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (rootObject == null)
            {
                throw new ArgumentNullException("rootObject");
            }

            if (statements == null)
            {
                throw new ArgumentNullException("statements");
            }

            if (variableName == null)
            {
                throw new ArgumentNullException("variableName");
            }

            if (parameterName == null)
            {
                throw new ArgumentNullException("parameterName");
            }

            if (targetTypeName == null)
            {
                throw new ArgumentNullException("targetTypeName");
            }

            return AddArgumentCast(codeDomProducer, rootObject, parameters, statements, variableName, parameterName, new CodeTypeReference(targetTypeName));
        }

        /// <summary>
        /// Adds the argument cast.
        /// </summary>
        /// <param name="codeDomProducer">The code DOM producer.</param>
        /// <param name="rootObject">The root object.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="statements">The statements.</param>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="targetType">Type of the target.</param>
        public static CodeTryCatchFinallyStatement AddArgumentCast(CodeDomBaseProducer codeDomProducer, CodeObject rootObject, CodeParameterDeclarationExpressionCollection parameters, CodeStatementCollection statements, string variableName, string parameterName, CodeTypeReference targetType)
        {
            // Emits a checked cast of an argument into a new local. The local is declared as null,
            // a try assigns (T)parameter and catches InvalidCastException, then a null check on
            // the local throws ArgumentException naming the parameter. The try statement is
            // returned so callers can add to it.
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (rootObject == null)
            {
                throw new ArgumentNullException("rootObject");
            }

            if (statements == null)
            {
                throw new ArgumentNullException("statements");
            }

            if (variableName == null)
            {
                throw new ArgumentNullException("variableName");
            }

            if (parameterName == null)
            {
                throw new ArgumentNullException("parameterName");
            }

            if (targetType == null)
            {
                throw new ArgumentNullException("targetType");
            }

            // Starting at null means a failed cast or a null argument leaves the local null, which
            // the final check turns into an ArgumentException.
            statements.Add(new CodeVariableDeclarationStatement(targetType, variableName, CodeDomUtilities.CreateCodePrimitiveExpression(null)));

            CodeTryCatchFinallyStatement tryCatch = CreateTryCatchAsStatement(codeDomProducer, rootObject, parameters, new CodeVariableReferenceExpression(variableName), new CodeArgumentReferenceExpression(parameterName), targetType);

            statements.Add(tryCatch);

            statements.Add(CodeDomUtilities.CreateVariableThrowIfNull(variableName, parameterName, typeof(ArgumentException)));

            return tryCatch;
        }

        /// <summary>
        /// Creates the try catch as statement.
        /// </summary>
        /// <param name="codeDomProducer">The code DOM producer.</param>
        /// <param name="rootObject">The root object.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="left">The left expression.</param>
        /// <param name="right">The right expression.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <returns></returns>
        public static CodeTryCatchFinallyStatement CreateTryCatchAsStatement(CodeDomBaseProducer codeDomProducer, CodeObject rootObject, CodeParameterDeclarationExpressionCollection parameters, CodeExpression left, CodeExpression right, CodeTypeReference targetType)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (rootObject == null)
            {
                throw new ArgumentNullException("rootObject");
            }

            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            if (targetType == null)
            {
                throw new ArgumentNullException("targetType");
            }

            // Emulates an "as" cast with a try/catch: the try assigns (T)right to left, and the
            // catch takes InvalidCastException. When the language cannot write a catch without a
            // variable, the clause gets a generated local name and also sets left to null.
            // Otherwise the catch body is empty and left keeps its prior value.
            CodeTryCatchFinallyStatement cast = new CodeTryCatchFinallyStatement();
            CodeCatchClause c = new CodeCatchClause();
            if (!codeDomProducer.DoesLanguageSupportParameterLessCatch)
            {
                c.LocalName = CodeDomUtilities.GetUniqueVariableName(rootObject, parameters, "icex");
                c.Statements.Add(new CodeAssignStatement(left, new CodePrimitiveExpression(null)));
            }
            c.CatchExceptionType = new CodeTypeReference(typeof(InvalidCastException));
            cast.CatchClauses.Add(c);
            cast.TryStatements.Add(new CodeAssignStatement(left, new CodeCastExpression(targetType, right)));
            return cast;
        }

        /// <summary>
        /// Writes the assignment as source text. Visual Basic gives "x = TryCast(obj, Foo)", and
        /// any other language gives "x = obj as Foo;". Only the C# form carries a statement
        /// terminator.
        /// </summary>
        public static string CreateAsSnippetValue(CodeDomBaseProducer codeDomProducer, CodeExpression left, CodeExpression right, CodeTypeReference targetType)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            if (targetType == null)
            {
                throw new ArgumentNullException("targetType");
            }

            if (codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                return GenerateCode(codeDomProducer, left) + " = TryCast(" + GenerateCode(codeDomProducer, right) + ", " + GenerateCode(codeDomProducer, targetType) + ")";
            }

            return GenerateCode(codeDomProducer, left) + " = " + GenerateCode(codeDomProducer, right) + " as " + GenerateCode(codeDomProducer, targetType) + ";";
        }

        public static CodeStatement CreateAsStatement(CodeDomBaseProducer codeDomProducer, CodeObject rootObject, CodeParameterDeclarationExpressionCollection parameters, CodeExpression left, CodeExpression right, CodeTypeReference targetType)
        {
            return CreateAsStatement(codeDomProducer, rootObject, parameters, left, right, targetType, 0);
        }

        /// <summary>
        /// In C#, emits a raw "as" snippet indented by the given number of tabs; other languages
        /// get the try/catch form. UserData records the left side, right side and target type on
        /// the snippet.
        /// </summary>
        public static CodeStatement CreateAsStatement(CodeDomBaseProducer codeDomProducer, CodeObject rootObject, CodeParameterDeclarationExpressionCollection parameters, CodeExpression left, CodeExpression right, CodeTypeReference targetType, int indents)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (rootObject == null)
            {
                throw new ArgumentNullException("rootObject");
            }

            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            if (targetType == null)
            {
                throw new ArgumentNullException("targetType");
            }

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                CodeSnippetStatement s = new CodeSnippetStatement();
                // CodeDOM writes snippet statements without indenting them, so the caller supplies
                // the tabs.
                s.Value = new string('\t', indents) + CreateAsSnippetValue(codeDomProducer, left, right, targetType);
                UserData.SetAsSnippet(s, left, right, targetType);
                return s;
            }

            return CreateTryCatchAsStatement(codeDomProducer, rootObject, parameters, left, right, targetType);
        }

        /// <summary>
        /// Calls the full overload with allowReturnNull false, so a C# null is never returned.
        /// </summary>
        public static CodeExpression GetDefaultValue(CodeDomProducer producer, ITypedObject typedObject)
        {
            return GetDefaultValue(producer, typedObject, false);
        }

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <param name="producer">The code DOM producer.</param>
        /// <param name="typedObject">The typed object.</param>
        /// <returns></returns>
        public static CodeExpression GetDefaultValue(CodeDomProducer producer, ITypedObject typedObject, bool allowReturnNull)
        {
            // Builds the default-value expression for a typed object. Without a model default, a
            // nullable object gives the null literal and any other object gives the type default
            // from the string overload; allowReturnNull turns both cases, and a null typedObject,
            // into a C# null. With a default, enumerations map it to a member and Guid has its own
            // handling; other types use the typed value as a literal, so an Int32 default "5"
            // gives 5.
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (typedObject == null)
            {
                if (allowReturnNull)
                {
                    return null;
                }

                return CodeDomUtilities.CreateCodePrimitiveExpression(null);
            }
            else if (typedObject.DefaultValue == null)
            {
                if (typedObject.IsModelNullable)
                {
                    if (allowReturnNull)
                    {
                        return null;
                    }

                    return CodeDomUtilities.CreateCodePrimitiveExpression(null);
                }

                if (allowReturnNull)
                {
                    return null;
                }

                return GetDefaultValue(producer, typedObject.ClrFullTypeName);
            }

            if (typedObject.IsEnumeration)
            {
                Enumeration enumeration = producer.Project.Enumerations[typedObject.ClrFullTypeName];
                // A default that matches no member falls back to the enumeration's own default.
                EnumerationValue value = enumeration.GetValue(typedObject.TypedDefaultValue);

                if (value == null)
                {
                    return GetDefaultValue(enumeration);
                }

                return CodeDomUtilities.GetEnumValueExpression(enumeration.ClrFullTypeName, value.Name);
            }

            switch (typedObject.ClrFullTypeName.ToLower(CultureInfo.InvariantCulture))
            {
                case "system.guid":

                    // NewGuid, New and GuidNew are matched in any case, so "newguid" also gives
                    // System.Guid.NewGuid().
                    if (string.Compare(typedObject.DefaultValue, "NewGuid", true, CultureInfo.CurrentCulture) == 0 || string.Compare(typedObject.DefaultValue, "New", true, CultureInfo.CurrentCulture) == 0 || string.Compare(typedObject.DefaultValue, "GuidNew", true, CultureInfo.CurrentCulture) == 0)
                    {
                        return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(System.Guid)), "NewGuid");
                    }

                    // Any other Guid text is passed to the Guid constructor in the generated code,
                    // so an ill-formed value fails only when that code runs.
                    return new CodeObjectCreateExpression(typeof(Guid), CodeDomUtilities.CreateCodePrimitiveExpression(typedObject.DefaultValue));
            }

            if (typedObject.TypedDefaultValue == null)
            {
                // When the model gives no typed value for the text, the text itself is inserted as
                // a snippet under a cast to the type, so it must be a valid source expression.
                // DefaultValue "Limits.Max" on an Int32 would give (System.Int32)Limits.Max.
                return new CodeCastExpression(typedObject.ClrFullTypeName, new CodeSnippetExpression(typedObject.DefaultValue));
            }

            return CodeDomUtilities.CreateCodePrimitiveExpression(typedObject.TypedDefaultValue);
        }

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <param name="producer">The code DOM producer.</param>
        /// <param name="dbType">Type of the db.</param>
        /// <returns></returns>
        public static CodeExpression GetDefaultValue(CodeDomProducer producer, DbType dbType)
        {
            // The default for a DbType is computed at generation time by converting null to that
            // type, then emitted as a literal.
            return CodeDomUtilities.CreateCodePrimitiveExpression(ConvertUtilities.ChangeType(null, dbType));
        }

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <param name="producer">The code DOM producer.</param>
        /// <param name="fullTypeName">Full name of the type.</param>
        /// <returns></returns>
        public static CodeExpression GetDefaultValue(CodeDomProducer producer, string fullTypeName)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (fullTypeName == null)
            {
                throw new ArgumentNullException("fullTypeName");
            }

            // Resolves a default by type name. Project enumerations use their default, struct
            // entities give (T)new T(), and other entities and sets give (T)null. The listed
            // built-in types read the persistence defaults. Any other name gives default(T), as
            // System.String does. Built-in names are matched ignoring case.
            Enumeration enumeration = producer.Project.Enumerations[fullTypeName];
            if (enumeration != null)
            {
                return GetDefaultValue(enumeration);
            }

            Entity entity = producer.Project.Entities[fullTypeName];
            if (entity != null)
            {
                if (CodeDomEntity.IsStruct(entity))
                {
                    return new CodeCastExpression(fullTypeName, new CodeObjectCreateExpression(entity.ClrFullTypeName));
                }
                else
                {
                    return new CodeCastExpression(fullTypeName, CodeDomUtilities.CreateCodePrimitiveExpression(null));
                }
            }

            Set set = producer.Project.Sets[fullTypeName];
            if (set != null)
            {
                return new CodeCastExpression(fullTypeName, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            }

            string type;

            switch (fullTypeName.ToLower(CultureInfo.InvariantCulture))
            {
                case "system.boolean":
                    type = "Boolean";
                    break;

                case "system.char":
                    type = "Char";
                    break;

                case "system.byte":
                    type = "Byte";
                    break;

                case "system.datetime":
                    type = "DateTime";
                    break;

                case "system.timespan":
                    type = "TimeSpan";
                    break;

                case "system.decimal":
                    type = "Decimal";
                    break;

                case "system.double":
                    type = "Double";
                    break;

                case "system.int16":
                    type = "Int16";
                    break;

                case "system.int32":
                    type = "Int32";
                    break;

                case "system.int64":
                    type = "Int64";
                    break;

                case "system.sbyte":
                    type = "SByte";
                    break;

                case "system.single":
                    type = "Single";
                    break;

                case "system.uint16":
                    type = "UInt16";
                    break;

                case "system.uint32":
                    type = "UInt32";
                    break;

                case "system.uint64":
                    type = "UInt64";
                    break;

                case "system.guid":
                    type = "Guid";
                    break;

                default:
                    return new CodeDefaultValueExpression(new CodeTypeReference(fullTypeName));
            }

            // Built-in types read the persistence defaults: System.Int32 gives
            // GalreToPersistence.DefaultInt32Value, and System.Guid gives
            // GalreToPersistence.DefaultGuidValue. The type is referenced by its short name, so
            // the generated file must import its namespace.
            return new CodePropertyReferenceExpression(GetPersistenceReferenceExpression(), "Default" + type + "Value");
        }

        /// <summary>
        /// An enumeration without a default gives the underlying value GetUnderlyingTypedValue
        /// returns for null, cast to the enumeration; one with a default gives the named member.
        /// </summary>
        internal static CodeExpression GetDefaultValue(Enumeration enumeration)
        {
            if (enumeration.DefaultValue == null)
            {
                return new CodeCastExpression(new CodeTypeReference(enumeration.ClrFullTypeName), CodeDomUtilities.CreateCodePrimitiveExpression(enumeration.GetUnderlyingTypedValue(null)));
            }

            return CodeDomUtilities.GetEnumValueExpression(enumeration.ClrFullTypeName, enumeration.DefaultValue);
        }

        /// <summary>
        /// Records are read through the lightweight interface when the entity is lightweight or the
        /// method returns a lightweight list, and through the full entity interface otherwise.
        /// </summary>
        internal static CodeTypeReference GetReadRecordInterfaceType(Entity entity, Method method)
        {
            if (entity.IsLightWeight || (method != null && method.ReturnsLightWeightList))
            {
                return new CodeTypeReference(typeof(IGalreToLightEntity));
            }

            return new CodeTypeReference(typeof(IGalreToEntity));
        }

        /// <summary>
        /// Lightweight entities are traced through ITraceable, all others through IGalreToObject.
        /// </summary>
        internal static CodeTypeReference GetTraceInterfaceType(Entity entity)
        {
            if (entity.IsLightWeight)
            {
                return new CodeTypeReference(typeof(ITraceable));
            }

            return new CodeTypeReference(typeof(IGalreToObject));
        }

        /// <summary>
        /// Classifies a type name with three codes: 0 for value types, 1 for reference types and 2
        /// when unknown. Project enumerations, the listed primitives and Guid give 0. Project
        /// entities and sets, string, object and any name ending in "[]" give 1; project entities
        /// give 1 even when generated as structs. "System.Int32[]" gives 1, and an unlisted CLR
        /// name gives 2.
        /// </summary>
        internal static int IsReferenceType(CodeDomProducer producer, string fullTypeName)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (fullTypeName == null)
            {
                throw new ArgumentNullException("fullTypeName");
            }

            Enumeration enumeration = producer.Project.Enumerations[fullTypeName];
            if (enumeration != null)
            {
                return 0;
            }

            Entity entity = producer.Project.Entities[fullTypeName];
            if (entity != null)
            {
                return 1;
            }

            Set set = producer.Project.Sets[fullTypeName];
            if (set != null)
            {
                return 1;
            }

            switch (fullTypeName.ToLower(CultureInfo.InvariantCulture))
            {
                case "system.boolean":
                case "system.char":
                case "system.byte":
                case "system.datetime":
                case "system.timespan":
                case "system.decimal":
                case "system.double":
                case "system.int16":
                case "system.int32":
                case "system.int64":
                case "system.sbyte":
                case "system.single":
                case "system.uint16":
                case "system.uint32":
                case "system.uint64":
                case "system.guid":
                    return 0;

                case "system.string":
                case "system.object":
                    return 1;

                default:
                    if (fullTypeName.EndsWith("[]"))
                    {
                        return 1;
                    }

                    return 2;
            }
        }

        /// <summary>
        /// Joins three names into a flattened property name. For zero-or-one-to-one the related
        /// entity's name comes first; otherwise the relation's property name comes first. Customer,
        /// Orders and Id give "CustomerOrdersId".
        /// </summary>
        internal static string GetRelatedPropertyName(Relation relation, Property relatedProperty)
        {
            if (relation.RelationType == RelationType.ZeroOrOneToOne)
            {
                return relation.RelatedEntity.Name + relation.RelatedProperty.Name + relatedProperty.Name;
            }

            return relation.Property.Name + relation.RelatedProperty.Name + relatedProperty.Name;
        }

        /// <summary>
        /// Same scheme as GetRelatedPropertyName, starting from the parameter name of the entity or
        /// property.
        /// </summary>
        internal static string GetRelatedPropertyParameterName(Relation relation, Property relatedProperty)
        {
            if (relation.RelationType == RelationType.ZeroOrOneToOne)
            {
                return relation.RelatedEntity.ParameterName + relation.RelatedProperty.Name + relatedProperty.Name;
            }

            return relation.Property.ParameterName + relation.RelatedProperty.Name + relatedProperty.Name;
        }

        /// <summary>
        /// Same scheme again, starting from the private member name.
        /// </summary>
        internal static string GetRelatedPropertyPrivateMemberName(Relation relation, Property relatedProperty)
        {
            if (relation.RelationType == RelationType.ZeroOrOneToOne)
            {
                return relation.RelatedEntity.PrivateMemberName + relation.RelatedProperty.Name + relatedProperty.Name;
            }

            return relation.Property.PrivateMemberName + relation.RelatedProperty.Name + relatedProperty.Name;
        }

        /// <summary>
        /// An unspecified property is named after the related entity of its relation rather than by
        /// its own name.
        /// </summary>
        private static string GetLoadPropertyName(Property property)
        {
            if (property.IsUnspecified)
            {
                return property.ProjectRelation.RelatedEntity.Name;
            }

            return property.Name;
        }

        /// <summary>
        /// Zero-or-one-to-one loads use the related entity's type; other relations use the
        /// property's type.
        /// </summary>
        internal static string GetLoadTypeName(Relation relation)
        {
            if (relation.RelationType == RelationType.ZeroOrOneToOne)
            {
                return relation.RelatedEntity.ClrFullTypeName;
            }

            return relation.Property.ClrFullTypeName;
        }

        /// <summary>
        /// Gets the name of the load parameter.
        /// </summary>
        /// <param name="relation">The relation.</param>
        /// <returns></returns>
        public static string GetLoadParameterName(Relation relation)
        {
            if (relation == null)
            {
                throw new ArgumentNullException("relation");
            }

            // Takes the parameter name from the same source GetLoadTypeName uses for the type.
            if (relation.RelationType == RelationType.ZeroOrOneToOne)
            {
                return relation.RelatedEntity.ParameterName;
            }

            return relation.Property.ParameterName;
        }

        /// <summary>
        /// The suffix is the load name of the property followed by that of the related property,
        /// for either relation type.
        /// </summary>
        internal static string GetLoadSuffix(Relation relation)
        {
            if (relation.RelationType == RelationType.ZeroOrOneToOne)
            {
                return GetLoadPropertyName(relation.Property) + GetLoadPropertyName(relation.RelatedProperty);
            }

            return GetLoadPropertyName(relation.Property) + GetLoadPropertyName(relation.RelatedProperty);
        }

        /// <summary>
        /// Gets the name of the relation container property..
        /// </summary>
        /// <param name="relation">The relation.</param>
        /// <returns></returns>
        public static string GetRelationPropertyName(Relation relation)
        {
            if (relation == null)
            {
                throw new ArgumentNullException("relation");
            }

            // Joins the related property name, the related entity name and the load name of the
            // property, for either relation type: Orders, Order and Customer give
            // "OrdersOrderCustomer".
            if (relation.RelationType == RelationType.ZeroOrOneToOne)
            {
                return relation.RelatedProperty.Name + relation.RelatedEntity.Name + GetLoadPropertyName(relation.Property);
            }

            return relation.RelatedProperty.Name + relation.RelatedEntity.Name + GetLoadPropertyName(relation.Property);
        }

        /// <summary>
        /// Gets the name of the private member for the relation container property..
        /// </summary>
        /// <param name="relation">The relation.</param>
        /// <returns></returns>
        public static string GetRelationPropertyPrivateMemberName(Relation relation)
        {
            if (relation == null)
            {
                throw new ArgumentNullException("relation");
            }

            return ConvertUtilities.PrivateMemberCamel(GetRelationPropertyName(relation));
        }

        /// <summary>
        /// Determines whether the column is a table type column..
        /// </summary>
        /// <param name="column">The column to test.</param>
        /// <returns></returns>
        public static bool IsTableTypeColumn(Column column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            // A column without a property always counts. Otherwise the property's tableTypeColumn
            // attribute decides, defaulting to true, so only an explicit false excludes a column.
            if (column.Property == null)
            {
                return true; // forecefully true
            }

            return XmlUtilities.GetAttribute<bool>(column.Property.Element, "tableTypeColumn", SqlServerProducerNamespaceUri, true, null);
        }

        /// <summary>
        /// Returns the position of the property's column in EnumerateTableTypeColumns order, or -1
        /// when it is not there. CreateProperty uses this position as the argument of the
        /// user-defined member attribute. Each call walks the sequence from the start.
        /// </summary>
        public static int GetTableTypeColumnIndex(Property property)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            int index = 0;

            foreach (Column column in EnumerateTableTypeColumns(property.Entity))
            {
                if (column == property.Column)
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        /// <summary>
        /// The null check runs as soon as the method is called, because this wrapper is not itself
        /// an iterator; the iterator below starts only when the sequence is enumerated.
        /// </summary>
        public static IEnumerable<Column> EnumerateTableTypeColumns(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            return EnumerateTableTypeColumns(entity, entity);
        }

        /// <summary>
        /// Yields the columns of an entity's table type in order: base entity columns first, then
        /// this entity's own, then, at the outermost level only, the root table's type-name column
        /// and row-version column. Each enumeration recomputes the sequence.
        /// </summary>
        private static IEnumerable<Column> EnumerateTableTypeColumns(Entity rootEntity, Entity entity)
        {
            // An entity whose BaseEntity is itself is treated as having no base, which stops the
            // recursion.
            bool throughInheritance = entity.BaseEntity != entity && entity.BaseEntity != null;

            if (throughInheritance)
            {
                // first base columns:
                foreach (Column column in EnumerateTableTypeColumns(rootEntity, entity.BaseEntity))
                {
                    yield return column;
                }
            }

            // Without a table or columns, the sequence ends here after any base columns, and the
            // root extras are not added either.
            if (entity.Table == null || entity.Table.Columns.Count == 0)
            {
                yield break;
            }

            foreach (Column column in entity.Table.Columns)
            {
                // When inheriting, primary-key columns are skipped because the base entity's part
                // of the sequence already includes its key.
                if (throughInheritance && column.IsPrimaryKey)
                {
                    continue;
                }

                // Type-name and row-version columns are skipped here and emitted once at the end
                // from the root table. Columns that IsTableTypeColumn rejects are dropped.
                if (column.IsTypeName || column.IsRowVersion || !IsTableTypeColumn(column))
                {
                    continue;
                }

                // emit current column
                yield return column;
            }

            // Only the outermost call adds these columns, so a recursive call for a base entity
            // does not emit them twice.
            if (rootEntity == entity)
            {
                if (entity.Table.RootTable != null)
                {
                    if (entity.Table.RootTable.TypeNameColumn != null)
                    {
                        yield return entity.Table.RootTable.TypeNameColumn;
                    }
                }

                if (entity.Table.RootTable != null)
                {
                    if (entity.Table.RootTable.RowVersionColumn != null)
                    {
                        yield return entity.Table.RootTable.RowVersionColumn;
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the specified parameter is an array.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="checkDataType">if set to <c>true</c> , checks the data type.</param>
        /// <returns></returns>
        public static bool IsArray(string producerNamespaceuri, Parameter parameter, bool checkDataType)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            // Decides whether a procedure parameter is an array. Without a method parameter, the
            // parameter's own flag is returned. Otherwise the default is true for set-typed
            // parameters and the parameter's flag for others. With checkDataType, a string[]
            // parameter lacking a dataType attribute defaults to false instead. An isArray
            // attribute on the element overrides the default in every case.
            if (parameter.MethodParameter == null)
            {
                return parameter.IsArray;
            }

            bool defaultValue;
            if (parameter.MethodParameter.ProjectSet != null)
            {
                defaultValue = true;
            }
            else
            {
                defaultValue = parameter.IsArray;
            }

            if (checkDataType && parameter.MethodParameter.ClrFullTypeName == typeof(string[]).FullName)
            {
                XmlAttribute typeAttribute = null;
                // dataType is matched by local name, in any namespace.
                foreach (XmlAttribute attribute in parameter.MethodParameter.Element.Attributes)
                {
                    if (attribute.LocalName == "dataType")
                    {
                        typeAttribute = attribute;
                        break;
                    }
                }

                if (typeAttribute == null)
                {
                    // keep old behavior (back compatibility) - a method parameter with a type of string[] and no "dataType" is not considered an array
                    defaultValue = false;
                }
            }

            // With no producer namespace, isArray is read without a namespace; otherwise only the
            // attribute in that namespace counts.
            if (string.IsNullOrEmpty(producerNamespaceuri))
            {
                return XmlUtilities.GetAttribute(parameter.MethodParameter.Element, "isArray", defaultValue);
            }
            return XmlUtilities.GetAttribute<bool>(parameter.MethodParameter.Element, "isArray", producerNamespaceuri, defaultValue, null);
        }

        /// <summary>
        /// Adds the parameter.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="persistence">The persistence.</param>
        /// <param name="statements">The statements.</param>
        /// <param name="name">The name.</param>
        /// <param name="dbType">Type of the db.</param>
        /// <param name="value">The value.</param>
        /// <param name="enumeration">The enumeration.</param>
        /// <param name="property">The property.</param>
        /// <param name="usePersistenceDefaultValue">if set to <c>true</c> [use persistence default value].</param>
        /// <param name="modelNullable">if set to <c>true</c> [model nullable].</param>
        /// <param name="isArray">if set to <c>true</c> the parameter is an array.</param>
        internal static void AddParameter(CodeDomProducer producer, CodeVariableDeclarationStatement persistence, CodeStatementCollection statements, string name, DbType dbType, CodeExpression value, Enumeration enumeration, Property property, bool usePersistenceDefaultValue, bool modelNullable, bool isArray, ITypedObject typedObject)
        {
            // Passes no explicit default value.
            AddParameter(producer, persistence, statements, name, dbType, value, enumeration, property, null, usePersistenceDefaultValue, modelNullable, isArray, typedObject);
        }

        internal static string NormalizeParameterName(string name)
        {
            // normalize the name
            name = ConvertUtilities.GetValidIdentifier(name);

            if (!name.StartsWith("@"))
            {
                return "@" + name;
            }

            return name;
        }

        /// <summary>
        /// Adds the parameter.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="persistence">The persistence.</param>
        /// <param name="statements">The statements.</param>
        /// <param name="name">The name.</param>
        /// <param name="dbType">Type of the db.</param>
        /// <param name="value">The value.</param>
        /// <param name="enumeration">The enumeration.</param>
        /// <param name="property">The property.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="usePersistenceDefaultValue">if set to <c>true</c> [use persistence default value].</param>
        /// <param name="modelNullable">if set to <c>true</c> [model nullable].</param>
        /// <param name="isArray">if set to <c>true</c> the parameter is an array.</param>
        internal static void AddParameter(CodeDomProducer producer, CodeVariableDeclarationStatement persistence, CodeStatementCollection statements, string name, DbType dbType, CodeExpression value, Enumeration enumeration, Property property, CodeExpression defaultValue, bool usePersistenceDefaultValue, bool modelNullable, bool isArray, ITypedObject typedObject)
        {
            // value is required. The normalized name becomes a string literal for the main
            // overload.
            if (value == null)
            {
                throw new CodeFluentInternalException();
            }

            name = NormalizeParameterName(name);

            AddParameter(producer, persistence, statements, CodeDomUtilities.CreateCodePrimitiveExpression(name), dbType, value, enumeration, property, defaultValue, usePersistenceDefaultValue, modelNullable, isArray, typedObject);
        }

        /// <summary>
        /// Starts from what the CLR type says and lets an isEnum attribute on the element override
        /// it. The answer is Unknown when the type cannot be loaded and no attribute is given.
        /// </summary>
        public static UnknownBoolean IsEnum(ITypedObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            UnknownBoolean ub = IsEnum(obj.ClrFullTypeName);

            return (UnknownBoolean)(XmlUtilities.GetAttribute(obj.Element, "isEnum", ModelProducerNamespaceUri, (Enum)ub));
        }

        /// <summary>
        /// Returns Unknown when the name does not resolve, and otherwise True or False from
        /// Type.IsEnum.
        /// </summary>
        public static UnknownBoolean IsEnum(string fullTypeName)
        {
            if (fullTypeName == null)
            {
                throw new ArgumentNullException("fullTypeName");
            }

            Type type = AssemblyUtilities.GetType(fullTypeName, false);
            if (type == null)
            {
                return UnknownBoolean.Unknown;
            }

            if (!type.IsEnum)
            {
                return UnknownBoolean.False;
            }

            return UnknownBoolean.True;
        }

        /// <summary>
        /// Maps data parameter directions to CodeDOM: Output and ReturnValue become out,
        /// InputOutput becomes ref, and Input, like any other value, becomes in.
        /// </summary>
        public static FieldDirection FieldDirectionFromParameterDirection(ParameterDirection direction)
        {
            switch (direction)
            {
                case ParameterDirection.Output:
                case ParameterDirection.ReturnValue:
                    return FieldDirection.Out;

                case ParameterDirection.InputOutput:
                    return FieldDirection.Ref;
            }

            return FieldDirection.In;
        }

        /// <summary>
        /// Lets model attributes replace the standard parameter call. parameterTypeName comes
        /// first: it emits persistence.AddConvertedParameter(name, value, typeof(T)) with the type
        /// name resolved by the project. Failing that, a language-specific addParameterExpression
        /// is used as a raw snippet. Returns true when either one was emitted.
        /// </summary>
        private static bool AddCustomParameter(CodeDomProducer producer, CodeVariableDeclarationStatement persistence, CodeStatementCollection statements, CodeExpression name, CodeExpression value, ITypedObject to)
        {
            string parameterTypeName = XmlUtilities.GetAttribute<string>(to.Element, "parameterTypeName", ModelProducerNamespaceUri, null, null);
            if (!string.IsNullOrEmpty(parameterTypeName))
            {
                parameterTypeName = to.Project.ResolveClrFullTypeName(parameterTypeName);
                statements.Add(
                                new CodeExpressionStatement(
                                    new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), "AddConvertedParameter", name, value, new CodeTypeOfExpression(parameterTypeName))));
                return true;
            }

            string addParameterExpression = GetLanguageAttribute(to.Element, producer.LanguageCode, "addParameterExpression", ModelProducerNamespaceUri, (string)null);
            if (!string.IsNullOrEmpty(addParameterExpression))
            {
                // string.Format replaces {0} with the typed object's string form, so any literal
                // brace in the expression must be doubled or the formatting throws.
                addParameterExpression = string.Format(addParameterExpression, to);
                // The expression overload of Add wraps the snippet in an expression statement.
                statements.Add(new CodeSnippetExpression(addParameterExpression));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the parameter.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="persistence">The persistence.</param>
        /// <param name="statements">The statements.</param>
        /// <param name="name">The name.</param>
        /// <param name="dbType">Type of the db.</param>
        /// <param name="value">The value.</param>
        /// <param name="enumeration">The enumeration.</param>
        /// <param name="property">The property.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="usePersistenceDefaultValue">if set to <c>true</c> [use persistence default value].</param>
        /// <param name="modelNullable">if set to <c>true</c> [model nullable].</param>
        internal static void AddParameter(CodeDomProducer producer, CodeVariableDeclarationStatement persistence, CodeStatementCollection statements, CodeExpression name, DbType dbType, CodeExpression value, Enumeration enumeration, Property property, CodeExpression defaultValue, bool usePersistenceDefaultValue, bool modelNullable, bool isArray, ITypedObject typedObject)
        {
            // Emits the persistence call that adds one parameter. Custom attributes are tried
            // first, and when both a property and a typed object are given, only the property's
            // element is checked. Otherwise the method picks a base name, then adds suffixes for
            // enums and serialized objects, casts enum values for Visual Basic, applies any
            // rename, and gives output and input-output method parameters their own forms.
            // persistence must be the declaration added by AddPrepareCommand.
            if (property != null)
            {
                if (AddCustomParameter(producer, persistence, statements, name, value, property))
                {
                    return;
                }
            }
            else if (typedObject != null)
            {
                if (AddCustomParameter(producer, persistence, statements, name, value, typedObject))
                {
                    return;
                }
            }

            // A null default for a DbType that cannot hold null is replaced by that type's
            // default.
            if (defaultValue is CodePrimitiveExpression dv)
            {
                if (dv.Value == null)
                {
                    if (!GalreToPersistence.CanValueBeNull(dbType))
                    {
                        defaultValue = GetDefaultValue(producer, dbType);
                    }
                }
            }

            CodeExpression[] parameters = new CodeExpression[] { name, value };

            string methodName;
            bool useOverload;

            // With persistence defaults off, a non-nullable value uses AddRawParameter, a nullable
            // array uses AddArrayParameter and a nullable scalar uses AddParameter. With defaults
            // on, arrays use AddArrayParameter and everything else uses AddParameter. useOverload
            // true means the default-value branches below leave the call as (name, value).
            if ((property != null && !property.MustUsePersistenceDefaultValue) || !usePersistenceDefaultValue)
            {
                if (!modelNullable)
                {
                    useOverload = true;
                    methodName = "AddRawParameter";
                }
                else
                {
                    if (isArray)
                    {
                        useOverload = true;
                        methodName = "AddArrayParameter";
                    }
                    else
                    {
                        useOverload = false;
                        methodName = "AddParameter";
                    }
                }
            }
            else
            {
                if (isArray)
                {
                    useOverload = true;
                    methodName = "AddArrayParameter";
                }
                else
                {
                    useOverload = false;
                    methodName = "AddParameter";
                }
            }

            CodeExpression enumDefaultValue;
            Type enumType;

            // Covers enums handled by the provider: a non-nullable project enumeration, or a typed
            // object whose CLR type is an enum. The suffix names the underlying type, so for an
            // Int32 enumeration AddParameter becomes AddParameterEnumInt32. The enum default is
            // appended only when useOverload is false.
            if ((enumeration != null && !modelNullable) || (typedObject is ITypedObject && IsEnum((ITypedObject)typedObject) == UnknownBoolean.True))
            {
                // raw method, since this type is already handled by the provider (the type will be translated to an integer like int32)
                if (enumeration == null)
                {
                    enumType = AssemblyUtilities.GetType(typedObject.ClrFullTypeName);
                    methodName += "Enum" + Enum.GetUnderlyingType(enumType).Name;
                    // For a CLR enum the default is new T(), the zero value.
                    enumDefaultValue = new CodeObjectCreateExpression(enumType);
                }
                else
                {
                    methodName += "Enum" + enumeration.UnderlyingType.Name;
                    enumDefaultValue = GetDefaultValue(enumeration);
                }

                if (!useOverload)
                {
                    parameters = new CodeExpression[] { name, value, enumDefaultValue };
                }
            }
            else if (property != null && property.UIType == UIType.XmlDocument)
            {
                // Properties shown as XML documents use AddParameterXml with the plain (name,
                // value) arguments.
                methodName = "AddParameterXml";
            }
            else
            {
                bool serializedAsObject = false;

                if (property != null)
                {
                    // The serialized-object form applies when the value is non-nullable or the
                    // property is an other type. The property must also be an other type or a
                    // project type without relation, and have a serialization mode bit set. The
                    // call then also passes the type and the mode.
                    if (!modelNullable || property.IsOtherType)
                    {
                        if (property.IsOtherType || (property.IsProjectType && property.ProjectRelation == null))
                        {
                            if ((property.PersistenceSerializationMode & PersistenceSerializationMode.All) != 0)
                            {
                                // Otherwise, parameter is serialized with generic xml parameter
                                // ex: AddParameterObjectArray
                                methodName += "Object";
                                parameters = new CodeExpression[] { name, value, new CodeTypeOfExpression(NormalizeTypeName(producer.LanguageCode, property.ClrFullTypeName)), CodeDomUtilities.GetEnumValueExpression(typeof(PersistenceSerializationMode), property.PersistenceSerializationMode.ToString()) };
                                // forces an overload
                                serializedAsObject = true;
                            }
                        }
                    }
                }

                if (!serializedAsObject)
                {
                    // A non-nullable DbType.Object value gets the Object suffix but no default.
                    if (dbType == DbType.Object && !modelNullable)
                    {
                        methodName += "Object";
                    }
                    else
                    {
                        // A default is appended only to non-overloaded, non-nullable calls: an
                        // explicit default first, and otherwise the property's model default.
                        if (defaultValue != null)
                        {
                            if (!useOverload && !modelNullable)
                            {
                                parameters = new CodeExpression[] { name, value, CodeDomUtilities.GetCastExpression(defaultValue) };
                            }
                        }
                        else if (property != null && property.DefaultValue != null)
                        {
                            if (!useOverload && !modelNullable)
                            {
                                if (property.IsEntity)
                                {
                                    parameters = new CodeExpression[] { name, value };
                                    // keeps the default behavior, see GalreToPersistence.AddParameter(string name, DbType dataType, object value)
                                }
                                else
                                {
                                    parameters = new CodeExpression[] { name, value, CodeDomUtilities.GetCastExpression(GetDefaultValue(producer, property)) };
                                }
                            }
                        }
                    }
                }
            }

            // For Visual Basic, AddRawParameter values of enumeration type are cast first. A
            // project enumeration is cast to its underlying type, and an existing CLR enum to its
            // underlying integer type.
            if (producer.LanguageCode == LanguageCode.VisualBasic)
            {
                if ((property != null) && (methodName == "AddRawParameter"))
                {
                    if (property.ProjectEnumeration != null)
                    {
                        // This is for VB.NET
                        Enumeration enumTypeName = property.ProjectEnumeration;
                        value = new CodeCastExpression(enumTypeName.UnderlyingType, value);
                        parameters = new CodeExpression[] { name, value };
                    }
                    else if (property.ExistingEnumerationType != null)
                    {
                        Type enumTypeName = property.ExistingEnumerationType;
                        value = new CodeCastExpression(Enum.GetUnderlyingType(enumTypeName), value);
                        parameters = new CodeExpression[] { name, value };
                    }
                }
            }

            // addParameterMethodName replaces the computed name but keeps the argument list built
            // above. The property's element is read in preference to the typed object's.
            string customizedMethodName = null;
            if (property != null)
            {
                customizedMethodName = XmlUtilities.GetAttribute<string>(property.Element, "addParameterMethodName", ModelProducerNamespaceUri, null, null);
            }
            else if (typedObject != null)
            {
                customizedMethodName = XmlUtilities.GetAttribute<string>(typedObject.Element, "addParameterMethodName", ModelProducerNamespaceUri, null, null);
            }

            customizedMethodName = customizedMethodName.Nullify(true);

            if (customizedMethodName != null)
            {
                methodName = customizedMethodName;
            }

            // Direction applies only when the typed object is a method parameter.
            MethodParameter ic = typedObject as MethodParameter;
            if (ic != null)
            {
                if (ic.Direction != ParameterDirection.Input)
                {
                    if (ic.Direction == ParameterDirection.InputOutput)
                    {
                        // For input-output parameters, the add call is wrapped in
                        // persistence.SetRefParameter(...) with its arguments unchanged.
                        statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), "SetRefParameter", new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), methodName, parameters)));
                        return;
                    }
                    else
                    {
                        // Output and return-value parameters pass no value. The call is
                        // AddParameterWithDirection(name, DbType.X, ParameterDirection.Y), and its
                        // second argument holds the DbType.
                        CodeExpression directionExpression = CodeDomUtilities.GetEnumValueExpression(dbType);
                        parameters = new CodeExpression[] { name, directionExpression, CodeDomUtilities.GetEnumValueExpression(ic.Direction) };
                        statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), "AddParameterWithDirection", parameters));
                        return;
                    }
                }
            }

            // Input parameters, and anything that is not a method parameter, get the call built
            // above.
            statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), methodName, parameters));
        }

        /// <summary>
        /// Adds the code that reads a parameter value.
        /// </summary>
        /// <param name="argumentName">The name of the variable receiving the value.</param>
        /// <param name="parameterName">The parameter name.</param>
        /// <param name="persistenceName">The persistence variable name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="statements">The statements.</param>
        public static void AddGetParameterValue(string argumentName, string parameterName, string persistenceName, CodeExpression defaultValue, CodeStatementCollection statements)
        {
            if (argumentName == null)
            {
                throw new ArgumentNullException("argumentName");
            }

            if (parameterName == null)
            {
                throw new ArgumentNullException("parameterName");
            }

            if (persistenceName == null)
            {
                throw new ArgumentNullException("persistenceName");
            }

            if (statements == null)
            {
                throw new ArgumentNullException("statements");
            }

            // Emits argument = persistence.GetParameterValue("param", default). The target must
            // already be declared.
            statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(argumentName), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistenceName), "GetParameterValue", new CodePrimitiveExpression(parameterName), defaultValue)
            ));
        }

        /// <summary>
        /// Determines whether the given method is a paged method.
        /// </summary>
        /// <param name="method">The method to test.</param>
        /// <returns></returns>
        public static bool IsPagedMethod(CodeMemberMethod method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // A method counts as paged when its first three parameters are int, int and
            // PageOptions, in that order. Parameter names and any later parameters are not
            // checked, and a method with fewer than three parameters is not paged.
            if (method.Parameters.Count < 3)
            {
                return false;
            }

            if (!CodeDomUtilities.IsSame(method.Parameters[0].Type, typeof(int)))
            {
                return false;
            }

            if (!CodeDomUtilities.IsSame(method.Parameters[1].Type, typeof(int)))
            {
                return false;
            }

            if (!CodeDomUtilities.IsSame(method.Parameters[2].Type, typeof(PageOptions)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the procedure full name expression.
        /// </summary>
        /// <param name="procedure">The procedure.</param>
        /// <returns></returns>
        public static CodeExpression GetProcedureFullNameExpression(Procedure procedure)
        {
            if (procedure == null)
            {
                throw new ArgumentNullException("procedure");
            }

            // Returns the procedure name as a literal only when it differs from the package key
            // name, separator and intra-package name joined together. Null means the joined form
            // already is the name, and AddPrepareCommand then leaves that argument out.
            string procedureNameToCompare = procedure.Package.KeyName + GalreToConfiguration.PackageSeparator + procedure.IntraPackageName;
            if (procedureNameToCompare != procedure.Name)
            {
                return new CodePrimitiveExpression(procedure.Name);
            }

            return null;
        }

        /// <summary>
        /// Adds the prepare command.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="statements">The statements.</param>
        /// <param name="procedure">The procedure.</param>
        internal static CodeVariableDeclarationStatement AddPrepareCommand(CodeDomProducer producer, CodeTypeMember member, CodeStatementCollection statements, Procedure procedure, string store, string schema)
        {
            // Builds the literal arguments of CreateStoredProcedureCommand from the procedure.
            CodeExpression packageReference = new CodePrimitiveExpression(procedure.IntraPackageName);
            CodeExpression schemaReference;
            // The schema is passed only when one is given and the producer appends schemas;
            // otherwise a null literal keeps its position.
            if (schema == null || !producer.MustAppendSchema)
            {
                schemaReference = new CodePrimitiveExpression(null);
            }
            else
            {
                schemaReference = new CodePrimitiveExpression(schema);
            }

            CodeExpression packageNameExpr = new CodePrimitiveExpression(procedure.Package.Name);

            return AddPrepareCommand(producer, member, statements, schemaReference, packageNameExpr, packageReference, GetProcedureFullNameExpression(procedure), store);
        }

        /// <summary>
        /// The declaration is returned without being added, so the caller places it.
        /// </summary>
        internal static CodeVariableDeclarationStatement GetPersistenceDeclaration(CodeDomProducer producer, CodeTypeMember member, string store)
        {
            return CodeDomUtilities.GetUniqueVariable(member, GetPersistenceReference(producer), PersistenceVariableName, GetPersistencePropertyReference(producer.Project, store));
        }

        /// <summary>
        /// Adds the persistence declaration and then
        /// persistence.CreateStoredProcedureCommand(schema, package, name[, fullName]). It returns
        /// the declaration so later helpers can refer to the local by name.
        /// </summary>
        private static CodeVariableDeclarationStatement AddPrepareCommand(CodeDomProducer producer, CodeTypeMember member, CodeStatementCollection statements, CodeExpression schemaProcedureExpression, CodeExpression packageProcedureExpression, CodeExpression intraPackageNameProcedureExpression, CodeExpression fullNameExpression, string store)
        {
            CodeVariableDeclarationStatement persistence = CodeDomUtilities.GetUniqueVariable(member, GetPersistenceReference(producer), PersistenceVariableName, GetPersistencePropertyReference(producer.Project, store));

            statements.Add(persistence);

            List<CodeExpression> arguments = new List<CodeExpression>();
            arguments.Add(schemaProcedureExpression);
            arguments.Add(packageProcedureExpression);
            arguments.Add(intraPackageNameProcedureExpression);

            if (fullNameExpression != null)
            {
                arguments.Add(fullNameExpression);
            }

            statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), "CreateStoredProcedureCommand", arguments.ToArray()));

            return persistence;
        }

        internal static void AddCompleteCommand(CodeDomProducer producer, CodeStatementCollection statements, CodeVariableDeclarationStatement persistence)
        {
            statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), "CompleteCommand"));
        }

        /// <summary>
        /// Static form that identifies the store through its field on the project constants type
        /// instead of a persistence local.
        /// </summary>
        internal static void AddCompleteCommand(CodeDomProducer producer, CodeStatementCollection statements, string store)
        {
            statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(GalreToPersistence)), "CompleteCommand",
                new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(CodeDomLocal.GetConstantsTypeName(producer.Project)),
                    CodeDomLocal.GetStoreFieldName(store))));
        }

        /// <summary>
        /// Adds the execute non query call.
        /// </summary>
        /// <param name="persistence">The persistence variable.</param>
        /// <param name="statements">The statements.</param>
        internal static void AddExecuteNonQuery(CodeVariableDeclarationStatement persistence, CodeStatementCollection statements)
        {
            // The call's result is discarded.
            statements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), "ExecuteNonQuery")));
        }

        /// <summary>
        /// Adds the execute reader call.
        /// </summary>
        /// <param name="persistence">The persistence variable.</param>
        /// <param name="statements">The statements.</param>
        /// <param name="variableName">Name of the variable.</param>
        internal static void AddExecuteReader(CodeVariableDeclarationStatement persistence, CodeStatementCollection statements, string variableName)
        {
            // The target variable must already be declared by the caller.
            statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(variableName), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), "ExecuteReader")));
        }

        /// <summary>
        /// Adds the execute scalar call.
        /// </summary>
        /// <param name="persistence">The persistence variable.</param>
        /// <param name="statements">The statements.</param>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="parameter">The argument passed to the call.</param>
        internal static void AddExecuteScalar(CodeVariableDeclarationStatement persistence, CodeStatementCollection statements, string variableName, CodeExpression parameter)
        {
            // The scalar result is assigned to the variable, which must already exist.
            statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(variableName), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), "ExecuteScalar", parameter)));
        }

        /// <summary>
        /// Gets the current user name expression.
        /// </summary>
        /// <returns></returns>
        public static CodeExpression GetCurrentUserNameExpression(CodeDomProducer producer, CodeVariableDeclarationStatement persistence)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (persistence == null)
            {
                throw new ArgumentNullException(PersistenceVariableName);
            }

            // Emits persistence.Context.User.Name.
            return new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(persistence.Name), "Context"), "User"), "Name");
        }

        public static CodeTypeReferenceExpression GetUtilityReferenceExpression()
        {
            // Referenced by its short name, so the generated file needs the ConvertUtilities
            // namespace imported.
            return new CodeTypeReferenceExpression("ConvertUtilities");
        }

        internal static CodeTypeReferenceExpression GetPersistenceReferenceExpression()
        {
            // Short-name reference, unlike GetPersistenceReference below, which builds from
            // typeof.
            return new CodeTypeReferenceExpression(typeof(GalreToPersistence).Name);
        }

        /// <summary>
        /// Gets the persistence reference.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <returns></returns>
        internal static CodeTypeReference GetPersistenceReference(CodeDomProducer producer)
        {
            return new CodeTypeReference(typeof(GalreToPersistence));
        }

        /// <summary>
        /// Gets the name of the proxy store.
        /// </summary>
        public static CodeFieldReferenceExpression GetProxyStoreName(Project project, Entity entity)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            string store;

            // Uses the entity's store, or the project's default store when the entity has none, to
            // select a field on the proxy constants type.
            if (entity.Store == null)
            {
                store = project.DefaultStore.Name;
            }
            else
            {
                store = entity.Store.Name;
            }

            return new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(CodeDomLocal.GetConstantsProxyTypeName(project)), CodeDomLocal.GetStoreFieldName(store));
        }

        /// <summary>
        /// Gets the model context.
        /// </summary>
        /// <returns></returns>
        public static CodeMethodInvokeExpression GetContext(Project project, Entity entity)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Picks the entity's store or the project default, then defers to the store overload.
            if (entity.Store == null)
            {
                return GetContext(project, project.DefaultStore.Name);
            }
            else
            {
                return GetContext(project, entity.Store.Name);
            }
        }

        /// <summary>
        /// Gets the model context.
        /// </summary>
        /// <returns></returns>
        public static CodeMethodInvokeExpression GetContext(Project project, string store)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            // A null or empty store means the project's default store. Emits
            // GalreToContext.Get(<constants type>.<store field>).
            if (string.IsNullOrEmpty(store))
            {
                store = project.DefaultStore.Name;
            }

            return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression("GalreToContext"), "Get", new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(CodeDomLocal.GetConstantsTypeName(project)), CodeDomLocal.GetStoreFieldName(store)));
        }

        /// <summary>
        /// Gets the proxy context.
        /// </summary>
        /// <returns></returns>
        public static CodeMethodInvokeExpression GetProxyContext(Project project, Entity entity)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Proxy twin of GetContext: the same store choice, with the field read from the proxy
            // constants type.
            if (entity.Store == null)
            {
                return GetProxyContext(project, project.DefaultStore.Name);
            }
            else
            {
                return GetProxyContext(project, entity.Store.Name);
            }
        }

        /// <summary>
        /// Gets the proxy context.
        /// </summary>
        /// <returns></returns>
        public static CodeMethodInvokeExpression GetProxyContext(Project project, string store)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (string.IsNullOrEmpty(store))
            {
                store = project.DefaultStore.Name;
            }

            return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression("GalreToContext"), "Get", new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(CodeDomLocal.GetConstantsProxyTypeName(project)), CodeDomLocal.GetStoreFieldName(store)));
        }

        /// <summary>
        /// Gets the persistence property reference.
        /// </summary>
        /// <returns></returns>
        internal static CodePropertyReferenceExpression GetPersistencePropertyReference(Project project, string store)
        {
            // Emits GalreToContext.Get(<constants type>.<store field>).Persistence, with
            // GalreToContext written by its short name.
            return new CodePropertyReferenceExpression(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(GalreToContext).Name), "Get", new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(CodeDomLocal.GetConstantsTypeName(project)), CodeDomLocal.GetStoreFieldName(store))), "Persistence");
        }

        /// <summary>
        /// Creates a shadow property..
        /// </summary>
        /// <param name="codeDomProducer"></param>
        /// <param name="propertyDefinition"></param>
        public static void AddShadowProperty(CodeDomProducer codeDomProducer, PropertyDefinition propertyDefinition)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (propertyDefinition == null)
            {
                throw new ArgumentNullException("propertyDefinition");
            }

            if (propertyDefinition.PrivateField == null)
            {
                throw new ArgumentException(null, "propertyDefinition");
            }

            // Creates a shadow copy of a property without adding it to any type: a private field,
            // plus a public non-virtual read-only property that returns the field and is marked
            // XmlIgnore. Names come from ShadowPropertyFormat: with a format "{0}Old", property
            // Name gives NameOld, and the field name is PrivateMemberCamel of the formatted
            // private field name. The definition must already have its private field and getter.
            propertyDefinition.ShadowPrivateField = new CodeMemberField(propertyDefinition.PrivateField.Type, ConvertUtilities.PrivateMemberCamel(string.Format(CultureInfo.InvariantCulture, codeDomProducer.ShadowPropertyFormat, propertyDefinition.PrivateField.Name)));
            // The same initializer object is reused, so the shadow starts from the same value as
            // the field.
            propertyDefinition.ShadowPrivateField.InitExpression = propertyDefinition.PrivateField.InitExpression;
            propertyDefinition.ShadowPrivateField.Attributes = MemberAttributes.Private;

            propertyDefinition.ShadowPropertyGet = new CodeMemberProperty();
            propertyDefinition.ShadowPropertyGet.HasSet = false;
            propertyDefinition.ShadowPropertyGet.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            propertyDefinition.ShadowPropertyGet.Type = propertyDefinition.PropertyGet.Type;
            propertyDefinition.ShadowPropertyGet.Name = string.Format(CultureInfo.InvariantCulture, codeDomProducer.ShadowPropertyFormat, propertyDefinition.PropertyGet.Name);
            CodeDomUtilities.AddXmlIgnoreAttribute(propertyDefinition.ShadowPropertyGet);

            propertyDefinition.ShadowPropertyGet.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), propertyDefinition.ShadowPrivateField.Name)));
        }

        /// <summary>
        /// Same as the overload above, then adds the shadow field and shadow property to codeType.
        /// </summary>
        public static void AddShadowProperty(CodeDomProducer codeDomProducer, PropertyDefinition propertyDefinition, CodeTypeDeclaration codeType)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (propertyDefinition == null)
            {
                throw new ArgumentNullException("propertyDefinition");
            }

            if (propertyDefinition.PrivateField == null)
            {
                throw new ArgumentException(null, "propertyDefinition");
            }

            if (codeType == null)
            {
                throw new ArgumentNullException("codeType");
            }

            AddShadowProperty(codeDomProducer, propertyDefinition);

            if (propertyDefinition.ShadowPrivateField != null)
            {
                codeType.Members.Add(propertyDefinition.ShadowPrivateField);
            }

            if (propertyDefinition.ShadowPropertyGet != null)
            {
                codeType.Members.Add(propertyDefinition.ShadowPropertyGet);
            }
        }

        /// <summary>
        /// Adds the property.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="codeType">Type of the code.</param>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="privateType">The private type.</param>
        /// <param name="hasSet">if set to <c>true</c> [has set].</param>
        /// <param name="isVirtual">if set to <c>true</c> [is virtual].</param>
        /// <param name="isProtected">if set to <c>true</c> [is protected].</param>
        /// <returns></returns>
        public static PropertyDefinition AddProperty(CodeDomProducer producer, CodeTypeDeclaration codeType, string name, CodeTypeReference type, CodeTypeReference privateType, bool hasSet, bool isVirtual, bool isProtected, CheckChangedCallback checkChangedCallback)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (codeType == null)
            {
                throw new ArgumentNullException("codeType");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (privateType == null)
            {
                throw new ArgumentNullException("privateType");
            }

            // Shorthand with no model property, initializer, tracking or serialization.
            // serializable is passed as false, so the property gets XmlIgnore. The private field
            // may have a different type from the public property.
            return AddProperty(producer, codeType, null, name, type, privateType, null, hasSet, false, isVirtual, isProtected, false, false, false, false, false, false, false, checkChangedCallback);
        }

        /// <summary>
        /// Adds the property.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="codeType">Type of the code.</param>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="hasSet">if set to <c>true</c> [has set].</param>
        /// <param name="isVirtual">if set to <c>true</c> [is virtual].</param>
        /// <param name="isProtected">if set to <c>true</c> [is protected].</param>
        /// <returns></returns>
        public static PropertyDefinition AddProperty(CodeDomProducer producer, CodeTypeDeclaration codeType, string name, CodeTypeReference type, bool hasSet, bool isVirtual, bool isProtected, CheckChangedCallback checkChangedCallback)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (codeType == null)
            {
                throw new ArgumentNullException("codeType");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // Same shorthand, with the private field sharing the property's type.
            return AddProperty(producer, codeType, null, name, type, type, null, hasSet, false, isVirtual, isProtected, false, false, false, false, false, false, false, checkChangedCallback);
        }

        /// <summary>
        /// Returns the index of the check-changed condition in a setter body, or -1 when none is
        /// marked. CreateProperty inserts that condition at index 0, and this finds it wherever it
        /// now sits.
        /// </summary>
        public static int GetCheckChangedIndex(CodeStatementCollection statements)
        {
            if (statements == null)
            {
                throw new ArgumentNullException("statements");
            }

            for (int i = 0; i < statements.Count; i++)
            {
                CodeStatement statement = statements[i];
                CodeConditionStatement condition = statement as CodeConditionStatement;

                if (UserData.IsCheckChanged(condition))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Adds a full property for a model property. The private field type matches the public
        /// type, which is Nullable&lt;T&gt; for model-nullable properties. Flags come from the
        /// model: ChangeState sets the entity state, ModelRaiseChanged raises PropertyChanged and
        /// CheckChanged adds the equality guard. Without CheckChangedPublic, the guard reads the
        /// private field rather than the getter.
        /// </summary>
        public static PropertyDefinition AddProperty(CodeDomProducer producer, CodeTypeDeclaration codeType, Property property)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (codeType == null)
            {
                throw new ArgumentNullException("codeType");
            }

            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            CodeTypeReference type;
            CodeTypeReference privateType;

            if (property.IsModelNullable)
            {
                type = GetType(producer, property);
                privateType = type;
            }
            else
            {
                type = GetType(producer, property);
                privateType = new CodeTypeReference(property.ClrFullTypeName);
            }

            PropertyDefinition pd = AddProperty(producer, codeType, property, property.Name, type, privateType, GetInitExpression(producer, property), property.HasSet, property.HasInternalSet, property.IsVirtual, property.IsProtected, (property.TrackingModes & PropertyTrackingModes.ChangeState) == PropertyTrackingModes.ChangeState, property.IsSerializationNullable, true, property.IsIncludedInSerialization, (property.TrackingModes & PropertyTrackingModes.ModelRaiseChanged) == PropertyTrackingModes.ModelRaiseChanged, (property.TrackingModes & PropertyTrackingModes.CheckChanged) == PropertyTrackingModes.CheckChanged, (property.TrackingModes & PropertyTrackingModes.CheckChangedPublic) != PropertyTrackingModes.CheckChangedPublic, null);

            return pd;
        }

        /// <summary>
        /// Builds the definition and adds its members to the type. For a model property, it also
        /// registers the definition with UserData under the type.
        /// </summary>
        internal static PropertyDefinition AddProperty(CodeDomProducer codeDomProducer, CodeTypeDeclaration codeType, Property property, string name, CodeTypeReference type, CodeTypeReference privateType, CodeExpression initExpression, bool set, bool internalSet, bool @virtual, bool @protected, bool setModified, bool serializationNullable, bool addSerializationInfo, bool serializable, bool raiseEvent, bool checkChanged, bool checkChangedPrivate, CheckChangedCallback checkChangedCallback)
        {
            PropertyDefinition pd = CreateProperty(codeDomProducer, property, name, type, privateType, initExpression, set, internalSet, @virtual, @protected, setModified, serializationNullable, addSerializationInfo, serializable, raiseEvent, checkChanged, checkChangedPrivate, checkChangedCallback);

            AddProperty(codeType, pd);

            if (property != null)
            {
                UserData.AddPropertyDefinition(codeType, property, pd);
            }

            return pd;
        }

        /// <summary>
        /// Adds the field, then the property. A setter is added separately only when it is a
        /// different member, which CreateProperty never makes. Any shadow field and shadow getter
        /// follow.
        /// </summary>
        internal static void AddProperty(CodeTypeDeclaration codeType, PropertyDefinition propertyDefinition)
        {
            codeType.Members.Add(propertyDefinition.PrivateField);
            codeType.Members.Add(propertyDefinition.PropertyGet);

            if (propertyDefinition.PropertySet != null)
            {
                if (propertyDefinition.PropertyGet != propertyDefinition.PropertySet)
                {
                    codeType.Members.Add(propertyDefinition.PropertySet);
                }
            }

            if (propertyDefinition.ShadowPrivateField != null)
            {
                codeType.Members.Add(propertyDefinition.ShadowPrivateField);
            }

            if (propertyDefinition.ShadowPropertyGet != null)
            {
                codeType.Members.Add(propertyDefinition.ShadowPropertyGet);
            }
        }

        /// <summary>
        /// Builds a PropertyDefinition: the private field, one CodeMemberProperty that serves as
        /// both getter and setter, their attributes, and the setter body. Setter statements run in
        /// this order: Set rules, shadow copy, capture of the old collection key, field assignment,
        /// collection-key notification, EntityState = Modified, OnPropertyChanged, then Changed
        /// rules. A check-changed guard is inserted ahead of all of them.
        /// </summary>
        internal static PropertyDefinition CreateProperty(CodeDomProducer codeDomProducer, Property property, string name, CodeTypeReference type, CodeTypeReference privateType, CodeExpression initExpression, bool set, bool internalSet, bool @virtual, bool @protected, bool setModified, bool serializationNullable, bool addSerializationInfo, bool serializable, bool raiseEvent, bool checkChanged, bool checkChangedPrivate, CheckChangedCallback checkChangedCallback)
        {
            if (privateType == null)
            {
                privateType = type;
            }

            PropertyDefinition pd = new PropertyDefinition();
            pd.Property = property;

            pd.PrivateField = new CodeMemberField(privateType, ConvertUtilities.PrivateMemberCamel(name));

            // An explicit initializer wins, then the property's default value; with neither, the
            // field has no initializer.
            if (initExpression != null)
            {
                pd.PrivateField.InitExpression = initExpression;
            }
            else if (property != null)
            {
                pd.PrivateField.InitExpression = GetDefaultValue(codeDomProducer, property);
            }

            pd.PrivateField.Attributes = MemberAttributes.Private;

            pd.PropertyGet = new CodeMemberProperty();

            // AddCodeDoc returns at once for a null property, so properties without a model node
            // get no documentation.
            AddCodeDoc(codeDomProducer, property, pd.PropertyGet);

            // Both members are linked to the definition through UserData, so either can lead back
            // to it.
            UserData.SetPropertyDefinition(pd.PropertyGet, pd);
            UserData.SetPropertyDefinition(pd.PrivateField, pd);

            if (property != null)
            {
                UserData.SetField(pd.PrivateField, property);
                UserData.SetPropertyGet(pd.PropertyGet, property);

                AddCustomAttributes(codeDomProducer, pd.PropertyGet, property, AttributeContext.Member);

                if (codeDomProducer.MustProduceUdt)
                {
                    // The attribute carries the column's position in the table type and is added
                    // only when the property has one.
                    int tableTypeColumnIndex = GetTableTypeColumnIndex(property);
                    if (tableTypeColumnIndex >= 0)
                    {
                        CodeAttributeDeclaration decl = new CodeAttributeDeclaration(new CodeTypeReference(typeof(GalreToPersistenceUserDefinedMemberAttribute)), new CodeAttributeArgument(new CodePrimitiveExpression(tableTypeColumnIndex)));
                        CodeDomUtilities.EnsureAttribute(pd.PropertyGet, decl, false);
                    }
                }
            }

            pd.PropertyGet.HasGet = true;
            // Family is protected. Without Final, CodeDOM writes a public or protected property as
            // virtual, so Final is what makes it non-virtual.
            if (@protected)
            {
                pd.PropertyGet.Attributes = MemberAttributes.Family;
            }
            else
            {
                pd.PropertyGet.Attributes = MemberAttributes.Public;
            }

            if (!@virtual)
            {
                pd.PropertyGet.Attributes |= MemberAttributes.Final;
            }

            pd.PropertyGet.Type = type;

            pd.PropertyGet.Name = name;

            // A non-serializable property gets XmlIgnore. Its field gets NonSerialized unless
            // MustSerializeField says the field must be kept, and the definition records that the
            // field is not serializable.
            if (!serializable)
            {
                if (pd.PrivateField != null)
                {
                    if (!BaseProducer.MustSerializeField(property))
                    {
                        CodeDomUtilities.AddNonSerializedAttribute(codeDomProducer.LanguageCode, pd.PrivateField);
                    }

                    pd.IsPrivateFieldSerializable = false;
                }

                CodeDomUtilities.AddXmlIgnoreAttribute(pd.PropertyGet);
            }

            if (property != null && !property.IsBinaryLargeObject)
            {
                // note: 'value' doesn't exist in the context there, and we're not calling setters, so we can't bind the PropertyEventType.Changing

                if (codeDomProducer.MustAllowExternalCode)
                {
                    // Each enabled Get rule adds a call this.M() ahead of the return, where M is
                    // formatted from the rule's MethodName and the property name, so "On{0}Get"
                    // with Name gives this.OnNameGet(). Binary large objects get no such calls.
                    foreach (Rule rule in property.AllRules.GetPropertyEvents(PropertyEventType.Get))
                    {
                        if (!codeDomProducer.IsEnabled(rule.Element))
                        {
                            continue;
                        }

                        CodeMethodInvokeExpression e = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), string.Format(CultureInfo.CurrentCulture, ((PropertyEventRule)rule.Instance).MethodName, property.Name));
                        UserData.SetRule(e, rule);
                        pd.PropertyGet.GetStatements.Add(e);
                    }
                }
            }

            // The return comes last, after all Get rule calls.
            pd.PropertyGet.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name)));

            if (addSerializationInfo)
            {
                if (property != null)
                {
                    // object-typed properties get the XML element object-type attribute when the
                    // project expands object properties for serialization and the property is
                    // serializable.
                    if (property.ClrFullTypeName == typeof(object).FullName && codeDomProducer.Project.MustExpandObjectPropertiesForSerialization)
                    {
                        if (serializable)
                        {
                            CodeDomUtilities.AddXmlElementObjectTypeAttribute(pd.PropertyGet);
                        }
                    }

                    // A DefaultValue attribute is added for bool, byte, char, double, short, int,
                    // long, float and string properties, using the property's default cast to its
                    // type. Whether a non-constant value is allowed depends on the language.
                    if (property.ClrFullTypeName == typeof(bool).FullName || property.ClrFullTypeName == typeof(byte).FullName || property.ClrFullTypeName == typeof(char).FullName || property.ClrFullTypeName == typeof(double).FullName || property.ClrFullTypeName == typeof(short).FullName || property.ClrFullTypeName == typeof(int).FullName || property.ClrFullTypeName == typeof(long).FullName || property.ClrFullTypeName == typeof(float).FullName || property.ClrFullTypeName == typeof(string).FullName)
                    {
                        CodeDomUtilities.AddDefaultValueAttribute(pd.PropertyGet, CodeDomUtilities.GetCastExpression(GetDefaultValue(codeDomProducer, property)), codeDomProducer.DoesLanguageSupportNonConstantAttributeValues);
                    }

                    if (serializable)
                    {
                        // Model-nullable properties get no Type argument; all others name their
                        // CLR type.
                        if (property.IsModelNullable)
                        {
                            AddXmlElementAttribute(codeDomProducer, pd.PropertyGet, serializationNullable, null, codeDomProducer.LanguageCode);
                        }
                        else
                        {
                            AddXmlElementAttribute(codeDomProducer, pd.PropertyGet, serializationNullable, property.ClrFullTypeName, codeDomProducer.LanguageCode);
                        }
                    }
                }
                else if (serializable)
                {
                    AddXmlElementAttribute(codeDomProducer, pd.PropertyGet, serializationNullable, null, codeDomProducer.LanguageCode);
                }
            }

            if (property != null && property.IsKey)
            {
                // Key properties are marked [DataObjectField(true)], and also get Key when the
                // global modes include AddKey.
                pd.PropertyGet.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DataObjectFieldAttribute).FullName, new CodeAttributeArgument(new CodePrimitiveExpression(true))));

                if ((codeDomProducer.GetDataAnnotationsProductionModes(null) & DataAnnotationsProductionModes.AddKey) == DataAnnotationsProductionModes.AddKey)
                {
                    CodeDomUtilities.EnsureDataAnnotationsAttribute(pd.PropertyGet.CustomAttributes, "Key");
                }
            }

            if (property != null)
            {
                string producerTypeConverter = CodeDomEntity.GetTypeConverter(codeDomProducer.Project, property.Element, null);
                if (!string.IsNullOrEmpty(producerTypeConverter))
                {
                    CodeDomUtilities.AddTypeConverterAttribute(pd.PropertyGet, producerTypeConverter);
                }
            }

            // XML serialization writes only public properties that can be set, so a serializable
            // property always gets a setter.
            if (serializable)
            {
                set = true;
            }

            CodeStatementCollection statements = null;

            // Because getter and setter are one member, an internal setter makes the whole
            // property Family, getter included.
            if (internalSet)
            {
                pd.PropertyGet.HasSet = true;
                pd.PropertySet = pd.PropertyGet;
                pd.PropertySet.Attributes = MemberAttributes.Family;
                statements = pd.PropertyGet.SetStatements;
            }
            else if (set)
            {
                pd.PropertyGet.HasSet = true;
                pd.PropertySet = pd.PropertyGet;
                statements = pd.PropertyGet.SetStatements;
            }

            if (property != null)
            {
                // ModelHistory creates the shadow field and the read-only shadow getter on pd
                // only. AddProperty(codeType, pd) adds them to the type, so the codeType overload
                // of AddShadowProperty must not also be used for the same definition.
                if ((property.TrackingModes & PropertyTrackingModes.ModelHistory) == PropertyTrackingModes.ModelHistory)
                {
                    AddShadowProperty(codeDomProducer, pd);
                }
            }

            CodeStatement pvexpr = null;

            if (statements != null)
            {
                if (property != null)
                {
                    if (codeDomProducer.MustAllowExternalCode)
                    {
                        foreach (Rule rule in property.AllRules.GetPropertyEvents(PropertyEventType.Set))
                        {
                            if (!codeDomProducer.IsEnabled(rule.Element))
                            {
                                continue;
                            }

                            CodeThisReferenceExpression instance = new CodeThisReferenceExpression();
                            string methodName = string.Format(CultureInfo.CurrentCulture, ((PropertyEventRule)rule.Instance).MethodName, property.Name);
                            // A Set rule that returns false leaves the setter before the field is
                            // assigned, which rejects the value. Each rule is called with value.
                            CodeConditionStatement ifTest = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeMethodInvokeExpression(instance, methodName, new CodeArgumentReferenceExpression("value")), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(false)));

                            statements.Add(ifTest);

                            ifTest.TrueStatements.Add(new CodeMethodReturnStatement());

                            UserData.SetRule(ifTest, rule);
                        }
                    }

                    // The shadow field takes the current field value before the assignment, so
                    // after a change it holds the previous value. This needs ModelHistory, which
                    // created the shadow field.
                    if (pd.ShadowPrivateField != null)
                    {
                        if ((property.TrackingModes & PropertyTrackingModes.ModelHistory) == PropertyTrackingModes.ModelHistory)
                        {
                            statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.ShadowPrivateField.Name), new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name)));
                        }
                    }
                }

                CodeVariableDeclarationStatement previousKeyInstance = null;
                // For the entity's collection key, when the entity has a set type, the old key is
                // captured before the assignment.
                if (property != null && property.IsEquivalent(property.Entity.CollectionKeyProperty) && property.Entity.SetType != SetType.None)
                {
                    // CollectionKeyChanged support
                    previousKeyInstance = CodeDomUtilities.GetUniqueVariable(pd.PropertyGet, property.Entity.CollectionKeyProperty.ClrFullTypeName, "oldKey");
                    previousKeyInstance.InitExpression = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name);
                    statements.Add(previousKeyInstance);
                }

                pvexpr = new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name), new CodePropertySetValueReferenceExpression());
                statements.Add(pvexpr);

                // CollectionKeyChanged event here
                if (previousKeyInstance != null)
                {
                    // If OnCollectionKeyChanged throws ArgumentException, the old key is restored
                    // and the setter returns, skipping the state change, notification and Changed
                    // rules below.
                    CodeTryCatchFinallyStatement tryCatch = new CodeTryCatchFinallyStatement();
                    statements.Add(tryCatch);

                    tryCatch.TryStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "OnCollectionKeyChanged", new CodeVariableReferenceExpression(previousKeyInstance.Name)));

                    CodeCatchClause cc = new CodeCatchClause();
                    cc.CatchExceptionType = new CodeTypeReference(typeof(ArgumentException));
                    cc.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name), new CodeVariableReferenceExpression(previousKeyInstance.Name)));
                    cc.Statements.Add(new CodeMethodReturnStatement());
                    tryCatch.CatchClauses.Add(cc);
                }

                // Lightweight entities have no entity state to mark.
                if (property != null && property.Entity.IsLightWeight)
                {
                    setModified = false;
                }

                if (setModified)
                {
                    statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityState"), CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Modified")));
                }

                if (property != null && (property.Entity.TrackingModes & EntityTrackingModes.NoPropertyChanged) == EntityTrackingModes.NoPropertyChanged)
                {
                    // behavior onpropertychanged disabled (means list binding won't work)
                    raiseEvent = false;
                }

                if (raiseEvent)
                {
                    pd.OnPropertyChangedStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "OnPropertyChanged", new CodeObjectCreateExpression(typeof(System.ComponentModel.PropertyChangedEventArgs), CodeDomUtilities.CreateCodePrimitiveExpression(name))));
                    // The statement and its position are stored on the definition so the
                    // notification can be located later.
                    pd.OnPropertyChangedStatementIndex = statements.Add(pd.OnPropertyChangedStatement);
                }

                if (property != null && codeDomProducer.MustAllowExternalCode)
                {
                    // Each enabled Changed rule is called with value after the assignment and
                    // notification.
                    foreach (Rule rule in property.AllRules.GetPropertyEvents(PropertyEventType.Changed))
                    {
                        if (!codeDomProducer.IsEnabled(rule.Element))
                        {
                            continue;
                        }

                        CodeThisReferenceExpression instance = new CodeThisReferenceExpression();

                        string methodName = string.Format(CultureInfo.CurrentCulture, ((PropertyEventRule)rule.Instance).MethodName, property.Name);
                        CodeMethodInvokeExpression stm = new CodeMethodInvokeExpression(instance, methodName, new CodeArgumentReferenceExpression("value"));

                        UserData.SetRule(stm, rule);

                        statements.Add(stm);
                    }
                }
            }

            // The guard is if (EqualityComparer<T>.Default.Equals(value, current) == true)
            // return;. Assigning an equal value therefore does nothing: no rules run, the state is
            // not set to Modified and no PropertyChanged is raised. It goes at index 0 and
            // compares against the field, or, when not private, the getter with its Get rules.
            if (checkChanged)
            {
                if (statements != null)
                {
                    CodeExpression propertyRef;
                    if (checkChangedPrivate)
                    {
                        propertyRef = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name);
                    }
                    else
                    {
                        propertyRef = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), pd.PropertyGet.Name);
                    }

                    CodeConditionStatement cs = new CodeConditionStatement();
                    // The mark is what GetCheckChangedIndex looks for.
                    UserData.SetCheckChanged(cs);

                    statements.Insert(0, cs);

                    cs.TrueStatements.Add(new CodeMethodReturnStatement());

                    cs.Condition = new CodeBinaryOperatorExpression
                        (
                            new CodeMethodInvokeExpression
                            (
                                new CodePropertyReferenceExpression
                                (
                                    new CodeTypeReferenceExpression(CodeDomUtilities.GetGenericType(typeof(EqualityComparer<>), pd.PropertyGet.Type)), "Default"), "Equals", new CodePropertySetValueReferenceExpression(), propertyRef
                            ), CodeBinaryOperatorType.ValueEquality,
                                    new CodePrimitiveExpression(true));

                    if (checkChangedCallback != null)
                    {
                        checkChangedCallback(cs, pd, propertyRef);
                    }
                }
            }

            // SetStatements stays null for a read-only property.
            pd.SetStatements = statements;
            if (pvexpr != null)
            {
                // The field assignment is recorded on the definition so it can be found in the
                // setter.
                UserData.SetPrivateFieldAssign(pd, pvexpr);
            }

            if (pd.PropertySet != null)
            {
                if (!@virtual)
                {
                    pd.PropertySet.Attributes |= MemberAttributes.Final;
                }
            }

            if (property != null)
            {
                // A property backed by an existing CLR property with a getter, or one marked as an
                // override, is made Public Override Overloaded. This replaces the protected and
                // non-virtual bits set above.
                if (property.ExistingProperty != null)
                {
                    MethodInfo m = property.ExistingProperty.GetGetMethod();
                    if (m != null)
                    {
                        pd.PropertyGet.Attributes = MemberAttributes.Public | MemberAttributes.Override | MemberAttributes.Overloaded;
                    }
                }
                else if (property.IsOverride)
                {
                    pd.PropertyGet.Attributes = MemberAttributes.Public | MemberAttributes.Override | MemberAttributes.Overloaded;
                }
            }

            return pd;
        }

        /// <summary>
        /// Reads with the invariant culture.
        /// </summary>
        public static T GetLanguageAttribute<T>(XmlElement element, LanguageCode language, string name, string namespaceURI, T defaultValue)
        {
            return GetLanguageAttribute<T>(element, language, name, namespaceURI, defaultValue, null);
        }

        /// <summary>
        /// Gets an attribute convenient for a given language..
        /// </summary>
        /// <typeparam name="T">The value type to return.</typeparam>
        /// <param name="element">The element that contains the attribute.</param>
        /// <param name="language">The target language.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="namespaceURI">The namespace URI of the attribute (can be <c>null</c>).</param>
        /// <param name="defaultValue">The value to return if the attribute was not found.</param>
        /// <param name="provider">A format provider.</param>
        /// <returns></returns>
        public static T GetLanguageAttribute<T>(XmlElement element, LanguageCode language, string name, string namespaceURI, T defaultValue, IFormatProvider provider)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (provider == null)
            {
                provider = CultureInfo.InvariantCulture;
            }

            XmlAttribute attribute;
            string an;
            // Looks first for a language-specific attribute, named as name, a dash and the
            // language, such as "addParameterExpression-CSharp", and falls back to the plain name
            // when it is missing. A given namespace applies to both lookups, and defaultValue is
            // returned when neither attribute exists.
            an = name + "-" + language;
            if (string.IsNullOrEmpty(namespaceURI))
            {
                attribute = element.Attributes[an];
            }
            else
            {
                attribute = element.Attributes[an, namespaceURI];
            }

            if (attribute == null)
            {
                an = name;
            }

            return XmlUtilities.GetAttribute<T>(element, an, namespaceURI, defaultValue, provider);
        }
    }
}
