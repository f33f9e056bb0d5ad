/*
 * Code-behind for the BrowsersResults view, which only loads its XAML.
 */
namespace GUI.Win.View
{
    public partial class BrowsersResults
    {
        public BrowsersResults()
        {
            InitializeComponent();
        }
    }
}
