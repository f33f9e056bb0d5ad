/*
 * Lightbox for an expired add-on that serves as its own view model. The title, subtitle, text and
 * icon come from the caller, the button label is fixed to a translated "Buy now", and the button
 * runs the caller's action. While the control is loaded, a locale change re-announces the four
 * text properties.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GetText;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.Account
{
    /// <summary>
    /// Interaction logic for SubscriptionExpired.xaml
    /// </summary>
    public partial class AddonExpired : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region ViewModel Properties

        public ITranslatable Title { get; }
        public ITranslatable Subtitle { get; }
        public ITranslatable Text { get; }
        public ITranslatable ButtonText { get; }
        public string Icon { get; }

        public ICommand ButtonCommand { get; }

        #endregion

        #region Init

        public AddonExpired(ITranslatable title, ITranslatable subtitle, ITranslatable text, string icon, Action buttonAction)
        {
            InitializeComponent();

            // Set right after InitializeComponent, which is what creates LayoutRoot.
            LayoutRoot.DataContext = this;

            Title = title;
            Subtitle = subtitle;
            Text = text;
            Icon = icon;

            ButtonText = L._i("Buy now");

            // The command parameter is ignored, and a null action makes the button do nothing.
            ButtonCommand = new RelayCommand(obj => buttonAction?.Invoke());

            // Icon is left out because it is a plain string with nothing to retranslate.
            EventHandler localeChanged = (s, e) => OnPropertyChanged(nameof(Title),
                nameof(Subtitle),
                nameof(Text),
                nameof(ButtonText));
            Loaded += (s, e) => L.LocaleChanged += localeChanged;
            Unloaded += (s, e) => L.LocaleChanged -= localeChanged;
        }

        #endregion
    }
}
