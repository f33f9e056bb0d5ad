using System;
using Utilizr;
using Utilizr.Conversion;

namespace SSCore.User
{
    public enum AccountType
    {
        Free,
        Evaluation,
        Premium
    }

    /// <summary>
    /// The signed-in account. A free account may clean during a grace period from its creation
    /// (the free-scan trial); an evaluation account is a trial until it expires, with a grace
    /// period after that.
    /// </summary>
    public class Account : Loadable<Account>
    {
        public static readonly TimeSpan FreeScanGracePeriod = TimeSpan.FromHours(48);
        public static readonly TimeSpan EvaluationTrialGracePeriod = TimeSpan.FromDays(7);

        public AccountType AccountType { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Unix timestamps, seconds.
        /// </summary>
        public long CreatedUtc { get; set; }
        public long ExpiresUtc { get; set; }

        private DateTime Created => CreatedUtc.ToDateTime(DateTimeKind.Utc);
        private DateTime Expires => ExpiresUtc.ToDateTime(DateTimeKind.Utc);

        public bool IsFreeOrEvaluation => AccountType != AccountType.Premium;

        public bool FreeScanGracePeriodExpired => AccountType == AccountType.Free && DateTime.UtcNow >= Created + FreeScanGracePeriod;

        public bool IsFreeScanTrial => AccountType == AccountType.Free && !FreeScanGracePeriodExpired;

        /// <summary>
        /// Whole hours left of the free-scan grace period, rounded up.
        /// </summary>
        public int FreeScanGracePeriodHours => Math.Max(0, (int)Math.Ceiling((Created + FreeScanGracePeriod - DateTime.UtcNow).TotalHours));

        public bool IsEvaluationTrial => AccountType == AccountType.Evaluation && DateTime.UtcNow < Expires;

        public bool EvaluationTrialGracePeriodExpired => AccountType == AccountType.Evaluation && DateTime.UtcNow >= Expires + EvaluationTrialGracePeriod;

        /// <summary>
        /// Whole days left until the account expires, rounded up.
        /// </summary>
        public int DaysUntilExpiry => Math.Max(0, (int)Math.Ceiling((Expires - DateTime.UtcNow).TotalDays));

        /// <summary>
        /// The account had a subscription or trial, and its end has passed.
        /// </summary>
        public bool SubscriptionExpired => ExpiresUtc > 0 && DateTime.UtcNow >= Expires;
    }
}
