/*
 * Presents the browser-data section of the smart scan results. Its browser list, clean-progress
 * data points and progress events all come from the BrowsersViewModel singleton, so the totals
 * summed here follow that shared state. Clearing goes through that singleton's ClearSelected. Its
 * confirmation and warning light boxes go to the smart scan results view model when one exists,
 * and otherwise to the main window. CurrentView picks which inline view and button label are
 * shown. ReloadCookieCount re-raises the count notifications after a clean and moves to Complete
 * once nothing is left. The constructor subscribes to the singleton's progress event and Dispose
 * removes that subscription, so Dispose must be called before the instance is dropped.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Branding.Desktop;
using GetText;
using GUI.Win.Model;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.View.SmartScan;
using GUI.Win.ViewModel.SmartScan.Privacy;
using SystemToolsWindows.WebData.Implementation;
using Utilizr.Extensions;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel.SmartScan
{
    public class BrowserResultsViewModel : ParentViewModel, ISmartScanActionableResultsViewModel, ISmartScanResultsViewModel, IDisposable
    {
        //================================================================================
        // Properties
        //================================================================================

        #region IntroText

        private string _introText;
        public string IntroText
        {
            get => _introText;
            set
            {
                // Ordinal comparison: assigning an identical string returns early and raises no
                // PropertyChanged.
                if (string.Equals(_introText, value, StringComparison.Ordinal)) return;

                _introText = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region NoResultsText

        private string _noResultsText;
        public string NoResultsText
        {
            get => _noResultsText;
            set
            {
                if (string.Equals(_noResultsText, value, StringComparison.Ordinal)) return;

                _noResultsText = value;
                OnPropertyChanged();
            }
        }

        public string NoResultsTextInfoTip { get; }

        #endregion

        #region View resources

        public bool HasSeparator { get; }

        public LazyUI View { get; }

        public LazyUI ResultsView { get; }

        public LazyUI CompleteView { get; }

        public LazyUI ErrorView { get; }

        public ExpanderTextForeground ExpanderTextForeground { get; }

        #endregion

        #region ExpanderHeaderTextPt1

        /// <summary>
        /// A new translatable is built on every read. The count and arguments are passed as
        /// delegates rather than fixed values.
        /// </summary>
        public ITranslatable ExpanderHeaderTextPt1 => L._ip("{0} internet logins", "{0} internet logins", () => LogonsCount, () => L.args(LogonsCount));

        #endregion

        #region ExpanderHeaderTextPt2

        public ITranslatable ExpanderHeaderTextPt2 => L._ip("{0} tracking cookie", "{0} tracking cookies", () => CookieCount, () => L.args(CookieCount));

        #endregion

        #region ExpanderHeaderText

        public ITranslatable ExpanderHeaderText
        {
            get
            {
                // The browser word is chosen by WebBrowsers.Count, and its translated text is
                // inserted as argument {1} of the outer message.
                var browsers = L._ip("browser", "browsers", () => WebBrowsers.Count, () => L.args(WebBrowsers.Count));
                // Picks singular or plural by AllCategoryCount, the number shown; with 2
                // browsers and 1 trace it reads "1 trace for browsers".
                return L._ip("Adware found data in {0} trace for {1}", "Adware found data in {0} traces for {1}", () => AllCategoryCount, () => L.args(AllCategoryCount, browsers.Translation));
            }
        }

        #endregion

        #region Web Browsers Counts

        public ObservableCollection<BrowserManagerItem> WebBrowsers { get; }

        /// <summary>
        /// Each total is recomputed on every read by summing over all browsers, and a null
        /// collection yields 0. Bindings only see new values when a property change is raised, for
        /// example by ReloadCookieCount.
        /// </summary>
        public long HistoryCount => WebBrowsers?.Sum(p => p.BrowserData.HistoryCount) ?? 0;

        public long CookieCount => WebBrowsers?.Sum(p => p.BrowserData.CookieCount) ?? 0;

        public long CacheCount => WebBrowsers?.Sum(p => p.BrowserData.CachedItemsCount) ?? 0;

        public long DownloadCount => WebBrowsers?.Sum(p => p.BrowserData.DownloadedItemsCount) ?? 0;

        public long LogonsCount => WebBrowsers?.Sum(p => p.BrowserData.LoginCount) ?? 0;

        /// <summary>
        /// Example: 3 history, 2 cookies, 0 cache, 1 download and 0 logons give 6, so HasResults is
        /// true.
        /// </summary>
        public long AllCategoryCount => HistoryCount + CookieCount + CacheCount + DownloadCount + LogonsCount;

        public bool HasResults => AllCategoryCount > 0;
        #endregion

        #region ButtonText

        /// <summary>
        /// Complete and Error both show "DONE". The CurrentView setter raises ButtonText so this
        /// label refreshes when the view changes.
        /// </summary>
        public ITranslatable ButtonText => (CurrentView == InlineView.Complete || CurrentView == InlineView.Error) ? L._i("DONE") : L._i("Clear selected");

        #endregion

        #region IsExpanded

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Tracks the event only on a collapsed-to-expanded transition, so setting true
                // twice tracks once. There is no equality check, so every assignment raises the
                // notification and IsExpandedInvalidated.
                if (value && !_isExpanded)
                    Engine.Win.AppCenterHelper.TrackEvent("BROWSER_RESULTS_EXPAND");
                _isExpanded = value;
                OnPropertyChanged();
                OnIsExpandedInvalidated();
            }
        }

        #endregion

        #region CurrentView

        private InlineView _currentView;
        public InlineView CurrentView
        {
            get => _currentView;
            set
            {
                // The Show* flags and ButtonText derive from this value, so each one is re-raised
                // whenever it changes.
                if (_currentView == value) return;

                _currentView = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ShowResultsView));
                OnPropertyChanged(nameof(ShowCompleteView));
                OnPropertyChanged(nameof(ShowWorkingView));
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        public bool ShowResultsView => CurrentView == InlineView.Results;

        public bool ShowWorkingView => CurrentView == InlineView.Working;

        /// <summary>
        /// Error shares the complete view with Complete.
        /// </summary>
        public bool ShowCompleteView => CurrentView == InlineView.Complete || CurrentView == InlineView.Error;

        public bool ShowErrorView => false;

        #endregion

        #region InlineWorkingProgressPercent

        private double _inlineWorkingProgressPercent;
        public double InlineWorkingProgressPercent
        {
            get => _inlineWorkingProgressPercent;
            set
            {
                // Exact double comparison: only an identical percentage skips the notification.
                if (_inlineWorkingProgressPercent == value) return;
                _inlineWorkingProgressPercent = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region InlineCompleteProgress

        private ObservableCollection<DataPointInfo> _inlineCompleteDataPoints;
        public ObservableCollection<DataPointInfo> InlineCompleteDataPoints
        {
            get => _inlineCompleteDataPoints;
            set
            {
                // Compares the incoming collection against the current one. Assigning the same
                // instance again raises nothing.
                if (Equals(InlineCompleteDataPoints, value)) return;
                _inlineCompleteDataPoints = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Commands

        public ICommand ButtonCommand { get; }
        public ICommand ShowListLightboxCommand { get; }

        #endregion
        #region Misc

        public event EventHandler IsExpandedInvalidated;

        public int Index { get; } = 5;

        public string ExpanderHeaderIcon { get; } = "SmartScan/icon-caret";

        public ITranslatable LoginsText { get; } = L._i("Stored Cookies and Browser Logins");

        public InlineViewButtonColour ButtonColour { get; } = InlineViewButtonColour.Blue;
        #endregion

        public BrowserResultsViewModel()
        {
            // The singleton holds this handler, which keeps the instance reachable until Dispose
            // unsubscribes it.
            BrowsersViewModel.Instance.ProgressPercentChanged += BrowsersViewModel_ProgressPercentChanged;
            // Shows the singleton's clean-progress data points in the complete view.
            InlineCompleteDataPoints = BrowsersViewModel.Instance.CleanProgressDataPoints;
            View = new LazyUI(() => new InlineActionableContainer(), null);
            ResultsView = new LazyUI(() => new BrowsersResults(), null);
            CompleteView = new LazyUI(() => new DataPointsComplete(), null);

            // Takes whatever collection the singleton exposes at construction and never re-reads
            // it. The count properties sum over this collection.
            WebBrowsers = BrowsersViewModel.Instance.WebBrowsers;
            ButtonCommand = new RelayCommand(ClearBrowsers);
            ShowListLightboxCommand = new RelayCommand(ShowListLightbox);
            // Runs last, after InlineCompleteDataPoints is set, so the locale refresh reaches
            // those points.
            InitText();
        }

        //================================================================================
        // Functions
        //================================================================================

        #region InitText()

        public void InitText()
        {
            // Re-applies translated strings and re-raises the dependent properties, so calling
            // InitText again refreshes the displayed text.
            IntroText = L._("Free up space and protect your privacy by clearing your web tracking data.");
            NoResultsText = L._("Great job! There is no tracking data. You can close this window.");
            OnPropertyChanged(nameof(HasResults), nameof(NoResultsTextInfoTip), nameof(CurrentView));

            // Skipped when the singleton supplied no data points.
            InlineCompleteDataPoints?.ForEach(p => p.InvalidateLocale());
        }

        #endregion

        #region ClearBrowsers()

        /// <summary>
        /// Flags the singleton as cleaning from smart scan results, then calls ClearSelected with
        /// the warning callback and a callback that builds a confirmation light box. Confirming
        /// runs ClearSelected again with no confirmation callback and true, true. The clean event
        /// is tracked as soon as the first call returns, whether or not the user confirms.
        /// </summary>
        public void ClearBrowsers(object parameter = null)
        {
            var browserVm = BrowsersViewModel.Instance;
            browserVm.CleaningViaSmartScanResults = true;
            browserVm.ClearSelected(ShowClearWarning, (title, message, affirmButton, negativeButton) =>
            {
                var vm = SmartScanViewModel.Instance.ResultsViewModel;
                // Chosen once, so the dialog is closed on the same host that shows it: the results
                // view model when present, otherwise the main window.
                Action closeAction = vm == null
                    ? () => MainWindowViewModel.Instance.CloseCurrentLightBox()
                    : () => vm.CloseLightBox();

                var lightBox = new LightBoxInfo(new Confirm(
                    title,
                    message,
                    affirmButton,
                    negativeButton,
                    () =>
                    {
                        // The light box is closed before the second ClearSelected call.
                        closeAction();
                        browserVm.ClearSelected(ShowClearWarning, null, true, true);
                    },
                    closeAction,
                    ConfirmButtonColour.Blue,
                    ConfirmButtonColour.Green), true, true);

                // Uses the same host choice as closeAction.
                if (vm != null)
                    vm.CurrentLightBox = lightBox;
                else
                    MainWindowViewModel.Instance.CurrentLightBox = lightBox;
            }, true, false);

            Engine.Win.AppCenterHelper.TrackEvent("BROWSER_RESULTS_CLEAN");
        }
        #endregion

        #region ShowClearWarning()

        /// <summary>
        /// With a results view model, shows a warning with both title and message. Otherwise it
        /// shows only the message in the main window's error light box and drops the title.
        /// </summary>
        internal static void ShowClearWarning(ITranslatable title, ITranslatable message)
        {
            var vm = SmartScanViewModel.Instance.ResultsViewModel;
            if (vm != null)
                vm.ShowWarning(title, message);
            else
                MainWindowViewModel.Instance.ShowErrorLightbox(message);
        }

        #endregion

        #region Page-Specific Commands

        private void ShowListLightbox(object parameter = null)
        {
            // A null or non-category parameter is ignored, as is any category without a case
            // below.
            if (!(parameter is BrowserManagerItemCategory category)) return;
            switch (category.Category)
            {
                case BrowserCategory.History:
                    ShowHistory(category);
                    break;
                case BrowserCategory.Cookies:
                    ShowCookies(category);
                    break;
                case BrowserCategory.Downloads:
                    ShowDownloads(category);
                    break;
                case BrowserCategory.Cache:
                    ShowCache(category);
                    break;
                case BrowserCategory.Logons:
                    ShowLogins(category);
                    break;
            }
        }

        /// <summary>
        /// Each Show* helper asks the singleton for a light box wired to the results view model's
        /// close command. A null result leaves the current light box unchanged.
        /// </summary>
        private void ShowHistory(BrowserManagerItemCategory category)
        {
            var resultsVm = SmartScanViewModel.Instance.ResultsViewModel;
            var lightBoxInfo = BrowsersViewModel.Instance.GetShowHistory(category, resultsVm.CloseLightBoxCommand);
            if (lightBoxInfo != null)
                resultsVm.CurrentLightBox = lightBoxInfo;
        }

        private void ShowCookies(BrowserManagerItemCategory category)
        {
            var resultsVm = SmartScanViewModel.Instance.ResultsViewModel;
            var lightBoxInfo = BrowsersViewModel.Instance.GetShowCookies(category, resultsVm.CloseLightBoxCommand);
            if (lightBoxInfo != null)
                resultsVm.CurrentLightBox = lightBoxInfo;
        }

        private void ShowCache(BrowserManagerItemCategory category)
        {
            var resultsVm = SmartScanViewModel.Instance.ResultsViewModel;
            var lightBoxInfo = BrowsersViewModel.Instance.GetShowCache(category, resultsVm.CloseLightBoxCommand);
            if (lightBoxInfo != null)
                resultsVm.CurrentLightBox = lightBoxInfo;
        }

        private void ShowDownloads(BrowserManagerItemCategory category)
        {
            var resultsVm = SmartScanViewModel.Instance.ResultsViewModel;
            var lightBoxInfo = BrowsersViewModel.Instance.GetShowDownloadedItems(category, resultsVm.CloseLightBoxCommand);
            if (lightBoxInfo != null)
                resultsVm.CurrentLightBox = lightBoxInfo;
        }

        private void ShowLogins(BrowserManagerItemCategory category)
        {
            var resultsVm = SmartScanViewModel.Instance.ResultsViewModel;
            var lightBoxInfo = BrowsersViewModel.Instance.GetShowLogins(category, resultsVm.CloseLightBoxCommand);
            if (lightBoxInfo != null)
                resultsVm.CurrentLightBox = lightBoxInfo;
        }

        #endregion

        //================================================================================
        // Events
        //================================================================================

        #region BrowsersViewModel_ProgressPercentChanged()
        private void BrowsersViewModel_ProgressPercentChanged(object sender, PercentEventArgs e)
        {
            // Forwards singleton progress into the working view. The setter drops repeated values.
            InlineWorkingProgressPercent = e.Percent;
        }
        #endregion

        /// <summary>
        /// With a specific browser, notify runs once. With null, it runs once per browser in
        /// WebBrowsers. An empty list raises only the totals.
        /// </summary>
        public void ReloadCookieCount(BrowserManagerItem webBrowser = null)
        {
            void notify(BrowserManagerItem browser)
            {
                OnPropertyChanged(nameof(BrowserManagerItem.CookieCount));
                OnPropertyChanged(nameof(BrowserManagerItem.DownloadedItemsCount));
                OnPropertyChanged(nameof(BrowserManagerItem.LoginCount));
                OnPropertyChanged(nameof(BrowserManagerItem.CachedItemsCount));
            }

            // The cookie total, the overall total and the headers built from them change after a
            // clean and have to be recalculated by bindings.
            OnPropertyChanged(nameof(CookieCount), nameof(HasResults), nameof(AllCategoryCount), nameof(ExpanderHeaderText), nameof(ExpanderHeaderTextPt1), nameof(ExpanderHeaderTextPt2));
            if (webBrowser != null)
                notify(webBrowser);
            else
                foreach (var b in WebBrowsers)
                    notify(b);

            // Example: after a clean leaves every count at 0, AllCategoryCount is 0. The view
            // switches to Complete, which turns the button to "DONE" and shows the complete view.
            if (!HasResults)
                CurrentView = InlineView.Complete;
        }

        /// <summary>
        /// Must be called to detach from the singleton's progress event.
        /// </summary>
        public void Dispose()
        {
            BrowsersViewModel.Instance.ProgressPercentChanged -= BrowsersViewModel_ProgressPercentChanged;
        }

        protected virtual void OnIsExpandedInvalidated()
        {
            // Invoked through a null check, so raising it with no subscribers is harmless.
            IsExpandedInvalidated?.Invoke(this, EventArgs.Empty);
        }
    }
}
