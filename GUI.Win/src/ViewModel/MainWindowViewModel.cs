using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Engine.Win;
using Engine.Win.SSApp;
using GetText;
using GUI.Win.Notifications.LightBox.Account;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Notifications.LightBox.Marketing;
using GUI.Win.ViewModel.Settings;
using GUI.Win.ViewModel.SmartScan;
using SharedDesktop;
using SharedDesktop.UI;
using SharedDesktop.Website;
using SSCore;
using SSCore.Api;
using SSCore.User;
using Utilizr;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// The main window: its screens and the lightbox shown over them. The Show calls may come from
    /// any thread; the lightboxes are built on the UI thread.
    /// </summary>
    public class MainWindowViewModel : ParentViewModel
    {
        private static MainWindowViewModel _instance;
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();
        private NavigationItemViewModel _selectedNavItem;
        private DispatcherTimer _scheduledScanTimer;

        public static MainWindowViewModel Instance => _instance ??= new MainWindowViewModel();

        public string Title => Loadable<Config>.Instance.BrandDisplayName;

        public List<NavigationItemViewModel> NavItems { get; }

        public NavigationItemViewModel SelectedNavItem
        {
            get => _selectedNavItem;
            set
            {
                if (Equals(_selectedNavItem, value)) return;
                if (_selectedNavItem != null) _selectedNavItem.IsSelected = false;
                _selectedNavItem = value;
                if (value != null) value.IsSelected = true;
                OnPropertyChanged();
            }
        }

        protected MainWindowViewModel()
        {
            NavItems = new INavigationProvider[] { SmartScanViewModel.Instance, BrowsersViewModel.Instance, SettingsViewModel.Instance }
                .Select(p => p.NavItemVm)
                .ToList();
            SelectedNavItem = NavItems.FirstOrDefault(n => n.IsSelected) ?? NavItems[0];
        }

        /// <summary>
        /// Checks the account, showing the expired lightbox when its subscription has ended, and
        /// starts SmartScan whenever the chosen interval has passed since the last one.
        /// </summary>
        public void Start()
        {
            AppState.RefreshAccount(new APIClient(), account =>
            {
                if (account.SubscriptionExpired)
                    ShowAddonExpired();
            });

            _scheduledScanTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            _scheduledScanTimer.Tick += (s, e) => RunScheduledScan();
            _scheduledScanTimer.Start();
            RunScheduledScan();
        }

        private void RunScheduledScan()
        {
            var state = Loadable<UIState>.Instance;
            if (state.ScheduledScanInterval.IsDue(state.LastSmartScanUtc, DateTime.UtcNow))
                SmartScanViewModel.Instance.Start();
        }

        private static ITranslatable AddonName => L._i("{0} Premium", () => L.args(Loadable<Config>.Instance.BrandDisplayName));

        private void ShowAddonExpired()
        {
            ShowLightBox(() => new AddonExpired(
                L._i("Your {0} has expired", () => L.args(AddonName.Translation)),
                L._i("Browser cleaning and the Web Shield are no longer fully available."),
                L._i("Renew now to keep cleaning your browsers and browsing safely."),
                "addon_expired",
                BuyNow));
        }

        /// <summary>
        /// Opens the upgrade page and waits on the account check: still unpaid, the order is
        /// shown as processing; paid, the lightbox closes.
        /// </summary>
        private void BuyNow()
        {
            ShowLightBox(() => new InAppPurchase());
            AppState.WebsiteLinks.LoginToWebsite(SS_URL.UpgradeNextGen, SS_URL_ORIGIN.AddonExpired_BuyNow);

            AppState.RefreshAccount(new APIClient(), account =>
            {
                if (account.IsFreeOrEvaluation || account.SubscriptionExpired)
                    ShowLightBox(() => new InAppPurchaseOrderProcessing(AddonName, SS_URL_ORIGIN.AddonExpired_BuyNow, CloseCurrentLightBox));
                else
                    Application.Current.Dispatcher.SafeInvoke(CloseCurrentLightBox);
            });
        }

        public LightBoxInfo CurrentLightBox
        {
            get => _currentLightBox;
            set
            {
                if (Equals(_currentLightBox, value)) return;
                _currentLightBox = value;
                OnPropertyChanged();
            }
        }

        public void CloseCurrentLightBox()
        {
            CurrentLightBox.Show = false;
        }

        public void ShowErrorLightbox(ITranslatable message)
        {
            ShowLightBox(() => new Warning
            {
                Title = L._i("Something went wrong"),
                Message = message,
                ButtonMessage = L._i("OK"),
                ButtonCommand = new RelayCommand(obj => CloseCurrentLightBox())
            });
        }

        /// <summary>
        /// The paywall a free account meets; its button opens the upgrade page with the origin.
        /// </summary>
        public void ShowFreeUserPaywallLightBox(string productCode, ITranslatable title, ITranslatable subtitle, ITranslatable text, ITranslatable buttonText, SS_URL_ORIGIN origin, string icon, Action closedCallback)
        {
            AppCenterHelper.TrackEvent("FREE_USER_PAYWALL", new Dictionary<string, string> { ["product"] = productCode, ["origin"] = origin.ToString() });

            void close()
            {
                CloseCurrentLightBox();
                closedCallback?.Invoke();
            }

            ShowLightBox(() => new FreeUserPaywall(title, subtitle, text, buttonText, icon, () =>
            {
                AppState.WebsiteLinks.LoginToWebsite(SS_URL.UpgradeNextGen, origin);
                close();
            }, close));
        }

        /// <summary>
        /// Shown to free and trial accounts after a clean: what was cleared and what the account
        /// is restricted to, with an upgrade button that opens the upgrade page with the origin.
        /// </summary>
        public void ShowFreeOrTrialUserNagLightBox(ITranslatable title, ITranslatable message, List<FreeAndTrialNagDataPoint> dataPoints, ITranslatable restrictionDisplayText, SS_URL_ORIGIN origin, SS_URL_ORIGIN marketingOrigin, string productCode, string[] metricSummaryItems)
        {
            AppCenterHelper.TrackEvent("FREE_OR_TRIAL_NAG", new Dictionary<string, string>
            {
                ["product"] = productCode,
                ["origin"] = origin.ToString(),
                ["marketingOrigin"] = marketingOrigin.ToString(),
                ["summary"] = string.Join("; ", metricSummaryItems)
            });

            ShowLightBox(() => new FreeAndTrialNag(title, message, dataPoints, restrictionDisplayText, () =>
            {
                AppState.WebsiteLinks.LoginToWebsite(SS_URL.UpgradeNextGen, origin);
                CloseCurrentLightBox();
            }, CloseCurrentLightBox));
        }

        /// <summary>
        /// Tells the user a clean has finished, unless another lightbox (such as the nag) is
        /// already showing.
        /// </summary>
        public void ShowPostCleanLightbox(bool somethingCleaned)
        {
            if (!somethingCleaned || CurrentLightBox.Show)
                return;

            ShowLightBox(() => new Warning
            {
                Title = L._i("Cleaning finished"),
                Message = L._i("The browser data you selected has been cleared."),
                ButtonMessage = L._i("OK"),
                ButtonCommand = new RelayCommand(obj => CloseCurrentLightBox())
            });
        }

        private void ShowLightBox(Func<FrameworkElement> create)
        {
            Application.Current.Dispatcher.SafeInvoke(() => CurrentLightBox = new LightBoxInfo(create(), true, true));
        }
    }
}
