/*
 * Holds icon keys as string constants, each equal to its own name, so a view can map a key to an
 * image.
 */
namespace GUI.Win.Model
{
    /// <summary>
    /// Icon keys; a view turns a key into its image.
    /// </summary>
    public static class Icons
    {
        /// <summary>
        /// A view looks up the value, not the constant name, so renaming one without the other
        /// changes which image is resolved.
        /// </summary>
        public const string chrome_white = "chrome_white";
        public const string edge = "edge";
        public const string edge_legacy = "edge_legacy";
        public const string opera = "opera";
        public const string brave = "brave";
        public const string opera_developer = "opera_developer";
        public const string history = "history";
        public const string cookie = "cookie";
        public const string folder = "folder";
        public const string download_arrow = "download_arrow";
        public const string key = "key";
    }
}
