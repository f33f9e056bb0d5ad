/*
 * A confirmation lightbox that binds its texts, button colours and two commands to its own layout
 * root. Each command runs the action it was given and does nothing when that action is null. While
 * the control is in the visual tree, it listens for locale changes and raises change notifications
 * for the four texts. Bindings then read each text again and show the new translation.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Branding.Desktop;
using GetText;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// A question with an affirm and a negative button, each running its action.
    /// </summary>
    public partial class Confirm : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ITranslatable Title { get; }
        public ITranslatable Message { get; }
        public ITranslatable AffirmText { get; }
        public ITranslatable NegativeText { get; }
        public ConfirmButtonColour AffirmColour { get; }
        public ConfirmButtonColour NegativeColour { get; }
        public ICommand AffirmCommand { get; }
        public ICommand NegativeCommand { get; }

        public Confirm(ITranslatable title, ITranslatable message, ITranslatable affirmText, ITranslatable negativeText, Action affirmAction, Action negativeAction, ConfirmButtonColour affirmColour, ConfirmButtonColour negativeColour)
        {
            InitializeComponent();
            // Binding LayoutRoot rather than the control itself leaves the control's own
            // DataContext to whatever hosts it.
            LayoutRoot.DataContext = this;

            Title = title;
            Message = message;
            AffirmText = affirmText;
            NegativeText = negativeText;
            AffirmColour = affirmColour;
            NegativeColour = negativeColour;
            AffirmCommand = new RelayCommand(obj => affirmAction?.Invoke());
            NegativeCommand = new RelayCommand(obj => negativeAction?.Invoke());

            EventHandler localeChanged = (s, e) =>
            {
                foreach (var name in new[] { nameof(Title), nameof(Message), nameof(AffirmText), nameof(NegativeText) })
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            };
            // Subscribing on Loaded and unsubscribing on Unloaded means the static L.LocaleChanged
            // event holds this control only while it is shown. A control that is loaded again
            // subscribes again.
            Loaded += (s, e) => L.LocaleChanged += localeChanged;
            Unloaded += (s, e) => L.LocaleChanged -= localeChanged;
        }
    }
}
