/*
 * Holds one kind of browser data (count, pending-delete flag, icon and texts) for binding, and
 * reports changes to the owning BrowserManagerItem. Reporting goes through two public delegate
 * fields that the owner attaches to. The Count and IsPendingDelete setters ignore equal values,
 * raise PropertyChanged, and invoke the matching delegate with old and new values. The constructor
 * assigns Count and IsPendingDelete while the delegate fields are still null, so those first
 * assignments reach only PropertyChanged.
 */
using GetText;
using System.ComponentModel;
using SystemToolsWindows.WebData.Implementation;

namespace GUI.Win.Model
{
    public class BrowserManagerItemCategory : INotifyPropertyChanged
    {
        /// <summary>
        /// These are plain delegate fields, not events; the owner combines and removes handlers
        /// with += and -=.
        /// </summary>
        public BrowserManagerItem.DeleteChanged OnDeleteChanged;
        public BrowserManagerItem.CountChanged OnCountChanged;

        public string Icon { get; }

        public ITranslatable CategoryText => Category.ToFriendlyName();
        public ITranslatable ErrorCountText { get; }
        public ITranslatable ErrorCountTooltipText { get; }

        private long? _count;
        public long? Count
        {
            get => _count;
            set
            {
                // Two nulls compare equal, so setting null over null does nothing.
                if (Count == value) return;
                long? oldCount = _count;
                _count = value;
                OnPropertyChanged(nameof(Count), "ItemsToClearCount");
                RaiseOnCountChanged(oldCount, value);
                OnPropertyChanged(nameof(IsPendingDeleteAndHasItems));
                OnPropertyChanged(nameof(Count));
            }
        }

        private bool _isPendingDelete;
        public bool IsPendingDelete
        {
            get => _isPendingDelete;
            set
            {
                if (_isPendingDelete == value) return;
                bool oldValue = _isPendingDelete;
                _isPendingDelete = value;
                OnPropertyChanged(nameof(IsPendingDeleteAndHasItems));
                OnPropertyChanged(nameof(IsPendingDelete));

                OnPropertyChanged(nameof(IsPendingDelete), "ItemsToClearCount");
                RaiseOnDeleteChanged(oldValue, value);
            }
        }

        /// <summary>
        /// An unknown (null) Count makes the lifted comparison false, so this is false.
        /// </summary>
        public bool IsPendingDeleteAndHasItems => IsPendingDelete && Count > 0;

        public BrowserCategory Category { get; }
        public BrowserManagerItem BrowserManagerItem { get; }

        public BrowserManagerItemCategory(BrowserManagerItem item, BrowserCategory category, long? count, bool isPendingDelete, string icon, ITranslatable errorCountTooltipText)
        {
            BrowserManagerItem = item;
            Category = category;
            Count = count;
            IsPendingDelete = isPendingDelete;
            Icon = icon;
            // Count ?? 0 is read each time the text is produced, so an unknown count shows as 0.
            ErrorCountText = L._i(Strings.BrowserCleaningManager__ErrorCount, () => L.args(Count ?? 0));
            ErrorCountTooltipText = errorCountTooltipText;
        }

        public void InvalidateLocale()
        {
            OnPropertyChanged(nameof(CategoryText), nameof(ErrorCountTooltipText));
        }

        /// <summary>
        /// The result is clamped at 0 and an unknown count is treated as 0. For example, Count 3
        /// with delta 5 becomes 0. The change goes through the Count setter, so the owner is
        /// notified when the value differs.
        /// </summary>
        public void DecreaseTotal(long delta)
        {
            Count = System.Math.Max(0, (Count ?? 0) - delta);
            OnPropertyChanged(nameof(Count), nameof(ErrorCountTooltipText));
        }

        protected virtual void RaiseOnDeleteChanged(bool oldValue, bool newValue)
        {
            // Does nothing when no handler is attached.
            OnDeleteChanged?.Invoke(this, oldValue, newValue);
        }

        protected virtual void RaiseOnCountChanged(long? oldValue, long? newValue)
        {
            OnCountChanged?.Invoke(this, oldValue, newValue);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
