/*
 * Exposes views as an array, serialized as one non-nullable View element per item.
 */
using System.Xml.Serialization;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    public interface IViewCollection
    {
        [XmlArrayItem("View", IsNullable = false)]
        View[] Views { get;set;}
    }
}
