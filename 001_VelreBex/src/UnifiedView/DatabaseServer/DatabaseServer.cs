/*
 * Answers dimension, filter and axis questions for a database by building request objects and
 * fetching their typed responses through Server.ResourceContainer, so Server must be set before
 * any method runs. Dimension lookups walk the database's cube list one cube at a time. GetFilters
 * uses that lookup to turn a dimension name into the id the filter request needs. Axis queries
 * execute the whole view on every call and then index into the returned rows, columns or headers.
 * Element id and name lookups are not supported and throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelreBex.Cache.Server;
using VelreBex.Resource;
using VelreBex.Server;
using VelreBex.UnifiedView.Model;
using VelreBex.UnifiedView.Request;

namespace VelreBex.UnifiedView.DatabaseServer
{
    public class DatabaseServer : IDatabaseServer
    {
        public IRemoteServer Server { get; set; }

        /// <summary>
        /// Returns the first dimension whose name equals dimension exactly (case-sensitive),
        /// checking cubes in list order and fetching one dimension list per cube until a match; if
        /// no cube has it, the result is null.
        /// </summary>
        public async Task<Dimension> GetDimension(string database, string dimension)
        {
            var cubesRequest = new RetrieveCubes { Database = database };
            var cubes = await this.Server.ResourceContainer.GetResource<CubeList>(cubesRequest).Fetch();

            foreach (var cube in cubes.Cubes)
            {
                var cubeRequest = new RetrieveCube
                {
                    Database = database,
                    Cube = cube.Name
                };
                var dimensions = await this.Server.ResourceContainer.GetResource<DimensionList>(cubeRequest).Fetch();
                var match = dimensions.Dimensions.FirstOrDefault(d => d.Name == dimension);

                if (match != null)
                {
                    // Only Name and Id are copied, so HasGeoInformation stays false on the
                    // returned object.
                    return new Dimension() { Name = match.Name, Id = match.Id };
                }
            }

            return null;
        }

        public async Task<AxisElement> GetAxisElement(UnifiedView view, string dimensionId, int elementIndex)
        {
            // Finds where the dimension's subset sits in the view; if the view has no such subset,
            // the result is null.
            var axisPosition = view.AxisPositionOfSubset(dimensionId);
            if (axisPosition != null)
            {
                return await GetAxisElement(view, axisPosition.Value.Axis, axisPosition.Value.Subset, elementIndex);
            }

            return null;
        }

        public async Task<AxisElement> GetAxisElement(UnifiedView view, AxisType axis, int subsetIndex, int elementIndex)
        {
            var request = new ExecuteView { UnifiedView = view };
            var data = await this.Server.ResourceContainer.GetResource<ViewData>(request).Fetch();

            var elements = data.ElementsForAxis(axis);
            // ElementAtOrDefault gives null for any index outside the list, negative ones
            // included, so subsetIndex 2 on an axis with two subsets returns null instead of
            // throwing; a null axis list also gives null.
            return elements?.ElementAtOrDefault(subsetIndex)?.ElementAtOrDefault(elementIndex);
        }

        public async Task<uint> GetAxisSize(UnifiedView view, AxisType axis)
        {
            var request = new ExecuteView { UnifiedView = view };
            var data = await this.Server.ResourceContainer.GetResource<ViewData>(request).Fetch();

            // Size is the longest subset on the axis; an axis with no subsets or an unset axis list
            // has size zero.
            var elements = data.ElementsForAxis(axis);
            // For example, subsets of 3 and 5 elements give a size of 5.
            return elements == null ? 0u : (uint)elements.Select(e => e.Count).DefaultIfEmpty(0).Max();
        }

        public async Task<IList<string>> GetDimensions(string database, string cube)
        {
            var cubeRequest = new RetrieveCube
            {
                Database = database,
                Cube = cube
            };

            var dimensions = await this.Server.ResourceContainer.GetResource<DimensionList>(cubeRequest).Fetch();
            return dimensions.Dimensions.Select(d => d.Name).ToList();
        }

        public async Task<SubsetDict> GetFilters(string database, IList<string> dimensionNames, bool global)
        {
            var dict = new SubsetDict();
            // Every name repeats GetDimension's full cube scan, and the filters are keyed by the
            // name as passed in.
            foreach (var dimension in dimensionNames)
            {
                // A name that no cube holds has no filters.
                var found = await GetDimension(database, dimension);
                if (found == null)
                {
                    continue;
                }

                var request = new RetrieveFilters()
                {
                    Database = database,
                    DimensionId = found.Id
                };

                var filters = await this.Server.ResourceContainer.GetResource<ServerFilterList>(request).Fetch();

                foreach (var filter in filters.GetFilters())
                {
                    // A definition with fewer than two ';' parts yields a Filter with IsGlobal
                    // false and no Name, so it is kept only when global is false.
                    if (filter.IsGlobal == global)
                    {
                        dict.AddSubset(dimension, filter.Name);
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Both element lookups throw NotSupportedException on every call.
        /// </summary>
        public int GetElementIdFromName(string database, string dimension, string element)
        {
            throw new NotSupportedException("Due to the lack of a direct olap api, we can't get the element id for a name.");
        }

        public string GetElementNameFromId(string database, string dimension, int id)
        {
            throw new NotSupportedException("Due to the lack of a direct olap api, we can't get the name for an element id.");
        }
    }
}
