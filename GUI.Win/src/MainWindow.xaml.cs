/*
 * Main application window, which only loads its XAML; its data comes through DataContext.
 */
namespace GUI.Win
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
