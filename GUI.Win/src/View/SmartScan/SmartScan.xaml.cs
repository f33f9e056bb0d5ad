/*
 * Code-behind for the SmartScan view, which only loads its XAML.
 */
namespace GUI.Win.View.SmartScan
{
    public partial class SmartScan
    {
        public SmartScan()
        {
            InitializeComponent();
        }
    }
}
