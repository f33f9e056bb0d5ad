/*
 * A post-clean marketing lightbox for free and trial accounts: a title, a message, a list of
 * value-and-label data points, a restriction text and two buttons. Upgrade and close each run the
 * action the caller gave. While loaded, every text, including each data point's, is re-raised on a
 * locale change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using GetText;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.Marketing
{
    /// <summary>
    /// One data point: a translatable value and a translatable label shown next to it.
    /// </summary>
    public class FreeAndTrialNagDataPoint
    {
        public ITranslatable Value { get; }
        public ITranslatable Label { get; }

        public FreeAndTrialNagDataPoint(ITranslatable value, ITranslatable label)
        {
            Value = value;
            Label = label;
        }
    }

    /// <summary>
    /// Shown to free and trial accounts after a clean: what was cleared, what the account is
    /// restricted to, and an upgrade button.
    /// </summary>
    public partial class FreeAndTrialNag : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ITranslatable Title { get; }
        public ITranslatable Message { get; }
        public List<FreeAndTrialNagDataPoint> DataPoints { get; }
        public ITranslatable RestrictionText { get; }
        public ITranslatable UpgradeText { get; } = L._i("Upgrade now");
        public ITranslatable CloseText { get; } = L._i("Not now");
        public ICommand UpgradeCommand { get; }
        public ICommand CloseCommand { get; }

        public FreeAndTrialNag(ITranslatable title, ITranslatable message, List<FreeAndTrialNagDataPoint> dataPoints, ITranslatable restrictionText, Action upgradeAction, Action closeAction)
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;

            Title = title;
            Message = message;
            DataPoints = dataPoints;
            RestrictionText = restrictionText;
            // These actions are called directly, unlike the null-checked calls in Confirm, so both
            // must be non-null when a button is pressed.
            UpgradeCommand = new RelayCommand(obj => upgradeAction());
            CloseCommand = new RelayCommand(obj => closeAction());

            EventHandler localeChanged = (s, e) =>
            {
                // DataPoints is re-raised so the list reads each point's Value and Label again in
                // the new language.
                foreach (var name in new[] { nameof(Title), nameof(Message), nameof(DataPoints), nameof(RestrictionText), nameof(UpgradeText), nameof(CloseText) })
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            };
            Loaded += (s, e) => L.LocaleChanged += localeChanged;
            Unloaded += (s, e) => L.LocaleChanged -= localeChanged;
        }
    }
}
