/*
 * Runs SmartScan by starting every scanner in its list as one segment, then shows the results as
 * cards. Each scanner's progress events are averaged into one percent, and each completion counts
 * down a shared pending counter. The last completion builds a SmartScanResultsViewModel on the UI
 * thread, while an error from any scanner ends the scan with no results. AllClear is worked out
 * from the cards' states, and OnSegmentSatisfied raises it again once the UI thread has updated
 * the cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Engine.Win;
using GetText;
using GUI.Win.Controls;
using GUI.Win.Model;
using GUI.Win.ViewModel.SmartScan.Privacy;
using SharedDesktop.Model;
using SharedDesktop.UI;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Logging;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel.SmartScan
{
    public enum InlineView
    {
        Results,
        Working,
        Complete,
        Error
    }

    public class SmartScanEventArgs : EventArgs
    {
        public string Message { get; }

        public SmartScanEventArgs(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// A scanner that SmartScan runs as one of its segments.
    /// </summary>
    public interface ISmartScanScannerViewModel
    {
        event EventHandler ScanCompleted;
        event EventHandler<PercentEventArgs> ProgressPercentChanged;
        event EventHandler<SmartScanEventArgs> SmartScanError;

        string ScannerKeyName { get; }
        HealthStatus HealthStatus { get; }
        bool IsSmartScanSegmentSatisfied { get; }
        void StartScanAsSmartScanSegment();
    }

    /// <summary>
    /// A card of the SmartScan results.
    /// </summary>
    public interface ISmartScanResultsViewModel
    {
        int Index { get; }
        LazyUI View { get; }
        bool HasResults { get; }
        void InitText();
    }

    /// <summary>
    /// A card whose results the user acts on; Complete once they are dealt with.
    /// </summary>
    public interface ISmartScanActionableResultsViewModel : ISmartScanResultsViewModel
    {
        /// <summary>
        /// AllClear counts a card with results as dealt with only while this is Complete.
        /// </summary>
        InlineView CurrentView { get; set; }
    }

    /// <summary>
    /// Runs every scanner as a segment and, when all have completed, shows their results as cards.
    /// </summary>
    public class SmartScanViewModel : ParentViewModel, INavigationProvider
    {
        private static SmartScanViewModel _instance;

        /// <summary>
        /// Fixed in the constructor; its count sets the starting pending count and divides the
        /// summed percents.
        /// </summary>
        private readonly List<ISmartScanScannerViewModel> _scanners;
        /// <summary>
        /// Holds the last percent each scanner reported in the current run, so a scanner that has
        /// not reported yet adds nothing to the average. It is cleared on each Start and locked
        /// while written.
        /// </summary>
        private readonly Dictionary<ISmartScanScannerViewModel, double> _percents = new Dictionary<ISmartScanScannerViewModel, double>();
        /// <summary>
        /// Set to the scanner count at Start and decremented once for each ScanCompleted; the scan
        /// finishes when it reaches zero.
        /// </summary>
        private int _pendingSegments;
        private bool _isScanning;
        private double _progressPercent;
        private SmartScanResultsViewModel _resultsViewModel;

        public static SmartScanViewModel Instance => _instance ??= new SmartScanViewModel();

        public NavigationItemViewModel NavItemVm { get; }

        public ITranslatable Title { get; } = L._i("SmartScan");
        public ITranslatable Text { get; } = L._i("Scan your browsers for tracking data and clean it in one go.");
        public ITranslatable StartButtonText { get; } = L._i("Start SmartScan");
        public ITranslatable ScanningText { get; } = L._i("Scanning…");
        public ITranslatable AllClearText { get; } = L._i("All done: everything SmartScan found has been dealt with.");
        public ICommand StartCommand { get; }

        /// <summary>
        /// True from the start of a SmartScan until the user acts on its results.
        /// </summary>
        public bool ScanNothingActioned { get; set; }

        public bool IsScanning
        {
            get => _isScanning;
            private set
            {
                if (_isScanning == value) return;
                _isScanning = value;
                OnPropertyChanged();
            }
        }

        public double ProgressPercent
        {
            get => _progressPercent;
            private set
            {
                _progressPercent = value;
                OnPropertyChanged();
            }
        }

        public SmartScanResultsViewModel ResultsViewModel
        {
            get => _resultsViewModel;
            private set
            {
                if (Equals(_resultsViewModel, value)) return;
                _resultsViewModel = value;
                // AllClear is raised too, because its value depends on which results object is
                // current.
                OnPropertyChanged(nameof(ResultsViewModel), nameof(AllClear));
            }
        }

        /// <summary>
        /// True once every card of the current results has been dealt with or found nothing.
        /// </summary>
        public bool AllClear => ResultsViewModel != null && ResultsViewModel.Cards.All(c => !c.HasResults || (c as ISmartScanActionableResultsViewModel)?.CurrentView == InlineView.Complete);

        protected SmartScanViewModel()
        {
            // With only the browser scanner in the list, the average equals its own percent and a
            // single ScanCompleted finishes the scan.
            _scanners = new List<ISmartScanScannerViewModel> { BrowsersViewModel.Instance };
            foreach (var scanner in _scanners)
            {
                scanner.ScanCompleted += Scanner_ScanCompleted;
                scanner.SmartScanError += Scanner_SmartScanError;
                scanner.ProgressPercentChanged += Scanner_ProgressPercentChanged;
            }

            StartCommand = new RelayCommand(obj => Start());
            // Created as selected, so the main window picks this item when nothing else is marked
            // selected.
            NavItemVm = new NavigationItemViewModel("smartscan", Title, Text, NavCategory.SmartScan, true, "smartscan")
            {
                View = new LazyUI(() => new View.SmartScan.SmartScan(), this)
            };
        }

        /// <summary>
        /// Does not start while the browser scanner is busy with a scan or clean of its own, as it
        /// would not scan for this SmartScan.
        /// </summary>
        public void Start()
        {
            if (IsScanning || BrowsersViewModel.Instance.ProgressState != OperationControlState.Stopped) return;

            // Runs before ScanNothingActioned is set, so the old results are tracked with the flag
            // they ended with.
            DismissResults();
            ScanNothingActioned = true;
            _percents.Clear();
            ProgressPercent = 0;
            // The counter and IsScanning are set before any scanner starts, because the handlers
            // ignore events while IsScanning is false.
            _pendingSegments = _scanners.Count;
            IsScanning = true;
            // Stored as a Unix timestamp; the main window's scheduled check compares it with the
            // chosen interval.
            Loadable<UIState>.Instance.LastSmartScanUtc = DateTime.UtcNow.ToUnixTimestamp();
            Loadable<UIState>.SaveInstanceAsync();

            foreach (var scanner in _scanners)
                scanner.StartScanAsSmartScanSegment();
        }

        public void DismissResults()
        {
            // Recorded only when results were showing and the user never acted on them.
            if (ResultsViewModel != null && ScanNothingActioned)
                AppCenterHelper.TrackEvent("SMARTSCAN_NOTHING_ACTIONED");

            ResultsViewModel?.Dispose();
            ResultsViewModel = null;
        }

        /// <summary>
        /// Called when a scanner has dealt with its segment's issues. The cards update in the
        /// same pass, so the check waits for the UI thread to finish it.
        /// </summary>
        public static void OnSegmentSatisfied()
        {
            // BeginInvoke queues the notification behind the work already on the dispatcher, so
            // AllClear reads the updated card states.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => Instance.OnPropertyChanged(nameof(AllClear))));
        }

        private void Scanner_ScanCompleted(object sender, EventArgs e)
        {
            // Completions are ignored outside a scan, for example after an error has ended it.
            // Interlocked makes sure only the last completion passes. With two scanners the count
            // goes 2 to 1 and returns, then 1 to 0 and carries on.
            if (!IsScanning || Interlocked.Decrement(ref _pendingSegments) > 0)
                return;

            // The results and the end of scanning are set together on the UI thread, so bound
            // views see both changes there.
            Application.Current.Dispatcher.SafeInvoke(() =>
            {
                ResultsViewModel = new SmartScanResultsViewModel();
                IsScanning = false;
            });
        }

        /// <summary>
        /// A scanner stopped without results (its scan was cancelled): the SmartScan ends with none.
        /// </summary>
        private void Scanner_SmartScanError(object sender, SmartScanEventArgs e)
        {
            if (!IsScanning) return;

            Log.Warning(LogCat, "{0} stopped during SmartScan: {1}", ((ISmartScanScannerViewModel)sender).ScannerKeyName, e.Message);
            // The pending count is left as it is; the next Start resets it. Any completions that
            // arrive late are then ignored.
            IsScanning = false;
        }

        private void Scanner_ProgressPercentChanged(object sender, PercentEventArgs e)
        {
            if (!IsScanning) return;

            lock (_percents)
            {
                _percents[(ISmartScanScannerViewModel)sender] = e.Percent;
                // The sum is divided by every scanner, not only those that have reported. For
                // example, two scanners at 100 and 40 give 70, and the same scanners at 100 and
                // not yet reported give 50.
                ProgressPercent = _percents.Values.Sum() / _scanners.Count;
            }
        }
    }

    /// <summary>
    /// The cards of one SmartScan and the lightbox shown over them.
    /// </summary>
    public class SmartScanResultsViewModel : ParentViewModel, IDisposable
    {
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();

        public BrowserResultsViewModel BrowserViewModel { get; }
        public CookieResultsViewModel CookieViewModel { get; }
        public List<ISmartScanResultsViewModel> Cards { get; }
        public ICommand CloseLightBoxCommand { get; }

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

        public SmartScanResultsViewModel()
        {
            BrowserViewModel = new BrowserResultsViewModel();
            CookieViewModel = new CookieResultsViewModel();
            // The cards are sorted by Index, so their order does not depend on the order they are
            // created in.
            Cards = new List<ISmartScanResultsViewModel> { BrowserViewModel, CookieViewModel }.OrderBy(c => c.Index).ToList();
            CloseLightBoxCommand = new RelayCommand(obj => CloseLightBox());
            // This subscribes to a static event; Dispose removes the handler, and DismissResults
            // calls Dispose when it drops these results.
            L.LocaleChanged += OnLocaleChanged;
        }

        public void CloseLightBox()
        {
            CurrentLightBox.Show = false;
        }

        public void ShowWarning(ITranslatable title, ITranslatable message)
        {
            // The warning lightbox is built by the browser view model and wired to close through
            // CloseLightBoxCommand.
            CurrentLightBox = BrowsersViewModel.Instance.GetShowWarningLightbox(title, message, CloseLightBoxCommand);
        }

        private void OnLocaleChanged(object sender, EventArgs e)
        {
            // Every card rebuilds its text when the language changes, so the cards keep showing
            // the current language.
            Cards.ForEach(c => c.InitText());
        }

        public void Dispose()
        {
            L.LocaleChanged -= OnLocaleChanged;
            BrowserViewModel.Dispose();
        }
    }
}
