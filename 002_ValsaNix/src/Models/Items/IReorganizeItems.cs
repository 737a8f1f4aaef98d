/*
 * Turns Base items from a remote server into wrapped items, and exposes an ItemTypes list.
 */
using VelreBex.Model.Item;
using VelreBex.Server;
using System.Collections.Generic;

namespace ValsaNix.Models.Items
{
    public interface IReorganizeItems
    {
        IList<ItemType> ItemTypes { get; }
        IEnumerable<IItemWrapper> GetList(IEnumerable<Base> itemList, IRemoteServer server);
    }
}
