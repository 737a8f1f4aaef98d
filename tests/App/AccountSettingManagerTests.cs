/*
 * Checks that AccountSettingManager writes settings and themes through to the secure blob cache,
 * so that a manager read back under CacheKey holds every change. The test swaps in an empty
 * in-memory cache. It then changes the current setting, adds a second account and sets a theme
 * through one manager. Finally it reads a stored copy back and deletes from that copy, re-reading
 * the cache after the deletes to see what they wrote.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using VelreBex.Model;
using ValsaNix.Models.Settings;
using Xunit;

namespace Tests.App
{
    public class AccountSettingManagerTests
    {
        /// <summary>
        /// Reads the manager as last written under CacheKey. Wait blocks until the observable
        /// yields, so each call sees the latest stored state rather than a live object.
        /// </summary>
        private static AccountSettingManager Stored() =>
            BlobCache.Secure.GetObject<AccountSettingManager>(AccountSettingManager.CacheKey).Wait();

        [Fact]
        public async Task SettingsAndThemesOutliveTheManager()
        {
            // A fresh in-memory secure cache, so nothing from another test or from disk can be
            // read back.
            BlobCache.Secure = new InMemoryBlobCache(BlobCache.TaskpoolScheduler);
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            var manager = new AccountSettingManager();
            var changes = 0;
            manager.CurrentAccountSettingChanged += (sender, args) => changes++;

            manager.SetCurrentAccountSetting(first);
            var setting = manager.CurrentAccountSetting.GetCopy();
            setting.FilterByDevice = true;
            // The copy is edited and then put back. FilterByDevice is expected in the stored
            // manager only because of this replace.
            manager.ReplaceAccountSettings(first, setting);
            manager.AddAccountSetting(new ValsaNix.AccountSetting(second, autoLogin: false));
            var theme = new Theme { Colors = new Dictionary<string, string> { ["PrimaryColor"] = "#336699" } };
            Assert.True(await manager.UpdateTheme(first, theme));
            // A theme with an equal colour map in a new dictionary returns false: the test expects
            // UpdateTheme to report only a real change.
            Assert.False(await manager.UpdateTheme(first, new Theme { Colors = new Dictionary<string, string>(theme.Colors) }));
            // Of the calls above, only two are expected to raise CurrentAccountSettingChanged.
            Assert.Equal(2, changes);

            var restored = Stored();
            Assert.Equal(first, restored.CurrentAccountSetting.Identifier);
            Assert.True(restored.CurrentAccountSetting.FilterByDevice);
            Assert.False(restored.GetAccountSetting(second).AutoLogin);
            Assert.Equal("#336699", restored.GetTheme(first).Colors["PrimaryColor"]);

            // The current setting stays when deleted; another one goes.
            restored.DeleteAccountSetting(first);
            restored.DeleteAccountSetting(second);
            // Stored is called again after the deletes, so these asserts see what deletion wrote
            // to the cache, not the restored object in memory.
            Assert.NotNull(Stored().GetTheme(first));
            Assert.Null(Stored().GetTheme(second));
        }
    }
}
