/*
 * Code-behind for the Settings view, which only loads its XAML.
 */
namespace GUI.Win.View
{
    public partial class Settings
    {
        public Settings()
        {
            InitializeComponent();
        }
    }
}
