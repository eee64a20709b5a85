namespace GalreTo.Model.Design
{
    /// <summary>
    /// Indices of the code element pictures in <see cref="ImageLibrary.ImageList"/> (the type name picker's tree).
    /// </summary>
    public enum CodeDomImageType
    {
        Namespace = 0,
        VBClass = 1,
        VBStructure = 2,
        VBInterface = 3,
        File = 4,
        VBEnum = 5,
        VBModule = 6,
        DotProperty = 7,
        VBDelegate = 8,
        VBComponent = 9,
        Derived = 10,
        Custom = 11,
    }
}
