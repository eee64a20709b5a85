using System;

namespace GalreTo.Runtime.Database.Management
{
    /// <summary>
    /// How a script is cut into statements by <see cref="StatementReader"/>.
    /// </summary>
    [Flags]
    public enum StatementReaderOptions
    {
        None = 0,
        RemoveCommentsOnlyLines = 0x1,
        RemoveCommentsOnlyStatements = 0x2,
        RemoveStartingComments = 0x4,
        RemoveEmptyLines = 0x8,
        ExcludeTransactions = 0x10,
        TrimColumnNames = 0x20,
        TrimStatementsAndIgnoreEmpty = RemoveCommentsOnlyStatements | RemoveEmptyLines,
    }
}
