/*
 * Code-behind for the BrowsersCleaned view, which only loads its XAML.
 */
namespace GUI.Win.View
{
    public partial class BrowsersCleaned
    {
        public BrowsersCleaned()
        {
            InitializeComponent();
        }
    }
}
