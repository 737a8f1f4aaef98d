using System;

namespace ValsaNix
{
    /// <summary>
    /// Tells the linker to keep the marked type or member, with all members when <see cref="AllMembers"/> is set.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;

        public bool Conditional;
    }
}
