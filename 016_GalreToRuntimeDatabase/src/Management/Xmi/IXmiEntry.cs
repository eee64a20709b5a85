using System.Xml;

namespace GalreTo.Runtime.Database.Management.Xmi
{
    /// <summary>
    /// An element of an XMI document, found by its xmi:id.
    /// </summary>
    public interface IXmiEntry
    {
        string Id { get; }

        XmlElement Element { get; }
    }
}
