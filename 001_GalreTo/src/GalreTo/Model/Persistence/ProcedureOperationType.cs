namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Operations used in instructions
    /// </summary>
    public enum ProcedureOperationType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Is
        /// </summary>
        Is,
        /// <summary>
        /// IsNot
        /// </summary>
        IsNot,
        /// <summary>
        /// Equals
        /// </summary>
        Equals,
        /// <summary>
        /// LogicalAnd
        /// </summary>
        And,
        /// <summary>
        /// LogicalOr
        /// </summary>
        Or,
        /// <summary>
        /// Assign
        /// </summary>
        Set,
        /// <summary>
        /// Like
        /// </summary>
        Like,
        /// <summary>
        /// BitwiseAnd
        /// </summary>
        BitwiseAnd,
        /// <summary>
        /// BitwiseOr
        /// </summary>
        BitwiseOr,
        /// <summary>
        /// Add
        /// </summary>
        Add,
        /// <summary>
        /// Substract
        /// </summary>
        Substract,
        /// <summary>
        /// Comprehend
        /// </summary>
        Contains,
        /// <summary>
        /// FreeText
        /// </summary>
        FreeText,
        /// <summary>
        /// Division
        /// </summary>
        Divide,
        /// <summary>
        /// Multiplication
        /// </summary>
        Multiply,
        /// <summary>
        /// In
        /// </summary>
        In,
        /// <summary>
        /// IsGreaterThan
        /// </summary>
        IsGreaterThan,
        /// <summary>
        /// IsGreaterThanOrEqualTo
        /// </summary>
        IsGreaterThanOrEqualTo,
        /// <summary>
        /// IsLesserThan
        /// </summary>
        IsLesserThan,
        /// <summary>
        /// IsLesserThanOrEqualTo
        /// </summary>
        IsLesserThanOrEqualTo,
        /// <summary>
        /// Negate ( -VALUE)
        /// </summary>
        Negate,
        /// <summary>
        /// Not ( !VALUE )
        /// </summary>
        Not,
        /// <summary>
        /// Not equals ( IS NOT )
        /// </summary>
        NotEquals,
        /// <summary>
        /// Tuple ( (VALUE)VALUE... )
        /// </summary>
        Tuple,
        /// <summary>
        /// Multiple ( VALUE,... )
        /// </summary>
        Multiple,
        /// <summary>
        /// Conditionnal value
        /// </summary>
        Case,
        /// <summary>
        /// SUM operator
        /// </summary>
        Sum,
        /// <summary>
        /// MIN operator
        /// </summary>
        Min,
        /// <summary>
        /// MAX operator
        /// </summary>
        Max,
        /// <summary>
        /// COUNT operator
        /// </summary>
        Count,
        /// <summary>
        /// AVG operator
        /// </summary>
        Average,
        // Members the callers use that the enumeration lacked (values after the existing ones).
        Concatenate = 33,
        IsNull = 34,
        IsNotNull = 35,
        IsNullOrEmpty = 36,
        IsNotNullOrEmpty = 37,
        IsEmpty = 38,
        IsNotEmpty = 39,
        // Members the tree uses that the enumeration lacked.
        Exists = 40,
        NotExists = 41,
        All = 42,
        Any = 43,
        Some = 44,
        VirtualNot = 45,
        VirtualPlus = 46,
        VirtualMinus = 47,
        VirtualAvg = 48,
        VirtualMax = 49,
        VirtualMin = 50,
        VirtualSum = 51,
    }
}
