using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using VelreBex.Model;
using Newtonsoft.Json;

namespace ValsaNix.Models.Settings
{
    /// <summary>
    /// Keeps the <see cref="AccountSetting"/> of every account and which one is current. It stores itself as a whole in
    /// the secure blob cache under <see cref="CacheKey"/> after every change, and is read back from there at start.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AccountSettingManager : IAccountSettingManager
    {
        /// <summary>
        /// The key the manager is stored under in <see cref="BlobCache.Secure"/>.
        /// </summary>
        public const string CacheKey = "accountSettingManager";

        [JsonProperty]
        private ConcurrentDictionary<Guid, AccountSetting> accountSettings = new ConcurrentDictionary<Guid, AccountSetting>();

        /// <summary>
        /// Before an account is chosen, this is the empty identifier, whose setting holds the defaults.
        /// </summary>
        [JsonProperty]
        private Guid currentAccountId;

        private Account.Account activeAccount;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event EventHandler CurrentAccountSettingChanged;

        public Account.Account ActiveAccount
        {
            get => activeAccount;
            set
            {
                activeAccount = value;
                if (value != null)
                {
                    SetCurrentAccountSetting(value.Identifier);
                }
            }
        }

        public AccountSetting CurrentAccountSetting
        {
            get => GetAccountSetting(currentAccountId);
            set
            {
                accountSettings[value.Identifier] = value;
                currentAccountId = value.Identifier;
                Save();
                OnCurrentAccountSettingChanged();
            }
        }

        [JsonProperty]
        public int Version { get; private set; } = 1;

        public void AddAccountSetting(AccountSetting accountSetting)
        {
            accountSettings[accountSetting.Identifier] = accountSetting;
            Save();
            if (accountSetting.Identifier == currentAccountId)
            {
                OnCurrentAccountSettingChanged();
            }
        }

        /// <summary>
        /// The setting of the current account stays.
        /// </summary>
        public void DeleteAccountSetting(Guid accountID)
        {
            if (accountID != currentAccountId && accountSettings.TryRemove(accountID, out _))
            {
                Save();
            }
        }

        /// <summary>
        /// An account without a setting yet gets one with the default values.
        /// </summary>
        public AccountSetting GetAccountSetting(Guid accountId)
        {
            if (!accountSettings.TryGetValue(accountId, out var accountSetting))
            {
                accountSetting = new AccountSetting(accountId);
                accountSettings[accountId] = accountSetting;
                Save();
            }

            return accountSetting;
        }

        public void SetCurrentAccountSetting(Guid accountId)
        {
            CurrentAccountSetting = GetAccountSetting(accountId);
        }

        public Theme GetTheme(Guid accountID)
        {
            return accountSettings.TryGetValue(accountID, out var accountSetting) ? accountSetting.Theme : null;
        }

        public void RemoveAllEvents()
        {
            CollectionChanged = null;
            CurrentAccountSettingChanged = null;
        }

        /// <summary>
        /// The new setting takes the old one's place; when the old one was current, the new one is current now.
        /// </summary>
        public void ReplaceAccountSettings(Guid oldAccountId, AccountSetting newAccountSetting)
        {
            var wasCurrent = oldAccountId == currentAccountId || newAccountSetting.Identifier == currentAccountId;
            accountSettings.TryRemove(oldAccountId, out _);
            accountSettings[newAccountSetting.Identifier] = newAccountSetting;
            if (wasCurrent)
            {
                currentAccountId = newAccountSetting.Identifier;
            }

            Save();
            if (wasCurrent)
            {
                OnCurrentAccountSettingChanged();
            }
        }

        /// <summary>
        /// The theme is stored only when its colours or texts differ from the stored one.
        /// </summary>
        public Task<bool> UpdateTheme(Guid accountID, Theme theme)
        {
            var accountSetting = GetAccountSetting(accountID);
            var oldTheme = accountSetting.Theme;
            if (oldTheme != null && theme != null && SameEntries(oldTheme.Colors, theme.Colors) && SameEntries(oldTheme.Strings, theme.Strings))
            {
                return Task.FromResult(false);
            }

            accountSetting.Theme = theme;
            Save();
            return Task.FromResult(true);
        }

        /// <summary>
        /// The settings in the collection: the current one only.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new[] { CurrentAccountSetting }.GetEnumerator();
        }

        private static bool SameEntries(IDictionary<string, string> first, IDictionary<string, string> second)
        {
            return (first ?? new Dictionary<string, string>()).OrderBy(entry => entry.Key)
                .SequenceEqual((second ?? new Dictionary<string, string>()).OrderBy(entry => entry.Key));
        }

        private void OnCurrentAccountSettingChanged()
        {
            CurrentAccountSettingChanged?.Invoke(this, EventArgs.Empty);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void Save()
        {
            BlobCache.Secure.InsertObject(CacheKey, this).Wait();
        }
    }
}
