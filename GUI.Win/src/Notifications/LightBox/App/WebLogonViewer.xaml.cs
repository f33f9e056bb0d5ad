/*
 * Lightbox asking whether to clear a browser's saved logins, acting as its own view model with
 * header, description and button texts that name the browser. Before exposing the browser's login
 * list, the constructor fills in blank usernames so each row shows something. The confirm button
 * runs the command the caller supplies. Text properties are re-announced on each locale change
 * while the control is loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GetText;
using SystemToolsWindows.WebData.Implementation;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// Interaction logic for WebLogonViewer.xaml
    /// </summary>
    public partial class WebLogonViewer : INotifyPropertyChanged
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

        private readonly AbstractWebData _browser;
        public ITranslatable HeaderText { get; }
        public ITranslatable DescriptionText { get; }
        public ITranslatable ButtonText { get; }
        public ICommand ButtonCommand { get; }
        public List<WebsiteLoginInfo> Logins { get; }

        #endregion

        #region Init

        public WebLogonViewer(AbstractWebData browserData, ICommand buttonCommand)
        {
            InitializeComponent();

            LayoutRoot.DataContext = this;

            _browser = browserData;
            HeaderText = L._i("Clear {0} saved logins?", () => L.args(browserData.FriendlyName.Translation));
            DescriptionText = L._i("You will be logged out of all sites you are currently logged in to. This will not stop {0} from remembering logins.", () => L.args(browserData.FriendlyName.Translation));

            ButtonText = L._i("Clear {0} History", () => L.args(browserData.FriendlyName.Translation));
            ButtonCommand = buttonCommand;

            // A null login list is treated as empty here, but Logins is then still null below.
            foreach (var login in _browser.Logins ?? new List<WebsiteLoginInfo>())
            {
                if (string.IsNullOrWhiteSpace(login.Username))
                {
                    // Writes into the browser data's own login objects, so the placeholder also
                    // shows to any other code holding that list; for example, a username of "  "
                    // becomes "[Unknown]".
                    login.Username = "[Unknown]";
                }
            }

            EventHandler localeChanged = (s, e) => OnPropertyChanged(nameof(HeaderText), nameof(DescriptionText), nameof(ButtonText));
            Loaded += (s, e) => L.LocaleChanged += localeChanged;
            Unloaded += (s, e) => L.LocaleChanged -= localeChanged;

            // Same list reference as the browser data, assigned after the username pass.
            Logins = _browser.Logins;
        }

        #endregion
    }
}
