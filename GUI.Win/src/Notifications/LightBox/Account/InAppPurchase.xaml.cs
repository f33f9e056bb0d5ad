/*
 * Code-behind for the in-app purchase lightbox, whose constructor only builds the XAML-defined
 * content through InitializeComponent.
 */
using System.Windows;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.Account
{
    /// <summary>
    /// Interaction logic for InAppPurchase.xaml
    /// </summary>
    public partial class InAppPurchase
    {
        #region init

        public InAppPurchase()
        {
            InitializeComponent();
        }

        #endregion
    }
}
