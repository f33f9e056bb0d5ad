/*
 * Models one browser's cleanable data for a data-bound view. It wraps an AbstractWebData and
 * builds one BrowserManagerItemCategory per data kind: History and Cookies always, plus Cache,
 * Downloads and Logins when the browser has extended support. It exposes counts, icons and
 * localized texts derived from them. The constructor subscribes to each category's delete and
 * count delegates and to the static locale event, and raises PropertyChanged for the affected
 * derived properties when they fire. Dispose detaches exactly those handlers.
 */
using GetText;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using SystemToolsWindows.WebData.Implementation;

namespace GUI.Win.Model
{
    [DebuggerDisplay("Browser={BrowserData.WebBrowser}")]
    public class BrowserManagerItem : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These signatures are also the types of the public delegate fields on
        /// BrowserManagerItemCategory, which is how categories report back to this item.
        /// </summary>
        public delegate void CountChanged(BrowserManagerItemCategory category, long? oldCount, long? newCount);
        public delegate void DeleteChanged(BrowserManagerItemCategory category, bool oldValue, bool newValue);
        public event DeleteChanged OnDeleteChanged;

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// Three-state summary for a "select all" control. It is true when every category is
        /// pending delete, null when only some are, and false when none are. For example, History
        /// and Cookies pending but Logins not gives null.
        /// </summary>
        public bool? DeleteAllCategories
        {
            get
            {
                if (AllCategories.All(p => p.IsPendingDelete)) return true;
                if (AllCategories.Any(p => p.IsPendingDelete)) return null;
                return false;
            }
            set
            {
                // Assigning null changes no category but still raises the notification. Assigning
                // true or false sets every category, and each one that changes also raises this
                // property again through Category_OnDeleteChanged.
                if (DeleteAllCategories == value) return;
                if (value != null)
                {
                    AllCategories.ForEach(p => p.IsPendingDelete = value.Value);
                }
                OnPropertyChanged(nameof(DeleteAllCategories));
            }
        }

        public AbstractWebData BrowserData { get; }

        public long? CookieCount => BrowserData.CookieCount;
        public long? DownloadedItemsCount => BrowserData.DownloadedItemsCount;
        public long? LoginCount => BrowserData.LoginCount;
        public long? CachedItemsCount => BrowserData.CachedItemsCount;

