/*
 * Lightbox asking whether to clear a browser's recent websites, listing them through the Cache
 * property and acting as its own view model. The caller supplies the browser data, the item list
 * and the command behind the confirm button. Header and description fall back to texts naming the
 * browser when they are passed as null, and the button label always names it. Text properties are
 * re-announced on each locale change while the control is loaded.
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
    /// Interaction logic for WebCacheViewer.xaml
    /// </summary>
    public partial class WebCacheViewer : INotifyPropertyChanged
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
        public List<string> Cache { get; }

        #endregion

        #region Init

        public WebCacheViewer(AbstractWebData browserData, List<string> itemList, ICommand buttonCommand, ITranslatable headerText = null, ITranslatable descriptionText = null)
        {
            InitializeComponent();

            LayoutRoot.DataContext = this;

            _browser = browserData;
            // Example: with a friendly name of "Browser" and no header given, the header reads
            // "Clear Browser recent websites?"; the name is fetched through a lambda when the text
            // is formatted.
            HeaderText = headerText ?? L._i("Clear {0} recent websites?", () => L.args(browserData.FriendlyName.Translation));
            DescriptionText = descriptionText ?? L._i("Clearing your {0} website history can't be undone, so make sure you don't need it before continuing.", () => L.args(browserData.FriendlyName.Translation));

            ButtonText = L._i("Clear {0} History", () => L.args(browserData.FriendlyName.Translation));
            ButtonCommand = buttonCommand;

            EventHandler localeChanged = (s, e) => OnPropertyChanged(nameof(HeaderText), nameof(DescriptionText), nameof(ButtonText));
            Loaded += (s, e) => L.LocaleChanged += localeChanged;
            Unloaded += (s, e) => L.LocaleChanged -= localeChanged;
            // Holds the caller's list reference itself, and the list is not part of the locale
            // refresh.
            Cache = itemList;
        }

        #endregion
    }
}
