using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace VelreBex.UnifiedView
{
    /// <summary>
    /// Class encapsulating a rule element of a subset: a calculated member with a name, a function
    /// and the paths of the elements it combines.
    /// </summary>
    public sealed class Rule
    {
        private readonly XElement rule;

        /// <summary>
        /// Wraps the given rule element; all reads and writes go to it.
        /// </summary>
        public Rule(XElement xElement)
        {
            rule = xElement;
        }

        /// <summary>
        /// Creates a rule combining the given element paths with the function under the given name.
        /// </summary>
        public Rule(string name, CalMemberFunctionTypes function, List<string> elements)
            : this(new XElement(ViewCommon.RuleKey,
                new XElement(ViewCommon.NameKey, name),
                new XElement(ViewCommon.UserFunctionKey, ViewCommon.CalMemberFunctionTypesMap.First(f => f.Value == function).Key),
                elements.Select(e => new XElement(ViewCommon.ElementKey, e))))
        {
        }

        /// <summary>
        /// Gets the xml element.
        /// </summary>
        public XElement XElement => rule;

        /// <summary>
        /// Gets the function of the calculated member; the stored name (SUM, MIN, MAX, AVG) is
        /// mapped through ViewCommon.CalMemberFunctionTypesMap.
        /// </summary>
        public CalMemberFunctionTypes Function => ViewCommon.CalMemberFunctionTypesMap[(string)rule.Element(ViewCommon.UserFunctionKey)];

        /// <summary>
        /// Gets the paths of the elements the rule combines, in document order.
        /// </summary>
        public IEnumerable<string> GetElements()
        {
            return rule.Elements(ViewCommon.ElementKey).Select(e => (string)e).ToList();
        }

        /// <summary>
        /// Returns a deep copy of this rule, detached from the view.
        /// </summary>
        public Rule GetCopy()
        {
            return new Rule(new XElement(rule));
        }
    }
}
