/*
 * Code-behind for the SmartScan BrowsersResults view, which only loads its XAML.
 */
namespace GUI.Win.View.SmartScan
{
    public partial class BrowsersResults
    {
        public BrowsersResults()
        {
            InitializeComponent();
        }
    }
}
