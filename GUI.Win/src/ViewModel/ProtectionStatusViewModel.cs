using GUI.Win.ViewModel.SmartScan;

namespace GUI.Win.ViewModel
{
    public class ProtectionStatusViewModel
    {
        private static ProtectionStatusViewModel _instance;

        public static ProtectionStatusViewModel Instance => _instance ??= new ProtectionStatusViewModel();

        /// <summary>
        /// A scanner started on its own makes the SmartScan results out of date, so they are
        /// dismissed; a scan that is part of a running SmartScan leaves them.
        /// </summary>
        public void SmartScanDismissResultsForIndividualScan()
        {
            if (!SmartScanViewModel.Instance.IsScanning)
                SmartScanViewModel.Instance.DismissResults();
        }
    }
}
