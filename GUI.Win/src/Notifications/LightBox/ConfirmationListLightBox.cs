/*
 * Provides a list of labelled choices and a base lightbox that asks the user to confirm one of
 * them. Subclasses pass in the four texts and fill Items. SelectedItem notifies only when it
 * really changes. While loaded, a locale change re-raises the texts and Items so labels show in
 * the new language.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using GetText;

namespace GUI.Win.Notifications.LightBox
{
    /// <summary>
    /// One choice: a translatable label for display, paired with the plain string Item.
    /// </summary>
    public class ConfirmationListItem
    {
        public ITranslatable Label { get; }
        public string Item { get; }

        public ConfirmationListItem(ITranslatable label, string item)
        {
            Label = label;
            Item = item;
        }
    }

    /// <summary>
    /// Base of lightboxes that ask the user to confirm one choice from a list. The subclass's XAML
    /// has this as its root and binds the texts, Items and SelectedItem.
    /// </summary>
    public class ConfirmationListLightBox : UserControl, INotifyPropertyChanged
    {
        private ConfirmationListItem _selectedItem;

        public event PropertyChangedEventHandler PropertyChanged;

        public ITranslatable Title { get; }
        public ITranslatable Message { get; }
        public ITranslatable ConfirmText { get; }
        public ITranslatable CancelText { get; }
        public ObservableCollection<ConfirmationListItem> Items { get; } = new ObservableCollection<ConfirmationListItem>();

        public ConfirmationListItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Skips an equal value, so selecting the same item again raises nothing. This
                // class has no Equals override, so the comparison is by reference.
                if (Equals(_selectedItem, value)) return;
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Protected, so only subclasses construct it, and their XAML then binds to these
        /// properties.
        /// </summary>
        protected ConfirmationListLightBox(ITranslatable title, ITranslatable message, ITranslatable confirmText, ITranslatable cancelText)
        {
            Title = title;
            Message = message;
            ConfirmText = confirmText;
            CancelText = cancelText;

            EventHandler localeChanged = (s, e) =>
            {
                // Items is included so the item labels, which are ITranslatable, show again in the
                // new language; the collection itself does not change.
                foreach (var name in new[] { nameof(Title), nameof(Message), nameof(ConfirmText), nameof(CancelText), nameof(Items) })
                    OnPropertyChanged(name);
            };
            Loaded += (s, e) => L.LocaleChanged += localeChanged;
            Unloaded += (s, e) => L.LocaleChanged -= localeChanged;
        }

        /// <summary>
        /// Raises PropertyChanged for the given name; it is a no-op when no one listens.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
