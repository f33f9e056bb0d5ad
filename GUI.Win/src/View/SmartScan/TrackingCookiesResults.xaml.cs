/*
 * Code-behind for the TrackingCookiesResults view, which only loads its XAML.
 */
namespace GUI.Win.View.SmartScan
{
    public partial class TrackingCookiesResults
    {
        public TrackingCookiesResults()
        {
            InitializeComponent();
        }
    }
}
