/*
 * View model for the Web Shield allow list on the settings screen. It is a singleton that loads
 * the list from the persisted WebShieldDomains on creation. The Add button does not add anything
 * itself; it opens a WebShieldConfirm lightbox on the main window with the typed address.
 * AddDomain writes to the persisted list and reports the outcome, and LoadState rebuilds the shown
 * list and clears the input.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Engine.Win.UrlBlock;
using GetText;
using GUI.Win.Notifications.LightBox.App;
using Utilizr;
using Utilizr.Extensions;
using Utilzr.WPF;
using Utilzr.WPF.Model;

namespace GUI.Win.ViewModel.Settings
{
    /// <summary>
    /// The Web Shield's allow list as the settings screen shows it; Add asks for confirmation of
    /// the typed address first.
    /// </summary>
    public class WebShieldSettingsViewModel : ParentViewModel
    {
        private static WebShieldSettingsViewModel _instance;
        private string _newUrl;

        public static WebShieldSettingsViewModel Instance => _instance ??= new WebShieldSettingsViewModel();

        public ITranslatable Title { get; } = L._i("Web Shield allow list");
        public ITranslatable AddText { get; } = L._i("Add");
        public ObservableCollection<DomainListItem> AllowList { get; } = new ObservableCollection<DomainListItem>();
        public ICommand AddCommand { get; }

        public string NewUrl
        {
            get => _newUrl;
            set
            {
                _newUrl = value;
                OnPropertyChanged();
            }
        }

        protected WebShieldSettingsViewModel()
        {
            // Add goes through a confirmation lightbox first, never straight to the list.
            AddCommand = new RelayCommand(obj => ConfirmAdd());
            LoadState();
        }

        /// <summary>
        /// completed receives (success, alreadyExisted) and is skipped when null. The shown
        /// AllowList is not touched here, so LoadState must run to display the new entry.
        /// </summary>
        public void AddDomain(DomainListItem domain, Action<bool, bool> completed)
        {
            var success = Loadable<WebShieldDomains>.Instance.TryAdd(domain, out var alreadyExisted);
            completed?.Invoke(success, alreadyExisted);
        }

        public void LoadState()
        {
            // Clearing first avoids duplicate entries when LoadState runs again.
            AllowList.Clear();
            Loadable<WebShieldDomains>.Instance.AllowList.ForEach(AllowList.Add);
            // Clears the input box through the setter, so the view is notified.
            NewUrl = null;
        }

        private void ConfirmAdd()
        {
            var main = MainWindowViewModel.Instance;
            // NewUrl goes to the confirmation exactly as typed, even if null or empty. The
            // lightbox closes through the main window's CloseCurrentLightBox.
            main.CurrentLightBox = new LightBoxInfo(new WebShieldConfirm(NewUrl, main.CloseCurrentLightBox), true, true);
        }
    }
}
