using System;
using System.Text;

namespace Utilizr.Crypto
{
    public static class Hash
    {
        /// <summary>
        /// Lower-case hex SHA-1 of the UTF-8 bytes; null hashes as empty.
        /// </summary>
        public static string SHA1(string text)
        {
            var hash = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
            return Convert.ToHexStringLower(hash);
        }
    }
}
