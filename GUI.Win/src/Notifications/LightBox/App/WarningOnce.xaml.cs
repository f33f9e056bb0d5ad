/*
 * A warning lightbox with a "don't show again" choice and one OK button. Pressing the button first
 * hands the user's choice to a callback and then runs the close action. While loaded, its four
 * texts are re-raised on a locale change.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using GetText;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// A warning the user may ask not to see again; closing it reports that choice.
    /// </summary>
    public partial class WarningOnce : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ITranslatable Title { get; }
        public ITranslatable Message { get; }
        public ITranslatable SuppressText { get; } = L._i("Don't show this again");
        public ITranslatable ButtonText { get; } = L._i("OK");
        /// <summary>
        /// Has a public setter so the view can write the user's choice. It is read only when
        /// CloseCommand runs, so it raises no notification.
        /// </summary>
        public bool SuppressFutureWarnings { get; set; }
        public ICommand CloseCommand { get; }

        public WarningOnce(ITranslatable title, ITranslatable message, Action closeAction, Action<bool> suppressFutureWarningsCallback)
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;

            Title = title;
            Message = message;
            CloseCommand = new RelayCommand(obj =>
            {
                // The choice is reported before closing, so it is recorded even if the close
                // action removes this control. Either delegate may be null.
                suppressFutureWarningsCallback?.Invoke(SuppressFutureWarnings);
                closeAction?.Invoke();
            });

            EventHandler localeChanged = (s, e) =>
            {
                foreach (var name in new[] { nameof(Title), nameof(Message), nameof(SuppressText), nameof(ButtonText) })
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            };
            Loaded += (s, e) => L.LocaleChanged += localeChanged;
            Unloaded += (s, e) => L.LocaleChanged -= localeChanged;
        }
    }
}
