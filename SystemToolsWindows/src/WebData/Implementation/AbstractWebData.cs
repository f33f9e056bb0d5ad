/*
 * Gives every browser's data one shape: a subclass supplies the Read and Clear methods, and only
 * this class sets the lists and counts, since their setters are private. Each TryGet hands a Read
 * method to TryRead, which turns it into a list, or logs and gives null, and the count follows
 * from that list. Clears and DeleteCookie therefore cannot reset what is held here. A later TryGet
 * reads the store again, or InvalidateCounts recounts lists the caller has trimmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GetText;
using Utilizr.Logging;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// One installed browser's data. Each TryGet reads a store and sets its list and count; a
    /// store that cannot be read (locked by the running browser, damaged) leaves both null. The
    /// Clear calls delete from the browser's own files.
    /// </summary>
    public abstract class AbstractWebData
    {
        public Browser WebBrowser { get; }
        public ITranslatable FriendlyName => WebBrowser.ToFriendlyName();

        public abstract bool HasExtendedSupport { get; }
        public abstract bool IsCurrentlyRunning { get; }

        public List<string> History { get; private set; }
        public List<CookieInfo> Cookies { get; private set; }
        public List<string> CachedItems { get; private set; }
        public List<WebsiteLoginInfo> Logins { get; private set; }
        public List<string> DownloadedItems { get; private set; }

        /// <summary>
        /// A count is also null before its TryGet has ever run, not only after a failed read.
        /// </summary>
        public long? HistoryCount { get; private set; }
        public long? CookieCount { get; private set; }
        public long? CachedItemsCount { get; private set; }
        public long? LoginCount { get; private set; }
        public long? DownloadedItemsCount { get; private set; }

        /// <summary>
        /// Unknown counts add nothing.
        /// </summary>
        public long TotalItemCount => (HistoryCount ?? 0) + (CookieCount ?? 0) + (CachedItemsCount ?? 0) + (LoginCount ?? 0) + (DownloadedItemsCount ?? 0);

        protected AbstractWebData(Browser browser)
        {
            WebBrowser = browser;
        }

        /// <summary>
        /// The inner assignment stores the list first, and ?. then gives a null count when TryRead
        /// failed; a read of 12 rows sets both the list and a count of 12.
        /// </summary>
        public void TryGetHistory() => HistoryCount = (History = TryRead(ReadHistory))?.Count;
        public void TryGetCookies() => CookieCount = (Cookies = TryRead(ReadCookies))?.Count;
        public void TryGetCachedItems() => CachedItemsCount = (CachedItems = TryRead(ReadCachedItems))?.Count;
        public void TryGetLogons() => LoginCount = (Logins = TryRead(ReadLogons))?.Count;
        public void TryGetDownloadedItems() => DownloadedItemsCount = (DownloadedItems = TryRead(ReadDownloadedItems))?.Count;

        /// <summary>
        /// Takes the counts again from the lists held, after items were removed from them.
        /// </summary>
        public void InvalidateCounts()
        {
            // If History held 40 entries and the caller removed 3 from the list, HistoryCount
            // becomes 37; a list that is still null keeps its count null.
            HistoryCount = History?.Count;
            CookieCount = Cookies?.Count;
            CachedItemsCount = CachedItems?.Count;
            LoginCount = Logins?.Count;
            DownloadedItemsCount = DownloadedItems?.Count;
        }

        public abstract void ClearHistory();
        public abstract void ClearCookies();
        public abstract void ClearCachedItems();
        public abstract void ClearLogons();
        public abstract void ClearDownloadedItems();
        public abstract void DeleteCookie(CookieInfo cookie);

        protected abstract IEnumerable<string> ReadHistory();
        protected abstract IEnumerable<CookieInfo> ReadCookies();
        protected abstract IEnumerable<string> ReadCachedItems();
        protected abstract IEnumerable<WebsiteLoginInfo> ReadLogons();
        protected abstract IEnumerable<string> ReadDownloadedItems();

        private List<T> TryRead<T>(Func<IEnumerable<T>> read)
        {
            try
            {
                // ToList runs the whole read inside the try, so errors raised while a lazy
                // sequence is being walked are caught here, not only those raised when it is
                // created.
                return read().ToList();
            }
            catch (Exception ex)
            {
                Log.Warning("webdata", "{0}: store could not be read: {1}", WebBrowser, ex.Message);
                return null;
            }
        }
    }
}
