/*
 * Starts the application: sets the translation language from the OS UI culture's IETF tag,
 * installs the website-link handler, then shows the main window bound to the view model singleton
 * and starts it.
 */
using System.Globalization;
using System.Windows;
using Engine.Win.SSApp;
using GetText;
using GUI.Win.Platform;
using GUI.Win.ViewModel;

namespace GUI.Win
{
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            L.SetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);

            AppState.WebsiteLinks = new BrowserWebsiteLinks();
            new MainWindow { DataContext = MainWindowViewModel.Instance }.Show();
            MainWindowViewModel.Instance.Start();
        }
    }
}
