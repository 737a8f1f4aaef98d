/*
 * Raw parent and child links by integer Identifier, the child adding a double Factor.
 */
using Equ;
using Newtonsoft.Json;

namespace VelreBex.UnifiedView.Model
{
    public struct ParentInfoRaw
    {
        public int Identifier { get; set; }
    }

    public struct ChildInfoRaw
    {
        public int Identifier { get; set; }
        public double Factor { get; set; }
    }
}
