using System.Windows;
using Engine.Win.SSApp;
using GUI.Win.Platform;
using GUI.Win.ViewModel;

namespace GUI.Win
{
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            AppState.WebsiteLinks = new BrowserWebsiteLinks();
            new MainWindow { DataContext = MainWindowViewModel.Instance }.Show();
            MainWindowViewModel.Instance.Start();
        }
    }
}
