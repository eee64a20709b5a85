/*
 * Chooses what to do on an error: Continue is 0 and Return is 1.
 */
namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    public enum OnErrorAction
    {
        Continue, Return
    }
}
