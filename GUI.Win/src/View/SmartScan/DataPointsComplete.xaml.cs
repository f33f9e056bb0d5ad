/*
 * Code-behind for the DataPointsComplete view, which only loads its XAML.
 */
namespace GUI.Win.View.SmartScan
{
    public partial class DataPointsComplete
    {
        public DataPointsComplete()
        {
            InitializeComponent();
        }
    }
}
