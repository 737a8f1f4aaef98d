using System.Collections.Generic;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
    /// <summary>
    /// One piece of the edited ad hoc view (database, cube, dimensions, ...): its loading state,
    /// the selected value and the values to choose from.
    /// </summary>
    public class Detail
    {
        public Detail(string name = "", State state = State.Finished, object details = null)
        {
            Name = name;
            State = state;
            Value = details;
        }

        /// <summary>
        /// Gets or sets the name of the detail.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the loading state.
        /// </summary>
        public State State { get; set; }

        /// <summary>
        /// Gets or sets the selected value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the values to choose from.
        /// </summary>
        public IEnumerable<object> Values { get; set; }

        /// <summary>
        /// Sets the loaded values, keeping the selected value; the detail is then finished, or
        /// failed when an error is given.
        /// </summary>
        public void Update(IList<object> values, System.Exception error)
        {
            Values = values;
            State = error == null ? State.Finished : State.Failed;
        }

        /// <summary>
        /// Returns a copy, so a change to it leaves this detail as it is.
        /// </summary>
        public Detail Copy()
        {
            return (Detail)MemberwiseClone();
        }

        /// <summary>
        /// Names the details the edit view model keeps.
        /// </summary>
        public sealed class Identifier
        {
            public static readonly Identifier View = new Identifier("view");
            public static readonly Identifier Database = new Identifier("database");
            public static readonly Identifier Cube = new Identifier("cube");
            public static readonly Identifier ZeroSupression = new Identifier("zeroSupression");
            public static readonly Identifier Dimensions = new Identifier("dimensions");
            public static readonly Identifier StoredViews = new Identifier("storedViews");

            private Identifier(string name)
            {
                Name = name;
                HashCode = name.GetHashCode();
            }

            /// <summary>
            /// Gets the name of the identifier.
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// Gets the hash code of the name, which tells identifiers apart.
            /// </summary>
            public int HashCode { get; }

            public override bool Equals(object obj)
            {
                return obj is Identifier other && other.Name == Name;
            }

            public override int GetHashCode()
            {
                return HashCode;
            }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
