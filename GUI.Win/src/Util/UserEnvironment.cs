using System;
using System.Security.Principal;
using GUI.Win.ViewModel;
using SSCore.User;
using Utilizr;

namespace GUI.Win.Util
{
    public static class UserEnvironment
    {
        /// <summary>
        /// The SID of the user running the program.
        /// </summary>
        public static string UserSID => OperatingSystem.IsWindows() ? WindowsIdentity.GetCurrent().User?.Value : null;

        /// <summary>
        /// Whether the account may use what the view model offers. A paid account always may; a
        /// free or evaluation account as the view model allows it. When it may not, the view
        /// model's paywall is shown and false returned.
        /// </summary>
        public static bool CanPreformRestrictionCheck(IRestrictedViewModel viewModel)
        {
            var account = Loadable<Account>.Instance;
            switch (account.AccountType)
            {
                case AccountType.Free:
                    if (viewModel.AllowedOnFree)
                        return true;
                    viewModel.ShowFreeUserPaywallLightBox(null);
                    return false;

                case AccountType.Evaluation:
                    if (account.IsEvaluationTrial ? viewModel.AllowedOnTrial : viewModel.AllowedOnExpiredTrial)
                        return true;
                    viewModel.ShowTrialUserPaywallLightBox(null);
                    return false;

                default:
                    return true;
            }
        }
    }
}
