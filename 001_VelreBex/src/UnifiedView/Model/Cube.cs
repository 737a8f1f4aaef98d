using Equ;

namespace VelreBex.UnifiedView.Model
{
    /// <summary>
    /// Cube of a database as listed by retrieveCubes; equality compares every member.
    /// </summary>
    public class Cube : MemberwiseEquatable<Cube>
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
