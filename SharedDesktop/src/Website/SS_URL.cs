namespace SharedDesktop.Website
{
    /// <summary>
    /// Pages of the website the program links to.
    /// </summary>
    public enum SS_URL
    {
        UpgradeNextGen,
        WEBSITE_CONTACT
    }
}
