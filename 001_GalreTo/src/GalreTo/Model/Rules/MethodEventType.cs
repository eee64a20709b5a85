namespace GalreTo.Model.Rules
{
    public enum MethodEventType
    {
        /// <summary>
        /// This is the zero value, so a new or unset field of this type holds Undefined.
        /// </summary>
        Undefined,
        OnAddParameters,
        OnAfter,
        OnBefore,
        OnAfterRead,
        OnBeforeRead
    }
}
