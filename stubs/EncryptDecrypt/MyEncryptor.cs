// Stand-in for the EncryptDecrypt library (class MyEncryptor), which is not in the source tree and
// has no package. Only the members ActivateForm calls: the constructor taking the key text and
// Encrypt(string). The stand-in encrypts with AES-256-CBC: the key is SHA-256 of the key text,
// the IV the first 16 bytes of SHA-256 over "iv|" and the key text, so the same input always gives
// the same output; the result is Base64.
using System;
using System.Security.Cryptography;
using System.Text;

namespace EncryptDecrypt
{
    public class MyEncryptor
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public MyEncryptor(string key)
        {
            string k = key ?? "";
            using (SHA256 sha = SHA256.Create())
            {
                _key = sha.ComputeHash(Encoding.UTF8.GetBytes(k));
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes("iv|" + k));
                _iv = new byte[16];
                Buffer.BlockCopy(h, 0, _iv, 0, 16);
            }
        }

        public string Encrypt(string text)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text ?? "");
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = _key;
                aes.IV = _iv;
                using (ICryptoTransform enc = aes.CreateEncryptor())
                    return Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
            }
        }
    }
}
