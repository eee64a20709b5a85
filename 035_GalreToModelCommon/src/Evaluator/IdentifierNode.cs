/*
 * Resolves a named leaf of an expression tree. A bracketed name is unwrapped at construction, and
 * evaluation turns the name into null, the literal name, a dictionary entry or a property path on
 * such an entry.
 */
using System.Collections;
using System.Globalization;
using System.Web.UI;
using GalreTo.Model.Common.Resources;

namespace GalreTo.Model.Common.Evaluator
{
    internal class IdentifierNode : ExpressionNode
    {
        internal IdentifierNode(string name)
            : base(null, ExpressionType.Identifier, null)
        {
            // Only names of two or more characters are unwrapped, so [a b] becomes a b and []
            // becomes empty.
            if (name.Length > 1)
            {
                if (name.StartsWith("[") && name.EndsWith("]"))
                {
                    Name = name.Substring(1, name.Length - 2);
                    return;
                }
            }

            Name = name;
        }

        public string Name { get; private set; }

        public override string DisplayName => Name;

        public override object Evaluate(IDictionary namedObjects)
        {
            if (string.Compare(Name, "null", true, CultureInfo.CurrentCulture) == 0)
                return null;

            // When there are no named objects, the name itself is returned as a string value.
            if (namedObjects is null || namedObjects.Count == 0)
                return Name;

            // A name such as order.Customer.Name looks up order and hands Customer.Name to
            // DataBinder.Eval; a name without a dot, or with a leading dot, is looked up whole.
            int index = Name.IndexOf('.');
            if (index <= 0)
            {
                if (!namedObjects.Contains(Name))
                    throw new CodeFluentRuntimeParserException(SR.GetString("unknownObject", Name));

                return namedObjects[Name];
            }

            string objectName = Name.Substring(0, index);
            if (!namedObjects.Contains(objectName))
                throw new CodeFluentRuntimeParserException(SR.GetString("unknownObject", objectName));

            return DataBinder.Eval(namedObjects[objectName], Name.Substring(index + 1));
        }
    }
}
