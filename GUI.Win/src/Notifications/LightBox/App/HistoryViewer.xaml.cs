/*
 * A lightbox listing the websites in a browser's history, with a header, a count description and a
 * close button whose command the caller supplies. Its texts are worked out each time they are
 * read. While loaded, the control re-raises them on a locale change so they show in the new
 * language.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using GetText;
using SystemToolsWindows.WebData.Implementation;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// The websites in a browser's history, as the last scan read them.
    /// </summary>
    public partial class HistoryViewer : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ITranslatable HeaderText { get; }
        public ITranslatable DescriptionText { get; }
        public ITranslatable ButtonText { get; } = L._i("Close");
        public ICommand ButtonCommand { get; }
        public List<string> History { get; }

        public HistoryViewer(AbstractWebData browserData, ICommand buttonCommand)
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;

            HeaderText = L._i("{0} history", () => L.args(browserData.FriendlyName.Translation));
            // The lambdas read History only when the text is evaluated, after the assignment
            // below. With 1 site the singular form gives "1 website visited".
            DescriptionText = L._ip("{0} website visited", "{0} websites visited", () => History.Count, () => L.args(History.Count));
            ButtonCommand = buttonCommand;
            // Null history becomes an empty list, so the count is 0 rather than a null reference.
            History = browserData.History ?? new List<string>();

            EventHandler localeChanged = (s, e) =>
            {
                foreach (var name in new[] { nameof(HeaderText), nameof(DescriptionText), nameof(ButtonText) })
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            };
            Loaded += (s, e) => L.LocaleChanged += localeChanged;
            Unloaded += (s, e) => L.LocaleChanged -= localeChanged;
        }
    }
}
