/*
 * Contract for the app's account store. It holds an observable list of accounts with a count and a
 * single active account. It supports lookup, add, delete, replace, similarity and name-conflict
 * checks. Events report changes to the active account and to the account count. Initialize is
 * asynchronous and accepts an optional device abstraction whose default is null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ValsaNix.Models.Account
{
    public interface IAccountManager
    {
        event EventHandler<Account> ActiveAccountChanged;
        event EventHandler<int> NumberAccountsChanged;

        Account ActiveAccount { get; }
        ObservableCollection<Account> Accounts { get; set; }
        int NumberAccounts { get; set; }

        bool AccountNameTaken(string accountName, Guid? currentId);
        Task AddAccount(Account account);
        Task DeleteAccount(Guid accountId);
        Task<Account> GetAccount(Guid id);
        Task<Account> GetActiveAccount();
        Task Initialize(IXamarinFormsDevice xamarinFormsDevice = null);
        Task ReplaceAccount(Guid oldAccountId, Account newAccount);
        Task SetActiveAccount(Account account);
        Account SimilarAccount(Account account);
    }

    /// <summary>
    /// Wraps two Xamarin.Forms Device members, runtime platform and main-thread dispatch, so they
    /// can be passed to Initialize.
    /// </summary>
    public interface IXamarinFormsDevice
    {
        string RuntimePlatform { get; }

        void BeginInvokeOnMainThread(Action action);
    }
}
