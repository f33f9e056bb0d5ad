/*
 * The settings screen's view model, created once on first use. It wraps every
 * ScheduledScanInterval value for display and maps the chosen wrapper to and from the persisted
 * UIState, saving on each change. It hands the Web Shield section to that view model's own
 * singleton and supplies the navigation entry whose view is built lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GetText;
using GUI.Win.Model;
using SharedDesktop;
using SharedDesktop.UI;
using Utilizr;
using Utilzr.WPF;

namespace GUI.Win.ViewModel.Settings
{
    /// <summary>
    /// The settings screen: how often SmartScan runs on its own, and the Web Shield allow list.
    /// </summary>
    public class SettingsViewModel : ParentViewModel, INavigationProvider
    {
        private static SettingsViewModel _instance;

        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        public static SettingsViewModel Instance => _instance ??= new SettingsViewModel();

        public NavigationItemViewModel NavItemVm { get; }
        public ITranslatable ScheduledScanTitle { get; } = L._i("Scheduled SmartScan");
        public List<ScheduledScanIntervalEnumWrapper> Intervals { get; }
        public WebShieldSettingsViewModel WebShield => WebShieldSettingsViewModel.Instance;

        public ScheduledScanIntervalEnumWrapper SelectedInterval
        {
            // First throws if no wrapper matches the stored interval. The constructor wraps every
            // defined enum value, so this holds while the stored value is one of them.
            get => Intervals.First(i => i.Interval == Loadable<UIState>.Instance.ScheduledScanInterval);
            set
            {
                Loadable<UIState>.Instance.ScheduledScanInterval = value.Interval;
                // The save is started but not awaited, so the setter returns before persistence
                // finishes.
                Loadable<UIState>.SaveInstanceAsync();
                OnPropertyChanged();
            }
        }

        protected SettingsViewModel()
        {
            Intervals = Enum.GetValues<ScheduledScanInterval>().Select(i => new ScheduledScanIntervalEnumWrapper(i)).ToList();
            // Subscribed for the life of the singleton and never removed. Each wrapper refreshes
            // its own text, and the title notification makes the header show again.
            L.LocaleChanged += (s, e) =>
            {
                Intervals.ForEach(i => i.LocaleChange());
                OnPropertyChanged(nameof(ScheduledScanTitle));
            };

            // The Settings view is created by LazyUI only when it is first needed.
            NavItemVm = new NavigationItemViewModel("settings", L._i("Settings"), L._i("Scheduled scans and the Web Shield"), NavCategory.Settings, false, "settings")
            {
                View = new LazyUI(() => new View.Settings(), this)
            };
        }
    }
}
