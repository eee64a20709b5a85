namespace GalreTo.Model.Design
{
    /// <summary>
    /// The two values of a boolean, so the grids edit booleans with the enumeration drop-down list.
    /// </summary>
    public enum BooleanEnum
    {
        False = 0,
        True = 1,
    }
}
