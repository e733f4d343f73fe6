using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Rennovia
{
    /// <summary>
    /// Storage class decouples the XmlImport file from the class list
    /// </summary>
    public interface Xmlable
    {
        /// <summary>
        /// Import reads a LINQ XElement, while Export writes through a streaming XmlWriter.
        /// </summary>
        void Import(XElement node);
        void Export(XmlWriter writer);
    }
}
