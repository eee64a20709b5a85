namespace GalreTo.Model.Rules
{
    using System.ComponentModel;
    using System.Drawing.Design;
    using GalreTo.Runtime.Design;

    /// <summary>
    /// Type of transaction
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    [System.Flags]
    public enum TransactionType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        [Browsable(false)]
        Undefined,
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// ADO
        /// </summary>
        [Description("ADO.NET")]
        Ado,
        /// <summary>
        /// TransactionScope
        /// </summary>
        [Description("Transaction Scope")]
        TransactionScope,
        // Members the tree uses that the enumeration lacked.
        Automatic = 0x4,
    }
}
