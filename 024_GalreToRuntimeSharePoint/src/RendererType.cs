namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// What a renderer draws: a form field in a mode, a grid column, a page part. Unknown is the value of an unparsed name.
    /// </summary>
    public enum RendererType
    {
        Unknown,
        Unspecified,
        Default,
        Standard,
        Field,
        ReadOnlyField,
        DisplayField,
        EditField,
        NewField,
        Read,
        ReadOnly,
        ReadWrite,
        Edit,
        Insert,
        View,
        Grid,
        Print,
        Excel,
        Data,
        Web,
        DisplayWeb,
        EditWeb,
        InsertWeb,
        ColumnWeb,
        SharePoint,
        SharePointGier,
        FormItem,
        FormGroup,
        FormFieldRead,
        FormFieldWrite,
        FormFieldCreate,
        FormFieldParameter,
        FormTextHeader,
        FormTextFooter,
    }
}
