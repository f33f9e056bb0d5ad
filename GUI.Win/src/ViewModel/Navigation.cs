using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GetText;
using Utilzr.WPF;
using Utilzr.WPF.Model;

namespace GUI.Win.ViewModel
{
    public enum NavCategory
    {
        SmartScan,
        Security,
        Settings
    }

    /// <summary>
    /// One entry of the main window's navigation and the view it currently shows.
    /// </summary>
    public class NavigationItemViewModel : ParentViewModel
    {
        private LazyUI _view;
        private bool _isSelected;

        public string Key { get; }
        public ITranslatable Title { get; }
        public ITranslatable Description { get; }
        public NavCategory Category { get; }
        public string Icon { get; }

        public LazyUI View
        {
            get => _view;
            set
            {
                if (Equals(_view, value)) return;
                _view = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public NavigationItemViewModel(string key, ITranslatable title, ITranslatable description, NavCategory category, bool isSelected, string icon)
        {
            Key = key;
            Title = title;
            Description = description;
            Category = category;
            _isSelected = isSelected;
            Icon = icon;
        }
    }

    public interface INavigationProvider
    {
        NavigationItemViewModel NavItemVm { get; }
    }

    /// <summary>
    /// What a scanner's intro view binds.
    /// </summary>
    public interface IScanIntroViewModel
    {
        ITranslatable ScanIntroTitle { get; }
        ITranslatable ScanIntroText { get; }
        ITranslatable ScanIntroButtonText { get; }
        ICommand ScanIntroScanCommand { get; }
    }

    /// <summary>
    /// What a scanner's progress view binds.
    /// </summary>
    public interface IScanProgressViewModel
    {
        ITranslatable ScanProgressTitle { get; }
        double ProgressPercent { get; }
        string ProgressCurrentObject { get; }
        ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; }
        ICommand ScanProgressShowIntroCommand { get; }
    }

    /// <summary>
    /// What a cleaner's progress view binds.
    /// </summary>
    public interface ICleanProgressViewModel
    {
        ITranslatable CleanProgressTitle { get; }
        double ProgressPercent { get; }
        ObservableCollection<DataPointInfo> CleanProgressDataPoints { get; }
    }

    /// <summary>
    /// What a cleaner's done view binds.
    /// </summary>
    public interface ICleanDoneViewModel
    {
        ITranslatable CleanDoneTitle { get; }
        ITranslatable CleanDoneText { get; }
        ITranslatable CleanDoneButtonText { get; }
        ICommand CleanDoneButtonCommand { get; }
        ITranslatable CleanDoneDismissButtonText { get; }
        ICommand CleanDoneDismissButtonCommand { get; }
    }

    /// <summary>
    /// A feature that free and evaluation accounts may use only as it allows; UserEnvironment
    /// checks it and shows its paywall when refused.
    /// </summary>
    public interface IRestrictedViewModel
    {
        bool AllowedOnFree { get; }
        bool AllowedOnTrial { get; }
        bool AllowedOnExpiredTrial { get; }
        void ShowFreeUserPaywallLightBox(Action closedCallback);
        void ShowTrialUserPaywallLightBox(Action closedCallback);
    }
}
