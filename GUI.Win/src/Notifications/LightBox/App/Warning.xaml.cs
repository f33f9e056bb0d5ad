/*
 * A single-button warning lightbox whose title, message, button text and command are settable
 * properties. Each setter raises its own change notification, so an open warning can be reused and
 * updated in place. While loaded, it re-raises the three texts on a locale change.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using GetText;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// A message with one button. Its texts and command may be replaced while it is shown.
    /// </summary>
    public partial class Warning : INotifyPropertyChanged
    {
        private ITranslatable _title;
        private ITranslatable _message;
        private ITranslatable _buttonMessage;
        private ICommand _buttonCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        public ITranslatable Title { get => _title; set { _title = value; OnPropertyChanged(nameof(Title)); } }
        public ITranslatable Message { get => _message; set { _message = value; OnPropertyChanged(nameof(Message)); } }
        public ITranslatable ButtonMessage { get => _buttonMessage; set { _buttonMessage = value; OnPropertyChanged(nameof(ButtonMessage)); } }
        public ICommand ButtonCommand { get => _buttonCommand; set { _buttonCommand = value; OnPropertyChanged(nameof(ButtonCommand)); } }

        public Warning()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
            // Only the three texts are re-raised; the command holds no text and needs no refresh.
            EventHandler localeChanged = (s, e) => OnPropertyChanged(nameof(Title), nameof(Message), nameof(ButtonMessage));
            Loaded += (s, e) => L.LocaleChanged += localeChanged;
            Unloaded += (s, e) => L.LocaleChanged -= localeChanged;
        }

        /// <summary>
        /// Raises one notification per name, in the order given, so a single call can refresh
        /// several bindings.
        /// </summary>
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
