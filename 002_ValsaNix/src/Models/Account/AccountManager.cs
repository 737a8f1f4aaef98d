/*
 * Keeps a list of accounts in an encrypted Akavache cache, each stored under its Guid string, with
 * passwords kept apart in ISecureStorage under the same Guid string and the active account's id
 * stored under a separate key. Initialize must run first, because it sets the device wrapper that
 * UpdateAccounts uses, then loads the list and the active account. Add, replace and delete each
 * write to the cache, call UpdateAccounts to rebuild the observable Accounts list in creation
 * order on the main thread, and adjust the active account, raising ActiveAccountChanged. Secure
 * storage failures are logged and do not stop the cache write.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using VelreBex.Cache.EncryptionProvider;
using VelreBex.Cache.Handler;
using ValsaNix.Extensions;
using ValsaNix.Helpers;
using PropertyChanged;
using Splat;

namespace ValsaNix.Models.Account
{
    [AddINotifyPropertyChangedInterface]
    public class AccountManager : IEnableLogger, IAccountManager
    {
        /// <summary>
        /// Cache key holding only the active account's Identifier, kept apart from the account
        /// entries, which are keyed by their Guid strings.
        /// </summary>
        const string ActiveAccountKey = "com.zalvonix.valsanix.account.active";

        public event EventHandler<Models.Account.Account> ActiveAccountChanged;
        public event EventHandler<int> NumberAccountsChanged;

        IAkavacheCache cache;

        /// <summary>
        /// Delegates to the key/password constructor with fixed values.
        /// </summary>
        public AccountManager() : this("com.zalvonix.valsanix.accounts", "ACCOUNT_ENCRYPTION_PASSWORD")
        {

        }

        public Models.Account.Account ActiveAccount { get; private set; }

        public ObservableCollection<Models.Account.Account> Accounts { get; set; } = new ObservableCollection<Models.Account.Account>();

        int numberAccounts;
        /// <summary>
        /// Handlers get the new count as the argument; the field is assigned only after they run,
        /// so reading the property inside a handler still gives the old count.
        /// </summary>
        public int NumberAccounts
        {
            get
            {
                return numberAccounts;
            }
            set
            {
                if (numberAccounts != value)
                {
                    // invoke only if value changed
                    NumberAccountsChanged?.Invoke(this, value);
                }
                numberAccounts = value;
            }
        }

        /// <summary>
        /// The password is set on the resolved encryption provider before the cache is built, so
        /// the cache opens with it.
        /// </summary>
        public AccountManager(string key, string password)
        {
            var accountFilesystemHandler = Locator.Current.GetService<IAccountFilesystemHandler>();
            var path = accountFilesystemHandler.GetAccountDatabasePath(key);
            var encryptionProvider = Locator.Current.GetService<IPasswordProtectedEncryptionProvider>();
            encryptionProvider.Password = password;
            SetCache(path, encryptionProvider);
        }

        /// <summary>
        /// Lets callers supply the database path and encryption provider directly, skipping the
        /// service lookups.
        /// </summary>
        public AccountManager(string path, Akavache.IEncryptionProvider encryptionProvider)
        {
            SetCache(path, encryptionProvider);
        }

        IXamarinFormsDevice formsDevice;

        /// <summary>
        /// Without an argument a FormsDeviceWrapper is used. The list is loaded before the active
        /// account is read.
        /// </summary>
        public async Task Initialize(IXamarinFormsDevice xamarinFormsDevice = null)
        {
            formsDevice = xamarinFormsDevice ?? new FormsDeviceWrapper();
            await UpdateAccounts();
            ActiveAccount = await GetActiveAccount();
        }

        /// <summary>
        /// Returns null when no active key has been stored, which the cache reports as
        /// KeyNotFoundException.
        /// </summary>
        public async Task<Models.Account.Account> GetActiveAccount()
        {
            try
            {
                var active = await cache.GetObject<ActiveAccount>(ActiveAccountKey);
                return await GetAccount(active.Identifier);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        public async Task SetActiveAccount(Models.Account.Account account)
        {
            ActiveAccount = account;
            await cache.InsertObject(ActiveAccountKey, new ActiveAccount { Identifier = account.Identifier });
            ActiveAccountChanged?.Invoke(this, account);
        }

        /// <summary>
        /// If reading the password from secure storage fails, the error is logged and the account
        /// is returned without its password set.
        /// </summary>
        public async Task<Models.Account.Account> GetAccount(Guid id)
        {
            var account = await cache.GetObject<Models.Account.Account>(id.ToString());
            try
            {
                account.Password = await Locator.Current.GetService<ISecureStorage>().Get(account.Identifier.ToString());
                return account;
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Unable to set password in keychain!");
                return account;
            }
        }

        /// <summary>
        /// The name check runs against the in-memory Accounts list, ignoring an entry with the same
        /// id; the id check runs against the cache. A newly added account always becomes the active
        /// one.
        /// </summary>
        public async Task AddAccount(Models.Account.Account account)
        {
            if (AccountNameTaken(account.Name, account.Identifier))
            {
                throw new ArgumentException("An account with the same name already exists in the account manager.");
            }
            if (await cache.ObjectExists<Models.Account.Account>(account.Identifier.ToString()))
            {
                throw new ArgumentException("An account with the same id already exists in the account manager. Did you mean to replace the account?");
            }
            try
            {
                await Locator.Current.GetService<ISecureStorage>().Set(account.Identifier.ToString(), account.Password);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Unable to set password in keychain!");
            }
            await cache.InsertObject(account.Identifier.ToString(), account);
            await UpdateAccounts();
            await SetActiveAccount(account);
        }

        /// <summary>
        /// With the same id the entry is overwritten in place. With a new id the new account is
        /// added (and made active) before the old one is deleted, so the delete does not need to
        /// pick a replacement. In that case the new name must differ from every listed account,
        /// including the old one, which is still listed when AddAccount checks.
        /// </summary>
        public async Task ReplaceAccount(Guid oldAccountId, Models.Account.Account newAccount)
        {
            if (oldAccountId.Equals(newAccount.Identifier))
            {
                await cache.InsertObject(newAccount.Identifier.ToString(), newAccount);
                try
                {
                    await Locator.Current.GetService<ISecureStorage>().Set(newAccount.Identifier.ToString(), newAccount.Password);
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Unable to set password in keychain!");
                }
                await UpdateAccounts();
                await SetActiveAccount(newAccount);
            }
            else
            {
                await AddAccount(newAccount);
                await DeleteAccount(oldAccountId);
            }
        }

        /// <summary>
        /// The active account is only moved when the deleted one is active.
        /// </summary>
        public async Task DeleteAccount(Guid accountId)
        {
            var accountToDelete = await GetAccount(accountId);
            var active = await GetActiveAccount();

            if (active != null && accountToDelete.Identifier.Equals(active.Identifier))
            {
                var index = Accounts.IndexOf(Accounts.FirstOrDefault(a => a.Identifier.Equals(accountToDelete.Identifier)));
                // The previous entry in list order is preferred. For example, with [A, B, C]
                // deleting active B selects A, while deleting A selects B.
                if (index >= 1)
                {
                    await SetActiveAccount(Accounts.ElementAt(index - 1));
                }
                else
                {
                    var next = Accounts.ElementAtOrDefault(index + 1);
                    if (next != null)
                    {
                        await SetActiveAccount(next);
                    }
                    else
                    {
                        // With no account left, the stored active key is removed and handlers get
                        // null.
                        ActiveAccount = null;
                        await cache.DeleteObject(ActiveAccountKey);
                        ActiveAccountChanged?.Invoke(this, null);
                    }
                }
            }
            try
            {
                await Locator.Current.GetService<ISecureStorage>().Delete(accountId.ToString());
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Unable to delete password in keychain!");
            }
            await cache.DeleteObject(accountId.ToString());
            await UpdateAccounts();
        }

        /// <summary>
        /// With a null currentId, any account with that name counts as taken; otherwise the account
        /// with that id is ignored, so an account does not clash with its own name.
        /// </summary>
        public bool AccountNameTaken(string accountName, Guid? currentId)
        {
            return Accounts.Any(account => account.Name == accountName && (!currentId.HasValue || account.Identifier != currentId.GetValueOrDefault()));
        }

        /// <summary>
        /// Returns the first listed account with the same UserName and Url, or the argument itself
        /// when none matches, so the result is never null for a non-null argument.
        /// </summary>
        public Models.Account.Account SimilarAccount(Models.Account.Account account)
        {
            foreach (var entry in Accounts)
            {
                if (entry.UserName?.Equals(account.UserName) == true && entry.Url.Equals(account.Url))
                {
                    return entry;
                }
            }

            return account;
        }

        void SetCache(string path, Akavache.IEncryptionProvider encryptionProvider)
        {
            // In a unit test runner an in-memory cache is used and path and encryptionProvider are
            // ignored.
            if (ModeDetector.InUnitTestRunner())
            {
                // encrypted caches can't be used in ui tests or view models 
                // that would otherwise use the account manager will crash
                cache = new SQLiteEncryptedAkavacheCache(new Akavache.InMemoryBlobCache(Akavache.BlobCache.TaskpoolScheduler));
            }
            else
            {
                cache = new SQLiteEncryptedAkavacheCache(path, encryptionProvider, Akavache.BlobCache.TaskpoolScheduler);
            }
        }

        async Task UpdateAccounts()
        {
            var all = await cache.GetAllObjects<Models.Account.Account>();

            var created = new Dictionary<Models.Account.Account, DateTimeOffset?>();
            foreach (var account in all)
            {
                try
                {
                    // An account whose creation time cannot be read gets null, which OrderBy
                    // places before all dated accounts.
                    created[account] = await cache.GetCreatedAt(account.Identifier.ToString());
                }
                catch
                {
                    created[account] = null;
                }
            }

            // The count is updated right away, while the Accounts list is rebuilt later on the
            // main thread, so the two can briefly disagree.
            NumberAccounts = all.Count();

            formsDevice.BeginInvokeOnMainThread(() =>
            {
                Accounts.Clear();

                // Oldest first, so Accounts lists accounts in the order they were first stored.
                var sorted = all.OrderBy(a => created[a]);

                foreach (var account in sorted)
                {
                    Accounts.Add(account);
                }
            });
        }
    }
}
