/*
 * Builds a throwaway Chrome profile with SQLite stores and cache files, points the browser scanner
 * at it, and checks the counts it reads. It also checks what each clear removes and how
 * unreadable, locked or missing stores are reported. ChromeProfile owns the temporary folder and
 * the two environment variables; each test class makes one per test and disposes it, so every test
 * scans a fresh copy. BrowserManagerItem is built from a scanned browser and tested for its
 * per-category counts, its select-all state and its change notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using GUI.Win.Model;
using Microsoft.Data.Sqlite;
using SharedDesktop;
using SystemToolsWindows.WebData;
using SystemToolsWindows.WebData.Implementation;

namespace Security.Tests
{
    /// <summary>
    /// A Chrome profile made in a temporary local application data folder: 3 history entries, 2
    /// downloads, 4 cookies, 2 saved logins and 3 cache files. The roaming folder is inside it.
    /// </summary>
    public class ChromeProfile : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps the profiles of different tests apart.
        /// </summary>
        public string LocalAppData { get; } = Path.Combine(Path.GetTempPath(), "security-appdata-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Roaming sits inside the local folder, so the one recursive delete in Dispose removes
        /// both.
        /// </summary>
        public string RoamingAppData => Path.Combine(LocalAppData, "Roaming");
        public string Folder => Path.Combine(LocalAppData, "Google", "Chrome", "User Data", "Default");

        public ChromeProfile()
        {
            // SQLite creates a missing database file on open but not its folder, so Network must
            // exist before the Cookies store is written.
            Directory.CreateDirectory(Path.Combine(Folder, "Network"));
            // last_visit_time values 1, 3 and 2 give the expected history order b, c, a, newest
            // first. URL 2 has two visits but is still one history entry. Only download 1 has a
            // URL chain.
            Sql("History",
                "CREATE TABLE urls (id INTEGER PRIMARY KEY, url TEXT, last_visit_time INTEGER)",
                "CREATE TABLE visits (id INTEGER PRIMARY KEY, url INTEGER)",
                "CREATE TABLE downloads (id INTEGER PRIMARY KEY, target_path TEXT)",
                "CREATE TABLE downloads_url_chains (id INTEGER, chain_index INTEGER, url TEXT)",
                "INSERT INTO urls VALUES (1, 'https://a.test/', 1), (2, 'https://b.test/', 3), (3, 'https://c.test/', 2)",
                "INSERT INTO visits VALUES (1, 1), (2, 2), (3, 2)",
                "INSERT INTO downloads VALUES (1, '/d/one.zip'), (2, '/d/two.pdf')",
                "INSERT INTO downloads_url_chains VALUES (1, 0, 'https://a.test/one.zip')");
            // The two .a.test id cookies differ only by path, so four cookies are counted. The
            // second row, with path /x, is the one a test later deletes by index.
            Sql(Path.Combine("Network", "Cookies"),
                "CREATE TABLE cookies (host_key TEXT, name TEXT, path TEXT, value TEXT)",
                "INSERT INTO cookies VALUES ('.a.test', 'id', '/', '1'), ('.a.test', 'id', '/x', '2'), ('.b.test', 'track', '/', '3'), ('.c.test', 'sid', '/', '4')");
            // The second login has an empty user name and still counts, giving two.
            Sql("Login Data",
                "CREATE TABLE logins (origin_url TEXT, username_value TEXT, password_value BLOB)",
                "INSERT INTO logins VALUES ('https://a.test/', 'me', x'00'), ('https://b.test/', '', x'00')");
            foreach (var file in new[] { "index", Path.Combine("Cache_Data", "data_0"), Path.Combine("Cache_Data", "f_000001") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Folder, "Cache", file)));
                File.WriteAllText(Path.Combine(Folder, "Cache", file), "cached");
            }
            // On Linux and macOS, .NET resolves the local and roaming application data folders
            // from these variables, which is how the scanner finds this profile. They are
            // process-wide and stay set until Dispose.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", LocalAppData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", RoamingAppData);
        }

        public void Sql(string file, params string[] statements)
        {
            // Pooling is off so that disposing the connection really closes the file, letting
            // later tests replace, lock or delete it.
            using var connection = new SqliteConnection($"Data Source={Path.Combine(Folder, file)};Pooling=False");
            connection.Open();
            // Each statement runs as its own command; one that fails throws and leaves the earlier
            // ones applied.
            foreach (var sql in statements)
            {
                using var command = connection.CreateCommand();
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        public AbstractWebData ScanBrowser()
        {
            // Single fails unless exactly one browser is found, here the Chrome profile. Every
            // TryGet call is run so that all five counts are filled before a test reads them.
            var browser = WebDataManagement.Create(null).Browsers.Single();
            browser.TryGetHistory();
            browser.TryGetCookies();
            browser.TryGetCachedItems();
            browser.TryGetLogons();
            browser.TryGetDownloadedItems();
            return browser;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Directory.Delete(LocalAppData, true);
        }
    }

    public class BrowserDataTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own profile, which
        /// Dispose deletes afterwards.
        /// </summary>
        private readonly ChromeProfile _profile = new ChromeProfile();

        public void Dispose() => _profile.Dispose();

        [Fact]
        public void Scan_finds_the_installed_browser_and_its_item_shows_the_counts()
        {
            var browser = _profile.ScanBrowser();

            Assert.Equal(Browser.Chrome, browser.WebBrowser);
            // Ordered by last visit, newest first.
            Assert.Equal(new[] { "https://b.test/", "https://c.test/", "https://a.test/" }, browser.History);
            // 14 is the sum of all five categories: 3 + 4 + 3 + 2 + 2.
            Assert.Equal(14, browser.TotalItemCount);

            var item = new BrowserManagerItem(browser);
            // Categories come in the order history, cookies, cache, logins, downloads.
            Assert.Equal(new long?[] { 3, 4, 3, 2, 2 }, item.AllCategories.Select(c => c.Count));
            Assert.Equal(BrowserCategory.Logons, item.Logins.Category);
            Assert.False(item.Logins.IsPendingDelete);
            // Logins start with no pending delete, so their 2 are left out of the 12 to clear,
            // while the title still shows all 14.
            Assert.Equal(3 + 4 + 3 + 2, item.ItemsToClearCount);
            Assert.Equal("Google Chrome: 14 items", item.GroupBoxTitle.Translation);
            Assert.False(item.ErrorBecauseOpenDuringWork);
        }

        [Fact]
        public void Each_clear_removes_its_items_from_the_profile()
        {
            var browser = _profile.ScanBrowser();
            // Cookies[1] is the .a.test id cookie with path /x. Rescanning re-reads the store,
            // showing the cookie is gone from the database and not just from the list.
            browser.DeleteCookie(browser.Cookies[1]);
            browser.TryGetCookies();
            Assert.Equal(3, browser.CookieCount);
            Assert.DoesNotContain(new CookieInfo(".a.test", "id", "/x"), browser.Cookies);

            browser.ClearHistory();
            browser.ClearCookies();
            browser.ClearCachedItems();
            browser.ClearLogons();
            browser.ClearDownloadedItems();

            // A new scan reads the stores again; every count is 0 rather than null because the
            // emptied stores are still readable.
            var rescanned = _profile.ScanBrowser();
            Assert.Equal(new long?[] { 0, 0, 0, 0, 0 }, new[] { rescanned.HistoryCount, rescanned.CookieCount, rescanned.CachedItemsCount, rescanned.LoginCount, rescanned.DownloadedItemsCount });
        }

        [Fact]
        public void A_store_that_cannot_be_read_gives_no_count_rather_than_zero()
        {
            // History and downloads both come from the History store, so breaking this one file
            // leaves both unknown while the other stores read normally.
            File.WriteAllText(Path.Combine(_profile.Folder, "History"), "not a database");
            var browser = _profile.ScanBrowser();

            Assert.Null(browser.HistoryCount);
            Assert.Null(browser.DownloadedItemsCount);
            Assert.Equal(4, browser.CookieCount);
            // Unknown counts are skipped in the total: 4 cookies + 3 cache + 2 logins = 9.
            Assert.Equal(4 + 3 + 2, browser.TotalItemCount);

            var item = new BrowserManagerItem(browser);
            Assert.Null(item.History.Count);
            Assert.False(item.History.IsPendingDeleteAndHasItems);
            // Only cookies and cache count: history is unknown, and logins are not pending delete.
            Assert.Equal(4 + 3, item.ItemsToClearCount);
        }

        [Fact]
        public void A_store_locked_by_the_running_browser_gives_no_count_at_once()
        {
            using var browserConnection = new SqliteConnection($"Data Source={Path.Combine(_profile.Folder, "History")};Pooling=False");
            browserConnection.Open();
            using (var command = browserConnection.CreateCommand())
            {
                // With locking_mode EXCLUSIVE, the lock taken by the write transaction stays held
                // after COMMIT until this connection closes. That happens only when the test
                // method ends.
                command.CommandText = "PRAGMA locking_mode=EXCLUSIVE; BEGIN EXCLUSIVE; COMMIT;";
                command.ExecuteNonQuery();
            }

            var watch = System.Diagnostics.Stopwatch.StartNew();
            var browser = _profile.ScanBrowser();

            // The scan must give up on the locked store rather than wait for it, within a
            // ten-second limit.
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 10);
            Assert.Null(browser.HistoryCount);
            Assert.Null(browser.DownloadedItemsCount);
            Assert.Equal(4, browser.CookieCount);
        }

        [Fact]
        public void Opera_stores_are_read_from_roaming_app_data_and_its_cache_from_local()
        {
            // Opera keeps its stores under roaming and its cache under local, whereas this Chrome
            // profile has both under local.
            var profile = Path.Combine(_profile.RoamingAppData, "Opera Software", "Opera Stable");
            var cache = Path.Combine(_profile.LocalAppData, "Opera Software", "Opera Stable", "Cache");
            Directory.CreateDirectory(profile);
            Directory.CreateDirectory(cache);
            File.Copy(Path.Combine(_profile.Folder, "History"), Path.Combine(profile, "History"));
            File.WriteAllText(Path.Combine(cache, "data_0"), "cached");

            // With Opera present, two browsers are found, so it is picked by type instead of with
            // a bare Single.
            var opera = WebDataManagement.Create(null).Browsers.Single(b => b.WebBrowser == Browser.Opera);
            opera.TryGetHistory();
            opera.TryGetCachedItems();
            // The copied History store gives 3 entries and the one cache file gives 1.
            Assert.Equal((3, 1), (opera.HistoryCount, opera.CachedItemsCount));

            opera.ClearCachedItems();
            Assert.False(File.Exists(Path.Combine(cache, "data_0")));
        }

        [Fact]
        public void Missing_stores_and_browsers_hold_nothing()
        {
            // A missing store gives a count of 0, unlike an unreadable one, which gives null.
            File.Delete(Path.Combine(_profile.Folder, "Login Data"));
            // An empty Opera GX profile folder is enough for that browser to be listed, after
            // Chrome.
            Directory.CreateDirectory(Path.Combine(_profile.RoamingAppData, "Opera Software", "Opera GX Stable"));

            var browsers = WebDataManagement.Create(null).Browsers;
            Assert.Equal(new[] { Browser.Chrome, Browser.OperaGX }, browsers.Select(b => b.WebBrowser));
            browsers[0].TryGetLogons();
            Assert.Equal(0, browsers[0].LoginCount);
        }
    }

    public class BrowserManagerItemTests : IDisposable
    {
        private readonly ChromeProfile _profile = new ChromeProfile();
        private readonly BrowserManagerItem _item;

        public BrowserManagerItemTests()
        {
            // Scanned once per test, as xUnit makes a new instance for each.
            _item = new BrowserManagerItem(_profile.ScanBrowser());
        }

        public void Dispose() => _profile.Dispose();

        [Fact]
        public void Select_all_is_tri_state_and_follows_the_categories()
        {
            var deleteChanges = new List<(BrowserCategory, bool)>();
            _item.OnDeleteChanged += (category, oldValue, newValue) => deleteChanges.Add((category.Category, newValue));

            // Null is the mixed state: every category except logins starts pending delete.
            Assert.Null(_item.DeleteAllCategories);

            _item.Logins.IsPendingDelete = true;
            Assert.True(_item.DeleteAllCategories);
            Assert.Equal(14, _item.ItemsToClearCount);

            // Clearing all sends one change per category, five here, after the one from logins,
            // making six in all. Entry 1 shows history is switched first.
            _item.DeleteAllCategories = false;
            Assert.False(_item.DeleteAllCategories);
            Assert.Equal(0, _item.ItemsToClearCount);
            Assert.Equal(6, deleteChanges.Count);
            Assert.Equal((BrowserCategory.History, false), deleteChanges[1]);

            // Assigning null leaves the box unchecked rather than mixed. Since every category was
            // already off, this does not show whether null switches them.
            _item.DeleteAllCategories = null;
            Assert.False(_item.DeleteAllCategories);
        }

        [Fact]
        public void Decreasing_a_count_clamps_at_zero_and_refreshes_the_browser_counts()
        {
            var raised = new List<string>();
            _item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // The entry is removed from the browser's own list before DecreaseTotal; afterwards
            // both the category count and the item's CookieCount read 3.
            _item.BrowserData.Cookies.RemoveAt(0);
            _item.Cookies.DecreaseTotal(1);

            Assert.Equal(3, _item.Cookies.Count);
            Assert.Equal(3, _item.CookieCount);
            Assert.Contains(nameof(BrowserManagerItem.ItemsToClearCount), raised);

            // Decreasing by more than is left stops at 0. A category with nothing left no longer
            // counts as pending and having items, even though its delete flag is still set.
            _item.Cookies.DecreaseTotal(10);
            Assert.Equal(0, _item.Cookies.Count);
            Assert.False(_item.Cookies.IsPendingDeleteAndHasItems);

            // After Dispose, a category change raises no PropertyChanged on the item.
            _item.Dispose();
            raised.Clear();
            _item.History.DecreaseTotal(1);
            Assert.Empty(raised);
        }

        [Fact]
        public void Scheduled_scan_interval_names_follow_the_language()
        {
            var wrapper = new ScheduledScanIntervalEnumWrapper(ScheduledScanInterval.Weekly);
            var raised = new List<string>();
            wrapper.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // A locale change raises PropertyChanged for FriendlyName only, whose text comes
            // through translation.
            wrapper.LocaleChange();

            Assert.Equal("Weekly", wrapper.FriendlyName.Translation);
            Assert.Equal(new[] { nameof(wrapper.FriendlyName) }, raised);
        }
    }
}
