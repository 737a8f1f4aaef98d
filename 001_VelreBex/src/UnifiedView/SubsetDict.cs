using System;
using System.Collections.Generic;

namespace VelreBex.UnifiedView
{
	/// <summary>
	/// Convenience Dictionary class for mapping dimensions to multiple subsets.
	/// </summary>
	public sealed class SubsetDict : Dictionary<string, List<string>>
	{
		/// <summary>
		/// Create instance using the OrdinalIgnoreCase comparer.
		/// </summary>
		public SubsetDict() : base(StringComparer.OrdinalIgnoreCase)
		{ }

		/// <summary>
		/// Constructor used when the dictionary is deserialized; it takes the comparer stored with
		/// the serialized data.
		/// </summary>
		private SubsetDict(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{ }

		/// <summary>
		/// Adds a new subset for a given dimension. If a list for this dimension already exists, the subset are added to this list, otherwise a new list is created with the subset.
		/// </summary>
		/// <param name="dim">Name of the used dimension.</param>
		/// <param name="subset">Name of the dimension's subset.</param>
		public void AddSubset(string dim, string subset)
		{
			// Blank dimension or subset names are ignored without any signal. Duplicate subsets
			// are kept, and the dimension key ignores case.
			if (string.IsNullOrWhiteSpace(dim) || string.IsNullOrWhiteSpace(subset))
			{
				return;
			}

			List<string> subsets;
			if (TryGetValue(dim, out subsets))
			{
				subsets.Add(subset);
			}
			else
			{
				Add(dim, new List<string> { subset });
			}
		}
	}
}
