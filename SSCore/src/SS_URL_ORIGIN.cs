namespace SSCore
{
    /// <summary>
    /// Where in the program a website link was opened; the website is told with each link.
    /// </summary>
    public enum SS_URL_ORIGIN
    {
        UNDEFINED,
        ScanResults_Upgrade_FreePlus_Start,
        ScanResults_Upgrade_FreePlus_Start_From_Free,
        ScanResults_Upgrade_PFEVAL_Premium,
        ScanResults_Upgrade_PFEVAL_Premium_From_Trial,
        ScanResults_Upgrade_Livescan_Start,
        AddonExpired_BuyNow
    }
}
