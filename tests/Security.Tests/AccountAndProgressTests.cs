/*
 * Checks how account type and age decide the trial and grace-period flags, how the restriction
 * check picks a paywall, and how the progress estimator turns elapsed time and segment estimates
 * into a percentage. The Account helper rewrites the shared Loadable<Account> instance instead of
 * making a new one. Each test therefore sets every field it reads, and the restriction check sees
 * whichever account was set last. The estimator test drives one instance through start, segment
 * completion, animated finish, restart and clearing, in that order.
 */
using System;
using System.Threading;
using GUI.Win.Util;
using GUI.Win.ViewModel;
using SSCore.User;
using Utilizr;
using Utilizr.Conversion;

namespace Security.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Times are offsets from now: createdHoursAgo 48.5 puts creation 48.5 hours back, and a
        /// negative expiresInDays puts the expiry in the past. Both are stored as Unix timestamps.
        /// </summary>
        private static Account Account(AccountType type, double createdHoursAgo = 0, double expiresInDays = 0)
        {
            var account = Loadable<Account>.Instance;
            account.AccountType = type;
            account.CreatedUtc = DateTime.UtcNow.AddHours(-createdHoursAgo).ToUnixTimestamp();
            account.ExpiresUtc = DateTime.UtcNow.AddDays(expiresInDays).ToUnixTimestamp();
            return account;
        }

        [Fact]
        public void Free_accounts_may_clean_only_within_the_free_scan_grace_period()
        {
            var account = Account(AccountType.Free, createdHoursAgo: 1.5);
            Assert.True(account.IsFreeOrEvaluation);
            Assert.True(account.IsFreeScanTrial);
            Assert.False(account.FreeScanGracePeriodExpired);
            // At 1.5 hours in, the test expects 47 hours left, which fits a window of about 48
            // hours with the remaining 46.5 rounded up. At 48.5 hours the window is over and the
            // count stops at 0 rather than going negative.
            Assert.Equal(47, account.FreeScanGracePeriodHours);
            Assert.False(account.IsEvaluationTrial);

            account = Account(AccountType.Free, createdHoursAgo: 48.5);
            Assert.False(account.IsFreeScanTrial);
            Assert.True(account.FreeScanGracePeriodExpired);
            Assert.Equal(0, account.FreeScanGracePeriodHours);
        }

        [Fact]
        public void Evaluation_accounts_are_a_trial_until_expiry_then_have_a_grace_period()
        {
            var account = Account(AccountType.Evaluation, expiresInDays: 2.5);
            Assert.True(account.IsEvaluationTrial);
            // With 2.5 days left the test expects 3, so part days count as whole ones.
            Assert.Equal(3, account.DaysUntilExpiry);
            Assert.False(account.IsFreeScanTrial);

            account = Account(AccountType.Evaluation, expiresInDays: -3);
            Assert.False(account.IsEvaluationTrial);
            // Three days past expiry is still inside the grace period and eight days is beyond it,
            // so its length lies between those two.
            Assert.False(account.EvaluationTrialGracePeriodExpired);
            Assert.Equal(0, account.DaysUntilExpiry);

            account = Account(AccountType.Evaluation, expiresInDays: -8);
            Assert.True(account.EvaluationTrialGracePeriodExpired);

            // A premium account sets none of the flags, even with an old creation time and a past
            // expiry.
            account = Account(AccountType.Premium, createdHoursAgo: 100, expiresInDays: -8);
            Assert.False(account.IsFreeOrEvaluation || account.FreeScanGracePeriodExpired || account.EvaluationTrialGracePeriodExpired);
        }

        /// <summary>
        /// Records which paywall was requested instead of showing one; the closed callbacks are
        /// ignored.
        /// </summary>
        private class Feature : IRestrictedViewModel
        {
            public bool AllowedOnFree { get; set; }
            public bool AllowedOnTrial { get; set; }
            public bool AllowedOnExpiredTrial { get; set; }
            public string PaywallShown { get; private set; }
            public void ShowFreeUserPaywallLightBox(Action closedCallback) => PaywallShown = "free";
            public void ShowTrialUserPaywallLightBox(Action closedCallback) => PaywallShown = "trial";
        }

        [Fact]
        public void Restriction_check_follows_the_account_and_shows_the_matching_paywall()
        {
            var feature = new Feature { AllowedOnTrial = true };

            // The return value is not used, because the restriction check is expected to read the
            // shared account this call changed. A free account is refused since AllowedOnFree is
            // false, and the free paywall is requested.
            Account(AccountType.Free);
            Assert.False(UserEnvironment.CanPreformRestrictionCheck(feature));
            Assert.Equal("free", feature.PaywallShown);

            Account(AccountType.Evaluation, expiresInDays: 1);
            Assert.True(UserEnvironment.CanPreformRestrictionCheck(feature));

            // An evaluation one day past expiry counts as an expired trial; AllowedOnExpiredTrial
            // is false, so the trial paywall is requested.
            Account(AccountType.Evaluation, expiresInDays: -1);
            Assert.False(UserEnvironment.CanPreformRestrictionCheck(feature));
            Assert.Equal("trial", feature.PaywallShown);

            // A fresh feature has every Allowed flag false and no paywall recorded, so this shows
            // a premium account is let through regardless of those flags and without any paywall.
            feature = new Feature();
            Account(AccountType.Premium);
            Assert.True(UserEnvironment.CanPreformRestrictionCheck(feature));
            Assert.Null(feature.PaywallShown);
        }
    }

    public class ProgressEstimatorTests
    {
        [Fact]
        public void Percent_follows_the_segments_estimates_and_animates_to_the_end()
        {
            var estimator = new SSProgressEstimator();
            var changes = 0;
            estimator.PercentChanged += (s, e) => changes++;
            Assert.Equal(0, estimator.EstimatedPercent(DateTime.UtcNow));

            // Estimates of 1000 and 3000 give the first segment a 25% share of 4000. Half a second
            // in, that is 500/4000 = 12.5%, the lower bound; the upper bound allows for time
            // passing between Start and the reading.
            estimator.AddSegments(new ProgressEstimatorSegment(1000), new ProgressEstimatorSegment(3000));
            estimator.Start();
            var started = DateTime.UtcNow;
            Assert.InRange(estimator.EstimatedPercent(started.AddMilliseconds(500)), 12.5, 20);
            // Thirty seconds is far past the 1000 estimate, yet the reading stops at 22.5, which
            // is 90% of the segment's 25% share, so an overrunning segment never reaches its end.
            // The last argument is the decimal precision.
            Assert.Equal(22.5, estimator.EstimatedPercent(started.AddSeconds(30)), 1);

            // With the first segment done, the estimate starts from its full 25%, and thirty
            // seconds later it stops at 25 + 0.9 × 75 = 92.5. Percent, the shown value, catches up
            // by animation, hence the spin wait.
            estimator.SegmentDoneWithAnimation(1);
            Assert.InRange(estimator.EstimatedPercent(DateTime.UtcNow), 25, 30);
            Assert.Equal(92.5, estimator.EstimatedPercent(DateTime.UtcNow.AddSeconds(30)), 1);
            Assert.True(SpinWait.SpinUntil(() => estimator.Percent >= 24, 5000));

            // The animated finish is expected to bring Percent to exactly 100 within five seconds,
            // raising PercentChanged several times on the way.
            estimator.FinishedWithAnimation();
            Assert.True(SpinWait.SpinUntil(() => estimator.Percent == 100, 5000));
            Assert.True(changes > 3);

            // Starting again resets Percent to 0, and Finished(false) is expected not to animate,
            // so 150 ms later Percent is still near 0.
            estimator.Start();
            Assert.Equal(0, estimator.Percent);
            estimator.Finished(false);
            Thread.Sleep(150);
            Assert.InRange(estimator.Percent, 0, 5);
            // With no segments the estimate is 0, as it was before any were added.
            estimator.ClearSegments();
            Assert.Equal(0, estimator.EstimatedPercent(DateTime.UtcNow));
        }
    }
}
