/*
 * View-facing wrapper over a Base item. It exposes the item's type, id, name, subtitle, image and
 * favorite flag, plus context menu actions and a long-press command.
 */
using VelreBex.Model.Item;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace ValsaNix.Models.Items
{
    public interface IItemWrapper
    {
        ItemType ItemType { get; }
        ICommand LongPressCommand { get; set; }
        string Id { get; }
        Base BaseItem { get; }
        bool IsFavorite { get; set; }
        string Name { get; set; }
        IList<MenuItem> ContextActions { get; set; }
        string SubTitle { get; }
        ImageSource ImageSource { get; }
    }
}
