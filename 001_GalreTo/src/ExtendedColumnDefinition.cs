/*
 * Builds "COLUMN OVER(...)" text for a window definition based on lIOuOuoiQl. The text is an
 * optional PARTITION BY list of ExtendedColumn display names, then either a ROWS frame written by
 * the inherited IIOUIiLQU or a RANGE clause from ULoilQQIIl, then the closing text. The two
 * constructors either pass the base an expression with full set to true, or pass the frame,
 * arguments and filter with full set to false.
 */
using System.Text;

internal class ExtendedColumnDefinition : lIOuOuoiQl
{
    private lIvoOIOvo _partitionByArguments;

    public lIvoOIOvo PartitionByArguments
    {
        get
        {
            // Created on first read, so the property never returns null even when a constructor
            // stored null, and items added through it stay in the same instance.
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
            stringBuilder.Append("COLUMN OVER(");
            // Puts a comma before every name but the first. With partition columns a and b and
            // nothing else set, the result is "COLUMN OVER(PARTITION BY a, b )".
            bool isFirst = true;
            if (PartitionByArguments.Count > 0)
            {
                stringBuilder.Append("PARTITION BY ");
                // foreach casts each element to ExtendedColumn, so an element of any other type
                // throws InvalidCastException.
                foreach (ExtendedColumn argument in PartitionByArguments)
                {
                    if (!isFirst)
                    {
                        stringBuilder.Append(", ");
                    }
                    else
                    {
                        isFirst = false;
                    }
                    stringBuilder.Append(argument.DisplayName);
                }
                stringBuilder.Append(" ");
            }
            // IUuQvOLIu is tested first, so the RANGE clause is written only when it is false and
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
    /// Frame and arguments go to the base as null, and filter is null too.
    /// </summary>
    internal ExtendedColumnDefinition(lIvoOIOvo partitionByArguments, string expression)
        : base(null, null, full: true, expression, null)
    {
        _partitionByArguments = partitionByArguments;
    }

    internal ExtendedColumnDefinition(lIvoOIOvo partitionByArguments, lIvoOIOvo arguments, QLOoQIQol frame, string filter)
        : base(frame, arguments, full: false, null, filter)
    {
        _partitionByArguments = partitionByArguments;
    }
}
