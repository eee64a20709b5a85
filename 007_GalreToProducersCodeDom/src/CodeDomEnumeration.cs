/*
 * Turns a model enumeration into a partial CodeDom enum declaration. The constructor checks its
 * arguments, builds the type through CreateType and tags it with the model enumeration. It then
 * raises EnumerationCreated, so handlers receive the finished type. CreateType writes one public
 * static field per model value: symbolic values such as Read|Write become OR expressions of
 * snippets, and other values become literals. It then adds the Flags attribute, documentation and
 * custom attributes.
 */
using GalreTo.Model;
using System;
using System.CodeDom;
using System.Collections.Generic;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represents a CodeDom Enumeration producer.
    /// </summary>
    public sealed class CodeDomEnumeration
    {
         /// <summary>
        /// Initializes a new instance of the <see cref="CodeDomEnumeration"/> class.
        /// </summary>
        /// <param name="codeDomProducer"></param>
        /// <param name="enumeration"></param>
        public CodeDomEnumeration(CodeDomProducer codeDomProducer, Enumeration enumeration)
        {
            if (codeDomProducer == null) throw new ArgumentNullException("codeDomProducer");
            if (enumeration == null) throw new ArgumentNullException("enumeration");

            CodeDomProducer = codeDomProducer;
            Enumeration = enumeration;
            CreateType();
            UserData.SetBaseType(CodeType, enumeration);
            CodeDomProducer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.EnumerationCreated, CodeType));
        }

        /// <summary>
        /// Gets the enumeration.
        /// </summary>
        public Enumeration Enumeration { get; private set; }

        /// <summary>
        /// Gets the CodeDom producer.
        /// </summary>
        public CodeDomProducer CodeDomProducer { get; private set; }

        /// <summary>
        /// Gets the CodeDom type.
        /// </summary>
        public CodeTypeDeclaration CodeType { get; private set; }

        /// <summary>
        /// Treats text as numeric when, after stripping x or 0x prefixes, every character is a
        /// digit, + or -, e.g. "0x10" becomes "10" and is true, "-5" is true and "Read|Write" is
        /// false; empty text and a bare "0x" are false.
        /// </summary>
        private static bool IsNumber(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            if (text.StartsWith("x", System.StringComparison.OrdinalIgnoreCase))
            {
                return IsNumber(text.Substring(1));
            }
            if (text.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
            {
                return IsNumber(text.Substring(2));
            }
            foreach (char c in text)
            {
                if (c != '-' && c != '+' && !char.IsDigit(c))
                {
                    return false;
                }
            }
            return true;
        }

        private void CreateType()
        {
            CodeType = new CodeTypeDeclaration(Enumeration.Name);

            Helpers.AddGeneratedCodeAttribute(CodeType, CodeDomProducer.ProductionFlags);
            
            // Both target languages (C# and VB.NET) let user code extend the enum.
            CodeType.IsPartial = true;

            CodeType.IsEnum = true;
            if (Enumeration.UnderlyingType != null)
            {
                // int is the enum default, so it is left out of the base types; any other
                // underlying type is written as the enum's base.
                if (Enumeration.UnderlyingType != typeof(int))
                {
                    CodeType.BaseTypes.Add(new CodeTypeReference(Enumeration.UnderlyingType));
                }
            }

            foreach (EnumerationValue ev in Enumeration.Values)
            {
                CodeMemberField field = new CodeMemberField(Enumeration.UnderlyingType.FullName, ev.Name);
                // The value as written in the model ("4", "0x10", "Read|Write", ...); the model's
                // EnumerationValue.Value is the computed number.
                string valueText = XmlUtilities.GetAttribute(ev.Element, "value", (string)null);
                // A value with an absent or blank value attribute gets no initializer, so the
                // compiler numbers it after the previous member.
                if (valueText != null && valueText.Trim().Length > 0)
                {
                    ulong l = ConvertUtilities.ChangeType<ulong>(ev.TypedValue);

                    // Zero values and purely numeric text are written as literals of the typed
                    // value; only non-zero text containing names takes the snippet path.
                    if (l != 0 && !IsNumber(valueText))
                    {
                        // Names may be separated by |, comma, semicolon or +, and are joined left
                        // to right with bitwise OR, e.g. "Read,Write;Exec" becomes (Read | Write)
                        // | Exec.
                        List<string> list = ConvertUtilities.SplitToList<string>(valueText, '|', ',', ';', '+');

                        CodeExpression expression = null;
                        foreach(string value in list)
                        {
                            if (expression == null)
                            {
                                // Snippets go into the output unchanged, so each name must compile
                                // inside the generated enum.
                                expression = new CodeSnippetExpression(value);
                            }
                            else
                            {
                                expression = new CodeBinaryOperatorExpression(expression, CodeBinaryOperatorType.BitwiseOr, new CodeSnippetExpression(value));
                            }
                        }
                        if(expression != null)
                        {
                            field.InitExpression = expression;
                        }
                        else
                        {
                            // If splitting yields no names, the raw text is written as a single
                            // snippet.
                            field.InitExpression = new CodeSnippetExpression(valueText);
                        }
                    }
                    else
                    {
                        field.InitExpression = CodeDomUtilities.CreateCodePrimitiveExpression(ev.TypedValue);
                    }
                }
                field.Attributes = MemberAttributes.Public | MemberAttributes.Static;
                CodeType.Members.Add(field);
                UserData.SetNode(field, ev);

                Helpers.AddCodeDoc(CodeDomProducer, ev, field);
                Helpers.AddCustomAttributes(CodeDomProducer, field, ev, AttributeContext.Value);
            }

            if (Enumeration.IsFlags)
            {
                // The Flags attribute is added only for enumerations the model marks as flags.
                CodeType.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.FlagsAttribute))));
            }

            Helpers.AddCodeDoc(CodeDomProducer, Enumeration, CodeType);
            Helpers.AddCustomAttributes(CodeDomProducer, CodeType, Enumeration, AttributeContext.Enumeration);
        }
    }
}
