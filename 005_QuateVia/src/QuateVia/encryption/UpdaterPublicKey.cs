using System;
using System.Security.Cryptography;
using System.Text;

namespace QuateVia.encryption
{
    /// <summary>
    /// Checks the signatures of the updater's files (filelist.txt, updaterinfo.txt): a base64 RSA signature
    /// (PKCS#1 v1.5, SHA-256) over the UTF-8 text, made with the update server's private key.
    /// Only the public key ships with the game.
    /// </summary>
    public static class UpdaterPublicKey
    {
        private const string PUBLIC_KEY =
            "-----BEGIN PUBLIC KEY-----\n" +
            "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAvkF1hjTxZyn1AEkeuRKg\n" +
            "cEE3G3UDXL7VecJBM2+McJbnzogRRZj0A4zRZT91tkKqYzd/tY6pCCqTkKQ1/BPm\n" +
            "7KPEVv1qieS3LXx7RGGOp0Yu95vMhXN+sdZx4LDKvNjhTovTs7QpDMV/ZaIaBItX\n" +
            "UzB+6HnjKXGpL6Co7Di9R5hM3siwrCQwGXggmGxdvpL5or+5PLQIGbF3VnzvuzTY\n" +
            "81ICQy9dQrw5V4E6LHFKyJPceTR6bxwyiZqmgua43AHW7xgVHwlCtAoZKFcx3rHq\n" +
            "wleJpHI1+Ccrd2PGonP+uTvmHW1UPXFSjQX1mKZw3hj+v8F4xE/iu/qSZ4VFY24U\n" +
            "iwIDAQAB\n" +
            "-----END PUBLIC KEY-----";

        public static bool VerifySignature(string signature, string data)
        {
            if (string.IsNullOrEmpty(signature) || data == null)
                return false;

            byte[] signatureBytes;
            try
            {
                signatureBytes = Convert.FromBase64String(signature.Trim());
            }
            catch (FormatException)
            {
                return false;
            }

            using (RSA rsa = RSA.Create())
            {
                rsa.ImportFromPem(PUBLIC_KEY);
                return rsa.VerifyData(Encoding.UTF8.GetBytes(data), signatureBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }
    }
}
