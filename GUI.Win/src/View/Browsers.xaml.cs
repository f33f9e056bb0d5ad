/*
 * Code-behind for the Browsers view, which only loads its XAML.
 */
namespace GUI.Win.View
{
    public partial class Browsers
    {
        public Browsers()
        {
            InitializeComponent();
        }
    }
}
