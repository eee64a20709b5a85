namespace GalreTo.Model.Rules
{
    /// <summary>
    /// Type of typed object validation
    /// </summary>
    public enum TypedObjectValidationType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Custom validation
        /// </summary>
        Custom,
        /// <summary>
        /// Compare validation
        /// </summary>
        Object,
        /// <summary>
        /// Length validation
        /// </summary>
        String,
        /// <summary>
        /// Regular expression validation
        /// </summary>
        RegularExpression,
        /// <summary>
        /// Compare validation
        /// </summary>
        Compare,
        /// <summary>
        /// Url validation
        /// </summary>
        Url,
        /// <summary>
        /// Email validation
        /// </summary>
        Email,
        /// <summary>
        /// Luhn Check (credit card validation)
        /// </summary>
        Luhn,
        /// <summary>
        /// Required validation
        /// </summary>
        Required,
        /// <summary>
        /// Lookup validation
        /// </summary>
        Lookup,
        // Other names the tree uses for these members, and members only the tree names.
        EmailAddress = Email,
        RegEx = RegularExpression,
        None = Undefined,
        TypedObject = Object,
        Array = 11,
        DateTime = 12,
        Enum = 13,
        Length = 14,
        Range = 15,
        Timer = 16,
    }
}
