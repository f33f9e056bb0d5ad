using GetText;
using SSCore;
using Utilizr;

namespace Branding.Desktop
{
    public static class Text
    {
        /// <summary>
        /// The evaluation trial named with the brand, for texts that mention it.
        /// </summary>
        public static ITranslatable SafeBrandedEvaluationTrialMessage => L._i("your {0} free trial", () => L.args(Loadable<Config>.Instance.BrandDisplayName));
    }

    public enum ConfirmButtonColour
    {
        Blue,
        Green
    }

    public enum InlineViewButtonColour
    {
        Blue,
        Green
    }

    public enum ExpanderTextForeground
    {
        Dark,
        Light
    }
}
