using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace VelreBex.UnifiedView
{
	/// <summary>
	/// Class encapsulating the SubsetDef XElement in the Definition XML document.
	/// This class allows easy interaction with the attributes in the SubsetDef element.
	/// </summary>
	public sealed class SubsetDef : IDisposable
	{
		private const string DefaultStructuralFilter = ";0;False;;;;;;;True";
		private const string EmptyBasicFilter = ";3";
		private const int IdPathMode = 2;

		private XElement subsetDef;

		/// <summary>
		/// Create a SubsetDef element as specified by the given XElement.
		/// </summary>
		/// <param name="xElement">The xml structure defining the subset def element.</param>
		public SubsetDef(XElement xElement)
		{
			subsetDef = xElement;
		}

		/// <summary>
		/// Create a new SubsetDef element, including the Subset element but without subset expansions.
		/// </summary>
		/// <param name="id">Subset ID for the subset definition.</param>
		/// <param name="dimension">Dimension node id to which the subset belongs to.</param>
		/// <param name="defaultDimension">Flag indicating whether the containing view is in convert to header mode on default dimension.</param>
		public SubsetDef(string id, int dimension, bool defaultDimension = false)
		{
			XElement dimensionElem = new XElement(ViewCommon.DimensionKey,
				new XAttribute(ViewCommon.DefaultDimensionKey, defaultDimension),
				dimension);
			subsetDef = new XElement(ViewCommon.SubsetDefKey,
				new XAttribute(ViewCommon.IdKey, id),
				dimensionElem);
		}

		/// <summary>
		/// Return the xml element representing this subset def.
		/// </summary>
		public XElement XElement
		{
			get { return subsetDef; }
		}

		/// <summary>
		/// Indicator whether the containing view is in convert to header mode on the default dimension.
		/// </summary>
		public bool DefaultDimension
		{
			get
			{
				XAttribute attDefaultDimension = subsetDef.Element(ViewCommon.DimensionKey)?.Attribute(ViewCommon.DefaultDimensionKey);
				return Convert.ToBoolean(attDefaultDimension?.Value);
			}
			set
			{
				subsetDef.Element(ViewCommon.DimensionKey)?.SetAttributeValue(ViewCommon.DefaultDimensionKey, value);
			}
		}

		/// <summary>
		/// Return the ID attribute value for this subset def element.
		/// </summary>
		public string Id
		{
			get { return (string)subsetDef.Attribute(ViewCommon.IdKey); }
		}

		/// <summary>
		/// Return the dimension node id to which the subset def belongs to.
		/// Since unified views are prepared to have different subsets for same dimension,
		/// return the dimension element from the stored filter or the subset def element itself.
		/// </summary>
		public int Dimension
		{
			get
			{
				// Without a subset element the dimension id is read from this element's own
				// dimension child, -1 when absent.
				if (subsetDef.Element(ViewCommon.SubsetKey) == null)
				{
					int? dim = (int?)subsetDef.Element(ViewCommon.DimensionKey);
					return dim ?? -1;
				}
				// A subset element means the dimension id lives on the preceding stored def, whose
				// id is "ST" plus this id; any other id there yields -1.
				XElement stored = subsetDef.PreviousNode as XElement;
				string expectedStoredId = "ST" + Id;
				string storedId = (string)stored?.Attribute(ViewCommon.IdKey);
				if (string.Equals(expectedStoredId, storedId))
				{
					int? dim = (int?)stored.Element(ViewCommon.DimensionKey);
					return dim ?? -1;
				}
				return -1;
			}
		}

		/// <summary>
		/// Return the subset element referenced by this subset def.
		/// </summary>
		public Subset Subset
		{
			get
			{
				XElement ssElem = subsetDef.Element(ViewCommon.SubsetKey);
				return ssElem != null ? new Subset(ssElem) : null;
			}
		}

		/// <summary>
		/// The id of a stored subset for this subset def if it has one. Return null for not valid instances and not existing stored subset definitions.
		/// Setting the value to null removes or deactivates a possibly existing stored subset definition.
		/// Setting it to a non-null subset id value will result in the creation of a new stored subset definition;
		/// </summary>
		public string Stored
		{
			get
			{
				// The stored def is always the element directly before this one; without an
				// element sibling in front of it, null is returned.
				XElement stored = subsetDef.PreviousNode as XElement;
				string expectedStoredId = "ST" + Id;
				string storedId = (string)stored?.Attribute(ViewCommon.IdKey);
				if (string.Equals(expectedStoredId, storedId))
				{
					return (string)stored.Element(ViewCommon.StoredKey);
				}

				return null;
			}
			set
			{
				XElement stored = subsetDef.PreviousNode as XElement;
				string expectedStoredId = "ST" + Id;
				string storedId = (string)stored?.Attribute(ViewCommon.IdKey);

				if (value == null)
				{
					// remove stored subset definition (if any)
					if (!string.Equals(expectedStoredId, storedId))
					{
						return;
					}

					// Read before removing the stored def, because the dimension id lives only
					// there while the filter is active.
					int dim = (int)stored.Element(ViewCommon.DimensionKey);
					stored.Remove();

					// remove subset child as we are no longer a stored subset
					subsetDef.Elements(ViewCommon.SubsetKey).Remove();
					// The dimension id moves back onto this element so that Dimension still
					// resolves once the subset reference is gone.
					subsetDef.SetElementValue(ViewCommon.DimensionKey, dim);

					// add structural to show all expanded, but only if no stored filter and also not inheriting a stored filter
					// which cannot be distinguished from setting a serverside constant
					RemoveBasics();
					RemoveStructurals();
					AddStructural(DefaultStructuralFilter);
				}
				else
				{
					if (string.Equals(expectedStoredId, storedId)) // just replace the stored value
					{
						stored.SetElementValue(ViewCommon.StoredKey, value);
						RemoveBasics();
						RemoveStructurals();
						// An inherited stored filter takes its expansion from the server side, so
						// the default structural is added only when nothing is inherited.
						if (!StoredFilterInherited())
						{
							AddStructural(DefaultStructuralFilter);
						}
					}
					else // create a new stored filter def with the given id
					{
						// This cast throws if the dimension element is missing, for example when a
						// subset reference was already added by TryActivateFilter.
						int dim = (int)subsetDef.Element(ViewCommon.DimensionKey);

						XElement storedElem = new XElement(ViewCommon.SubsetDefKey,
															new XAttribute(ViewCommon.IdKey, expectedStoredId),
															new XElement(ViewCommon.DimensionKey, dim),
															new XElement(ViewCommon.StoredKey, value));
						// The new stored def must go directly before this element, because every
						// lookup finds it through PreviousNode.
						subsetDef.AddBeforeSelf(storedElem);

						// move dimension node id to subset def key, and create subset element referencing stored filter def
						subsetDef.Elements(ViewCommon.DimensionKey).Remove();
						XElement subsetElem = new XElement(ViewCommon.SubsetKey, new XAttribute(ViewCommon.IdKey, expectedStoredId));
						subsetDef.Add(subsetElem);

						// remove structural or basics: no need to show all expanded
						RemoveBasics();
						RemoveStructurals();
						if (!StoredFilterInherited())
						{
							AddStructural(DefaultStructuralFilter);
						}
					}
				}
			}
		}

		/// <summary>
		/// The indent property of this subset def. Return -1 for default indent value.
		/// </summary>
		public int Indent
		{
			get
			{
				int? indent = (int?)subsetDef.Element(ViewCommon.IndentKey);
				return indent ?? -1;
			}
			set { subsetDef.SetElementValue(ViewCommon.IndentKey, value); }
		}

		/// <summary>
		/// Get or set the subset property names.
		/// </summary>
		public IList<string> PropertyNames
		{
			get
			{
				// The getter always returns a new empty list and never reads the stored element.
				return new List<string>();
			}
			set { subsetDef.SetElementValue(ViewCommon.PropertyNamesKey, value == null ? null : string.Join(ViewCommon.ParametersSeparator.ToString(), value)); }
		}

		/// <summary>
		/// Get or set the overridden property values for this subset.
		/// </summary>
		public IList<string> Properties
		{
			get
			{
				return new List<string>();
			}
			set { subsetDef.SetElementValue(ViewCommon.PropertiesKey, value == null ? null : string.Join(ViewCommon.ParametersSeparator.ToString(), value)); }
		}

		/// <summary>
		/// Value of Alias1 key.
		/// If the property element or its inner text is empty, the value will be set to null.
		/// </summary>
		public string Alias1
		{
			get { return (string)subsetDef.Element(ViewCommon.Alias1Key); }
			set
			{
				// Null or empty removes the element so that no empty alias is written; Text and
				// Field do not do this.
				if (string.IsNullOrEmpty(value))
				{
					subsetDef.Elements(ViewCommon.Alias1Key).Remove();
				}
				else
				{
					subsetDef.SetElementValue(ViewCommon.Alias1Key, value);
				}
			}
		}

		/// <summary>
		/// Retrieves or sets the alias format. 0 is default and deletes the corresponding xml element.
		/// </summary>
		public int AliasFormat
		{
			get { return (int?)subsetDef.Element(ViewCommon.AliasFormatKey) ?? 0; }
			set
			{
				// Zero is the default, so it is written as an absent element; the getter maps
				// absence back to 0.
				if (value == 0)
				{
					subsetDef.Elements(ViewCommon.AliasFormatKey).Remove();
				}
				else
				{
					subsetDef.SetElementValue(ViewCommon.AliasFormatKey, value);
				}
			}
		}

		/// <summary>
		/// Value of Text key. It is not possible to delete the key if the value is an empty string.
		/// Either reset the whole subset def when converting to serverside definition after setting the key or do not create the key at all after resetting to default.
		/// </summary>
		public string Text
		{
			get { return (string)subsetDef.Element(ViewCommon.TextKey); }
			set { subsetDef.SetElementValue(ViewCommon.TextKey, value); }
		}

		/// <summary>
		/// Value of Field key. It is not possible to delete the key if the value is an empty string.
		/// </summary>
		public string Field
		{
			get { return (string)subsetDef.Element(ViewCommon.FieldKey); }
			set { subsetDef.SetElementValue(ViewCommon.FieldKey, value); }
		}

		/// <summary>
		/// Value of Sorting key.
		/// </summary>
		public string Sorting
		{
			get { return (string)subsetDef.Element(ViewCommon.SortingKey); }
			set { subsetDef.SetElementValue(ViewCommon.SortingKey, value); }
		}

		/// <summary>
		/// Return the value of the Sorting key in the StSubsetId element or null if not found.
		/// Set the value resp. the StSubsetId element value to the given value.
		/// Remove stored sorting information via setting it to null.
		/// </summary>
		public string SortingAsis
		{
			get
			{
				XElement stored = subsetDef.PreviousNode as XElement;
				string expectedStoredId = "ST" + Id;
				string storedId = (string)stored?.Attribute(ViewCommon.IdKey);
				if (string.Equals(expectedStoredId, storedId))
				{
					return (string)stored.Element(ViewCommon.SortingKey);
				}

				return null;
			}
			set
			{
				// The value is written only when a matching stored def precedes this element;
				// otherwise it is silently ignored.
				XElement stored = subsetDef.PreviousNode as XElement;
				string expectedStoredId = "ST" + Id;
				string storedId = (string)stored?.Attribute(ViewCommon.IdKey);
				if (string.Equals(expectedStoredId, storedId))
				{
					stored.SetElementValue(ViewCommon.SortingKey, value);
				}
			}
		}

		/// <summary>
		/// Value of the Basic element(s).
		/// Getting basic will return the first element only.
		/// Setting it to a value will remove all subelements and add a single subelement given by value.
		/// Setting it to null will simply removes all subelements.
		/// </summary>
		public string Basic
		{
			get
			{
				// The empty basic marker ";3" is handled only by EmptyBasic; Basic skips it on
				// read and never removes it on write.
				return (string)subsetDef.Elements(ViewCommon.BasicKey).FirstOrDefault(e => !string.Equals((string)e, EmptyBasicFilter));
			}
			set
			{
				// Only non-marker basics are replaced, so an existing EmptyBasic flag survives
				// setting Basic.
				subsetDef.Elements(ViewCommon.BasicKey).Where(e => !string.Equals((string)e, EmptyBasicFilter)).Remove();
				if (value != null)
				{
					subsetDef.Add(new XElement(ViewCommon.BasicKey, value));
				}
			}
		}

		/// <summary>
		/// Indicator whether this subset def contains an empty basic element.
		/// </summary>
		public bool EmptyBasic
		{
			get
			{
				return subsetDef.Elements(ViewCommon.BasicKey).Any(e => string.Equals((string)e, EmptyBasicFilter));
			}
			set
			{
				// Removing first keeps at most one marker element when the flag is set to true
				// repeatedly.
				subsetDef.Elements(ViewCommon.BasicKey).Where(e => string.Equals((string)e, EmptyBasicFilter)).Remove();
				if (value)
				{
					subsetDef.Add(new XElement(ViewCommon.BasicKey, EmptyBasicFilter));
				}
			}
		}

		/// <summary>
		/// Release the reference to the underlying xml element.
		/// </summary>
		public void Dispose()
		{
			// After Dispose every member throws, since all of them dereference the nulled element.
			subsetDef = null;
		}


		// **************************************** convenience methods ***************************************************


		/// <summary>
		/// Return a copy of this SubsetDef definition with the given id.
		/// </summary>
		/// <param name="id">String for the ID attribute of the returned subset def element.</param>
		/// <returns>Return a deep copy of this subset def element.</returns>
		public SubsetDef GetCopy(string id)
		{
			// This is a deep copy, so changes to the copy never touch the original document; the
			// copy has no siblings, so stored-def lookups through PreviousNode fail on it.
			XElement copy = new XElement(XElement);
			copy.Attribute(ViewCommon.IdKey)?.SetValue(id);
			return new SubsetDef(copy);
		}

		/// <summary>
		/// Indicate whether the given subsetDef has similar structural filters, i.e. same paths are expanded.
		/// </summary>
		/// <param name="sd">The subsetDef to compare with.</param>
		public bool HaveSameExpandState(SubsetDef sd)
		{
			bool sameState = false;
			// Comparing counts first keeps the indexed loop inside both lists; sorting makes the
			// comparison independent of element order.
			if (CountStructurals() == sd.CountStructurals())
			{
				sameState = true;
				List<string> structurals = GetAllStructurals();
				List<string> otherStructurals = sd.GetAllStructurals();
				structurals.Sort();
				otherStructurals.Sort();
				for (int i = 0; i < structurals.Count; i++)
				{
					if (!string.Equals(structurals[i], otherStructurals[i]))
					{
						sameState = false;
						break;
					}
				}
			}
			return sameState;
		}

		/// <summary>
		/// Convert this subset def to be header on default dimension.
		/// </summary>
		/// <param name="pathMode">Mode that determines the exact structure of the returned path in basic filter mode</param>
		/// <param name="defaultDimension">Indicator whether the subset def should be header on default dimension.</param>
		public void ConvertToHeader(int pathMode, bool defaultDimension)
		{
			// Applies to client-side filters and to stored filters that are not inherited, and
			// only when the sorting type is a filter.
			if ((!HasStoredFilter() || !StoredFilterInherited())
				&& ViewCommon.GetSortingType(Sorting) != SortingFilterType.NoFilter)
			{
				if (!IsDefault())
				{
					string path;
					if (HasBasics())
					{
						// The marker is dropped first, so only real basics remain to derive the
						// path from.
						EmptyBasic = false;
						path = GetBasicFirstElement(pathMode);
					}
					else
					{
						// Takes the first non-default structural; IsDefault being false with no
						// basics implies one exists, or First throws.
						string structural = subsetDef.Elements(ViewCommon.StructuralKey).First(e => !string.Equals(e.Value, DefaultStructuralFilter)).Value;
						path = ViewCommon.ParseStructuralFilter(structural)[0];
					}

					// remove all filters to start from scratch with client side filters
					RemoveBasics();
					RemoveStructurals();

					// All previous filters are replaced by one basic filter on the derived path; 3
					// is passed through to CreateBasicFilter.
					Basic = ViewCommon.CreateBasicFilter(path, pathMode, 3);
				}
				else  // reset to default is not allowed on default dimension, but setting default dimension flag
				{
					DefaultDimension = defaultDimension;
				}
			}
		}

		/// <summary>
		/// Convert this subset into a row or column subset.
		/// </summary>
		public void ConvertToRowColumn(Subset ss, int pathMode)
		{
			if (HasStoredFilter() && StoredFilterInherited())
			{
				// An as-is sorting saved on the stored def is moved onto this element, and the
				// stored copy is cleared so it does not apply twice.
				if (SortingAsis != null)
				{
					TryActivateFilter();
					Sorting = SortingAsis;
					SortingAsis = null;
				}
				ss.Rule = null;
				RemoveBasics();
			}
			else
			{
				if (ViewCommon.GetSortingType(Sorting) == SortingFilterType.HeaderSortingFilter)
				{
					DefaultDimension = false;
					// Header conversion left a single basic or rule path; it is turned back into
					// one collapsed structural on that path.
					if (!IsDefault())
					{
						string path;
						if (ss.Rule != null)
						{
							// A rule takes precedence over basics as the path source and is
							// cleared once consumed.
							path = ss.Rule.GetElements().First();
							ss.Rule = null;
						}
						else
						{
							path = ViewCommon.ConvertBasicPathToStructural(GetBasicFirstElement(pathMode), pathMode);
						}

						// remove all filters to start from scratch with client side filters
						RemoveBasics();
						RemoveStructurals();

						Collapse(path);
					} // end if default header
				} // end if header sorting filter
			} // end if inherits stored filter
		}

		/// <summary>
		/// Remove sorting information from the subset def.
		/// </summary>
		public void RemoveSorting()
		{
			subsetDef.Elements(ViewCommon.SortingKey).Remove();
		}

		/// <summary>
		/// Return whether this SubsetDef has a non-inherited stored filter.
		/// </summary>
		public bool HasStoredFilter()
		{
			if (subsetDef.Element(ViewCommon.SubsetKey) != null)
			{
				return true;
			}
			XElement stored = subsetDef.PreviousNode as XElement;
			string expectedStoredId = "ST" + Id;
			// A missing preceding element yields a null id and therefore no match.
			if (string.Equals(expectedStoredId, (string)stored?.Attribute(ViewCommon.IdKey)))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Return indicator whether this subset def has a stored filter which is inherited by the view.
		/// </summary>
		public bool StoredFilterInherited()
		{
			// Inherited when this element's sorting says as-is, or when the preceding element's
			// sorting does.
			if (ViewCommon.GetSortingType(Sorting) == SortingFilterType.StoredSubsetAsis)
			{
				return true;
			}

			// for a dynamic stored filter, we also need to test the subtlety if the preceding stored subset claims to be stored subset inherited with regard to sorting.
			// this might also apply to a client side stored filter explicitly indicating to look at the serverside definition.
			// It will not interfere with the use of a client-side filter which may not be indicated as stored subset asis although having been created that way.
			XElement stored = subsetDef.PreviousNode as XElement;
			string sorting = (string)stored?.Element(ViewCommon.SortingKey);
			if (sorting != null && ViewCommon.GetSortingType(sorting) == SortingFilterType.StoredSubsetAsis)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Remove dimension from this subset def and let the subset element reference the previous stored element, if no subset element exists already.
		/// </summary>
		/// <returns>Return a value indicating whether or not the filter has been activated.</returns>
		public bool TryActivateFilter()
		{
			bool activated = false;
			// An existing subset reference means the filter is already active, so nothing changes
			// and false is returned.
			if (subsetDef.Element(ViewCommon.SubsetKey) == null)
			{
				XElement stored = subsetDef.PreviousNode as XElement;
				string expectedStoredId = "ST" + Id;
				string storedId = (string)stored?.Attribute(ViewCommon.IdKey);
				if (string.Equals(expectedStoredId, storedId))
				{
					// The dimension child is replaced by a reference to the stored def, mirroring
					// what the Stored setter does on creation.
					subsetDef.Elements(ViewCommon.DimensionKey).Remove();
					subsetDef.Add(new XElement(ViewCommon.SubsetKey, new XAttribute(ViewCommon.IdKey, expectedStoredId)));
					activated = true;
				}
			}
			return activated;
		}

		/// <summary>
		/// Removes the reference to the subset and attach the dimension node id to this SubsetDef elem .
		/// </summary>
		public void DeActivateFilter()
		{
			if (subsetDef.Element(ViewCommon.SubsetKey) != null)
			{
				XElement stored = subsetDef.PreviousNode as XElement;
				// The dimension id is recovered from the preceding stored def; the cast throws if
				// that def has no dimension.
				int dim = (int)stored.Element(ViewCommon.DimensionKey);
				subsetDef.Elements(ViewCommon.SubsetKey).Remove();
				subsetDef.Add(new XElement(ViewCommon.DimensionKey, dim));
			}
		}

		/// <summary>
		/// Remove basic element if it is there.
		/// </summary>
		public void RemoveBasics()
		{
			subsetDef.Elements(ViewCommon.BasicKey).Remove();
		}

		/// <summary>
		/// Return a definite resulting paths for the expand / collapse all when converting views to header mode.
		/// Use the given pathMode for conversion of basic filter to path.
		/// </summary>
		/// <param name="pathMode">Determines how the resulting path should look like.</param>
		public string GetBasicFirstElement(int pathMode)
		{
			return Basic != null ? ViewCommon.FirstBasicPath(Basic, pathMode) : null;
		}

		/// <summary>
		/// Return indicator whether the given subsetdef contains basic elements
		/// </summary>
		public bool HasBasics()
		{
			return subsetDef.Elements(ViewCommon.BasicKey).Any();
		}

		/// <summary>
		/// Return the structural filter element starting with the given path (case sensitive).
		/// </summary>
		/// <param name="path">The (sub) path to look for.</param>
		/// <param name="pathMode">Decides on the format of the path being returned.</param>
		/// <returns>Return the structural filter or null if no structural found.</returns>
		public string GetStructural(string path, int pathMode)
		{
			return (string)GetStructuralElement(path, pathMode);
		}

		/// <summary>
		/// Return indicator whether this subset def has a structural filter element starting with the given path (case sensitive).
		/// </summary>
		/// <param name="pathMode">Determines the format of the path elements.</param>
		public bool HasStructural(string path, int pathMode)
		{
			if (pathMode == IdPathMode)
			{
				// strictly starting with ";", e.g. DH42 and DH421 are not matching
				// since the path specified can be a name, we need to check with both separators, this will not interfere with the pathmode id determination
				return subsetDef.Elements(ViewCommon.StructuralKey).Any(e => e.Value.StartsWith(path + ";", StringComparison.Ordinal) ||
																			e.Value.StartsWith(path + @"\", StringComparison.Ordinal));
			}
			return subsetDef.Elements(ViewCommon.StructuralKey).Any(e => e.Value.StartsWith(path, StringComparison.Ordinal));
		}

		/// <summary>
		/// Return a list containing the full value of the structural elements in this subset def.
		/// </summary>
		public List<string> GetAllStructurals()
		{
			// Returned in document order; HaveSameExpandState sorts the list before comparing.
			IEnumerable<string> structurals = subsetDef.Elements(ViewCommon.StructuralKey).Select(structural => structural.Value);
			return structurals.ToList();
		}

		/// <summary>
		/// Return flag whether this subset def has a structural default filter element.
		/// </summary>
		public bool HasDefaultStructural()
		{
			return subsetDef.Elements(ViewCommon.StructuralKey).Any(e => e.Value == DefaultStructuralFilter);
		}

		/// <summary>
		/// Indicator whether this subset def does not have any basics and only the defaults structural filter element.
		/// </summary>
		public bool IsDefault()
		{
			// Default means no basics of any kind, the empty marker included, and exactly one
			// structural that is the default filter.
			return !subsetDef.Elements(ViewCommon.BasicKey).Any() && subsetDef.Elements(ViewCommon.StructuralKey).Count() == 1 && HasDefaultStructural();
		}

		/// <summary>
		/// Indicator whether this subset def does not have any basic and no structural filter elements.
		/// </summary>
		public bool IsAllExpanded()
		{
			return !subsetDef.Elements(ViewCommon.BasicKey).Any() && !subsetDef.Elements(ViewCommon.StructuralKey).Any();
		}

		/// <summary>
		/// Return flag whether this subset def is with siblings.
		/// </summary>
		public bool IsWithSiblings()
		{
			bool withSiblings = false;
			foreach (XElement structural in subsetDef.Elements(ViewCommon.StructuralKey))
			{
				string[] structuralFilter = ViewCommon.ParseStructuralFilter(structural.Value);
				// Field 1 of a parsed structural equal to "2" marks with-siblings; any one such
				// structural is enough.
				if (string.Equals(structuralFilter[1], "2"))
				{
					withSiblings = true;
					break;
				}
			}
			return withSiblings;
		}

		/// <summary>
		/// Create a new structural element with the given filter, i.e. path, indent, expand state, attributes, siblings.
		/// </summary>
		/// <param name="filter">The structural filter being added.</param>
		public void AddStructural(string filter)
		{
			subsetDef.Add(new XElement(ViewCommon.StructuralKey, filter));
		}

		/// <summary>
		/// Count all structural element in this subset def.
		/// </summary>
		public int CountStructurals()
		{
			return subsetDef.Elements(ViewCommon.StructuralKey).Count();
		}

		/// <summary>
		/// Count the number of structural filter elements starting with the given path.
		/// </summary>
		/// <param name="path">The (sub)path to look for.</param>
		/// <param name="pathMode">Determines how to interpret the given path.</param>
		/// <param name="onlyWithFullPath">Indicator to set for searching only structural filter elements which are fully specifying the path's children.</param>
		/// <returns>Return the number of structurals found.</returns>
		public int CountStructurals(string path, int pathMode, bool onlyWithFullPath = false)
		{
			if (onlyWithFullPath)  // starting with <path;>
			{
				// With onlyWithFullPath the path must be followed by ";"; this check uses the
				// culture-sensitive StartsWith rather than ordinal.
				return subsetDef.Elements(ViewCommon.StructuralKey).Count(e => e.Value.StartsWith(path + ";"));
			}

			if (pathMode == IdPathMode)
			{
				return subsetDef.Elements(ViewCommon.StructuralKey).Count(e => e.Value.StartsWith(path + ";", StringComparison.Ordinal) || e.Value.StartsWith(path + @"\", StringComparison.Ordinal));
			}

			return subsetDef.Elements(ViewCommon.StructuralKey).Count(e => e.Value.StartsWith(path, StringComparison.Ordinal) ||
																		   e.Value.StartsWith(path.Replace(']', '/'), StringComparison.Ordinal));
		}

		/// <summary>
		/// Remove all structural elements in the subset def element starting with the given path (case sensitive).
		/// </summary>
		/// <param name="path">The (sub)path to look for.</param>
		/// <param name="pathMode">Decides what the path shall look like when comparing.</param>
		public void RemoveStructurals(string path, int pathMode)
		{
			if (pathMode == IdPathMode)
			{
				subsetDef.Elements(ViewCommon.StructuralKey).Where(e => e.Value.StartsWith(path + ";", StringComparison.Ordinal) ||
																		e.Value.StartsWith(path + @"\", StringComparison.Ordinal)).Remove();
			}
			else
			{
				subsetDef.Elements(ViewCommon.StructuralKey).Where(e => e.Value.StartsWith(path, StringComparison.Ordinal) ||
																		e.Value.StartsWith(path.Replace(']', '/'), StringComparison.Ordinal)).Remove();
			}
		}

		/// <summary>
		/// Remove all structural elements.
		/// </summary>
		public void RemoveStructurals()
		{
			subsetDef.Elements(ViewCommon.StructuralKey).Remove();
		}

		/// <summary>
		/// Add new Text element with the given filter.
		/// </summary>
		/// <param name="filter">The filter to add as text.</param>
		public void AddTextFilter(string filter)
		{
			subsetDef.Add(new XElement(ViewCommon.TextKey, filter));
		}

		/// <summary>
		/// Remove all text elements.
		/// </summary>
		public void RemoveText()
		{
			subsetDef.Elements(ViewCommon.TextKey).Remove();
		}

		/// <summary>
		/// Indicator whether for the given filter expand all is turned on.
		/// </summary>
		/// <param name="filter">The filter being examined.</param>
		public bool IsFilterExpanded(string filter)
		{
			bool expanded = true;
			// Descendant values 0 and 0 before the last field mean collapsed; the string checks
			// handle this common shape quickly.
			if (filter.EndsWith(";0;0;True", StringComparison.Ordinal) ||
				filter.EndsWith(";0;0;False", StringComparison.Ordinal))
			{
				expanded = false;
			}
			else
			{
				// seems the way we check to be not effective but extracting the two elements are necessary since no fixed format for descendents
				int pos = filter.LastIndexOf(';');
				string firstFilter = filter.Substring(0, pos);
				pos = firstFilter.LastIndexOf(';');
				string descendents = firstFilter.Substring(pos);
				firstFilter = firstFilter.Substring(0, pos);
				pos = firstFilter.LastIndexOf(';');
				string descendentsLimit = firstFilter.Substring(pos);
				if (string.Equals(descendentsLimit, descendents))
				{
					expanded = false;
				}
			}
			return expanded;
		}

		/// <summary>
		/// Return the expand state of the element specified by path.
		/// </summary>
		/// <param name="path">The path of the element.</param>
		/// <param name="pathMode">Determines how the path is interpreted.</param>
		public ExpandState IsPathExpanded(string path, int pathMode)
		{
			ExpandState expState = ExpandState.Collapsed;
			string filter = GetStructural(path, pathMode);
			if (!string.IsNullOrEmpty(filter))
			{
				// Partial means collapsed here but with more than one structural under this path,
				// i.e. some descendants are still expanded.
				int count = CountStructurals(path, pathMode);
				if (IsFilterExpanded(filter))
				{
					expState = ExpandState.Expanded;
				}
				else
				{
					if (count > 1)
					{
						expState = ExpandState.Partial;
					}
				}
			}
			return expState;
		}

		/// <summary>
		/// Expand the element at the given path.
		/// </summary>
		/// <param name="path">The element path being expanded.</param>
		public void Expand(string path)
		{
			// expansion of one level of descendents
			subsetDef.Add(new XElement(ViewCommon.StructuralKey,
							ViewCommon.CreateStructuralFilter(path, 0, false, null, "", null, null, 0, 1, true)));
		}

		/// <summary>
		/// Collapse the element at the given path.
		/// </summary>
		/// <param name="path">The element path being collapsed.</param>
		public void Collapse(string path)
		{
			// default is no expansion of children
			subsetDef.Add(new XElement(ViewCommon.StructuralKey,
							ViewCommon.CreateStructuralFilter(path, 0, false, null, "", null, null, 0, 0, true)));
		}

		/// <summary>
		/// Toggle the expand state of the element specified by the given path.
		/// </summary>
		/// <param name="path">The element path to look for.</param>
		/// <param name="pathMode">Determines how the path is interpreted.</param>
		public void ExpandCollapse(string path, int pathMode)
		{
			ExpandState expState = IsPathExpanded(path, pathMode);
			// The state is read before the structurals under the path are removed, since removal
			// changes it.
			RemoveStructurals(path, pathMode);
			switch (expState)
			{
				case ExpandState.Collapsed:
					Expand(path);
					break;

				case ExpandState.Expanded:
				case ExpandState.Partial:
					// collapse if specified filter is not the default filter
					if (!HasDefaultStructural())
					{
						Collapse(path);
					}
					break;
			}
		}

		/// <summary>
		/// Expand / Collapse the element at the specified path with expansion to be turned on / off according to the boolean parameter action.
		/// </summary>
		/// <param name="path">The element path to expand / collapse.</param>
		/// <param name="pathMode">The path mode determining how to interpret the given path.</param>
		/// <param name="action">Flag whether to execute horizontal expansion (true) or collapse (false).</param>
		public void ExpandCollapse(string path, int pathMode, bool action)
		{
			if (action)
			{
				// expand filter only if at least the filter in given direction does not exist
				// sort all path on path level increased to ensure the subpath is added if parent's path already exists
				if (string.IsNullOrEmpty(GetStructural(path, pathMode)))
				{
					List<string> allpaths = StringUtils.GetAllPaths(path, 0, pathMode, true);
					// Reversing lets the ancestors be visited first, as the comment above says,
					// and the loop stops at the first one that already has a structural.
					allpaths.Reverse();
					foreach (string currentPath in allpaths)
					{
						if (string.IsNullOrEmpty(GetStructural(currentPath, pathMode)))
						{
							Expand(currentPath);
						}
						else
						{
							break;
						}
					}
				}
			}
			else // remove all filter containing this path, or path of filter, if path is root
			{
				RemoveStructurals(path, pathMode);
				if (!HasDefaultStructural())
				{
					Collapse(path);
				}
			}
		}

		/// <summary>
		/// Expand all basic paths and remove all basics as not applicable anymore.
		/// </summary>
		public void ExpandBasics(int pathMode)
		{
			if (HasBasics())
			{
				List<string> paths = new List<string>();
				// first calculate all expand elements from basics
				foreach (XElement basic in subsetDef.Elements(ViewCommon.BasicKey))
				{
					string filter = (string)basic;
					if (!string.IsNullOrEmpty(filter))
					{
						// byLevel is not used; only the id paths are taken.
						string[] idPaths = ViewCommon.ParseBasicFilter(filter, pathMode, out int byLevel).ToArray();
						foreach (string idPath in idPaths)
						{
							// Paths are gathered before RemoveBasics, because the basics are the
							// source and are deleted afterwards.
							paths.AddRange(StringUtils.GetAllPaths(idPath, 0, pathMode, false));
						}
					}
				}
				// then remove all basics
				RemoveBasics();
				if (!HasDefaultStructural())
				{
					// set default structural (in place of basic as with old models), and subsequent expand paths
					AddStructural(DefaultStructuralFilter);
				}

				// then expand all paths with individual structurals
				foreach (string path in paths)
				{
					Expand(path);
				}
			}
		}

		/// <summary>
		/// Expand, i.e. disaggregate selected elements.
		/// </summary>
		/// <param name="elements">The element names / ids to expand.</param>
		/// <param name="level">The level as in hierarchical / by position to stop expanding additional elements of the disaggregated parent.</param>
		/// <param name="pathMode">The mode to indicate whether the given element paths are considered to be names or ids.</param>
		public void ExpandElements(HashSet<string> elements, int pathMode, int level)
		{
			HashSet<string> expandPaths = new HashSet<string>();
			ExpandElements(expandPaths, elements, pathMode, level);
		}

		/// <summary>
		/// Expand, i.e. disaggregate selected elements.
		/// </summary>
		/// <param name="expandPaths">Up to this point already expanded paths. Already contained paths will not be added again.</param>
		/// <param name="elements">The element names / ids to expand.</param>
		/// <param name="level">The level as in hierarchical / by position to stop expanding additional elements of the disaggregated parent.</param>
		/// <param name="pathMode">The mode to indicate whether the given element paths are considered to be names or ids.</param>
		public void ExpandElements(HashSet<string> expandPaths, HashSet<string> elements, int pathMode, int level)
		{
			// All earlier filters are discarded; the result is the default structural plus one
			// expand entry per path.
			RemoveBasics();
			RemoveStructurals();

			List<string> idNumberPaths = null;

			foreach (string element in elements)
			{
				idNumberPaths = StringUtils.GetAllPaths(element, level, pathMode, false);
				foreach (string path in idNumberPaths)
				{
					// The HashSet drops duplicate paths across elements and keeps those collected
					// by earlier calls.
					expandPaths.Add(path);
				} // end for all paths
			} // end for all given elements

			// set default expansion for the given elemenets
			if (!HasDefaultStructural())
			{
				AddStructural(DefaultStructuralFilter);
			}

			// expand the individual elements
			foreach (string path in expandPaths)
			{
				Expand(path);
			}
		}

		/// <summary>
		/// Disaggregate selected element.
		/// </summary>
		/// <param name="path">The element's path.</param>
		/// <param name="pathMode">The mode indicating whether the element path is given by name doe by id.</param>
		public void ExpandRoot(string path, int pathMode)
		{
			RemoveStructurals(path, pathMode);
			// Other structurals under the path are removed first, so this entry with unlimited
			// descendants is the only one for the path.
			AddStructural(ViewCommon.CreateStructuralFilter(path,
				withChildren: true,
				descendents: int.MaxValue));
		}

		/// <summary>
		/// Expand the root elements and one level each, i.e. their children and respectively one remaining level from the calculated maximum level remaining already expanded.
		/// Collapse all others not descendents (i.e. children or far discendents) of the root elements.
		/// </summary>
		/// <param name="roots">List of root elements with respect to the current expansion stae.</param>
		/// <returns>Return the remaining maximum level of expansion in collapsed elements. This indicates whether expand by one level is possible.</returns>
		public int ExpandOneLevel(List<string> roots)
		{
			var rootsLevels = new Dictionary<string, int>();
			string[] parsedFilter = null;
			int currentLevel = 0;
			int maxRemainingLevel = 0;
			foreach (string filter in GetAllStructurals())
			{
				parsedFilter = ViewCommon.ParseStructuralFilter(filter);
				if (!string.IsNullOrEmpty(parsedFilter[0]))
				{
					// Field 8 holds the descendant level; a value that does not parse counts as 0,
					// so the root still gets one level.
					int.TryParse(parsedFilter[8], out currentLevel);
					if (rootsLevels.ContainsKey(parsedFilter[0]))
					{
						// Each root keeps the deepest level found plus one; for example levels 1
						// and 2 on one root give 3.
						rootsLevels[parsedFilter[0]] = Math.Max(rootsLevels[parsedFilter[0]], currentLevel + 1);
					}
					else
					{
						rootsLevels.Add(parsedFilter[0], currentLevel + 1);
					}
					maxRemainingLevel = Math.Max(maxRemainingLevel, currentLevel + 1);
				}
			}
			RemoveStructurals();
			// Go through roots and add at least one level expansion, otherwise just one level.
			foreach (string root in roots)
			{
				if (!rootsLevels.ContainsKey(root))
				{
					// Roots with no existing structural get a single level of expansion.
					rootsLevels.Add(root, 1);
				}
			}

			// All old structurals are rebuilt as the default structural plus one structural per
			// root, at the computed level.
			AddStructural(DefaultStructuralFilter);
			foreach (var pair in rootsLevels)
			{
				AddStructural(ViewCommon.CreateStructuralFilter(pair.Key, withChildren: true, descendents: pair.Value));
			}
			// Returns the highest level plus one found before the rebuild; 0 means no structural
			// had a path.
			return maxRemainingLevel;
		}


		// **************************************** private methods ***************************************************

		/// <summary>
		/// Return the first structural element which starts with the given path (case sensitive).
		/// </summary>
		/// <param name="path">The path to look for.</param>
		/// <param name="pathMode">Determines the format of the path.</param>
		private XElement GetStructuralElement(string path, int pathMode)
		{
			if (pathMode == IdPathMode)
			{
				// expcaliticly start with ";" to avoid confusion for DH42 and DH421
				// since the path specified can be a name, we need to check with both separators, this will not interfere with the pathmode id determination
				return subsetDef.Elements(ViewCommon.StructuralKey).FirstOrDefault(e => e.Value.StartsWith(path + ";", StringComparison.Ordinal) ||
																						e.Value.StartsWith(path + @"\", StringComparison.Ordinal));
			}
			return subsetDef.Elements(ViewCommon.StructuralKey).FirstOrDefault(e => e.Value.StartsWith(path, StringComparison.Ordinal));
		}
	}
}
