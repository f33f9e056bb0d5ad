using System;
using SharedDesktop.Website;
using SSCore;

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
    }
}
