/*
 * Lightbox telling the user that an add-on purchase is still being confirmed, acting as its own
 * view model. The constructor stores the add-on name, link origin and close callback, binds
 * LayoutRoot to itself and wires two commands. The support command opens the website contact page
 * and then closes, while the close command only runs the callback. While the control is loaded,
 * every text property is re-announced on each locale change, so bindings pick up the new
 * translations.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using static Engine.Win.SSApp.AppState;
using GetText;
using GUI.Win.Platform;
using SharedDesktop.Analytics;
using SSCore;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.Account
{
    /// <summary>
    /// Interaction logic for InAppPurchaseOrderProcessing.xaml
    /// </summary>
    public partial class InAppPurchaseOrderProcessing : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises one PropertyChanged event per name passed, in the given order; with no names
        /// nothing is raised.
        /// </summary>
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region ViewModel Properties

        /// <summary>
        /// Expression-bodied, so a new translatable is built on every read, and the add-on name is
        /// reached through a lambda rather than fixed into a string up front.
        /// </summary>
        public ITranslatable Title => L._i("{0} Activation", () => L.args(_addonName.Translation));
        
        public ITranslatable Subtitle { get; } = L._i("There may be a delay in confirming your purchase.");
        
        public ITranslatable TimeText { get; } = L._i("We'll probably get back to you in a minute or two, but it can take longer sometimes.");
        
        public ITranslatable ButtonText { get; } = L._i("Go to Dashboard");

        public ITranslatable SupportLinkText { get; } = L._i("Contact our support");

        public ICommand CloseCommand { get; }
        
        public ICommand SupportCommand { get; }

        #endregion

        private readonly Action _closeCallback;
        private readonly ITranslatable _addonName;
        private readonly SS_URL_ORIGIN _origin;

        #region Init

        /// <summary>
        /// Passes a null callback, so closing from the designer does nothing.
        /// </summary>
        [Obsolete("Use constructor with parameter. This is only here for WPF designer support")]
        public InAppPurchaseOrderProcessing() : this("Sample Add-on".WrapAsTranslatable(), SS_URL_ORIGIN.UNDEFINED, null)
        {
        }

        public InAppPurchaseOrderProcessing(ITranslatable addonName, SS_URL_ORIGIN origin, Action closeCallback)
        {
            _addonName = addonName;
            _origin = origin;
            _closeCallback = closeCallback;
            // LayoutRoot exists only after InitializeComponent, so the data context must be set
            // afterwards.
            InitializeComponent();

            LayoutRoot.DataContext = this;

            SupportCommand = new RelayCommand(OpenSupportLink);
            CloseCommand = new RelayCommand(CloseLightbox);

            // Holding the handler in one variable lets Unloaded remove the same delegate that
            // Loaded added; subscribing only while loaded stops the static LocaleChanged event
            // from reaching an unloaded control.
            EventHandler localeChanged = (s, e) => InitText();
            Loaded += (s, e) => L.LocaleChanged += localeChanged;
            Unloaded += (s, e) => L.LocaleChanged -= localeChanged;

        }

        private void InitText()
        {
            // Repopulated the text
            OnPropertyChanged(nameof(Title),
                nameof(Subtitle),
                nameof(TimeText),
                nameof(ButtonText),
                nameof(SupportLinkText));
        }

        #endregion

        private void OpenSupportLink(object parameter = null)
        {
            WebsiteLinks.LoginToWebsite(SharedDesktop.Website.SS_URL.WEBSITE_CONTACT, _origin);
            CloseLightbox();
        }

        protected virtual void CloseLightbox(object parameter = null)
        {
            _closeCallback?.Invoke();
        }
    }
}
