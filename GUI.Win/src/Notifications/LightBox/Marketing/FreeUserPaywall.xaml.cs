/*
 * A paywall lightbox for free accounts, with title, subtitle, body, upgrade button text, an icon
 * and a close button. Upgrade and close run the caller's actions. While loaded, the five texts are
 * re-raised on a locale change.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using GetText;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.Marketing
{
    /// <summary>
    /// What a free account sees when it tries a feature it may not use.
    /// </summary>
    public partial class FreeUserPaywall : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ITranslatable Title { get; }
        public ITranslatable Subtitle { get; }
        public ITranslatable Text { get; }
        public ITranslatable ButtonText { get; }
        public ITranslatable CloseText { get; } = L._i("Not now");
        /// <summary>
        /// A plain string, not translatable, so the locale refresh below leaves it out.
        /// </summary>
        public string Icon { get; }
        public ICommand UpgradeCommand { get; }
        public ICommand CloseCommand { get; }

        public FreeUserPaywall(ITranslatable title, ITranslatable subtitle, ITranslatable text, ITranslatable buttonText, string icon, Action upgradeAction, Action closeAction)
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;

            Title = title;
            Subtitle = subtitle;
            Text = text;
            ButtonText = buttonText;
            Icon = icon;
            // Invoked without a null check, so both actions must be non-null before either button
            // is pressed.
            UpgradeCommand = new RelayCommand(obj => upgradeAction());
            CloseCommand = new RelayCommand(obj => closeAction());

            EventHandler localeChanged = (s, e) =>
            {
                foreach (var name in new[] { nameof(Title), nameof(Subtitle), nameof(Text), nameof(ButtonText), nameof(CloseText) })
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            };
            Loaded += (s, e) => L.LocaleChanged += localeChanged;
            Unloaded += (s, e) => L.LocaleChanged -= localeChanged;
        }
    }
}
