/*
 * Holds an operator plus two argument collections and renders them as a multi-line display string.
 * The string has the operator's name, then each exclusive criterion, then each extension
 * criterion, and the extension part appears only when there are extensions. The three values are
 * set once in the constructor, and the properties expose them with setters private to the class.
 */
using System;
using System.Text;
using SytaRa.License;
using System.Reflection;

namespace GalreTo.Model
{
    internal class DataOperationVisitorCondition : DataOperationVisitorCriteria
    {
        private DataOperationVisitorOperator _condition;
        private DataOperationVisitorArgumentCollection _exclusives;
        private DataOperationVisitorArgumentCollection _extensions;

        internal DataOperationVisitorCondition(DataOperationVisitorOperator condition, DataOperationVisitorArgumentCollection exclusives, DataOperationVisitorArgumentCollection extensions)
        {
            _condition = condition;
            _exclusives = exclusives;
            _extensions = extensions;
        }

        public override string DisplayName
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(Handler.GetValue<string>(231, Assembly.GetExecutingAssembly()));
                sb.Append(_condition.DisplayName);
                sb.Append(Environment.NewLine);
                sb.Append(Handler.GetValue<string>(2845, Assembly.GetExecutingAssembly()));
                sb.Append(Environment.NewLine);
                // DisplayName requires a non-null exclusives collection, because it is enumerated
                // without the null check that guards extensions below.
                foreach (DataOperationVisitorCriteria criteria in _exclusives)
                {
                    // Criterion names are appended back to back, with no separator or line break
                    // between them.
                    sb.Append(criteria.DisplayName);
                }
                // The whole extension section, including its heading text and both line breaks, is
                // left out when extensions is null or empty.
                if (_extensions != null && _extensions.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append(Handler.GetValue<string>(2382, Assembly.GetExecutingAssembly()));
                    sb.Append(Environment.NewLine);
                    foreach (DataOperationVisitorCriteria criteria in _extensions)
                    {
                        sb.Append(criteria.DisplayName);
                    }
                }
                return sb.ToString();
            }
        }

        public DataOperationVisitorOperator Condition
        {
            get { return _condition; }
            private set { _condition = value; }
        }

        public DataOperationVisitorArgumentCollection Exclusives
        {
            get { return _exclusives; }
            private set { _exclusives = value; }
        }

        public DataOperationVisitorArgumentCollection Extensions
        {
            get { return _extensions; }
            private set { _extensions = value; }
        }
    }
}
