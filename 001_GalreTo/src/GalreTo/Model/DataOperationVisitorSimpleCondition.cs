/*
 * Represents a condition in one of two forms, chosen by constructor: an expression form that
 * passes only expression text to the base, and an operator form that passes an operator, operator
 * arguments and a visitor name and also keeps order-by arguments. DisplayName builds a single-line
 * description from fixed text fetched from Handler by numeric id. It combines the Exists flag, the
 * argument list and the operator arguments, then either the expression part or the operator and
 * order-by list, and finally the visitor name wrapped in two characters.
 */
using System;
using System.Text;
using SytaRa.License;
using System.Reflection;

namespace GalreTo.Model
{
    internal class DataOperationVisitorSimpleCondition : DataOperationVisitorOperatorCriteria, IDataOperationVisitorSimpleCondition
    {
        private DataOperationVisitorArgumentCollection _arguments;
        private DataOperationVisitorArgumentCollection _orderBys;

        /// <summary>
        /// Expression form: the base receives null operator and operator arguments, true, the
        /// expression text and a null visitor; order-by arguments stay null until first read.
        /// </summary>
        internal DataOperationVisitorSimpleCondition(bool exists, DataOperationVisitorArgumentCollection arguments, string expression)
            : base(null, null, true, expression, null)
        {
            this.Exists = exists;
            _arguments = arguments;
        }

        /// <summary>
        /// Operator form: the base receives the operator, its arguments, false, no expression and
        /// the visitor name.
        /// </summary>
        internal DataOperationVisitorSimpleCondition(bool exists, DataOperationVisitorArgumentCollection arguments, DataOperationVisitorArgumentCollection operatorArguments, DataOperationVisitorOperator visitorOperator, DataOperationVisitorArgumentCollection orderBys, string visitor)
            : base(visitorOperator, operatorArguments, false, null, visitor)
        {
            this.Exists = exists;
            _arguments = arguments;
            _orderBys = orderBys;
        }

        public DataOperationVisitorArgumentCollection OrderByArguments
        {
            get
            {
                // The collection is created lazily so that callers and DisplayName can read Count
                // and enumerate without null checks; a null passed to the constructor is replaced
                // by an empty collection on first read.
                if (_orderBys == null)
                {
                    _orderBys = new DataOperationVisitorArgumentCollection();
                }
                return _orderBys;
            }
        }

        public DataOperationVisitorArgumentCollection Arguments
        {
            get
            {
                if (_arguments == null)
                {
                    _arguments = new DataOperationVisitorArgumentCollection();
                }
                return _arguments;
            }
        }

        public bool Exists { get; private set; }

        public override string DisplayName
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(Handler.GetValue<string>(1308, Assembly.GetExecutingAssembly()));
                if (Exists)
                {
                    sb.Append(Handler.GetValue<string>(2071, Assembly.GetExecutingAssembly()));
                }

                // first decides whether the separator fetched by id 1048 goes before the next
                // item; arguments A, B, C give A, separator, B, separator, C.
                bool first = true;
                if (Arguments.Count > 0)
                {
                    sb.Append(Handler.GetValue<string>(962, Assembly.GetExecutingAssembly()));
                    foreach (IDataOperationVisitorArgument criteria in Arguments)
                    {
                        if (!first)
                            sb.Append(Handler.GetValue<string>(1048, Assembly.GetExecutingAssembly()));
                        else
                            first = false;
                        sb.Append(criteria.DisplayName);
                    }
                    sb.Append(Handler.GetValue<string>(3114, Assembly.GetExecutingAssembly()));
                }

                // Unlike Arguments, OperatorArguments is not created lazily, so both null and
                // empty skip this block, and no closing text follows this list.
                if (base.OperatorArguments != null && base.OperatorArguments.Count > 0)
                {
                    // t counts appended items and plays the same role as first: the separator goes
                    // before every item but the first.
                    int t = 0;
                    sb.Append(Handler.GetValue<string>(61, Assembly.GetExecutingAssembly()));
                    foreach (DataOperationVisitorCriteria criteria in base.OperatorArguments)
                    {
                        if (t > 0)
                        {
                            sb.Append(Handler.GetValue<string>(1048, Assembly.GetExecutingAssembly()));
                        }
                        sb.Append(criteria.DisplayName);
                        t++;
                    }
                }

                // When IsExpression is true, AppendDisplay writes the expression part, and the
                // operator and order-by sections are skipped.
                if (IsExpression)
                {
                    sb.Append(Handler.GetValue<string>(2377, Assembly.GetExecutingAssembly()));
                    AppendDisplay(sb);
                }
                else
                {
                    if (base.Operator != null)
                    {
                        sb.Append(Handler.GetValue<string>(132, Assembly.GetExecutingAssembly()));
                        sb.Append(base.Operator.DisplayName);
                    }

                    first = true;
                    // Reading OrderByArguments here can turn a null _orderBys into an empty
                    // collection, so DisplayName itself changes the object's state.
                    if (OrderByArguments.Count > 0)
                    {
                        sb.Append(Handler.GetValue<string>(2308, Assembly.GetExecutingAssembly()));
                        // Each entry is cast to DataOperationVisitorOrderByArgument, so an
                        // order-by collection holding any other argument type throws
                        // InvalidCastException here.
                        foreach (DataOperationVisitorOrderByArgument criteria in OrderByArguments)
                        {
                            if (!first)
                                sb.Append(Handler.GetValue<string>(1048, Assembly.GetExecutingAssembly()));
                            else
                                first = false;
                            sb.Append(criteria.DisplayName);
                        }
                    }
                }
                if (!String.IsNullOrEmpty(Visitor))
                {
                    // The visitor name is wrapped between two characters obtained from Handler as
                    // integers and cast to char; nothing is appended when Visitor is null or
                    // empty.
                    sb.Append((char)Handler.GetValue<int>(83, Assembly.GetExecutingAssembly()));
                    sb.Append(Visitor);
                    sb.Append((char)Handler.GetValue<int>(23, Assembly.GetExecutingAssembly()));
                }
                return sb.ToString();
            }
        }
    }
}
