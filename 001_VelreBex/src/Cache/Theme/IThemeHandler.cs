/*
 * Exposes the current and new themes and a ThemeUpdated event carrying a theme. It stores a user's
 * theme, optionally through a given cache handler, and looks up themes by an optional identifier.
 */
using System;
using System.Threading.Tasks;
using VelreBex.Model;
using VelreBex.Server.User;

namespace VelreBex.Cache.Theme
{
    public interface IThemeHandler
    {
        event EventHandler<Model.Theme> ThemeUpdated;

        Model.Theme CurrentTheme { get; }

        Model.Theme NewTheme { get; }

        Task UpdateTheme(IUser user, Model.Theme theme, Handler.ICacheHandler cacheHandler = null);

        Task<Model.Theme> GetTheme(Guid? identifier);
    }
}
