/*
 * Pairs a List with a View through two settable properties.
 */
namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    public interface IListAndView 
    {
        List List { get;set;}
        View View { get;set;}
    }
}
