/*
 * Exposes lists as an array, serialized as one non-nullable List element per item.
 */
using System.Xml.Serialization;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    public interface IListCollection
    {
        [XmlArrayItem("List", IsNullable = false)]
        List[] Lists { get;set;}
    }
}
