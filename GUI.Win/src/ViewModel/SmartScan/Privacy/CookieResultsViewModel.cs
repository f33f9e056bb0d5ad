/*
 * Builds the SmartScan tracking-cookie card from every cookie the browsers view model holds, one
 * entry per browser-and-cookie pair. Removing an entry passes the account restriction check,
 * deletes the cookie from its browser, and only then drops the entry and tells BrowsersViewModel
 * so its counts stay in step. A failed delete is logged and shown as a warning, and the list is
 * left as it was. A clean that empties whole browsers calls UpdateCookiesRemoved, and Refresh
 * switches the card to its complete view once no entries are left.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GetText;
using GUI.Win.Util;
using GUI.Win.View.SmartScan;
using SystemToolsWindows.WebData.Implementation;
using Utilizr.Extensions;
using Utilizr.Logging;
using Utilzr.WPF;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel.SmartScan.Privacy
{
    /// <summary>
    /// A cookie paired with the browser data it came from; both are needed to delete it and to name
    /// its browser.
    /// </summary>
    public class TrackingCookie
    {
        public AbstractWebData BrowserData { get; }
        public CookieInfo Cookie { get; }
        public ITranslatable BrowserName => BrowserData.FriendlyName;

        public TrackingCookie(AbstractWebData browserData, CookieInfo cookie)
        {
            BrowserData = browserData;
            Cookie = cookie;
        }
    }

    /// <summary>
    /// The SmartScan card listing the scanned browsers' cookies. Removing one deletes it from its
    /// browser and updates the browser cleaning counts.
    /// </summary>
    public class CookieResultsViewModel : ParentViewModel, ISmartScanActionableResultsViewModel
    {
        private InlineView _currentView;

        public int Index { get; } = 6;
        public LazyUI View { get; }
        public ObservableCollection<TrackingCookie> Cookies { get; }
        public ICommand RemoveCookieCommand { get; }

        public bool HasResults => Cookies.Count > 0;
        /// <summary>
        /// True when the complete view was chosen or when the list is empty, as after the last
        /// cookie is removed.
        /// </summary>
        public bool ShowCompleteView => CurrentView == InlineView.Complete || !HasResults;

        public ITranslatable HeaderText => L._ip("{0} tracking cookie", "{0} tracking cookies", () => Cookies.Count, () => L.args(Cookies.Count));
        public ITranslatable RemoveText { get; } = L._i("Remove");
        public ITranslatable CompleteText { get; } = L._i("No tracking cookies left.");

        public InlineView CurrentView
        {
            get => _currentView;
            set
            {
                // Returns early on the same value, so an unchanged view raises no notifications.
                if (_currentView == value) return;
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView), nameof(ShowCompleteView));
            }
        }

        public CookieResultsViewModel()
        {
            // A snapshot taken once, at construction. Browsers whose Cookies is null add nothing,
            // and later scans do not change this list.
            Cookies = BrowsersViewModel.Instance.WebBrowsers
                .SelectMany(b => (b.BrowserData.Cookies ?? new List<CookieInfo>()).Select(c => new TrackingCookie(b.BrowserData, c)))
                .ToObservableCollection();
            View = new LazyUI(() => new TrackingCookiesResults(), this);
            // The command parameter must be a TrackingCookie; any other type makes the cast throw.
            RemoveCookieCommand = new RelayCommand(obj => RemoveCookie((TrackingCookie)obj));
        }

        public void RemoveCookie(TrackingCookie item)
        {
            // Removing data goes through the same restriction check, and paywall, as cleaning.
            if (!UserEnvironment.CanPreformRestrictionCheck(BrowsersViewModel.Instance))
                return;

            try
            {
                // Deletion comes before any list change, so an exception leaves the entry visible
                // and the browser counts untouched.
                item.BrowserData.DeleteCookie(item.Cookie);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "Cookie not removed from {0}", item.BrowserData.WebBrowser);
                // If ResultsViewModel is null, the failure is only logged and the user sees
                // nothing.
                SmartScanViewModel.Instance.ResultsViewModel?.ShowWarning(
                    L._i("The cookie was not removed"),
                    L._i("Close {0} and try again.", () => L.args(item.BrowserName.Translation)));
                return;
            }

            Cookies.Remove(item);
            // Keeps the browser cleaning counts in line with this removal.
            BrowsersViewModel.Instance.UpdateTrackingCookieRemoval(item.BrowserData.WebBrowser, item.Cookie);
            Refresh();
        }

        /// <summary>
        /// A clean has removed every cookie of these browsers.
        /// </summary>
        public void UpdateCookiesRemoved(List<Browser> browsers)
        {
            // Runs through the application dispatcher, because Cookies is bound to the view while
            // the clean may report from elsewhere.
            Application.Current.Dispatcher.SafeInvoke(() =>
            {
                // ToList copies the matches first, since removing from Cookies while enumerating
                // it directly would throw.
                Cookies.Where(c => browsers.Contains(c.BrowserData.WebBrowser)).ToList().ForEach(c => Cookies.Remove(c));
                Refresh();
            });
        }

        /// <summary>
        /// Raises all three texts, so after a locale change the header, button and complete message
        /// show the new translation.
        /// </summary>
        public void InitText()
        {
            OnPropertyChanged(nameof(HeaderText), nameof(RemoveText), nameof(CompleteText));
        }

        private void Refresh()
        {
            OnPropertyChanged(nameof(HasResults), nameof(HeaderText), nameof(ShowCompleteView));
            // Once the list is empty, the card is forced to the complete view, and this never sets
            // it back.
            if (!HasResults)
                CurrentView = InlineView.Complete;
        }
    }
}
