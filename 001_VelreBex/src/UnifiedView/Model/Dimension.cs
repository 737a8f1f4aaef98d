/*
 * Dimension identified by integer Id and Name, compared member by member.
 */
using Equ;

namespace VelreBex.UnifiedView.Model
{
    public class Dimension : MemberwiseEquatable<Dimension>
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool HasGeoInformation { get; set; }
    }
}
