// Replacement of the remote reporting/OLAP server: the data it serves, read from its JSON data file
// (users, report groups, item tree, documents, stored views, theme, databases with cubes and cells).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
    /// <summary>
    /// A user of the server: a password user, or a SAML user signed in through the identity provider.
    /// </summary>
    public sealed class User
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public bool Saml { get; set; }
        public bool Write { get; set; }
        public int DimensionRight { get; set; }
    }

    /// <summary>
    /// An entry of the item tree: a group, web report, ad-hoc report or document.
    /// </summary>
    public sealed class Item
    {
        public string Node { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
        public bool IsFavorite { get; set; }
        public long? Timestamp { get; set; }
        public Item Parent { get; set; }
        public List<Item> Elements { get; set; }
        public string View { get; set; }
        public string Reference { get; set; }
        public string MimeType { get; set; }
        public string FileName { get; set; }
        public byte[] Content { get; set; }
        public string Preview { get; set; }
        public string PreviewUrl { get; set; }
    }

    /// <summary>
    /// A stored view of a cube; a view without user is global.
    /// </summary>
    public sealed class StoredViewEntry
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Database { get; set; }
        public string Cube { get; set; }
        public string User { get; set; }
        public string View { get; set; }
    }

    /// <summary>
    /// An element of a dimension; consolidated elements have children.
    /// </summary>
    public sealed class Element
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public Element Parent { get; set; }
        public List<Element> Children { get; } = new List<Element>();
        public double[] Location { get; set; }
        public int Depth { get; set; }

        /// <summary>
        /// Number format and style of the element's cells ("$Format", "$Style"), or null.
        /// </summary>
        public JsonObject StyleFormat { get; set; }

        /// <summary>
        /// Levels below this element: 0 for a base element.
        /// </summary>
        public int Level => Children.Count == 0 ? 0 : Children.Max(c => c.Level) + 1;

        /// <summary>
        /// This element and every element below it, in tree order.
        /// </summary>
        public IEnumerable<Element> SelfAndDescendants()
        {
            yield return this;
            foreach (var descendant in Children.SelectMany(c => c.SelfAndDescendants()))
            {
                yield return descendant;
            }
        }
    }

    /// <summary>
    /// A stored (server side) filter of a dimension: a named element selection.
    /// </summary>
    public sealed class ServerFilter
    {
        public string Name { get; set; }
        public bool Global { get; set; }
        public string Owner { get; set; }
        public List<string> Elements { get; set; }
    }

    public sealed class Dimension
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<Element> Roots { get; } = new List<Element>();
        public List<Element> All { get; } = new List<Element>();
        public List<ServerFilter> Filters { get; } = new List<ServerFilter>();
        public bool HasGeoInformation => All.Any(e => e.Location != null);

        /// <summary>
        /// Finds an element by its id, or else by its name.
        /// </summary>
        public Element Find(string idOrName)
        {
            return All.FirstOrDefault(e => e.Id.ToString() == idOrName) ?? All.FirstOrDefault(e => e.Name == idOrName);
        }
    }

    public sealed class Cube
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<Dimension> Dimensions { get; } = new List<Dimension>();

        /// <summary>
        /// Values of the base cells, keyed by the base element names joined with '|' in dimension order.
        /// </summary>
        public Dictionary<string, double> Cells { get; } = new Dictionary<string, double>();
    }

    public sealed class Database
    {
        public string Name { get; set; }
        public List<Dimension> Dimensions { get; } = new List<Dimension>();
        public List<Cube> Cubes { get; } = new List<Cube>();
    }

    /// <summary>
    /// The whole data of one server instance. Changes made through the API (rename, favourite,
    /// save, delete) stay in memory.
    /// </summary>
    public sealed class ServerData
    {
        public JsonObject Version { get; private set; }
        public int SessionTimeoutMinutes { get; private set; }
        public List<User> Users { get; } = new List<User>();
        public string RootId { get; private set; }
        public JsonArray ReportGroups { get; private set; }
        public Dictionary<string, byte[]> Images { get; } = new Dictionary<string, byte[]>();
        public Dictionary<string, string> DefaultPreviews { get; } = new Dictionary<string, string>();
        public List<Item> Items { get; } = new List<Item>();
        public List<StoredViewEntry> StoredViews { get; } = new List<StoredViewEntry>();
        public JsonObject Theme { get; private set; }
        public List<Database> Databases { get; } = new List<Database>();

        private int nextNode;

        public static ServerData Load(string path)
        {
            var json = JsonNode.Parse(File.ReadAllText(path)).AsObject();
            var data = new ServerData
            {
                Version = json["Version"].AsObject(),
                SessionTimeoutMinutes = (int?)json["SessionTimeoutMinutes"] ?? 30,
                RootId = (string)json["RootId"],
                ReportGroups = json["ReportGroups"].AsArray(),
                Theme = json["Theme"].AsObject()
            };

            foreach (var user in json["Users"].AsArray())
            {
                data.Users.Add(new User
                {
                    Name = (string)user["Name"],
                    Password = (string)user["Password"],
                    Saml = (bool?)user["Saml"] ?? false,
                    Write = (bool?)user["Write"] ?? false,
                    DimensionRight = (int?)user["DimensionRight"] ?? 0
                });
            }

            foreach (var image in json["Images"].AsObject())
            {
                data.Images[image.Key] = Convert.FromBase64String((string)image.Value);
            }

            foreach (var preview in json["DefaultPreviews"].AsObject())
            {
                data.DefaultPreviews[preview.Key] = (string)preview.Value;
            }

            data.Items.AddRange(json["Items"].AsArray().Select(i => data.ReadItem(i.AsObject(), null)));

            foreach (var view in json["StoredViews"].AsArray())
            {
                data.StoredViews.Add(new StoredViewEntry
                {
                    Guid = (string)view["Guid"],
                    Name = (string)view["Name"],
                    Description = (string)view["Description"],
                    Database = (string)view["Database"],
                    Cube = (string)view["Cube"],
                    User = (string)view["User"],
                    View = (string)view["View"]
                });
            }

            foreach (var database in json["Databases"].AsArray())
            {
                data.Databases.Add(ReadDatabase(database.AsObject()));
            }

            return data;
        }

        /// <summary>
        /// A node id not used yet in the item tree.
        /// </summary>
        public string NewNode()
        {
            return "n" + (++nextNode);
        }

        public IEnumerable<Item> AllItems(IEnumerable<Item> items)
        {
            foreach (var item in items)
            {
                yield return item;
                if (item.Elements != null)
                {
                    foreach (var child in AllItems(item.Elements))
                    {
                        yield return child;
                    }
                }
            }
        }

        private Item ReadItem(JsonObject json, Item parent)
        {
            var item = new Item
            {
                Node = (string)json["Node"],
                Type = (string)json["ItemType"],
                Name = (string)json["Name"],
                Tags = json["Tags"]?.AsArray().Select(t => (string)t).ToList() ?? new List<string>(),
                IsFavorite = (bool?)json["IsFavorite"] ?? false,
                Parent = parent,
                View = (string)json["View"],
                Reference = (string)json["Reference"],
                MimeType = (string)json["MimeType"],
                FileName = (string)json["FileName"],
                Preview = (string)json["Preview"]
            };
            if (json["Content"] != null)
            {
                item.Content = Encoding.UTF8.GetBytes((string)json["Content"]);
            }
            if (int.TryParse(item.Node.TrimStart('n'), out var number))
            {
                nextNode = Math.Max(nextNode, number);
            }
            if (item.Type == "group")
            {
                item.Elements = json["Elements"]?.AsArray().Select(e => ReadItem(e.AsObject(), item)).ToList() ?? new List<Item>();
            }
            return item;
        }

        private static Database ReadDatabase(JsonObject json)
        {
            var database = new Database { Name = (string)json["Name"] };
            foreach (var dimensionJson in json["Dimensions"].AsArray())
            {
                var dimension = new Dimension { Id = database.Dimensions.Count, Name = (string)dimensionJson["Name"] };
                foreach (var element in dimensionJson["Elements"].AsArray())
                {
                    dimension.Roots.Add(ReadElement(element.AsObject(), null, dimension));
                }
                foreach (var filter in dimensionJson["Filters"]?.AsArray() ?? new JsonArray())
                {
                    dimension.Filters.Add(new ServerFilter
                    {
                        Name = (string)filter["Name"],
                        Global = (bool?)filter["Global"] ?? false,
                        Owner = (string)filter["Owner"],
                        Elements = filter["Elements"].AsArray().Select(e => (string)e).ToList()
                    });
                }
                database.Dimensions.Add(dimension);
            }

            foreach (var cubeJson in json["Cubes"].AsArray())
            {
                var cube = new Cube { Id = database.Cubes.Count, Name = (string)cubeJson["Name"] };
                cube.Dimensions.AddRange(cubeJson["Dimensions"].AsArray().Select(d => database.Dimensions.First(x => x.Name == (string)d)));
                foreach (var cell in cubeJson["Cells"].AsObject())
                {
                    cube.Cells[cell.Key] = (double)cell.Value;
                }
                database.Cubes.Add(cube);
            }
            return database;
        }

        private static Element ReadElement(JsonObject json, Element parent, Dimension dimension)
        {
            var element = new Element
            {
                Id = (long)json["Id"],
                Name = (string)json["Name"],
                Parent = parent,
                Depth = parent == null ? 0 : parent.Depth + 1,
                Location = json["Location"]?.AsArray().Select(v => (double)v).ToArray(),
                StyleFormat = json["StyleFormat"]?.AsObject()
            };
            dimension.All.Add(element);
            foreach (var child in json["Children"]?.AsArray() ?? new JsonArray())
            {
                element.Children.Add(ReadElement(child.AsObject(), element, dimension));
            }
            return element;
        }
    }
}
