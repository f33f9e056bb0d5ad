// Stand-in for the program's hidden string table (StringResources.StringTable). The table it reads
// is not in the source, so every lookup returns string.Empty: the code runs and those texts are blank.
namespace StringResources
{
    public static class StringTable
    {
        public static string LookupString361() => string.Empty;
        public static string LookupString611() => string.Empty;
        public static string LookupString612() => string.Empty;
        public static string LookupString613() => string.Empty;
        public static string LookupString614() => string.Empty;
        public static string LookupString615() => string.Empty;
        public static string LookupString624() => string.Empty;
        public static string LookupString625() => string.Empty;
        public static string LookupString626() => string.Empty;
    }
}
