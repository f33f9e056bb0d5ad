namespace Utilzr.WPF
{
    /// <summary>
    /// Shows a LightBoxInfo, its DataContext, over the page it is placed on.
    /// </summary>
    public partial class LightBoxHost
    {
        public LightBoxHost()
        {
            InitializeComponent();
        }
    }
}
