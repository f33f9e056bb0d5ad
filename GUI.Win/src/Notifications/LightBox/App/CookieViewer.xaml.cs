/*
 * A lightbox listing a browser's cookies, with a header, a count description and a close button
 * whose command the caller supplies. Its texts are ITranslatable and are worked out each time they
 * are read. Change notifications on a locale change, raised while the control is loaded, make the
 * view show the new language.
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
    /// The cookies a browser holds, as the last scan read them.
    /// </summary>
    public partial class CookieViewer : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ITranslatable HeaderText { get; }
        public ITranslatable DescriptionText { get; }
        public ITranslatable ButtonText { get; } = L._i("Close");
        public ICommand ButtonCommand { get; }
        public List<CookieInfo> Cookies { get; }

        public CookieViewer(Browser browser, List<CookieInfo> cookies, ICommand buttonCommand)
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;

            HeaderText = L._i("{0} cookies", () => L.args(browser.ToFriendlyName().Translation));
            // The count lambdas read Cookies when the text is evaluated, not now, so assigning
            // Cookies two lines later is in time. With 5 cookies, the plural form gives "5 cookies
            // let websites recognise you".
            DescriptionText = L._ip("{0} cookie lets websites recognise you", "{0} cookies let websites recognise you", () => Cookies.Count, () => L.args(Cookies.Count));
            ButtonCommand = buttonCommand;
            // A null list becomes an empty one, so the count text and the list binding never meet
            // null.
            Cookies = cookies ?? new List<CookieInfo>();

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
