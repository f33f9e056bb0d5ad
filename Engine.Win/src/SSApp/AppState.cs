using System;
using System.Net;
using System.Net.Http;
using SharedDesktop.Website;
using SSCore;
using SSCore.Api;
using SSCore.Api.Requests;
using SSCore.User;
using Utilizr;
using Utilizr.Logging;

namespace Engine.Win.SSApp
{
    /// <summary>
    /// Opens website pages for the signed-in account.
    /// </summary>
    public interface IWebsiteLinks
    {
        void LoginToWebsite(SS_URL page, SS_URL_ORIGIN origin);
    }

    /// <summary>
    /// Program-wide state: the account's changes and the website links the program set up.
    /// </summary>
    public static class AppState
    {
        public static event EventHandler AccountTypeChanged;
        public static event EventHandler LoggedOut;

        public static IWebsiteLinks WebsiteLinks { get; set; }

        /// <summary>
        /// Fetches the account in the background. A changed account type raises
        /// AccountTypeChanged and a refused sign-in LoggedOut; the callback gets the account as
        /// stored after the check, fetched or not.
        /// </summary>
        public static void RefreshAccount(APIClient apiClient, Action<Account> completed = null)
        {
            var before = Loadable<Account>.Instance.AccountType;
            var request = new GetAccountRequest();

            apiClient.BeginExecuteRequest(request, ar =>
            {
                try
                {
                    apiClient.EndExecuteRequest(ar, request);
                    if (Loadable<Account>.Instance.AccountType != before)
                        AccountTypeChanged?.Invoke(null, EventArgs.Empty);
                }
                catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Log.Warning("account", "The stored sign-in was refused: {0}", ex.Message);
                    LoggedOut?.Invoke(null, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Log.Exception("account", ex, "Account check failed");
                }

                completed?.Invoke(Loadable<Account>.Instance);
            });
        }
    }
}
