using System;
using System.Security.Cryptography;
using System.Text;

namespace QuateVia.encryption
{
    /// <summary>
    /// Checks the signatures of the updater's files (filelist.txt, updaterinfo.txt): a base64 RSA signature
    /// (PKCS#1 v1.5, SHA-256) over the UTF-8 text, made with the update server's private key.
    /// Only the public key ships with the game: the launch configuration's UPDATER_PUBLIC_KEY (base64 of the
    /// DER SubjectPublicKeyInfo). Without it no signature passes.
    /// </summary>
    public static class UpdaterPublicKey
    {
        public static bool VerifySignature(string signature, string data)
        {
            string publicKey = LaunchConfig.UpdaterPublicKey;
            if (string.IsNullOrEmpty(signature) || data == null || publicKey == null)
                return false;

            byte[] signatureBytes;
            try
            {
                // Malformed base64 returns false rather than throwing. Trim allows a trailing
                // newline read from a file.
                signatureBytes = Convert.FromBase64String(signature.Trim());
            }
            catch (FormatException)
            {
                return false;
            }

            using (RSA rsa = RSA.Create())
            {
                // The key is decoded outside the try, so a malformed configured key throws instead
                // of returning false.
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                // The exact UTF-8 bytes are verified, so any change, line endings included, fails
                // the check.
                return rsa.VerifyData(Encoding.UTF8.GetBytes(data), signatureBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }
    }
}
