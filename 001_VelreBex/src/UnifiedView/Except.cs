using System.Xml.Linq;

namespace VelreBex.UnifiedView
{
    /// <summary>
    /// Class encapsulating an except element of a subset: at the given position (the path of the
    /// parent elements) the elements come from the subset definition with the given id.
    /// </summary>
    public sealed class Except
    {
        private readonly XElement except;

        /// <summary>
        /// Wraps the given except element.
        /// </summary>
        public Except(XElement xElement)
        {
            except = xElement;
        }

        /// <summary>
        /// Creates an except element with a position and a subset reference.
        /// </summary>
        public Except(string position, string id)
            : this(new XElement(ViewCommon.ExceptKey,
                new XElement(ViewCommon.PositionKey, position),
                new XElement(ViewCommon.SubsetKey, new XAttribute(ViewCommon.IdKey, id))))
        {
        }

        /// <summary>
        /// Gets the xml element.
        /// </summary>
        public XElement XElement => except;

        /// <summary>
        /// Gets the id of the subset definition used at the except's position.
        /// </summary>
        public string SubsetId => (string)except.Element(ViewCommon.SubsetKey)?.Attribute(ViewCommon.IdKey);
    }
}
