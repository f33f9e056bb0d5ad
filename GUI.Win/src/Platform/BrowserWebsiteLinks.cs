using System;
using System.Diagnostics;
using Engine.Win.SSApp;
using SharedDesktop.Website;
using SSCore;
using SSCore.User;
using Utilizr;

namespace GUI.Win.Platform
{
    /// <summary>
    /// Opens website pages in the user's default browser, for the signed-in account and tagged
    /// with where in the program the link was opened.
    /// </summary>
    public class BrowserWebsiteLinks : IWebsiteLinks
    {
        public void LoginToWebsite(SS_URL page, SS_URL_ORIGIN origin)
        {
            Process.Start(new ProcessStartInfo(Url(page, origin)) { UseShellExecute = true });
        }

        public static string Url(SS_URL page, SS_URL_ORIGIN origin)
        {
            var path = page == SS_URL.UpgradeNextGen ? "upgrade" : "contact";
            var url = Loadable<Config>.Instance.WebsiteBaseUrl.TrimEnd('/') + "/" + path + "?origin=" + origin;
            var email = Loadable<Account>.Instance.Email;
            return string.IsNullOrEmpty(email) ? url : url + "&email=" + Uri.EscapeDataString(email);
        }
    }
}
