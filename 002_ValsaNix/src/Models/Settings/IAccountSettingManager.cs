using VelreBex.Model;
using ValsaNix.Models.Account;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace ValsaNix.Models.Settings
{
    /// <summary>
    /// Handles all accountSettings of all Accounts.
    /// But each <see cref="Account"/> have only one <see cref="AccountSetting"/>.
    /// Only the current <see cref="ActiveAccount"/> is in the collection. The other <see cref="AccountSetting"/> are stored via AkavacheSettings and will be restored on demand.
    /// </summary>
    public interface IAccountSettingManager : IEnumerable, INotifyCollectionChanged
    {
        /// <summary>
        /// Declared again here, so this event replaces the one inherited from
        /// INotifyCollectionChanged.
        /// </summary>
        event NotifyCollectionChangedEventHandler CollectionChanged;

        event EventHandler CurrentAccountSettingChanged;

        /// <summary>
        /// Changing the active account decides which setting is kept in the collection, since only
        /// the active one is held there.
        /// </summary>
        Account.Account ActiveAccount { get; set; }

        /// <summary>
        /// The current setting of the <see cref="ActiveAccount"/>.
        /// If changed the new settings will be saved for that <see cref="Account"/>
        /// </summary>
        AccountSetting CurrentAccountSetting { get; set; }

        /// <summary>
        /// Version number of the stored setting format.
        /// </summary>
        int Version { get; }

        /// <summary>
        /// Adds or updates the <see cref="AccountSetting"/>.
        /// </summary>
        void AddAccountSetting(AccountSetting accountSetting);

        /// <summary>
        /// Deletes the <see cref="AccountSetting"/> of the <see cref="Account"/>.
        /// WARNING: The <see cref="CurrentAccountSetting"/> can not be deleted. The <see cref="ActiveAccount"/> has to be changed, before calling this method.
        /// </summary>
        void DeleteAccountSetting(Guid accountID);

        /// <summary>
        /// Gets the <see cref="AccountSetting"/> of the <see cref="Account"/> given.
        /// </summary>
        AccountSetting GetAccountSetting(Guid accountId);

        /// <summary>
        /// Sets the <see cref="CurrentAccountSetting"/> based on the <see cref="Account"/> given.
        /// </summary>
        void SetCurrentAccountSetting(Guid accountId);

        /// <summary>
        /// Gets the <see cref="Theme"/> of the <see cref="Account"/> given.
        /// </summary>
        Theme GetTheme(Guid accountID);

        /// <summary>
        /// Detaches all subscribers from the events of this manager.
        /// </summary>
        void RemoveAllEvents();

        /// <summary>
        /// Moves the setting stored under the old account id to the new setting.
        /// </summary>
        void ReplaceAccountSettings(Guid oldAccountId, AccountSetting newAccountSetting);

        /// <summary>
        /// The task result tells whether the theme was updated.
        /// </summary>
        Task<bool> UpdateTheme(Guid accountID, Theme theme);
    }
}
