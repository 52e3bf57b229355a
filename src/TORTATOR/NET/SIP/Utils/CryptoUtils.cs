/*
 * Computes lowercase hex MD5 hashes and builds a Digest Authorization header value from them.
 * CreateAuthorizationHeaderValue calls CreateDigestHash, which calls CreateMD5Hash three times.
 */
using System.Security.Cryptography;
using System.Text;
using System.Globalization;

namespace TORTATOR.NET.SIP.Utils
{
    internal sealed class CryptoUtils
    {
        /// <summary>
        /// The private constructor leaves only the static methods usable.
        /// </summary>
        private CryptoUtils()
        {
        }

        public static string CreateMD5Hash(string stringToHash)
        {
            byte[] md5Hash;
            using (MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider())
            {
                // Input is encoded as ASCII, so any non-ASCII character becomes '?' before
                // hashing.
                md5Hash = md5Provider.ComputeHash(ASCIIEncoding.ASCII.GetBytes(stringToHash));
            }

            // Sixteen hash bytes at two hex digits each give exactly 32 characters.
            StringBuilder sBuilder = new StringBuilder(32);
            for (int i = 0; i < md5Hash.Length; i++)
            {
                sBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0:x2}", md5Hash[i]);
            }

            return sBuilder.ToString();
        }

        /// <summary>
        /// Computes MD5(HA1:nonce:HA2), where HA1 = MD5(username:realm:password) and HA2 =
        /// MD5(method:uri); this is the digest form without qop or cnonce.
        /// </summary>
        public static string CreateDigestHash(string username, string realm, string password, string method, string uri, string nonce)
        {
            string HA1 = CreateMD5Hash(username + ":" + realm + ":" + password);
            string HA2 = CreateMD5Hash(method + ":" + uri);

            string digestHash = CreateMD5Hash(HA1 + ":" + nonce + ":" + HA2);

            return digestHash;
        }

        public static string CreateAuthorizationHeaderValue(string username, string realm, string password, string method, string uri, string nonce)
        {
            string digestHash = CreateDigestHash(username, realm, password, method, uri, nonce);

            // The header carries the same uri used in HA2 and names MD5 as the algorithm; it
            // includes no qop, cnonce or opaque field.
            string authorizationHeaderValue = string.Format(CultureInfo.InvariantCulture, "Digest username=\"{0}\",realm=\"{1}\",nonce=\"{2}\",response=\"{3}\",uri=\"{4}\",algorithm=MD5", username, realm, nonce, digestHash, uri);

            return authorizationHeaderValue;
        }
    }
}
