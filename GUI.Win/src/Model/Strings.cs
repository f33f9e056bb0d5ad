/*
 * Keeps the English source texts of the browser-cleaning messages as constants that serve as
 * translation lookup keys. Their placeholders are filled by formatting when the text is shown.
 * Singular texts come paired with a _Plural partner, so the right form can be chosen for a count.
 */
namespace GUI.Win.Model
{
    /// <summary>
    /// The browser-cleaning texts, as msgids.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Formatting with 12 gives "12 items (some could not be read)".
        /// </summary>
        public const string BrowserCleaningManager__ErrorCount = "{0} items (some could not be read)";
        public const string BrowserDataCleaningManager__Clean_AltxArgxContext = "Clean {0}";
        public const string BrowserDataCleaningManager__ErrorCountTooltipBecauseOpenGeneric = "Some items could not be read because the browser is open. Close it and scan again.";
        /// <summary>
        /// {0} appears twice in this text and in the four that follow; both take the same first
        /// argument, so one name fills both places.
        /// </summary>
        public const string BrowserDataCleaningManager__ErrorCountTooltipHistory_altxArgxContext = "The history of {0} could not be read while {0} is open.";
        public const string BrowserDataCleaningManager__ErrorCountTooltipCookies_altxArgxContext = "The cookies of {0} could not be read while {0} is open.";
        public const string BrowserDataCleaningManager__ErrorCountTooltipCache_altxArgxContext = "The cache of {0} could not be read while {0} is open.";
        public const string BrowserDataCleaningManager__ErrorCountTooltipDownloads_altxArgxContext = "The downloads of {0} could not be read while {0} is open.";
        public const string BrowserDataCleaningManager__ErrorCountTooltipLogins_altxArgxContext = "The saved logins of {0} could not be read while {0} is open.";
        /// <summary>
        /// The singular text, paired with the _Plural constant below. Arguments fill {0} then {1}:
        /// "History" and 3 with the plural form give "History: 3 items".
        /// </summary>
        public const string BrowserDataCleaningManager__GroupBoxTitle_altxArgxIsContextPluralFormRulep1 = "{0}: {1} item";
        public const string BrowserDataCleaningManager__GroupBoxTitle_altxArgxIsContextPluralFormRulep1_Plural = "{0}: {1} items";
        /// <summary>
        /// The error variant of the title above; it takes the same two arguments in the same order.
        /// </summary>
        public const string BrowserDataCleaningManager__GroupBoxErrorTitle_altxArgxIsContextPluralFormRulep1 = "{0}: {1} item, some could not be read";
        public const string BrowserDataCleaningManager__GroupBoxErrorTitle_altxArgxIsContextPluralFormRulep1_Plural = "{0}: {1} items, some could not be read";
    }
}
