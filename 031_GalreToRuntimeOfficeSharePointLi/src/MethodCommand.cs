/*
 * Names batch commands. New, Delete and Update count on from Undefined at 0, so they are 1, 2 and
 * 3.
 */
namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    public enum MethodCommand
    {
        Undefined = 0,
        New,
        Delete,
        Update
    }
}
