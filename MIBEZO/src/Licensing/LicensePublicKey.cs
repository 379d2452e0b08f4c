/*
 * Holds the RSA public key, in .NET XML key form with modulus and exponent, that LicenseVerifier
 * checks signatures against. Ring maps key id K1 to it, and a license's kid field picks the entry;
 * each call builds a new dictionary.
 */
using System.Collections.Generic;

namespace MIBEZO.Licensing
{
    public static class LicensePublicKey
    {
        public const string K1 = "<RSAKeyValue><Modulus>0rrQW9YHiqmSWlUKf+Y/Pad55P9OlydOthiPxCV00c93og4qY3wDnhI2WKFV6woesuaEvsAPM05KFgmel3eqrfv/3QSd/hH1O/y7NlV/7jSPzn0V7ROsAkeP6Gg+Bmd2UtIMHmdtPVfzIrNLxN5dB7Zcla2tLhC8xDqM8TbyPPra210UN2CvOV18rGeHUoVFbn6IbEDi/uv5BLlDYmJ1VoLrd8KvreQkGIFQqg6r7GYrJT8N8UPq3fTYV/NvCsJWFGMklNHUS9lza+1oZE3z0dV4HMHFvBebNqcRvYQ6YjzDIlJ8FXAGZ5NDmqb3neuLLAKMIkzjEurFFAq2hJXx7t2O3oJXXCwwETztF9JO+LQ1zTzSnaghFwZuOeTA3e4W/wYpqXy/GPMqzb6cKzo41vCA3pIx7jpLmg1Uv7EG1AprcZYMqh4Gn+zBDvVTG+S1mwj32xCLOK6DUEJQT1UHmsEBgfat9Hv4meaFCcCL1E6p+leQS3Kwk/Z23Oew6JtB</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        public static Dictionary<string, string> Ring()
        {
            return new Dictionary<string, string> { { "K1", K1 } };
        }
    }
}
