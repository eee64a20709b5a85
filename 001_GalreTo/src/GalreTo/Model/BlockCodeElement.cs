/*
 * Holds a block's parameters and statements as two collections and renders them as one display
 * string for the code model. Parameters, when there are any, follow a leading text inside an
 * opening and a closing text and are joined by a separator. Each statement then follows on its own
 * line, with the same separator at the end of every line but the last.
 */
using System.Text;
using SytaRa.License;
namespace GalreTo.Model
{
    internal class BlockCodeElement : CompositeCodeElement
    {
        private CodeElementCollection _parameters;
        private CodeElementCollection _statements;

        /// <summary>
        /// Both collections are stored as given, with no null check. DisplayName reads
        /// Parameters.Count and enumerates Statements, so a null for either makes it throw.
        /// </summary>
        internal BlockCodeElement(CodeElementCollection parameters, CodeElementCollection statements)
            : base(false, null, null)
        {
            Parameters = parameters;
            Statements = statements;
        }

        public CodeElementCollection Parameters
        {
            get
            {
                return _parameters;
            }
            private set
            {
                _parameters = value;
            }
        }

        public CodeElementCollection Statements
        {
            get
            {
                return _statements;
            }
            private set
            {
                _statements = value;
            }
        }

        /// <summary>
        /// Example with parameters a and b and statements s1 and s2: prefix, open, a, separator, b,
        /// close, newline, s1, separator, newline, s2. With no parameters the prefix is followed
        /// directly by the newline. With no statements the text ends at that newline.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(Handler.GetValue<string>(959, System.Reflection.Assembly.GetExecutingAssembly()));
                // first suppresses the separator before the first item. It is reset before the
                // statement loop so that the two lists are joined independently.
                bool first = true;
                if (Parameters.Count > 0)
                {
                    builder.Append(Handler.GetValue<string>(962, System.Reflection.Assembly.GetExecutingAssembly()));
                    foreach (ParameterCodeElement parameter in Parameters)
                    {
                        if (!first)
                        {
                            builder.Append(Handler.GetValue<string>(1048, System.Reflection.Assembly.GetExecutingAssembly()));
                        }
                        else
                        {
                            first = false;
                        }
                        builder.Append(parameter.DisplayName);
                    }
                    builder.Append(Handler.GetValue<string>(3114, System.Reflection.Assembly.GetExecutingAssembly()));
                }
                first = true;
                builder.Append(System.Environment.NewLine);
                foreach (StatementCodeElement statement in Statements)
                {
                    if (!first)
                    {
                        builder.Append(Handler.GetValue<string>(1048, System.Reflection.Assembly.GetExecutingAssembly()));
                        builder.Append(System.Environment.NewLine);
                    }
                    else
                    {
                        first = false;
                    }
                    builder.Append(statement.DisplayName);
                }
                return builder.ToString();
            }
        }
    }
}
