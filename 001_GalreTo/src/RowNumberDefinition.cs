/*
 * Builds "ROW_NUMBER() OVER (...)" text for a window definition based on lIOuOuoiQl and QIQQOluIl.
 * The text is an optional PARTITION BY list, then ORDER BY from the inherited lOOQILQOOl, then a
 * ROWS frame via IIOUIiLQU or a RANGE clause, then the closing text. OrderByArguments is stored
 * and exposed, but the ORDER BY text is built from lOOQILQOOl. Both list properties are created on
 * first read, so they are never null.
 */
using System.Text;

internal class RowNumberDefinition : lIOuOuoiQl, QIQQOluIl
{
    private lIvoOIOvo _partitionByArguments;

    private lIvoOIOvo _orderByArguments;

    public lIvoOIOvo OrderByArguments
    {
        get
        {
            if (_orderByArguments == null)
            {
                _orderByArguments = new lIvoOIOvo();
            }
            return _orderByArguments;
        }
    }

    public lIvoOIOvo PartitionByArguments
    {
        get
        {
            if (_partitionByArguments == null)
            {
                _partitionByArguments = new lIvoOIOvo();
            }
            return _partitionByArguments;
        }
    }

    public override string DisplayName
    {
        get
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("ROW_NUMBER() OVER (");
            // Works as a first-item flag, 1 before the first name and 0 after. Elements are cast
            // to ExtendedColumn, so any other type throws InvalidCastException.
            int first = 1;
            if (PartitionByArguments.Count > 0)
            {
                stringBuilder.Append("PARTITION BY ");
                foreach (ExtendedColumn argument in PartitionByArguments)
                {
                    if (first == 0)
                    {
                        stringBuilder.Append(", ");
                    }
                    else
                    {
                        first = 0;
                    }
                    stringBuilder.Append(argument.DisplayName);
                }
                stringBuilder.Append(" ");
            }
            int count;
            // Skipped when lOOQILQOOl is null or empty. With partition p, order o, no frame and no
            // value in luIOvvuovl, the result is "ROW_NUMBER() OVER (PARTITION BY p ORDER BY o)".
            if (lOOQILQOOl != null && lOOQILQOOl.Count > 0)
            {
                count = 0;
                stringBuilder.Append("ORDER BY ");
                foreach (QOliiIiIU orderByArgument in lOOQILQOOl)
                {
                    // count puts a comma before every ORDER BY item after the first. Each element
                    // is cast to QOliiIiIU.
                    if (count > 0)
                    {
                        stringBuilder.Append(", ");
                    }
                    stringBuilder.Append(orderByArgument.DisplayName);
                    count++;
                }
            }
            // ROWS takes precedence, so RANGE is written only when IUuQvOLIu is false and
            // ULoilQQIIl is non-null.
            if (IUuQvOLIu)
            {
                stringBuilder.Append(" ROWS ");
                IIOUIiLQU(stringBuilder);
            }
            else if (ULoilQQIIl != null)
            {
                stringBuilder.Append(" RANGE ");
                stringBuilder.Append(ULoilQQIIl.DisplayName);
            }
            // A non-empty value here is written between two closing parentheses; with none, the
            // OVER clause gets a single closing parenthesis.
            if (!string.IsNullOrEmpty(luIOvvuovl))
            {
                stringBuilder.Append(')');
                stringBuilder.Append(luIOvvuovl);
                stringBuilder.Append(')');
            }
            else
            {
                stringBuilder.Append(')');
            }
            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Order-by is left null here, so OrderByArguments later returns a new empty list.
    /// </summary>
    internal RowNumberDefinition(lIvoOIOvo partitionByArguments, string expression)
        : base(null, null, full: true, expression, null)
    {
        _partitionByArguments = partitionByArguments;
    }

    /// <summary>
    /// Both lists are stored as given. The base receives the frame, arguments and filter with full
    /// set to false.
    /// </summary>
    internal RowNumberDefinition(lIvoOIOvo partitionByArguments, lIvoOIOvo arguments, QLOoQIQol frame, lIvoOIOvo orderByArguments, string filter)
        : base(frame, arguments, full: false, null, filter)
    {
        _partitionByArguments = partitionByArguments;
        _orderByArguments = orderByArguments;
    }
}