        /// <summary>
        /// Only pending categories count, and an unknown count adds 0. For example, History 10
        /// pending, Cookies null pending and Logins 5 not pending gives 10.
        /// </summary>
        public long ItemsToClearCount => AllCategories.Where(p => p.IsPendingDelete).Sum(p => p.Count ?? 0);
        public string IconWhite
        {
            get
            {
                // Browsers not listed here get a null icon.
                switch (BrowserData.WebBrowser)
                {
                    case Browser.Chrome:
                        return Icons.chrome_white;
                    case Browser.Edge:
                        return Icons.edge;
                    case Browser.EdgeLegacy:
                        return Icons.edge_legacy;
                    case Browser.Opera:
                        return Icons.opera;
                    case Browser.Brave:
                        return Icons.brave;
                    case Browser.OperaDeveloper:
                        return Icons.opera_developer;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// This reads the browser's own counts, not the category counts. It is true only when at
        /// least one of the five counts is unknown and the browser reports it is running.
        /// </summary>
        public bool ErrorBecauseOpenDuringWork
        {
            get
            {
                if (BrowserData == null)
                    return false;
                if (BrowserData.CookieCount == null || BrowserData.HistoryCount == null || BrowserData.DownloadedItemsCount == null || BrowserData.CachedItemsCount == null || BrowserData.LoginCount == null)
                    return BrowserData.IsCurrentlyRunning;
                return false;
            }
        }

        /// <summary>
        /// The argument lambdas are evaluated when the text is produced, so re-raising these
        /// properties picks up current counts and names.
        /// </summary>
        public ITranslatable TotalItemCountErrorText => L._i(Strings.BrowserCleaningManager__ErrorCount, () => L.args(BrowserData.TotalItemCount));
        public ITranslatable GenericBrowserOpenErrorTooltipText => L._i(Strings.BrowserDataCleaningManager__ErrorCountTooltipBecauseOpenGeneric);
        public ITranslatable CleanButtonText => L._i(Strings.BrowserDataCleaningManager__Clean_AltxArgxContext, () => L.args(BrowserData.FriendlyName.Translation));
        
        /// <summary>
        /// The singular or plural string is chosen from TotalItemCount, which is also passed as a
        /// format argument with the friendly name.
        /// </summary>
        public ITranslatable GroupBoxTitle => L._ip(Strings.BrowserDataCleaningManager__GroupBoxTitle_altxArgxIsContextPluralFormRulep1, Strings.BrowserDataCleaningManager__GroupBoxTitle_altxArgxIsContextPluralFormRulep1_Plural, () => BrowserData.TotalItemCount, () => L.args(BrowserData.FriendlyName.Translation, BrowserData.TotalItemCount));
        public ITranslatable GroupBoxErrorTitle => L._ip(Strings.BrowserDataCleaningManager__GroupBoxErrorTitle_altxArgxIsContextPluralFormRulep1, Strings.BrowserDataCleaningManager__GroupBoxErrorTitle_altxArgxIsContextPluralFormRulep1_Plural, () => BrowserData.TotalItemCount, () => L.args(BrowserData.FriendlyName.Translation, BrowserData.TotalItemCount));

        public BrowserManagerItemCategory History { get; }
        public BrowserManagerItemCategory Cookies { get; }
        public BrowserManagerItemCategory Cache { get; }
        public BrowserManagerItemCategory Downloads { get; }
        public BrowserManagerItemCategory Logins { get; }

        public List<BrowserManagerItemCategory> AllCategories { get; }

        /// <summary>
        /// Categories start with the browser's counts at construction time. Logins starts
        /// unselected and all others start pending delete. Without extended support, Cache,
        /// Downloads and Logins stay null, so callers must not assume they exist.
        /// </summary>
        public BrowserManagerItem(AbstractWebData browserData)
        {
            BrowserData = browserData;
            History = new BrowserManagerItemCategory(this, BrowserCategory.History, browserData.HistoryCount, true, Icons.history, L._i(Strings.BrowserDataCleaningManager__ErrorCountTooltipHistory_altxArgxContext, () => L.args(browserData.FriendlyName.Translation)));
            Cookies = new BrowserManagerItemCategory(this, BrowserCategory.Cookies, browserData.CookieCount, true, Icons.cookie, L._i(Strings.BrowserDataCleaningManager__ErrorCountTooltipCookies_altxArgxContext, () => L.args(browserData.FriendlyName.Translation)));
            if (browserData.HasExtendedSupport)
            {
                Cache = new BrowserManagerItemCategory(this, BrowserCategory.Cache, browserData.CachedItemsCount, true, Icons.folder, L._i(Strings.BrowserDataCleaningManager__ErrorCountTooltipCache_altxArgxContext, () => L.args(browserData.FriendlyName.Translation)));
                Downloads = new BrowserManagerItemCategory(this, BrowserCategory.Downloads, browserData.DownloadedItemsCount, true, Icons.download_arrow, L._i(Strings.BrowserDataCleaningManager__ErrorCountTooltipDownloads_altxArgxContext, () => L.args(browserData.FriendlyName.Translation)));
                Logins = new BrowserManagerItemCategory(this, BrowserCategory.Logons, browserData.LoginCount, false, Icons.key, L._i(Strings.BrowserDataCleaningManager__ErrorCountTooltipLogins_altxArgxContext, () => L.args(browserData.FriendlyName.Translation)));
            }

            // List order here is History, Cookies, Cache, Downloads, Logins, and AllCategories
            // keeps that order.
            var tempList = new List<BrowserManagerItemCategory>
            {
                History,
                Cookies,
            };

            if (browserData.HasExtendedSupport)
            {
                tempList.Add(Cache);
                tempList.Add(Downloads);
                tempList.Add(Logins);
            }
            AllCategories = tempList;

            // Subscribing happens after each category's constructor has already set its count and
            // flag, so those initial values raise no callbacks here.
            AllCategories.ForEach(cat =>
            {
                cat.OnDeleteChanged += Category_OnDeleteChanged;
                cat.OnCountChanged += Category_OnCountChanged;
            });

            // The static event holds a reference to this item until Dispose removes it.
            L.LocaleChanged += InitText;
        }

        /// <summary>
        /// The summary flag is re-raised first, then the change is passed on to this item's own
        /// subscribers.
        /// </summary>
        void Category_OnDeleteChanged(BrowserManagerItemCategory category, bool oldValue, bool newValue)
        {
            OnPropertyChanged(nameof(DeleteAllCategories));
            OnDeleteChanged?.Invoke(category, oldValue, newValue);
        }

        /// <summary>
        /// Every derived property that depends on counts is re-raised. Then the browser data is
        /// told its counts are out of date.
        /// </summary>
        private void Category_OnCountChanged(BrowserManagerItemCategory category, long? oldValue, long? newValue)
        {
            OnPropertyChanged(nameof(ItemsToClearCount), nameof(TotalItemCountErrorText), nameof(ErrorBecauseOpenDuringWork));
            BrowserData.InvalidateCounts();
        }

        /// <summary>
        /// After a language change, every text-bearing property is re-raised and each category
        /// refreshes its own texts.
        /// </summary>
        private void InitText(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(GenericBrowserOpenErrorTooltipText), nameof(CleanButtonText), nameof(ItemsToClearCount), nameof(TotalItemCountErrorText), nameof(ErrorBecauseOpenDuringWork), nameof(GroupBoxTitle), nameof(GroupBoxErrorTitle));
            AllCategories.ForEach(p => p.InvalidateLocale());
        }

        /// <summary>
        /// Removes exactly the handlers attached in the constructor, using the same category list.
        /// </summary>
        public void Dispose()
        {
            L.LocaleChanged -= InitText;
            AllCategories.ForEach(cat =>
            {
                cat.OnDeleteChanged -= Category_OnDeleteChanged;
                cat.OnCountChanged -= Category_OnCountChanged;
            });
        }

        /// <summary>
        /// Raises one PropertyChanged per name, in the order given.
        /// </summary>
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
