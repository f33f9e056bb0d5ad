/*
 * Defines the browsers and the kinds of browsing data the program names, and adds extension
 * methods that turn each value into an ITranslatable display name. It also holds two small types:
 * one for a cookie's identity and one for a saved website login.
 */
using GetText;

namespace SystemToolsWindows.WebData.Implementation
{
    public enum Browser
    {
        Chrome,
        Edge,
        EdgeLegacy,
        Opera,
        Brave,
        OperaDeveloper,
        OperaGX,
        IE,
        Unknown
    }

    public enum BrowserCategory
    {
        History,
        Cookies,
        Cache,
        Downloads,
        Logons
    }

    public static class BrowserNames
    {
        /// <summary>
        /// Browser.Unknown and any number cast to Browser that has no name here fall to the default
        /// branch, "Unknown browser".
        /// </summary>
        public static ITranslatable ToFriendlyName(this Browser browser)
        {
            switch (browser)
            {
                case Browser.Chrome: return L._i("Google Chrome");
                case Browser.Edge: return L._i("Microsoft Edge");
                case Browser.EdgeLegacy: return L._i("Microsoft Edge Legacy");
                case Browser.Opera: return L._i("Opera");
                case Browser.Brave: return L._i("Brave");
                case Browser.OperaDeveloper: return L._i("Opera Developer");
                case Browser.OperaGX: return L._i("Opera GX");
                case Browser.IE: return L._i("Internet Explorer");
                default: return L._i("Unknown browser");
            }
        }

        /// <summary>
        /// Logons has no case of its own. It and any undefined value both reach the default branch,
        /// "Saved logins".
        /// </summary>
        public static ITranslatable ToFriendlyName(this BrowserCategory category)
        {
            switch (category)
            {
                case BrowserCategory.History: return L._i("History");
                case BrowserCategory.Cookies: return L._i("Cookies");
                case BrowserCategory.Cache: return L._i("Cache");
                case BrowserCategory.Downloads: return L._i("Downloads");
                default: return L._i("Saved logins");
            }
        }
    }

    /// <summary>
    /// Being a record, two CookieInfo values with the same Host, Name and Path compare equal, so
    /// they can serve as set or dictionary keys.
    /// </summary>
    public record CookieInfo(string Host, string Name, string Path);

    /// <summary>
    /// Url is fixed at construction, while Username stays settable afterwards.
    /// </summary>
    public class WebsiteLoginInfo
    {
        public string Url { get; }
        public string Username { get; set; }

        public WebsiteLoginInfo(string url, string username)
        {
            Url = url;
            Username = username;
        }
    }
}
