/*
 * String helpers: an emptiness check that also accepts null, callable as an extension, and a copy
 * of a string into a new SecureString.
 */
using System.Security;

namespace Utilizr
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// A null text gives an empty secure string.
        /// </summary>
        public static SecureString ToSecureString(this string value)
        {
            var secure = new SecureString();
            foreach (var c in value ?? string.Empty)
                secure.AppendChar(c);
            // MakeReadOnly makes any later change to the returned SecureString throw.
            secure.MakeReadOnly();
            return secure;
        }
    }
}
