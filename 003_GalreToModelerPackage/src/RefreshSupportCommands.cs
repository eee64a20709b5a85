namespace GalreTo.Modeler.Package
{
    /// <summary>
    /// Package commands a parts folder node carries out itself (ids of <see cref="PkgCmdIDList"/>).
    /// </summary>
    public enum RefreshSupportCommands
    {
        AddNewModel = PkgCmdIDList.cmdidAddNewPartFromModel,
    }
}
