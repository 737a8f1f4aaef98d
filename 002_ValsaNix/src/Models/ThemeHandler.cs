using System;
using System.Threading.Tasks;
using VelreBex.Cache.Handler;
using VelreBex.Cache.Theme;
using VelreBex.Helper;
using VelreBex.Model;
using VelreBex.Server.User;
using ValsaNix.Models.Settings;
using Splat;
using Xamarin.Forms;

namespace ValsaNix.Models
{
    /// <summary>
    /// Keeps the server's theme of each account in its account setting and colours the app with the theme in use
    /// through the application's dynamic resources.
    /// </summary>
    public class ThemeHandler : IThemeHandler
    {
        private Theme currentTheme;

        public event EventHandler<Theme> ThemeUpdated;

        /// <summary>
        /// The theme last received, else the stored theme of the current account, else a theme without colours (the
        /// platform's defaults).
        /// </summary>
        public Theme CurrentTheme => currentTheme ?? Locator.Current.GetService<IAccountSettingManager>()?.CurrentAccountSetting?.Theme ?? new Theme();

        /// <summary>
        /// The theme last received from a server.
        /// </summary>
        public Theme NewTheme { get; private set; }

        /// <summary>
        /// Stores the theme for the user's account (on the main thread, beside the other uses of the settings) and applies it;
        /// <see cref="ThemeUpdated"/> is raised when it differs
        /// from the stored one.
        /// </summary>
        public async Task UpdateTheme(IUser user, Theme theme, ICacheHandler cacheHandler = null)
        {
            var changed = await Device.InvokeOnMainThreadAsync(() => Locator.Current.GetService<IAccountSettingManager>().UpdateTheme(user.Identifier, theme));
            NewTheme = theme;
            currentTheme = theme;
            await Device.InvokeOnMainThreadAsync(() => Apply(theme));
            if (changed)
            {
                ThemeUpdated?.Invoke(this, theme);
            }
        }

        /// <summary>
        /// The stored theme of the account, or a theme without colours for none (a new account) or one never themed.
        /// </summary>
        public Task<Theme> GetTheme(Guid? identifier)
        {
            var theme = identifier.HasValue ? Locator.Current.GetService<IAccountSettingManager>().GetTheme(identifier.Value) : null;
            return Task.FromResult(theme ?? new Theme());
        }

        private static void Apply(Theme theme)
        {
            var resources = Application.Current?.Resources;
            if (resources == null)
            {
                return;
            }

            resources["TopBarBackgroundColor"] = theme.TopBarBackgroundColor;
            resources["TopBarLegibilTextColor"] = theme.TopBarBackgroundColor.LegibilTextColor();
            resources["ShellTitleColor"] = theme.TopBarBackgroundColor.LegibilTextColor();
            resources["PrimaryColor"] = theme.PrimaryColor;
            resources["BackgroundHighlightedColor"] = theme.BackgroundColor;
            resources["BackgroundColorLegibilGreyTextColor"] = theme.BackgroundColorLegibilGreyTextColor;
            resources["ChartPositiveColor"] = theme.ChartPositiveColor;
            resources["ChartNegativeColor"] = theme.ChartNegativeColor;
        }
    }
}
