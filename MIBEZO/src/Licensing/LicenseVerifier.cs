/*
 * Checks a license's RSA signature with SHA-256 over the LicenseFile.Canonical bytes, using the
 * public key that its kid selects from the ring. Null input or an unknown kid gives 1; a key that
 * fails to load, a missing signature or a mismatch gives 2.
 */
using System.Security.Cryptography;
using System.Collections.Generic;

namespace MIBEZO.Licensing
{
    public static class LicenseVerifier
    {
        /// <summary>0 ok, 1 unknown kid, 2 bad signature.</summary>
        public static int Verify(LicenseData d, IDictionary<string, string> ring)
        {
            string xml;
            if (d == null || ring == null || !ring.TryGetValue(d.Kid, out xml)) return 1;
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.PersistKeyInCsp = false;
                    rsa.FromXmlString(xml);
                    return rsa.VerifyData(LicenseFile.Canonical(d), "SHA256", d.Signature ?? new byte[0]) ? 0 : 2;
                }
            }
            catch { return 2; }
        }
    }
}
