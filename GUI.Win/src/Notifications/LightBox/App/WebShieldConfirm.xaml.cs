/*
 * Confirmation lightbox for adding a URL to the web shield list, offering a specific-page entry
 * and a site-wide entry to choose from. The constructor hands the title, explanation and two
 * button labels to the base class, then builds the choices from the given page. Saving sets
 * IsWhitelisting, adds the selected URL through the shared settings view model, reloads its state
 * in the completion callback and closes. Closing clears the flag and runs the caller's action.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static Engine.Win.SSApp.AppState;
using Engine.Win.UrlBlock;
using GetText;
using GUI.Win.Model;
using GUI.Win.ViewModel.Settings;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// Interaction logic for WebShieldConfirm.xaml
    /// </summary>
    public partial class WebShieldConfirm : INotifyPropertyChanged
    {
        private bool _isWhitelisting;
        private readonly Action _closeAction;

        public bool IsWhitelisting
        {
            get { return _isWhitelisting; }
            set
            {
                // Equal values return early, so PropertyChanged fires only on a real change.
                if (_isWhitelisting == value)
                {
                    return;
                }

                _isWhitelisting = value;
                OnPropertyChanged(nameof(IsWhitelisting));
            }
        }

        public ICommand SaveCommand { get; }

        public ICommand CloseCommand { get; }

        public WebShieldConfirm(string webpage, Action closeAction)
            : base(
                L._i("Are you sure?"),
                L._i("Only local {0} users will have access to this URL", () => L.args(Utilizr.Loadable<SSCore.Config>.Instance.BrandDisplayName)),
                L._i("Confirm Add"),
                L._i("Cancel"))
        {
            InitializeComponent();

            LayoutRoot.DataContext = this;

            _closeAction = closeAction;

            SaveCommand = new RelayCommand(Save);
            CloseCommand = new RelayCommand(Close);
            UpdateWebpage(webpage);
        }

        private void UpdateWebpage(string webpage)
        {
            IsWhitelisting = false;

            WebshieldSettingHelper.SanitizeUrl(webpage, out var fullUrl, out var baseUrl);
            // A null full URL counts as different. Example: if sanitizing yields the same text for
            // both, ignoring case, only the site-wide entry is listed.
            var fullEqualsBaseUrl = fullUrl?.Equals(baseUrl, StringComparison.OrdinalIgnoreCase) ?? false;
            Items.Clear();
            if (!fullEqualsBaseUrl)
            {
                Items.Add(new ConfirmationListItem(L._i("Specific page: "), fullUrl));
            }
            Items.Add(new ConfirmationListItem(L._i("Site-wide: "), baseUrl));
            // The list always holds the site-wide entry, so a selection exists; when both entries
            // are present the specific page is chosen first.
            SelectedItem = Items.FirstOrDefault();
            OnPropertyChanged(nameof(SelectedItem));
        }

        private void Save(object parameter = null)
        {
            IsWhitelisting = true;
            var domain = new DomainListItem(SelectedItem.Item, false, true);
            // The completion callback ignores both result flags, so it reloads and closes the same
            // way whether the domain was added or already existed.
            WebShieldSettingsViewModel.Instance.AddDomain(domain, (success, alreadyExisted) =>
            {
                WebShieldSettingsViewModel.Instance.LoadState();            
                Close();
            });            
        }

        private void Close(object parameter = null)
        {
            IsWhitelisting = false;
            _closeAction?.Invoke();
        }
    }
}
