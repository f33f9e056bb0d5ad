/*
 * Code-behind for the InlineActionableContainer view, which only loads its XAML.
 */
namespace GUI.Win.View.SmartScan
{
    public partial class InlineActionableContainer
    {
        public InlineActionableContainer()
        {
            InitializeComponent();
        }
    }
}
