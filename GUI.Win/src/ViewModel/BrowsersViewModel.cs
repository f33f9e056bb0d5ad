/*
 * Scans each browser for history, cookies, cached items, saved logins and downloads, shows the
 * results per browser, and then clears the categories the user selected. Scans and cleans both run
 * through AsyncHelper.BeginExecute. While they run they add to shared data-point totals, set
 * ProgressCurrentObject and drive one progress estimator. Each ends in a callback that switches
 * NavItemVm.View between the scan, results and cleaned views. ProgressState gates every start:
 * StartScan only proceeds from Stopped, and ResetValues puts every counter, flag and the browser
 * list back to their empty state. The same instance also feeds the SmartScan inline views, the
 * main window's lightboxes and analytics, so its totals and flags are read from outside as well as
 * through bindings.
 */
using GetText;
using GUI.Win.Controls;
using GUI.Win.Model;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Notifications.LightBox.Marketing;
using GUI.Win.Util;
using GUI.Win.View.SmartScan;
using GUI.Win.ViewModel.SmartScan;
using Engine.Win.SSApp;
using Branding.Desktop;
using SharedDesktop.Model;
using SharedDesktop.UI;
using SharedDesktop.Website;

using SSCore;
using SSCore.User;

using SystemToolsWindows.WebData;
using SystemToolsWindows.WebData.Implementation;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Extensions;
using Utilizr.Logging;
using Utilizr.Util;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;
using Action = System.Action;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// One shared instance (see Instance) implements the scanner, progress, clean-done and
    /// restriction contracts. That lets one object back the full page, SmartScan segment use, and
    /// the restriction check that ClearSelected makes on itself.
    /// </summary>
    public class BrowsersViewModel : ParentViewModel, INavigationProvider, IScanIntroViewModel, IScanProgressViewModel, ICleanProgressViewModel, ICleanDoneViewModel, IRestrictedViewModel, ISmartScanScannerViewModel
    {
        #region Variables

        /// <summary>
        /// Backing field for Instance; it stays null until the first access.
        /// </summary>
        static BrowsersViewModel _instance;
        /// <summary>
        /// Raised at the end of a scan that was not cancelled, after the results are queued for
        /// display and the last-scanned time is saved.
        /// </summary>
        public event EventHandler ScanCompleted;

        /// <summary>
        /// Raised on every ProgressPercent set and carries the new value.
        /// </summary>
        public event EventHandler<PercentEventArgs> ProgressPercentChanged;
        /// <summary>
        /// Raised only from the cancel path of ScanCompleteCallback.
        /// </summary>
        public event EventHandler<SmartScanEventArgs> SmartScanError;

        /// <summary>
        /// Holds one result item per browser that scanned without an exception.
        /// ScanCompleteCallback fills it and ResetValues empties it through the dispatcher.
        /// </summary>
        private ObservableCollection<BrowserManagerItem> _webBrowsers;
        private double _progressPercent;
        private OperationControlState _progressState;
        private string _progressCurrentObject;
        private bool _hasScanned;
        private bool _hasScannedAsSegmentInCurrentSmartScan;
        /// <summary>
        /// StartScan sets this to false. ShowFreeOrTrialNagLightbox reads it so the nag appears
        /// only for cleans started from SmartScan results.
        /// </summary>
        private bool _cleaningViaSmartScanResults;
        private bool _hasCleaned;

        /// <summary>
        /// Scan totals, one per category. They are summed into HasIssues and exposed through
        /// HistoryEntries, Cookies, CachedItems, Logins and Downloads.
        /// </summary>
        private readonly DataPointInfo _historyDataPoint;
        private readonly DataPointInfo _cookiesDataPoint;
        private readonly DataPointInfo _cachedItemsDataPoint;
        /// <summary>
        /// The cleared counterparts gather before-minus-after counts during a clean. They feed the
        /// clean-done texts, the nag lightbox and the inline complete view.
        /// </summary>
        private readonly DataPointInfo _historyClearedDataPoint;
        private readonly DataPointInfo _cookiesClearedDataPoint;
        private readonly DataPointInfo _cachedItemsClearedDataPoint;
        private readonly DataPointInfo _logonsDataPoint;
        private readonly DataPointInfo _logonsClearedDataPoint;
        private readonly DataPointInfo _downloadedItems;
        private readonly DataPointInfo _downloadItemsClearedDataPoint;

        /// <summary>
        /// One estimator is shared by scan and clean. Each of them clears the segments before
        /// adding its own, and the estimator's PercentChanged drives ProgressPercent.
        /// </summary>
        private readonly SSProgressEstimator _progressEstimator;

        /// <summary>
        /// Each view is built on first use and is bound to this instance.
        /// </summary>
        private readonly LazyUI _guiScan;
        private readonly LazyUI _guiClean;
        private readonly LazyUI _guiResults;
        /// <summary>
        /// A single Warning control is reused by every warning lightbox. GetShowWarningLightbox
        /// overwrites its title, message and command on each call.
        /// </summary>
        private readonly LazyLoadDispatch<Warning> _guiWarning;
        /// <summary>
        /// StopScan sets this flag and the background scan loop polls it between steps. ResetValues
        /// clears it.
        /// </summary>
        private bool _cancelScan;
        /// <summary>
        /// True once the saved-logins warning has been built since the last reset, so switching
        /// logins on again does not repeat it.
        /// </summary>
        private bool _loginsWarningShown;
        /// <summary>
        /// Estimated length of one step, in seconds. Each estimator segment is therefore 5 * 1000 =
        /// 5000 ms.
        /// </summary>
        private const int ESTIMATE_SEGMENT_SECONDS = 5;

        #endregion

        #region Constructors

        /// <summary>
        /// Protected, so callers get the object through Instance. Builds the lazy views, the
        /// commands and the paired scan and cleared data points, then subscribes to the account,
        /// logout and locale events.
        /// </summary>
        protected BrowsersViewModel()
        {
            _guiScan = new LazyUI(() => new GUI.Win.View.Browsers() {DataContext = this});
            _guiResults = new LazyUI(() => new GUI.Win.View.BrowsersResults() { DataContext = this });
            _guiClean = new LazyUI(() => new GUI.Win.View.BrowsersCleaned() {DataContext = this});
            // The warning's button defaults to closing this view model's lightbox.
            // GetShowWarningLightbox replaces that command on every call.
            _guiWarning = new LazyLoadDispatch<Warning>(() => new Warning() { ButtonMessage = L._i(afc.ary.bX()), ButtonCommand = CloseLightBoxCommand });

            NavItemVm = new NavigationItemViewModel(
                afc.ary.gq(),
                L._i(afc.ary.ZT()),
                L._i(afc.ary.Zy()),
                NavCategory.Security,
                false,
                afc.ary.ZZ());

            // Starts on the scan view. ScanCompleteCallback, ClearSelected and the reset paths
            // switch it later.
            NavItemVm.View = _guiScan;
            // These collections are created before InitText runs, because InitText fills the two
            // data-point lists.
            WebBrowsers = new ObservableCollection<BrowserManagerItem>();
            ScanProgressDataPoints = new ObservableCollection<DataPointInfo>();
            CleanProgressDataPoints = new ObservableCollection<DataPointInfo>();

            // The scan button goes through StartScan, which ignores presses unless ProgressState
            // is Stopped.
            ScanIntroScanCommand = new RelayCommand(StartScan);
            // Returning to the intro resets everything, including disposing the result browsers.
            ScanProgressShowIntroCommand = new RelayCommand((obj) => ResetValues());
            // The first call checks for saved logins. If any are selected, a Confirm lightbox is
            // shown; its affirm action closes the lightbox and calls ClearSelected again with
            // skipSavedLoginCheck so the check does not repeat.
            ScanResultsCleanCommand = new RelayCommand((obj) =>
            {
                this.ClearSelected(
                    errorCallback: ShowWarning,
                    confirmLoginsCallback: (title, message, affirmButton, negativeButton) =>
                    {
                        this.CurrentLightBox = new LightBoxInfo(new Confirm(
                            title,
                            message,
                            affirmButton,
                            negativeButton,
                            () =>
                            {
                                this.CloseCurrentLightBox();
                                this.ClearSelected(
                                    errorCallback: ShowWarning,
                                    fromInline: false,
                                    skipSavedLoginCheck: true);
                            },
                            () =>
                            {
                                this.CloseCurrentLightBox();
                            },
                            ConfirmButtonColour.Blue,
                            ConfirmButtonColour.Green), true, true, false);
                    },
                    fromInline: false);
            });

            CloseLightBoxCommand = new RelayCommand(CloseCurrentLightBox);

            // Each DataPointInfoPlural gets two localized messages from L._m. The scan and cleared
            // versions are created in pairs, one pair per category.
            _historyDataPoint = new DataPointInfoPlural(L._m(afc.ary.Zz()), L._m(afc.ary.zA()));
            _historyClearedDataPoint = new DataPointInfoPlural(L._m(afc.ary.za()), L._m(afc.ary.zB()));

            _cookiesDataPoint = new DataPointInfoPlural(L._m(afc.ary.zb()), L._m(afc.ary.zC()));
            _cookiesClearedDataPoint = new DataPointInfoPlural(L._m(afc.ary.zc()), L._m(afc.ary.zD()));

            _cachedItemsDataPoint = new DataPointInfoPlural(L._m(afc.ary.zd()), L._m(afc.ary.zE()));
            _cachedItemsClearedDataPoint = new DataPointInfoPlural(L._m(afc.ary.ze()), L._m(afc.ary.zF()));

            _logonsDataPoint = new DataPointInfoPlural(L._m(afc.ary.zf()), L._m(afc.ary.zG()));
            _logonsClearedDataPoint = new DataPointInfoPlural(L._m(afc.ary.zg()), L._m(afc.ary.zH()));

            _downloadedItems = new DataPointInfoPlural(L._m(afc.ary.zh()), L._m(afc.ary.zI()));
            _downloadItemsClearedDataPoint = new DataPointInfoPlural(L._m(afc.ary.zi()), L._m(afc.ary.zJ()));

            _progressEstimator = new SSProgressEstimator(); // without segments
            // Copies the estimator's Percent into ProgressPercent, and that setter in turn raises
            // ProgressPercentChanged.
            _progressEstimator.PercentChanged += (s, e) => ProgressPercent = _progressEstimator.Percent;

            ShowListLightboxCommand = new RelayCommand(this.ShowListLightbox);
            CleanDoneButtonCommand = new RelayCommand(CleanDoneButton);
            CleanDoneDismissButtonCommand = new RelayCommand(CleanDoneDismiss);

            // An account change alters the clean-done texts and button, so their names are raised
            // again. A logout stops any running scan.
            Engine.Win.SSApp.AppState.AccountTypeChanged += (s, e) => RefreshCleanDoneView();
            Engine.Win.SSApp.AppState.LoggedOut += (s, e) => this.StopScan();

            // Raises the bound text properties again whenever the locale changes, and once now.
            L.LocaleChanged += (s, e) => InitText();
            InitText();
        }

        /// <summary>
        /// Raises PropertyChanged for the bound text names and rebuilds both data-point lists on
        /// the UI thread. Clearing before adding keeps five entries in each list however often the
        /// locale changes. The entries are the same field objects each time, so their totals
        /// survive.
        /// </summary>
        private void InitText()
        {
            OnPropertyChanged(
                afc.ary.yR(),
                afc.ary.yr(),
                afc.ary.yS(),
                afc.ary.gF(),
                afc.ary.ys(),
                afc.ary.yT(),
                afc.ary.yt(),
                afc.ary.yU(),
                afc.ary.yu(),
                afc.ary.yV(),
                afc.ary.Zq(),
                afc.ary.zj(),
                afc.ary.yY(),
                afc.ary.yy(),
                afc.ary.zK(),
                afc.ary.nr(),
                afc.ary.ZD(),
                afc.ary.yZ(),
                afc.ary.yz(),
                afc.ary.ZA(),
                afc.ary.Za());

            Application.Current.Dispatcher.SafeInvoke(() =>
            {
                this.ScanProgressDataPoints.Clear();
                this.ScanProgressDataPoints.Add(this._historyDataPoint);
                this.ScanProgressDataPoints.Add(this._cookiesDataPoint);
                this.ScanProgressDataPoints.Add(this._cachedItemsDataPoint);
                this.ScanProgressDataPoints.Add(this._logonsDataPoint);
                this.ScanProgressDataPoints.Add(this._downloadedItems);

                this.CleanProgressDataPoints.Clear();
                this.CleanProgressDataPoints.Add(this._historyClearedDataPoint);
                this.CleanProgressDataPoints.Add(this._cookiesClearedDataPoint);
                this.CleanProgressDataPoints.Add(this._cachedItemsClearedDataPoint);
                this.CleanProgressDataPoints.Add(this._logonsClearedDataPoint);
                this.CleanProgressDataPoints.Add(this._downloadItemsClearedDataPoint);
            });
        }
        /// <summary>
        /// Creates the instance on first access and returns that same object afterwards.
        /// </summary>
        public static BrowsersViewModel Instance
        {
            get { return _instance ?? (_instance = new BrowsersViewModel()); }
        }
        #endregion

        #region Properties
        public NavigationItemViewModel NavItemVm { get; }

        /// <summary>
        /// Free users may use the page until the free-scan grace period expires, trial users always
        /// may, and expired-trial users may until their grace period ends.
        /// </summary>
        public bool AllowedOnFree => !Loadable<Account>.Instance.FreeScanGracePeriodExpired;
        public bool AllowedOnTrial { get; } = true;
        public bool AllowedOnExpiredTrial => !Loadable<Account>.Instance.EvaluationTrialGracePeriodExpired;

        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();
        /// <summary>
        /// The setter ignores a value equal to the current one, so assigning the same LightBoxInfo
        /// again raises nothing.
        /// </summary>
        public LightBoxInfo CurrentLightBox
        {
            get { return this._currentLightBox; }
            set
            {
                if (Equals(_currentLightBox, value)) return;
                _currentLightBox = value;
                this.OnPropertyChanged(afc.ary.eq());
            }
        }

        #region Strings
        /// <summary>
        /// These texts are created once at construction. InitText raises their names again after a
        /// locale change.
        /// </summary>
        public ITranslatable ScanIntroTitle { get; } = L._i(afc.ary.ZT());
        public ITranslatable ScanIntroText { get; } = L._i(afc.ary.Zt());
        public ITranslatable ScanIntroButtonText { get; } = L._i(afc.ary.CK());
        public string ScanIntroGhostIcon { get; } = afc.ary.ZU();

        public string ProgressCircleIcon { get; } = afc.ary.gr();

        public ITranslatable ScanProgressTitle { get; } = L._i(afc.ary.Zu());

        public ITranslatable ScanProgressNoIssuesTitle { get; } = L._i(afc.ary.ZV());

        public ITranslatable ScanProgressNoIssuesText { get; } = L._i(afc.ary.Zv());

        public ITranslatable ScanProgressCurrentLabel { get; } = L._i(afc.ary.ZW());

        public ITranslatable NoResultsButtonText { get; } = L._i(afc.ary.NB());

        #region Results

        /// <summary>
        /// Recomputed on every read. It sums ItemsToClearCount over all result browsers and passes
        /// that count to L._ip with both plural keys. For example, 3 + 0 + 12 gives 15, which is
        /// used as both the count and the argument.
        /// </summary>
        public ITranslatable ResultsHeaderText
        {
            get
            {
                var itemCount = this.WebBrowsers.Sum(b => b.ItemsToClearCount);
                return L._ip(afc.ary.ZI(), afc.ary.Zi(), () => itemCount, () => L.args(itemCount));
            }
        }

        public ITranslatable ResultsHelpTooltip { get; } = L._i(afc.ary.Zw());

        public ITranslatable SelectAllText { get; } = L._i(afc.ary.ZX());

        public ITranslatable BrowserOpenErrorTooltipText { get; } = L._i(afc.ary.Zx());

        public ITranslatable CleanButtonText { get; } = L._i(afc.ary.al());

        public ITranslatable RescanButtonText { get; } = L._i(afc.ary.aM());

        #endregion

        public ITranslatable CleanProgressTitle { get; } = L._i(afc.ary.ZY());

        public ITranslatable CleanProgressCurrentLabel { get; } = L._i(afc.ary.ZW());

        #region CleanDone

        /// <summary>
        /// Free or evaluation accounts get a title that names the brand and gives the cleared
        /// history and cookie counts. Every other account gets one fixed title.
        /// </summary>
        public ITranslatable CleanDoneTitle
        {
            get
            {
                var noActualCleaning = Loadable<Account>.Instance.IsFreeOrEvaluation;

                if (noActualCleaning)
                {
                    var history = L._ip(afc.ary.ZJ(), afc.ary.Zj(), () => this._historyClearedDataPoint.Total, () => L.args(this._historyClearedDataPoint.Total));
                    var cookie = L._ip(afc.ary.ZK(), afc.ary.Zk(), () => this._cookiesClearedDataPoint.Total, () => L.args(this._cookiesClearedDataPoint.Total));

                    return L._i(afc.ary.ZL(), () => L.args(Loadable<Config>.Instance.BrandDisplayName, history.Translation, cookie.Translation));
                }

                return L._i(afc.ary.Zl());
            }
        }

        /// <summary>
        /// Free or evaluation accounts see a different label, which matches the upgrade path in
        /// CleanDoneButton.
        /// </summary>
        public ITranslatable CleanDoneButtonText
        {
            get
            {
                if (Loadable<Account>.Instance.IsFreeOrEvaluation) return L._i(afc.ary.fN());
                return L._i(afc.ary.NB());
            }
        }

        public ITranslatable CleanDoneDismissButtonText { get; } = L._i(afc.ary.ym());

        public string CleanDoneUpgradeIcon { get; } = afc.ary.yn();

        /// <summary>
        /// Same test as CleanDoneButtonText and CleanDoneButton, so the upgrade icon appears
        /// exactly when the button leads to the upgrade page.
        /// </summary>
        public bool CleanDoneShowingUpgrade => Loadable<Account>.Instance.IsFreeOrEvaluation;

        /// <summary>
        /// Three cases, checked in order. A free-scan trial shows the brand and the grace-period
        /// hours. An evaluation trial joins a days-until-expiry sentence and a brand sentence with
        /// one space. Any other account lists the brand and all five cleared totals. A free-scan
        /// trial never reaches the evaluation check.
        /// </summary>
        public ITranslatable CleanDoneText
        {
            get
            {
                if (Loadable<Account>.Instance.IsFreeScanTrial)
                    return L._i(afc.ary.ZM(),
                        () => L.args(
                            Loadable<Config>.Instance.BrandDisplayName,
                            Loadable<Account>.Instance.FreeScanGracePeriodHours));
                if (Loadable<Account>.Instance.IsEvaluationTrial)
                {
                    var trialHistory = L._ip(afc.ary.Ie(), afc.ary.IF(),
                        () => Loadable<Account>.Instance.DaysUntilExpiry,
                        () => L.args(Loadable<Config>.Instance.BrandDisplayName,
                            Loadable<Account>.Instance.DaysUntilExpiry));

                    var trialMessage = L._i(afc.ary.Zm(),
                        () => L.args(Loadable<Config>.Instance.BrandDisplayName));

                    // The two current translations are joined as plain text and wrapped back into
                    // an ITranslatable.
                    return (trialHistory.Translation + " " + trialMessage.Translation).WrapAsTranslatable();
                }
                
                var history = L._ip(afc.ary.ZJ(), afc.ary.Zj(), () => this._historyClearedDataPoint.Total, () => L.args(this._historyClearedDataPoint.Total));
                var cookie = L._ip(afc.ary.ZK(), afc.ary.Zk(), () => this._cookiesClearedDataPoint.Total, () => L.args(this._cookiesClearedDataPoint.Total));
                var downloadedItems = L._ip(afc.ary.ZN(), afc.ary.Zn(), () => this._downloadItemsClearedDataPoint.Total, () => L.args(this._downloadItemsClearedDataPoint.Total));
                var cachedItems = L._ip(afc.ary.ZO(), afc.ary.Zo(), () => this._cachedItemsClearedDataPoint.Total, () => L.args(this._cachedItemsClearedDataPoint.Total));
                var logins = L._ip(afc.ary.ZP(), afc.ary.Zp(), () => this._logonsClearedDataPoint.Total, () => L.args(this._logonsClearedDataPoint.Total));

                return L._i(afc.ary.ZQ(), () => L.args(
                    Loadable<Config>.Instance.BrandDisplayName,
                    history.Translation,
                    cookie.Translation,
                    downloadedItems.Translation,
                    cachedItems.Translation,
                    logins.Translation));
            }
        }

        #endregion
        #endregion
        // ----------------------------------------------
        #region ScanProgress
        public ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; }
        public ObservableCollection<DataPointInfo> CleanProgressDataPoints { get; }
        /// <summary>
        /// Fixed values: this page's scan controls are enabled but never shown.
        /// </summary>
        public bool ScanProgressControlsEnabled => true;
        public bool ShowScanProgressControls => false;
        #endregion
        // ----------------------------------------------

        #region Data
        public ObservableCollection<BrowserManagerItem> WebBrowsers
        {
            get { return _webBrowsers; }
            // Compared through Equals, so assigning the same collection again raises nothing.
            set
            {
                if (Equals(WebBrowsers, value)) return;
                _webBrowsers = value;

                this.OnPropertyChanged(
                    afc.ary.yV(),
                    afc.ary.Zq(),
                    afc.ary.ZR(),
                    afc.ary.Zr());
            }
        }

        /// <summary>
        /// True when any result browser failed because it was open during the work.
        /// </summary>
        public bool AnyFailures => this.WebBrowsers.Any(p => p.ErrorBecauseOpenDuringWork);
        #endregion

        #region ProgressControls
        /// <summary>
        /// Values same DeleteAllCategories of the selected WebBrowsers
        /// </summary>
        public bool? DeleteEverything
        {
            // Tri-state summary. It returns true when every browser has DeleteAllCategories true,
            // and null when any browser is true or null while not all are true. Otherwise it
            // returns false. With browsers [true, false] the second check finds true and returns
            // null. With an empty list, All is true, so the result is true.
            get
            {
                if (this.WebBrowsers.All(p => p.DeleteAllCategories == true))
                    return true;
                if (this.WebBrowsers.Any(p => p.DeleteAllCategories != false))
                    return null;
                return false;
            }
            // Equal values are skipped. Otherwise the value, including null, is pushed to every
            // browser and the dependent name is raised.
            set
            {
                if (Equals(this.DeleteEverything, value)) return;
                foreach (var w in this.WebBrowsers) w.DeleteAllCategories = value;
                this.OnPropertyChanged(afc.ary.ZR());
            }
        }

        public double ProgressPercent
        {
            get { return _progressPercent; }
            // There is no equality check: each set raises PropertyChanged and
            // ProgressPercentChanged even when the value has not changed.
            set {
                _progressPercent = value;
                this.OnPropertyChanged(afc.ary.oP());
                this.OnProgressPercentChanged(value);
            }
        }

        public OperationControlState ProgressState
        {
            get { return _progressState; }
            set
            {
                if (_progressState == value) return;
                _progressState = value;
                this.OnPropertyChanged(afc.ary.op());
            }
        }

        public string ProgressCurrentObject
        {
            get { return _progressCurrentObject; }
            set
            {
                // Uses an ordinal comparison, so null compared with null counts as equal and
                // raises nothing.
                if (string.Equals(_progressCurrentObject, value, StringComparison.Ordinal)) return;
                _progressCurrentObject = value;
                this.OnPropertyChanged(afc.ary.yd());
            }
        }

        #endregion

        #region HasScanned
        /// <summary>
        /// Several bound states derive from this flag, so the setter raises their names too,
        /// including the HasScanned* combinations.
        /// </summary>
        public bool HasScanned
        {
            get { return _hasScanned; }
            set
            {
                if (_hasScanned == value) return;
                _hasScanned = value;

                this.OnPropertyChanged(
                    afc.ary.yE(),
                    afc.ary.ZS(),
                    afc.ary.gE(),
                    afc.ary.ge(),
                    afc.ary.Zq(),
                    afc.ary.gh());
            }
        }

        /// <summary>
        /// Sum of the five scan totals, so any item in any category counts. For example, 0 history
        /// plus 2 logins gives true.
        /// </summary>
        public bool HasIssues => HistoryEntries + Cookies + Logins + CachedItems + Downloads > 0;
        /// <summary>
        /// A SmartScan segment counts as satisfied only when the scan found nothing.
        /// </summary>
        public bool IsSmartScanSegmentSatisfied => !HasIssues;

        /// <summary>
        /// These are combined with HasScanned, so both are false before any scan.
        /// </summary>
        public bool HasScannedAndFoundIssues => HasScanned && HasIssues;
        public bool HasScannedAndFoundNoIssues => HasScanned && !HasIssues;

        public bool HasScannedAsSegmentInCurrentSmartScan
        {
            get { return _hasScannedAsSegmentInCurrentSmartScan; }
            set
            {
                if (_hasScannedAsSegmentInCurrentSmartScan == value) return;
                _hasScannedAsSegmentInCurrentSmartScan = value;
                this.OnPropertyChanged(afc.ary.Un());
            }
        }

        // ISmartScanScannerViewModel
        public string ScannerKeyName => afc.ary.gq();
        public HealthStatus HealthStatus { get; }

        #endregion

        #region HasCleaned

        public bool CleaningViaSmartScanResults
        {
            get { return _cleaningViaSmartScanResults; }
            set
            {
                if (_cleaningViaSmartScanResults == value) return;
                _cleaningViaSmartScanResults = value;
                this.OnPropertyChanged(afc.ary.Zs());
            }
        }

        /// <summary>
        /// ClearCompleteCallback sets this to true and ResetValues clears it.
        /// </summary>
        public bool HasCleaned
        {
            get { return _hasCleaned; }
            set
            {
                if (_hasCleaned == value) return;
                _hasCleaned = value;
                this.OnPropertyChanged(afc.ary.ye());
            }
        }

        #endregion

        #region Totals

        /// <summary>
        /// Read directly from the scan data points, so they change while the worker adds to them
        /// and when UpdateTrackingCookieRemoval lowers cookies.
        /// </summary>
        public long HistoryEntries => _historyDataPoint.Total;
        public long Cookies => _cookiesDataPoint.Total;
        public long CachedItems => _cachedItemsDataPoint.Total;
        public long Logins => _logonsDataPoint.Total;
        public long Downloads => _downloadedItems.Total;

        /// <summary>
        /// SmartScan entry point; it runs the same path as the scan button.
        /// </summary>
        public void StartScanAsSmartScanSegment()
        {
            this.StartScan();
        }
        #endregion

        #region Lightbox

        public ICommand CloseLightBoxCommand { get; }
        public ICommand ShowListLightboxCommand { get; }

        #endregion
        #endregion
        // ----------------------------------------------

        #region Commands
        public ICommand ScanIntroScanCommand { get; }
        public ICommand ScanProgressPauseCommand { get; }
        public ICommand ScanProgressResumeCommand { get; }
        public ICommand ScanProgressStopCommand { get; }
        public ICommand ScanProgressShowIntroCommand { get; }
        public ICommand ScanResultsCleanCommand { get; }
        public ICommand CleanDoneButtonCommand { get; }
        public ICommand CleanDoneDismissButtonCommand { get; }
        #endregion
        // ----------------------------------------------

        #region Methods (StartScan)
        public void StartScan(object parameter = null)
        {
            // The lock serialises the state check and the reset, so two starts cannot both pass
            // the Stopped test. The analytics call, the view switch and the scan itself run after
            // the lock is released.
            lock (this)
            {
                if (this.ProgressState != OperationControlState.Stopped)
                    return;

                // ResetValues leaves ProgressState at Stopped, so Started has to be set after it.
                this.ResetValues();
                this.CleaningViaSmartScanResults = false;
                this.ProgressState = OperationControlState.Started;
                ProtectionStatusViewModel.Instance.SmartScanDismissResultsForIndividualScan();
            }

            ScannerAnalytics.Starting(ScannerAnalytics.Scanner.BrowserCleanup, afc.ary.zk());

            // The view change goes through the dispatcher.
            Application.Current.Dispatcher.SafeInvoke(() =>this.NavItemVm.View = this._guiScan);

            // Returns at once; the scan continues in the AsyncHelper work item and ends in
            // ScanCompleteCallback.
            this.ScanAsync();
        }

        /// <summary>
        /// Returns the page to its pre-scan state: flags, progress, current object, the totals of
        /// both data-point lists, the result browsers and the estimator. Flags and totals are reset
        /// on the calling thread, while the browser list is unsubscribed, disposed and cleared
        /// through the dispatcher. StartScan, StopScan, the cancel path, the no-issues path and
        /// CleanDoneDismiss all call it.
        /// </summary>
        public void ResetValues()
        {
            _cancelScan = false;
            _loginsWarningShown = false;
            this.HasScanned = false;
            this.HasCleaned = false;
            this.HasScannedAsSegmentInCurrentSmartScan = false;
            this.ProgressPercent = 0;
            this.ProgressCurrentObject = null;
            // Setting Stopped here is what lets a later StartScan pass its guard.
            this.ProgressState = OperationControlState.Stopped;

            DataPointInfoEx.ClearTotals(this.ScanProgressDataPoints);
            DataPointInfoEx.ClearTotals(this.CleanProgressDataPoints);

            Application.Current.Dispatcher.SafeInvoke(() =>
            {
                // Unsubscribing before Dispose stops a disposed item from calling
                // Browser_OnDeleteChanged.
                this.WebBrowsers.ForEach(p =>
                {
                    p.OnDeleteChanged -= Browser_OnDeleteChanged;
                    p.Dispose();
                });
                this.WebBrowsers.Clear();
            });
            // The estimator is finished and emptied so the next scan or clean starts from zero
            // segments.
            _progressEstimator.Finished(false);
            _progressEstimator.ClearSegments();
        }

        /// <summary>
        /// Scans every browser except Browser.OperaGX through AsyncHelper.BeginExecute, adding
        /// counts to the scan data points as it goes. It returns one BrowserManagerItem for each
        /// browser whose steps finished without an exception, and ScanCompleteCallback handles that
        /// list.
        /// </summary>
        private void ScanAsync()
        {
            try
            {
                AsyncHelper<List<BrowserManagerItem>>.BeginExecute(() =>
                {
                    // Only browsers whose loop body completed are added. The list is returned even
                    // when the outer try fails partway through.
                    List<BrowserManagerItem> items = new List<BrowserManagerItem>();

                    try
                    {
                        //Web Data (e.g. Internet Explorer, Firefox, Mozilla, Safari, ect…)
                        List<AbstractWebData> browsers = WebDataManagement.Create(UserEnvironment.UserSID).Browsers.Where(p => p.WebBrowser != Browser.OperaGX).ToList();
                        
                        browsers.ForEach(delegate (AbstractWebData browser)
                        {
                            // Adds five 5000 ms segments per browser, one per category step, all
                            // before Start so the estimator knows the full length. Three browsers
                            // give 15 segments. A browser without HasExtendedSupport marks only
                            // two of its five segments done.
                            _progressEstimator.AddSegments(
                                new ProgressEstimatorSegment(ESTIMATE_SEGMENT_SECONDS * 1000),
                                new ProgressEstimatorSegment(ESTIMATE_SEGMENT_SECONDS * 1000),
                                new ProgressEstimatorSegment(ESTIMATE_SEGMENT_SECONDS * 1000),
                                new ProgressEstimatorSegment(ESTIMATE_SEGMENT_SECONDS * 1000),
                                new ProgressEstimatorSegment(ESTIMATE_SEGMENT_SECONDS * 1000)
                                );
                        });

                        _progressEstimator.Start();

                        // Each step checks _cancelScan first, so a stop takes effect at the next
                        // step boundary. The break leaves the whole browser loop, not just the
                        // current browser.
                        foreach(var i in browsers)
                        {
                            try
                            {
                                //History
                                if (_cancelScan)
                                    break;

                                // Each step's label uses the friendly name in lowercase; a null
                                // translation is passed on as null.
                                ProgressCurrentObject = L.@_(afc.ary.zw(), i.FriendlyName.Translation?.ToLowerInvariant());
                                // Each step pauses for one second before running its query.
                                Sleeper.Sleep(1 * 1000); //1 sec
                                i.TryGetHistory();
                                // A null count adds zero, so a query that yields no count leaves
                                // the total unchanged.
                                _historyDataPoint.Total += i.HistoryCount.GetValueOrDefault();
                                _progressEstimator.SegmentDoneWithAnimation(1);

                                //Cookies
                                if (_cancelScan)
                                    break;

                                ProgressCurrentObject = L.@_(afc.ary.zX(), i.FriendlyName.Translation?.ToLowerInvariant());
                                Sleeper.Sleep(1 * 1000); //1 sec
                                i.TryGetCookies();
                                _cookiesDataPoint.Total += i.CookieCount.GetValueOrDefault();
                                _progressEstimator.SegmentDoneWithAnimation(1);

                                if (_cancelScan)
                                    break;

                                // Cached items, logins and downloads are scanned only for browsers
                                // with extended support. Other browsers contribute history and
                                // cookies only.
                                if (i.HasExtendedSupport)
                                {
                                    //Cached items
                                    ProgressCurrentObject = L.@_(afc.ary.zx(), i.FriendlyName.Translation?.ToLowerInvariant());
                                    Sleeper.Sleep(1 * 1000); //1 sec
                                    i.TryGetCachedItems();
                                    _cachedItemsDataPoint.Total += i.CachedItemsCount.GetValueOrDefault();
                                    _progressEstimator.SegmentDoneWithAnimation(1);

                                    //Logon items
                                    if (_cancelScan)
                                        break;

                                    ProgressCurrentObject = L.@_(afc.ary.zY(), i.FriendlyName.Translation?.ToLowerInvariant());
                                    Sleeper.Sleep(1 * 1000); //1 sec
                                    i.TryGetLogons();
                                    _logonsDataPoint.Total += i.LoginCount.GetValueOrDefault();
                                    _progressEstimator.SegmentDoneWithAnimation(1);

                                    // Downloaded items
                                    if (_cancelScan)
                                        break;

                                    ProgressCurrentObject = L.@_(afc.ary.zy(), i.FriendlyName.Translation?.ToLowerInvariant());
                                    Sleeper.Sleep(1 * 1000); //1 sec
                                    i.TryGetDownloadedItems();
                                    _downloadedItems.Total += i.DownloadedItemsCount.GetValueOrDefault();
                                    _progressEstimator.SegmentDoneWithAnimation(1);
                                }

                                // The item is built after all steps. A browser whose steps threw
                                // is therefore logged and left out of the results, while any
                                // counts it already added to the totals remain.
                                BrowserManagerItem item = new BrowserManagerItem(i);
                                items.Add(item);
                            }
                            catch (Exception ex)
                            {
                                Log.Exception(this.LogCat, ex, afc.ary.zZ() + i.FriendlyName.English + afc.ary.zz());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An outer failure, such as while creating WebDataManagement, is logged,
                        // and the items gathered so far are still returned.
                        Log.Exception(this.LogCat, ex);
                    }

                    return items;

                }, ScanCompleteCallback, true);
            }
            catch (Exception ex) { Log.Exception(this.LogCat, ex); }
        }
        /// <summary>
        /// On cancel the state is reset, SmartScanError ends a SmartScan waiting for this scan, and
        /// EndExecute is never called. Otherwise the results are shown and ScanCompleted is raised.
        /// </summary>
        private void ScanCompleteCallback(IAsyncResult result)
        {
            try
            {
                if (_cancelScan)
                {
                    this.ResetValues();
                    this.OnSmartScanError();
                    return;
                }

                var items = AsyncHelper<List<BrowserManagerItem>>.EndExecute(result);
                _progressEstimator.FinishedWithAnimation();

                // HasScanned is set before the dispatcher block, so HasScannedAndFoundIssues
                // inside that block reflects this scan.
                this.HasScanned = true;
                this.ProgressState = OperationControlState.Stopped;

                // The segment is marked as scanned only when a SmartScan is in progress.
                if (SmartScanViewModel.Instance.IsScanning)
                    this.HasScannedAsSegmentInCurrentSmartScan = true;


                // The result list is built on the UI thread. Each item is subscribed to
                // Browser_OnDeleteChanged, so selection changes raise the totals again and may
                // show the logins warning.
                Application.Current.Dispatcher.SafeInvoke(() =>
                {
                    // Populate the list of browsers shown in the results
                    items
                        .OrderByDescending(p => p.ItemsToClearCount)
                        .ForEach((browser, index) =>
                        {
                            browser.OnDeleteChanged += Browser_OnDeleteChanged;
                            // Items are sorted by ItemsToClearCount in descending order and only
                            // the first is expanded. Counts of 40, 120 and 7 give the order 120,
                            // 40, 7, with the 120 browser open.
                            browser.IsExpanded = (index == 0);
                            WebBrowsers.Add(browser);
                        });

                    OnPropertyChanged(afc.ary.yV());

                    // If issues were found, the results view is shown. If none were found during a
                    // SmartScan, the scan view stays and HasScanned is cleared. If none were found
                    // outside a SmartScan, the view is left as it is.
                    if (HasScannedAndFoundIssues)
                        this.NavItemVm.View = _guiResults;
                    else if (HasScannedAndFoundNoIssues && SmartScanViewModel.Instance.IsScanning)
                    {
                        this.HasScanned = false; // this will swap the row view to default, as if no scan has been done.
                    }

                    // Runs after WebBrowsers is filled, because the analytics read it.
                    ScanCompleteAnalytics();
                });

                // The last-scan time is stored as a UTC Unix timestamp and saved asynchronously
                // before ScanCompleted is raised.
                Loadable<UIState>.Instance.BrowsersLastScannedUtc = DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);
                Loadable<UIState>.Instance.SaveAsync(afc.ary.h());
                this.OnScanCompleted();
            }
            catch (Exception ex) { Log.Exception(this.LogCat, ex); }
        }

        /// <summary>
        /// Builds one entry for each Browser enum value except Browser.OperaGX and Browser.Unknown,
        /// keyed by the enum name in lowercase. Each entry is first set to one value, then
        /// overwritten with another for every browser present in the results. A failure while
        /// building is logged, and whatever entries exist are still sent.
        /// </summary>
        private void ScanCompleteAnalytics()
        {
            Dictionary<string, string> extra = new Dictionary<string, string>();
            try
            {
                foreach (Browser browser in Enum.GetValues(typeof(Browser)))
                {
                    if (browser == Browser.OperaGX || browser == Browser.Unknown)
                        continue;

                    extra[browser.ToString().ToLowerInvariant()] = afc.ary.Hc();
                }

                foreach (BrowserManagerItem info in this.WebBrowsers)
                    extra[info.BrowserData.WebBrowser.ToString().ToLowerInvariant()] = afc.ary.HD();
            }
            catch (Exception ex) { Log.Exception(this.LogCat, ex); }

            ScannerAnalytics.Finishing(ScannerAnalytics.Scanner.BrowserCleanup, afc.ary.zL(), extra);
        }
        /// <summary>
        /// A result item calls this when a category's delete selection changes. It raises the
        /// dependent names again, then shows the saved-logins warning only when all of these hold:
        /// the Logons category was switched on with at least one login, the user has not suppressed
        /// the warning in settings, and it has not been shown since the last reset.
        /// </summary>
        private void Browser_OnDeleteChanged(BrowserManagerItemCategory category, bool oldValue, bool newValue)
        {
            OnPropertyChanged(
                afc.ary.yV(),
                afc.ary.ZR());

            var toDisplayShowLoginsWarning = false;

            if (category.Category == BrowserCategory.Logons)
            {
                // !(Count < 1) means Count ≥ 1. Switching logins off never warns, and neither does
                // switching on a category with zero logins.
                var isDeletingSavedLogins = newValue && !(category.Count < 1);
                toDisplayShowLoginsWarning = isDeletingSavedLogins;
            }

            if (toDisplayShowLoginsWarning &&
                // The user can opt-out of this warning in the settings
                Loadable<UIState>.Instance.SuppressBrowsersSavedLoginsRemovalWarnings == false &&
                !this._loginsWarningShown)
            {
                ShowSavedLoginsWarning();
            }
        }

        /// <summary>
        /// The reset and view change run on the UI thread. The flag is set after the reset, which
        /// clears it, so the background loop stops at its next check.
        /// </summary>
        public void StopScan(object parameter = null)
        {
            Application.Current.Dispatcher.SafeInvoke(() =>
            {
                this.ResetValues();
                _cancelScan = true;
                this.NavItemVm.View = this._guiScan;
            });
        }
        #endregion

        #region Methods (Results/Clean)

        /// <summary>
        /// The command parameter must be a BrowserManagerItemCategory. Anything else, including
        /// null, does nothing, and categories without a case are ignored.
        /// </summary>
        private void ShowListLightbox(object parameter = null)
        {
            var category = parameter as BrowserManagerItemCategory;
            if (category == null) return;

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
        /// Each Show* method wraps the matching GetShow* with this view model's close command and
        /// shows the lightbox only when one was built.
        /// </summary>
        private void ShowHistory(BrowserManagerItemCategory category)
        {
            var lightbox = GetShowHistory(category, CloseLightBoxCommand);

            if (lightbox != null)
                this.CurrentLightBox = lightbox;
        }

        /// <summary>
        /// Unlike other properties, <paramref name="category"/> is passed in instead of here because the browser properties change as the user rescans different browsers in SmartScan Results.
        /// </summary>
        public LightBoxInfo GetShowHistory(BrowserManagerItemCategory category, ICommand closeLightBoxCommand)
        {
            if(category == null)
                return null;

            return new LightBoxInfo(
                new HistoryViewer(
                    category.BrowserManagerItem.BrowserData,
                    closeLightBoxCommand)
                , true, true, false);
        }

        private void ShowCookies(BrowserManagerItemCategory category)
        {
            var lightbox = GetShowCookies(category, CloseLightBoxCommand);

            if (lightbox != null)
                this.CurrentLightBox = lightbox;
        }

        /// <summary>
        /// Unlike other properties, <paramref name="category"/> is passed in instead of here because the browser properties change as the user rescans different browsers in SmartScan Results.
        /// </summary>
        public LightBoxInfo GetShowCookies(BrowserManagerItemCategory category, ICommand closeLightBoxCommand)
        {
            if(category == null)
                return null;

            var browserData = category.BrowserManagerItem.BrowserData;

            return new LightBoxInfo(
                new CookieViewer(
                    browserData.WebBrowser,
                    browserData.Cookies,
                    closeLightBoxCommand)
                , true, true, false);
        }


        private void ShowCache(BrowserManagerItemCategory category)
        {
            var lightbox = GetShowCache(category, CloseLightBoxCommand);

            if (lightbox != null)
                this.CurrentLightBox = lightbox;
        }

        /// <summary>
        /// Unlike other properties, <paramref name="category"/> is passed in instead of here because the browser properties change as the user rescans different browsers in SmartScan Results.
        /// </summary>
        public LightBoxInfo GetShowCache(BrowserManagerItemCategory category, ICommand closeLightBoxCommand)
        {
            if(category == null)
                return null;

            var browserData = category.BrowserManagerItem.BrowserData;

            return new LightBoxInfo(
                new WebCacheViewer(
                    browserData,
                    browserData.CachedItems,
                    closeLightBoxCommand)
                , true, true, false);
        }

        private void ShowDownloads(BrowserManagerItemCategory category)
        {
            var lightbox = GetShowDownloadedItems(category, CloseLightBoxCommand);

            if (lightbox != null)
                this.CurrentLightBox = lightbox;
        }

        /// <summary>
        /// Unlike other properties, <paramref name="category"/> is passed in instead of here because the browser properties change as the user rescans different browsers in SmartScan Results.
        /// </summary>
        public LightBoxInfo GetShowDownloadedItems(BrowserManagerItemCategory category, ICommand closeLightBoxCommand)
        {
            if(category == null)
                return null;

            var browserData = category.BrowserManagerItem.BrowserData;

            // Uses the same viewer as the cache lightbox, plus two extra texts that include the
            // browser's friendly name.
            return new LightBoxInfo(
                new WebCacheViewer(
                    browserData,
                    browserData.DownloadedItems,
                    closeLightBoxCommand,
                    L._i(afc.ary.zl(), () => L.args(browserData.FriendlyName.Translation)),
                    L._i(afc.ary.zM(), () => L.args(browserData.FriendlyName.Translation)))
                , true, true, false);
        }

        private void ShowLogins(BrowserManagerItemCategory category)
        {
            var lightbox = GetShowLogins(category, CloseLightBoxCommand);

            if (lightbox != null)
                this.CurrentLightBox = lightbox;
        }

        /// <summary>
        /// Unlike other properties, <paramref name="category"/> is passed in instead of here because the browser properties change as the user rescans different browsers in SmartScan Results.
        /// </summary>
        public LightBoxInfo GetShowLogins(BrowserManagerItemCategory category, ICommand closeLightBoxCommand)
        {
            if(category == null)
                return null;

            return new LightBoxInfo(
                new WebLogonViewer(
                    category.BrowserManagerItem.BrowserData,
                    closeLightBoxCommand)
                , true, true, false);
        }

        /// <summary>
        /// This isn't the greatest solution... but neither is the amount of coupling in processing the results without much support in the API
        /// </summary>
        public void UpdateTrackingCookieRemoval(Browser webBrowser, CookieInfo deletedTrackingCookie)
        {
            // Finds the first result browser with the given enum value. When none matches, the
            // later browser?. calls do nothing.
            var browser = this.WebBrowsers.FirstOrDefault(p => p.BrowserData.WebBrowser == webBrowser);

            browser?.BrowserData?.Cookies?.Remove(deletedTrackingCookie);

            // The scan total drops by one whether or not the browser was found, clamped at zero,
            // so 0 stays 0.
            this._cookiesDataPoint.Total = Math.Max(0, this._cookiesDataPoint.Total - 1);
            browser?.Cookies.DecreaseTotal(1);

            this.OnPropertyChanged(
                afc.ary.iz(),
                afc.ary.yE(),
                afc.ary.yV());

            // When that cookie was the last issue in any category, the page returns to the empty
            // scan view on the UI thread.
            if (!HasIssues)
                Application.Current.Dispatcher.SafeInvoke(() =>
                {
                    this.ResetValues();
                    this.NavItemVm.View = this._guiScan;
                });

            // Passes the browser, which may be null, to the SmartScan browser view model so it
            // refreshes its cookie count.
            SmartScanViewModel.Instance.ResultsViewModel?.BrowserViewModel?.ReloadCookieCount(browser);
        }

        /// <summary>
        /// Allows this lightbox to be presented by ProtectionStatusViewModel too.
        /// </summary>
        public LightBoxInfo GetShowSavedLoginsWarning(Action closeAction)
        {
            var title = L._i(afc.ary.zm());

            var openRun = afc.ary.dT();
            var openHighlightRun = afc.ary.zN();
            var closeRun = afc.ary.Bj();
            var message = L._i(afc.ary.zn(), () => L.args(openRun, openHighlightRun, closeRun, afc.ary.aFL()));

            // Marked as shown as soon as the lightbox is built, before it is displayed.
            // Browser_OnDeleteChanged will not build another until ResetValues clears the flag.
            _loginsWarningShown = true;

            return new LightBoxInfo(
                new WarningOnce(
                    title,
                    message,
                    closeAction,
                    suppressFutureWarnings =>
                    {
                        // Only a true choice is stored, so unticking never clears an earlier
                        // suppression.
                        if (suppressFutureWarnings)
                        {
                            Loadable<UIState>.Instance.SuppressBrowsersSavedLoginsRemovalWarnings = suppressFutureWarnings;
                            Loadable<UIState>.SaveInstanceAsync();
                        }
                    }), true, true, false);
        }

        public void ShowSavedLoginsWarning()
        {
            // The warning goes on the main window's lightbox, after which this view model's own
            // lightbox is hidden.
            MainWindowViewModel.Instance.CurrentLightBox = GetShowSavedLoginsWarning(MainWindowViewModel.Instance.CloseCurrentLightBox);
            this.CloseCurrentLightBox();
        }

        /// <summary>
        /// Builds the saved-logins confirmation texts and passes them to the callback as title,
        /// description, clean label and go-back label. A null callback means nothing happens. In
        /// the clean command the clean label fills the Confirm's affirm slot, whose action runs
        /// ClearSelected again.
        /// </summary>
        public void GetSavedLoginsConfirmationContent(Action<ITranslatable, ITranslatable, ITranslatable, ITranslatable> confirmLoginsCallbackContent)
        {
            var title = L._i(afc.ary.zm());

            var openRun = afc.ary.dT();
            var openUnderlineRun = afc.ary.zN();
            var closeRun = afc.ary.Bj();
            var desc = L._i(afc.ary.zO(), () => L.args(openRun, closeRun, openUnderlineRun, afc.ary.aFL()));

            var secondaryButtonMessage = L._i(afc.ary.al()); // clean
            var affirmButtonMessage = L._i(afc.ary.cH()); // go back

            confirmLoginsCallbackContent?.Invoke(title, desc, secondaryButtonMessage, affirmButtonMessage);
        }
        /// <summary>
        /// Starts a clean of the selected categories. It returns early when the restriction check
        /// fails, when saved logins are selected but not yet confirmed, when nothing is selected,
        /// or when a selected browser is running; the last two report through errorCallback.
        /// Otherwise it shows the cleaned view, rebuilds the estimator segments and runs the clean
        /// through AsyncHelper, ending in ClearCompleteCallback.
        /// </summary>
        public void ClearSelected(Action<ITranslatable, ITranslatable> errorCallback, Action<ITranslatable, ITranslatable, ITranslatable, ITranslatable> confirmLoginsCallback = null, bool fromInline = false, bool skipSavedLoginCheck = false)
        {
            if (!(UserEnvironment.CanPreformRestrictionCheck(this)))
                return;

            // This SmartScan flag is cleared as soon as the restriction check passes, before any
            // of the later early returns.
            SmartScanViewModel.Instance.ScanNothingActioned = false;

            // skipSavedLoginCheck is true only on the second call, from the confirmation.
            // Otherwise any browser with logins pending delete and Count > 0 diverts to the
            // confirmation, and nothing is cleaned yet.
            if (!skipSavedLoginCheck)
            {
                // check for Saved Logins deletion
                if (this.WebBrowsers.Any(
                    wb => wb.Logins?.IsPendingDelete == true && wb.Logins.Count > 0))
                {
                    GetSavedLoginsConfirmationContent(confirmLoginsCallback);
                    return;
                }
            }
            // A browser is cleaned when DeleteAllCategories is true or any of its categories is
            // pending delete. A browser with null DeleteAllCategories and nothing pending is
            // skipped.
            var toClean = this.WebBrowsers
                .Where(wb => wb.DeleteAllCategories == true || wb.AllCategories.Any(c => c.IsPendingDelete))
                .Select(p => p.BrowserData)
                .ToList();

            // Nothing selected: the error is reported through errorCallback with a newline
            // argument, and the method stops.
            if (toClean.Count < 1)
            {
                ITranslatable title = L._i(afc.ary.zo());
                ITranslatable message = L._i(afc.ary.zP(), () => new LArgsInfo(Environment.NewLine));

                errorCallback(title, message);

                return;
            }

            Browser[] toCleanBrowsers = toClean.Select(p => p.WebBrowser).ToArray();

            // Only the browsers about to be cleaned are checked. One running browser blocks the
            // whole clean, not just its own.
            if (IsAnyBrowserRunning(toCleanBrowsers, out var runningMessage))
            {
                ITranslatable title = L._i(afc.ary.zp());
                errorCallback(title, runningMessage);
                return;
            }

            // The view switches before the work starts, so progress appears on the cleaned view.
            NavItemVm.View = _guiClean;
            _progressEstimator.Finished(false);
            _progressEstimator.ClearSegments();

            // Adds one 5000 ms segment per category that is pending delete and has items. Browser
            // A with history and cookies plus browser B with cache gives 3 segments, matching the
            // three SegmentDoneWithAnimation calls the work will make.
            toClean.ForEach(delegate (AbstractWebData i)
            {
                IEnumerable<ProgressEstimatorSegment> segments = this.WebBrowsers
                    .First(b => (b.BrowserData.WebBrowser == i.WebBrowser))
                    .AllCategories
                    .Where(p => p.IsPendingDeleteAndHasItems)
                    .Select(p => new ProgressEstimatorSegment(ESTIMATE_SEGMENT_SECONDS * 1000));
                _progressEstimator.AddSegments(segments);
            });

            // The estimator starts before ProgressState changes and before the work is queued.
            _progressEstimator.Start();

            ProgressState = OperationControlState.Started;

            // circular-linked to a parent nav-item, clear the inline-results view
            var browserViewModel = SmartScanViewModel.Instance.ResultsViewModel?.BrowserViewModel;
            // The inline SmartScan views switch to Working. The cookie view is left alone when it
            // already shows Complete.
            if (browserViewModel != null)
                browserViewModel.CurrentView = InlineView.Working;

            var cookieViewModel = SmartScanViewModel.Instance.ResultsViewModel?.CookieViewModel;
            if (cookieViewModel != null && cookieViewModel.CurrentView != InlineView.Complete)
                cookieViewModel.CurrentView = InlineView.Working;

            try
            {
                AsyncHelper.BeginExecute(() =>
                {
                    // Browsers are handled one at a time in toClean order, and each browser's
                    // categories in the fixed order history, cookies, cache, downloads, logins.
                    toClean.ForEach(delegate (AbstractWebData i)
                    {
                        var resultItem = this.WebBrowsers.First(b => (b.BrowserData.WebBrowser == i.WebBrowser));
                        // The log line records each category's pending flag and count before
                        // cleaning.
                        var debugString = $"Cleaning {resultItem.BrowserData.WebBrowser}: H:{resultItem.History.IsPendingDelete}:{resultItem.History.Count}, C{resultItem.Cookies.IsPendingDelete}:{resultItem.Cookies.Count}, B:{resultItem.Cache.IsPendingDelete}:{resultItem.Cache.Count}, D:{resultItem.Downloads.IsPendingDelete}:{resultItem.Downloads.Count}, L:{resultItem.Logins.IsPendingDelete}:{resultItem.Logins.Count}";
                        Log.Info(this.LogCat, debugString);

                        //History
                        if (resultItem.History.IsPendingDeleteAndHasItems)
                        {
                            ProgressCurrentObject = L.@_(afc.ary.aFo(), i.FriendlyName.Translation?.ToLowerInvariant());

                            try
                            {
                                Sleeper.Sleep(1 * 1000); //1 sec

                                // The cleared count is before minus after, clamped at zero. 250
                                // before and 10 after adds 240; if a re-read finds 300, it adds 0.
                                var beforeRemoval = i.HistoryCount.GetValueOrDefault();
                                i.ClearHistory();

                                // strange results seen with IE removing sites. Looks like the total was not accurate.
                                // so to be an accurate success indicator, re-request the num of sites, and assume that's accurate.
                                long afterRemoval;
                                // Browser.IE history is not read again; after is taken as 0, so
                                // the whole before count is added.
                                if (i.WebBrowser == Browser.IE)
                                    afterRemoval = 0;
                                else
                                {
                                    i.TryGetHistory();
                                    afterRemoval = i.HistoryCount.GetValueOrDefault();
                                }

                                this._historyClearedDataPoint.Total += Math.Max(0, beforeRemoval - afterRemoval);
                            }
                            catch (Exception ex)
                            {
                                Log.Exception(this.LogCat, ex, afc.ary.aFP(), i.FriendlyName);
                            }
                            finally
                            {
                                // Update progess, regardless of error
                                _progressEstimator.SegmentDoneWithAnimation(1);
                            }
                        }

                        //Cookies
                        if (resultItem.Cookies.IsPendingDeleteAndHasItems)
                        {
                            ProgressCurrentObject = L.@_(afc.ary.aFp(), i.FriendlyName.Translation?.ToLowerInvariant());

                            try
                            {
                                Sleeper.Sleep(1 * 1000); //1 sec

                                var beforeRemoval = i.CookieCount.GetValueOrDefault();
                                i.ClearCookies();

                                // strange results seen with IE removing sites. Looks like the total was not accurate.
                                // so to be an accurate success indicator, re-request the num of sites, and assume that's accurate.
                                i.TryGetCookies();
                                var afterRemoval = i.CookieCount.GetValueOrDefault();

                                // Same before-minus-after pattern as history, with a re-read for
                                // every browser.
                                this._cookiesClearedDataPoint.Total += Math.Max(0, beforeRemoval - afterRemoval);
                            }
                            catch (Exception ex)
                            {
                                Log.Exception(this.LogCat, ex, afc.ary.aFP(), i.FriendlyName);
                            }
                            finally
                            {
                                // Update progess, regardless of error
                                _progressEstimator.SegmentDoneWithAnimation(1);
                            }
                        }

                        // cache
                        if (resultItem.Cache.IsPendingDeleteAndHasItems)
                        {
                            ProgressCurrentObject = L.@_(afc.ary.aFQ(), i.FriendlyName.Translation?.ToLowerInvariant());

                            try
                            {
                                Sleeper.Sleep(1 * 1000); //1 sec

                                var beforeRemoval = i.CachedItemsCount.GetValueOrDefault();
                                i.ClearCachedItems();

                                // strange results seen with IE removing sites. Looks like the total was not accurate.
                                // so to be an accurate success indicator, re-request the num of sites, and assume that's accurate.
                                i.TryGetCachedItems();
                                var afterRemoval = i.CachedItemsCount.GetValueOrDefault();

                                this._cachedItemsClearedDataPoint.Total += Math.Max(0, beforeRemoval - afterRemoval);
                            }
                            catch (Exception ex)
                            {
                                Log.Exception(this.LogCat, ex, afc.ary.aFq(), i.FriendlyName);
                            }
                            finally
                            {
                                // Update progess, regardless of error
                                _progressEstimator.SegmentDoneWithAnimation(1);
                            }
                        }

                        // downloads
                        if (resultItem.Downloads.IsPendingDeleteAndHasItems)
                        {
                            ProgressCurrentObject = L.@_(afc.ary.aFR(), i.FriendlyName.Translation?.ToLowerInvariant());

                            try
                            {
                                Sleeper.Sleep(1 * 1000); //1 sec

                                var beforeRemoval = i.DownloadedItemsCount.GetValueOrDefault();
                                i.ClearDownloadedItems();

                                // strange results seen with IE removing sites. Looks like the total was not accurate.
                                // so to be an accurate success indicator, re-request the num of sites, and assume that's accurate.
                                i.TryGetDownloadedItems();
                                var afterRemoval = i.DownloadedItemsCount.GetValueOrDefault();

                                this._downloadItemsClearedDataPoint.Total += Math.Max(0, beforeRemoval - afterRemoval);
                            }
                            catch (Exception ex)
                            {
                                Log.Exception(this.LogCat, ex, afc.ary.aFr(), i.FriendlyName);
                            }
                            finally
                            {
                                // Update progess, regardless of error
                                _progressEstimator.SegmentDoneWithAnimation(1);
                            }
                        }

                        //Logons
                        if (resultItem.Logins.IsPendingDeleteAndHasItems)
                        {
                            ProgressCurrentObject = L.@_(afc.ary.aFS(), i.FriendlyName.Translation?.ToLowerInvariant());

                            try
                            {
                                Sleeper.Sleep(1 * 1000); //1 sec

                                var beforeRemoval = i.LoginCount.GetValueOrDefault();
                                i.ClearLogons();

                                // strange results seen with IE removing sites. Looks like the total was not accurate.
                                // so to be an accurate success indicator, re-request the num of sites, and assume that's accurate.
                                i.TryGetLogons();
                                var afterRemoval = i.LoginCount.GetValueOrDefault();

                                this._logonsClearedDataPoint.Total += Math.Max(0, beforeRemoval - afterRemoval);
                            }
                            catch (Exception ex)
                            {
                                Log.Exception(this.LogCat, ex, afc.ary.aFs(), i.FriendlyName);
                            }
                            finally
                            {
                                // Update progess, regardless of error
                                _progressEstimator.SegmentDoneWithAnimation(1);
                            }
                        }
                    });
                },
                ar => this.ClearCompleteCallback(fromInline),
                true);
            }
            catch (Exception ex) { Log.Exception(this.LogCat, ex); }
        }

        /// <summary>
        /// Runs when the clean work ends. It finishes the progress, marks the page cleaned, may
        /// show the free or trial nag, raises the clean-done texts again and signals the SmartScan
        /// segment. The inline views go to Complete, and the cookie view receives the browsers
        /// whose cookies were pending delete. A clean started inline is dismissed on the UI thread,
        /// and the main window's post-clean lightbox is requested last.
        /// </summary>
        private void ClearCompleteCallback(bool fromInline)
        {
            this._progressEstimator.FinishedWithAnimation();
            this.HasCleaned = true;
            this.ProgressState = OperationControlState.Stopped;

            this.ShowFreeOrTrialNagLightbox();
            this.RefreshCleanDoneView();

            // Called in every case, even when nothing was actually cleared.
            SmartScanViewModel.OnSegmentSatisfied();

            // circular-linked to a parent nav-item
            var browserViewModel = SmartScanViewModel.Instance.ResultsViewModel?.BrowserViewModel;
            if (browserViewModel != null)
                browserViewModel.CurrentView = InlineView.Complete;

            var cookieViewModel = SmartScanViewModel.Instance.ResultsViewModel?.CookieViewModel;
            if (cookieViewModel != null)
            {
                cookieViewModel.CurrentView = InlineView.Complete;

                // Computed here, before the dispatched CleanDoneDismiss can clear WebBrowsers.
                // Browsers are selected by Cookies.IsPendingDelete alone.
                var cookiesRemoved = this.WebBrowsers
                    .Where(p => p.Cookies.IsPendingDelete)
                    .Select(p => p.BrowserData.WebBrowser)
                    .ToList();

                cookieViewModel.UpdateCookiesRemoved(cookiesRemoved);
            }

            if (fromInline)
                Application.Current.Dispatcher.SafeInvoke(() => CleanDoneDismiss());

            MainWindowViewModel.Instance.ShowPostCleanLightbox(true);
        }

        #region CleanDone
        /// <summary>
        /// Free or evaluation accounts are sent to the upgrade page, with an origin chosen by
        /// account type. Every account then dismisses the clean-done view.
        /// </summary>
        private void CleanDoneButton(object parameter = null)
        {
            if (Loadable<Account>.Instance.IsFreeOrEvaluation)
            {
                var websiteLinkOrigin = Loadable<Account>.Instance.IsFreeScanTrial
                    ? SS_URL_ORIGIN.ScanResults_Upgrade_FreePlus_Start
                    : SS_URL_ORIGIN.ScanResults_Upgrade_PFEVAL_Premium;

                AppState.WebsiteLinks.LoginToWebsite(SS_URL.UpgradeNextGen, websiteLinkOrigin);
            }

            this.CleanDoneDismiss();
        }

        /// <summary>
        /// Copies the cleared totals to the SmartScan browser view model before ResetValues zeroes
        /// them. Cloning each point gives that view its own objects, unaffected by the reset.
        /// </summary>
        private void CleanDoneDismiss(object parameter = null)
        {
            var browserViewModel = SmartScanViewModel.Instance.ResultsViewModel?.BrowserViewModel;
            if (browserViewModel != null)
            {
                // non-linked data sets, can't share the same collection
                var dataPoints = this.CleanProgressDataPoints.Select(p => (DataPointInfo)p.Clone());
                browserViewModel.InlineCompleteDataPoints = dataPoints.ToObservableCollection();
            }

            ResetValues();
            NavItemVm.View = _guiScan;
        }

        /// <summary>
        /// Raises again the clean-done names that depend on the account type.
        /// </summary>
        private void RefreshCleanDoneView()
        {
            OnPropertyChanged(
                afc.ary.Za(),
                afc.ary.ZA(),
                afc.ary.yZ(),
                afc.ary.ZF());
        }
        #endregion

        // This also now detects any open processes regardless or not of if they have been set to clean.
        // This stops data being written to the browsers while they are cleaning.
        // We also now detect if the browser is open before opening the results page.
        public bool IsAnyBrowserRunning(
            Browser[] toCheck, out ITranslatable runningMessage)
        {
            runningMessage = null;
            
            // Builds a fresh WebDataManagement and keeps the browsers in toCheck that report
            // IsCurrentlyRunning. When there are any, runningMessage gets a title chosen by their
            // count, with a newline argument and the friendly names sorted and each given the same
            // prefix. When there are none, runningMessage stays null and false is returned.
            var webDataManagement = WebDataManagement.Create(UserEnvironment.UserSID);
            // This is a deferred LINQ query, so Any, Count and the join each enumerate it again
            // and evaluate IsCurrentlyRunning again.
            var openBrowsers = webDataManagement.Browsers
                .Where(p => toCheck.Contains(p.WebBrowser) && p.IsCurrentlyRunning)
                .Select(p => p.WebBrowser);

            if (openBrowsers.Any())
            {
                var title = L._ip(
                    afc.ary.zQ(),
                    afc.ary.zq(),
                    () => openBrowsers.Count(),
                    () => new LArgsInfo(Environment.NewLine,
                        string.Join(Environment.NewLine,
                            openBrowsers.OrderBy(p => p.ToFriendlyName().Translation)
                                        .Select(p => afc.ary.ur() + p.ToFriendlyName().Translation).ToArray())));

                runningMessage = title;
                return true;
            }

            return false;
        }

        private void ShowWarning(ITranslatable title, ITranslatable message)
        {
            // Uses this view model's close command as the warning's button.
            this.CurrentLightBox = this.GetShowWarningLightbox(title, message, this.CloseLightBoxCommand);
        }

        // this stops the lightbox covering up our checkboxes, etc
        public LightBoxInfo GetShowWarningLightbox(ITranslatable title, ITranslatable message, ICommand buttonCloseCommand)
        {
            // The shared Warning control is changed in place, so building a second warning
            // replaces the first one's text and command.
            this._guiWarning.Value.Title = title;
            this._guiWarning.Value.Message = message;
            this._guiWarning.Value.ButtonCommand = buttonCloseCommand;
            return new LightBoxInfo(this._guiWarning.Value, true, true, false);
        }

        /// <summary>
        /// Hides the current lightbox by setting Show to false, rather than replacing it with
        /// another value.
        /// </summary>
        private void CloseCurrentLightBox(object parameter = null)
        {
            if (this.CurrentLightBox == null) return;
            this.CurrentLightBox.Show = false;
        }

        /// <summary>
        /// Delegates to the main window with this page's product key, texts and upgrade origin, and
        /// passes closedCallback through.
        /// </summary>
        public void ShowFreeUserPaywallLightBox(Action closedCallback)
        {
            MainWindowViewModel.Instance.ShowFreeUserPaywallLightBox(
                afc.ary.gq(),
                L._i(afc.ary.zR()),
                L._i(afc.ary.Zg(), () => L.args(Loadable<Config>.Instance.BrandDisplayName)),
                L._i(afc.ary.zr(), () => L.args(Loadable<Config>.Instance.BrandDisplayName, Environment.NewLine)),
                L._i(afc.ary.fN()),
                SS_URL_ORIGIN.ScanResults_Upgrade_Livescan_Start, // base URL
                afc.ary.zS(),
                closedCallback);
        }

        public void ShowTrialUserPaywallLightBox(Action closedCallback)
        {
            // no user paywall for success variant
        }

        /// <summary>
        /// Shows the main window's nag only when the clean was started from SmartScan results,
        /// removed at least one item, and the account is still a free-scan or evaluation trial. The
        /// total is the sum of all five cleared data points; for example, 120 + 30 + 0 + 0 + 0
        /// gives 150. The nag lists cookies, history and cache, and its summary formats the history
        /// and cookie totals.
        /// </summary>
        private void ShowFreeOrTrialNagLightbox()
        {
            // only show this for cleans via SmartScan Results
            if (!this.CleaningViaSmartScanResults)
            {
                return;
            }

            var clearedCount =
                this._historyClearedDataPoint.Total
                + this._cookiesClearedDataPoint.Total
                + this._cachedItemsClearedDataPoint.Total
                + this._downloadItemsClearedDataPoint.Total
                + this._logonsClearedDataPoint.Total;

            if (clearedCount < 1)
            {
                // only show when something cleaned
                return;
            }

            if (!Loadable<Account>.Instance.IsFreeScanTrial
                && !Loadable<Account>.Instance.IsEvaluationTrial)
            {
                // this can happen if the user cleans after the expiry time has passed
                return;
            }

            // The account type is read once, so the restriction text and both origins agree.
            bool isFreeScanTrial = Loadable<Account>.Instance.IsFreeScanTrial;
            var brandName = Loadable<Config>.Instance.BrandDisplayName;

            MainWindowViewModel.Instance.ShowFreeOrTrialUserNagLightBox(
                title: L._i(afc.ary.zs()),

                message: L._ip(
                    afc.ary.zT(),
                    afc.ary.zt(),
                    () => clearedCount,
                    () => L.args(brandName, clearedCount)),
                
                dataPoints: new List<FreeAndTrialNagDataPoint>
                {
                    new FreeAndTrialNagDataPoint(_cookiesClearedDataPoint.TotalString.WrapAsTranslatable(), L._i(afc.ary.lO())),
                    new FreeAndTrialNagDataPoint(_historyClearedDataPoint.TotalString.WrapAsTranslatable(), L._i(afc.ary.zU())),
                    new FreeAndTrialNagDataPoint(_cachedItemsClearedDataPoint.TotalString.WrapAsTranslatable(), L._i(afc.ary.zu())),
                },

                restrictionDisplayText:
                    isFreeScanTrial
                    ? L._i(afc.ary.ZM(), () => L.args(brandName, Loadable<Account>.Instance.FreeScanGracePeriodHours))
                    : L._i(afc.ary.zV(), () => L.args(Text.SafeBrandedEvaluationTrialMessage.Translation, brandName)),

                origin:
                    isFreeScanTrial
                    ? SS_URL_ORIGIN.ScanResults_Upgrade_FreePlus_Start
                    : SS_URL_ORIGIN.ScanResults_Upgrade_PFEVAL_Premium,

                marketingOrigin:
                    isFreeScanTrial
                    ? SS_URL_ORIGIN.ScanResults_Upgrade_FreePlus_Start_From_Free
                    : SS_URL_ORIGIN.ScanResults_Upgrade_PFEVAL_Premium_From_Trial,

                productCode: afc.ary.gq(),

                metricSummaryItems: new[]
                {
                    string.Format(afc.ary.zv(), this._historyClearedDataPoint.Total),
                    string.Format(afc.ary.zW(), this._cookiesClearedDataPoint.Total),
                });
        }
        #endregion

        /// <summary>
        /// The handler is copied to a local variable, so the null check and the call see the same
        /// delegate.
        /// </summary>
        protected virtual void OnScanCompleted()
        {
            EventHandler handler = this.ScanCompleted;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        /// <summary>
        /// Same local-copy pattern; the ProgressPercent setter calls it.
        /// </summary>
        protected virtual void OnProgressPercentChanged(double value)
        {
            EventHandler<PercentEventArgs> handler = ProgressPercentChanged;
            if (handler != null)
                handler(this, new PercentEventArgs(value));
        }
        /// <summary>
        /// Only the cancel path of ScanCompleteCallback calls this.
        /// </summary>
        protected virtual void OnSmartScanError()
        {
            EventHandler<SmartScanEventArgs> handler = SmartScanError;
            if (handler != null)
                handler(this, new SmartScanEventArgs(afc.ary.h()));
        }
    }
}
