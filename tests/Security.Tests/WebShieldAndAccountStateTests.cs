/*
 * Tests web shield address cleanup, storage of the allowed-domain list, account refresh from the
 * API and the timing of scheduled scans. The settings view model, the Loadable instances and the
 * AppState events are shared statics, so each test touches TestHost.Server first. The account test
 * puts back the API key it changed so that later tests see the same account.
 */
using System;
using System.Linq;
using System.Threading;
using Engine.Win.SSApp;
using Engine.Win.UrlBlock;
using GUI.Win.ViewModel.Settings;
using SharedDesktop;
using SSCore;
using SSCore.Api;
using SSCore.User;
using Utilizr;
using Utilizr.Conversion;

namespace Security.Tests
{
    public class WebShieldTests
    {
        [Theory]
        [InlineData("https://www.Example.com/news/?id=1#top", "example.com/news", "example.com")]
        [InlineData("  example.com/ ", "example.com", "example.com")]
        [InlineData("http://shop.example.co.uk/a/b.html", "shop.example.co.uk/a/b.html", "shop.example.co.uk")]
        [InlineData("not a web address", null, null)]
        [InlineData("ftp://example.com/file", null, null)]
        public void SanitizeUrl_gives_the_page_and_the_site(string typed, string fullUrl, string baseUrl)
        {
            WebshieldSettingHelper.SanitizeUrl(typed, out var full, out var site);
            Assert.Equal((fullUrl, baseUrl), (full, site));
        }

        [Fact]
        public void AddDomain_stores_the_site_once_and_the_settings_list_reloads_it()
        {
            // The discard only forces TestHost.Server to be evaluated before the settings
            // singleton is used.
            _ = TestHost.Server;
            var settings = WebShieldSettingsViewModel.Instance;
            (bool, bool) answer = default;

            // The callback gets (success, existed). The second add differs only in letter case and
            // is reported as already present, so domains match without regard to case. A null
            // domain fails without being stored.
            settings.AddDomain(new DomainListItem("allowed.example", false, true), (success, existed) => answer = (success, existed));
            Assert.Equal((true, false), answer);
            settings.AddDomain(new DomainListItem("ALLOWED.example", false, true), (success, existed) => answer = (success, existed));
            Assert.Equal((true, true), answer);
            settings.AddDomain(new DomainListItem(null, false, true), (success, existed) => answer = (success, existed));
            Assert.Equal((false, false), answer);

            // After reloading from storage, exactly one entry must remain, which shows the case
            // variant was never saved separately.
            settings.LoadState();
            Assert.Single(settings.AllowList, d => d.Domain == "allowed.example");
            Assert.Contains("allowed.example", System.IO.File.ReadAllText(System.IO.Path.Combine(DataFolder.Path, "Engine.Win.UrlBlock.WebShieldDomains.json")));
        }
    }

    public class AccountStateTests
    {
        [Fact]
        public void Account_refresh_stores_the_unpaid_account_and_tells_of_changes_and_refusals()
        {
            _ = TestHost.Server;
            var changed = 0;
            var loggedOut = 0;
            EventHandler onChanged = (s, e) => changed++;
            EventHandler onLoggedOut = (s, e) => loggedOut++;
            // These counters record each event, and the handlers are removed at the end so later
            // tests don't trigger them.
            AppState.AccountTypeChanged += onChanged;
            AppState.LoggedOut += onLoggedOut;

            // Starting from Premium means a refresh that returns a Free account must raise
            // AccountTypeChanged exactly once.
            Loadable<Account>.Instance.AccountType = AccountType.Premium;
            Loadable<ApiCredentials>.Instance.ApiKey = "demo-key";
            Refresh();
            Assert.Equal((1, 0), (changed, loggedOut));
            var account = Loadable<Account>.Instance;
            Assert.Equal(AccountType.Free, account.AccountType);
            Assert.Equal("demo.user@example.com", account.Email);
            Assert.True(account.SubscriptionExpired);
            Assert.True(account.FreeScanGracePeriodExpired);

            // A different key is refused, which raises LoggedOut without a second type change.
            Loadable<ApiCredentials>.Instance.ApiKey = "someone-else";
            Refresh();
            Assert.Equal((1, 1), (changed, loggedOut));

            account.ExpiresUtc = DateTime.UtcNow.AddDays(1).ToUnixTimestamp();
            Assert.False(account.SubscriptionExpired);
            // An expiry of zero is not treated as expired.
            account.ExpiresUtc = 0;
            Assert.False(account.SubscriptionExpired);

            AppState.AccountTypeChanged -= onChanged;
            AppState.LoggedOut -= onLoggedOut;
            Loadable<ApiCredentials>.Instance.ApiKey = "demo-key";
        }

        /// <summary>
        /// Blocks until the refresh callback runs, and fails if that takes longer than ten seconds.
        /// </summary>
        private static void Refresh()
        {
            using var done = new ManualResetEventSlim();
            AppState.RefreshAccount(new APIClient(), account => done.Set());
            Assert.True(done.Wait(10000));
        }

        [Fact]
        public void Scheduled_scan_is_due_once_its_interval_has_passed()
        {
            var now = new DateTime(2026, 3, 31, 12, 0, 0, DateTimeKind.Utc);
            long ago(TimeSpan span) => (now - span).ToUnixTimestamp();

            // A last-scan time of 0 is always due.
            Assert.True(ScheduledScanInterval.Daily.IsDue(0, now));
            Assert.False(ScheduledScanInterval.Daily.IsDue(ago(TimeSpan.FromHours(23)), now));
            Assert.True(ScheduledScanInterval.Daily.IsDue(ago(TimeSpan.FromHours(24)), now));
            Assert.False(ScheduledScanInterval.Weekly.IsDue(ago(TimeSpan.FromDays(6.9)), now));
            Assert.True(ScheduledScanInterval.Weekly.IsDue(ago(TimeSpan.FromDays(7)), now));
            // This scan is 29 days 23 hours before now and is not due. The next is 31 days before
            // and is due.
            Assert.False(ScheduledScanInterval.Monthly.IsDue(new DateTime(2026, 3, 1, 13, 0, 0, DateTimeKind.Utc).ToUnixTimestamp(), now));
            Assert.True(ScheduledScanInterval.Monthly.IsDue(new DateTime(2026, 2, 28, 12, 0, 0, DateTimeKind.Utc).ToUnixTimestamp(), now));
        }
    }
}
