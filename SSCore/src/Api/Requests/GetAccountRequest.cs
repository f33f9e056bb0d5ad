/*
 * Describes the account reply and copies it into the app-wide Account instance. On success, the
 * reply's account type, email, creation time and expiry overwrite the stored values, and the
 * instance is then saved.
 */
using SSCore.User;
using Utilizr;

namespace SSCore.Api.Requests
{
    public class AccountResult
    {
        public AccountType AccountType { get; set; }
        public string Email { get; set; }
        public long CreatedUtc { get; set; }
        public long ExpiresUtc { get; set; }
    }

    /// <summary>
    /// The signed-in account, stored in Account.
    /// </summary>
    public class GetAccountRequest : ApiRequest<AccountResult>
    {
        public override string Path => "account";

        protected internal override void OnSuccess(AccountResult result)
        {
            var account = Loadable<Account>.Instance;
            account.AccountType = result.AccountType;
            account.Email = result.Email;
            account.CreatedUtc = result.CreatedUtc;
            account.ExpiresUtc = result.ExpiresUtc;
            // The save runs only after all four fields are assigned, so the stored record never
            // mixes old and new values.
            Loadable<Account>.SaveInstance();
        }
    }
}
