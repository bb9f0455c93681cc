/*
 * AES CBC helpers with PKCS7 padding, plus file and string hashing. The *Insecure methods derive
 * the key from an integer seed through a MersenneTwister and use a fresh AesManaged per call. They
 * frame the output as a 2-byte version, the 16-byte IV and the ciphertext, so DecryptInsecure
 * needs only the data and the same seedNum. The Encrypt and Decrypt overloads taking an AesManaged
 * write no such header, so the caller must pass instances with the same key and IV to both.
 * Failures in those overloads are wrapped in EncryptionException or DecryptionException.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using UnityEngine;
namespace QuateVia.encryption
{
    public static class EncryptionTool
    {
        public class EncryptionException : Exception
        {
            public EncryptionException(string str, Exception e) : base(str, e)
            {
            }
        }

        public class DecryptionException : Exception
        {
            public DecryptionException(string str, Exception e) : base(str, e)
            {
            }
        }

        /// <summary>
        /// Without a key the instance keeps the random key AesManaged generates; a supplied key
        /// replaces it and must have a length AES accepts (16, 24 or 32 bytes), or the setter
        /// throws.
        /// </summary>
        public static AesManaged CreateAes(byte[] encryptionKey)
        {
            AesManaged aes = new AesManaged();
            aes.BlockSize = 128;
            aes.KeySize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            

            if (encryptionKey != null)
            {
                aes.Key = encryptionKey;
            }

            return aes;
        }


        /// <summary>
        /// VERSION is written as the first VERSION_LENGTH bytes of every *Insecure output via
        /// BitConverter, so byte order follows the platform; AES_LENGTH is the key length in bytes,
        /// 16 for AES-128.
        /// </summary>
        private const short VERSION = 1;
        private const byte VERSION_LENGTH = 2;
        private const int AES_LENGTH = 16;

        private static AesManaged InitAES(int seedNum)
        {
            // The key bytes come only from seedNum, which is what lets DecryptInsecure rebuild
            // them; the IV is left to AesManaged, so it differs between calls.
            byte[] key = GetKeyBytesInsecure(seedNum, AES_LENGTH);

            AesManaged aes = new AesManaged();
            aes.BlockSize = 128;
            aes.KeySize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;

            return aes;
        }

        public static string EncryptInsecure(string str, int seedNum)
        {
            using(AesManaged aes = InitAES(seedNum))
            {
                byte[] strBytes = System.Text.Encoding.UTF8.GetBytes(str);
                byte[] cipheredBytes = Encrypt(strBytes, aes);

                // Layout example: a 5-byte UTF-8 string pads to one 16-byte block, giving 2 + 16 +
                // 16 = 34 bytes and a 48-character Base64 string.
                byte[] allContent = new byte[cipheredBytes.Length + aes.IV.Length + VERSION_LENGTH];
                Array.Copy(BitConverter.GetBytes(VERSION), 0, allContent, 0, VERSION_LENGTH);
                Array.Copy(aes.IV, 0, allContent, VERSION_LENGTH, aes.IV.Length);
                Array.Copy(cipheredBytes, 0, allContent, VERSION_LENGTH + aes.IV.Length, cipheredBytes.Length);

                string encStr = System.Convert.ToBase64String(allContent);
                return encStr;
            }
        }

        public static string Encrypt(string str, AesManaged aes)
        {
            try
            {
                byte[] strBytes = System.Text.Encoding.UTF8.GetBytes(str);
                byte[] cipheredBytes = Encrypt(strBytes, aes);

                string encStr = System.Convert.ToBase64String(cipheredBytes);
                return encStr;
            }
            catch (Exception e)
            {
                throw new EncryptionException("Could not encrypt string", e);
            }
        }

        public static byte[] EncryptInsecure(byte[] bytes, int seedNum)
        {
            using(AesManaged aes = InitAES(seedNum))
            {

                byte[] cipheredBytes = Encrypt(bytes, aes);

                byte[] allContent = new byte[cipheredBytes.Length + aes.IV.Length + VERSION_LENGTH];
                Array.Copy(BitConverter.GetBytes(VERSION), 0, allContent, 0, VERSION_LENGTH);
                Array.Copy(aes.IV, 0, allContent, VERSION_LENGTH, aes.IV.Length);
                Array.Copy(cipheredBytes, 0, allContent, aes.IV.Length + VERSION_LENGTH, cipheredBytes.Length);

                return allContent;
            }
        }

        public static byte[] DecryptInsecure(byte[] cipheredBytes, int seedNum)
        {
            using(AesManaged aes = InitAES(seedNum))
            {
                // A version mismatch is only logged; decryption still proceeds using the current
                // layout.
                short version = System.BitConverter.ToInt16(cipheredBytes, 0);

                if (version != VERSION)
                {
                    Debug.LogError("Stored encryption version is " + version + ", current is " + VERSION);
                }

                // The IV is read from byte offsets 2 to 17 and the rest is ciphertext, e.g. a
                // 34-byte input leaves 16 ciphertext bytes.
                byte[] iv = new byte[aes.IV.Length];
                Array.Copy(cipheredBytes, VERSION_LENGTH, iv, 0, iv.Length);
                aes.IV = iv;

                byte[] strBytesCiphered = new byte[cipheredBytes.Length - iv.Length - VERSION_LENGTH];
                Array.Copy(cipheredBytes, iv.Length + VERSION_LENGTH, strBytesCiphered, 0, strBytesCiphered.Length);

                return Decrypt(strBytesCiphered, aes);
            }
        }

        public static byte[] Encrypt(byte[] bytes, AesManaged aes)
        {
            try
            {
                // TransformFinalBlock handles the whole input in one call and applies PKCS7
                // padding. Output is the input length rounded up to the next multiple of 16, plus
                // a full block when already aligned, e.g. 16 input bytes become 32.
                ICryptoTransform encryptor = aes.CreateEncryptor();
                byte[] strBytesCiph = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);

                return strBytesCiph;
            }
            catch (Exception e)
            {
                throw new EncryptionException("Could not encrypt bytes", e);
            }
        }

        public static string DecryptInsecure(string str, int seedNum)
        {
            // Expects the Base64 string produced by the string EncryptInsecure overload; Base64
            // errors here are not wrapped in DecryptionException.
            byte[] cipheredBytes = System.Convert.FromBase64String(str);
            byte[] strBytes = DecryptInsecure(cipheredBytes, seedNum);
            return System.Text.Encoding.UTF8.GetString(strBytes);
        }

        public static string Decrypt(string str, AesManaged aes)
        {
            try
            {
                byte[] cipheredBytes = System.Convert.FromBase64String(str);

                byte[] strBytes = Decrypt(cipheredBytes, aes);
                return System.Text.Encoding.UTF8.GetString(strBytes);
            }
            catch (Exception e)
            {
                throw new DecryptionException("Could not decrypt string", e);
            }
        }

        public static byte[] Decrypt(byte[] cipheredBytes, AesManaged aes)
        {
            try
            {
                ICryptoTransform decryptor = aes.CreateDecryptor();
                // A wrong key or IV usually surfaces here as a padding error, rethrown as
                // DecryptionException.
                byte[] strBytes = decryptor.TransformFinalBlock(cipheredBytes, 0, cipheredBytes.Length);
                return strBytes;
            }
            catch (Exception e)
            {
                throw new DecryptionException("Could not decrypt bytes", e);
            }
        }


        private static byte[] GetKeyBytesInsecure(int seedNum, int length)
        {
            MersenneTwister mt = new MersenneTwister(seedNum);

            byte[] bytes = new byte[length];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each key byte is one RandRange.RandInt draw from the seeded generator.
                bytes[i] = (byte) RandRange.RandInt(mt, 0, 128);
            }

            return bytes;

        }

        public static string CalculateFileMD5Hash(FileInfo file)
        {
            using(MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                using(Stream stream = file.OpenRead())
                {
                    byte[] data = md5.ComputeHash(stream);
                    // MD5 yields 16 bytes, so the result is 32 lowercase hex characters.
                    return data.ToHex(false);
                }
            }
        }

        public static string ToHex(this byte[] bytes, bool upperCase)
        {
            StringBuilder result = new StringBuilder(bytes.Length*2);
            for (int i = 0; i < bytes.Length; i++)
                result.Append(bytes[i].ToString(upperCase ? "X2" : "x2"));
            return result.ToString();
        }

        public static byte[] CalculateSHA1Hash(string str)
        {
            using(SHA1Managed sha1 = new SHA1Managed())
            {
                return sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(str));
            }
        }

        public static string CalculateSHA1FileHash(FileInfo file)
        {
            using (var sha1 = new SHA1Managed())
            {
                using (var stream = new FileStream(file.FullName, FileMode.Open))
                {
                    byte[] checksum = sha1.ComputeHash(stream);
                    // The 20-byte SHA-1 digest is returned as 28 Base64 characters, not hex.
                    string value = Convert.ToBase64String(checksum).Replace("-", string.Empty);
                    return value;
                }
            }
        }

        public static bool ValidateFileHash(FileInfo file, string hash)
        {
            string computedHash = CalculateSHA1FileHash(file);

            // Ordinal string equality, so hash must be in the same Base64 form
            // CalculateSHA1FileHash returns.
            return hash == computedHash;
        }

        public static int GetRandomSeed(string seed)
        {
            byte [] bytes = CalculateSHA1Hash(seed);
            // Uses the first 4 bytes of the SHA-1 digest as the seed, so equal strings always give
            // equal seeds.
            return BitConverter.ToInt32(bytes, 0);
        }

        public static int GetRandomSeed(int seed)
        {
            using (var sha1 = new SHA1Managed())
            {
                var bytes = sha1.ComputeHash(BitConverter.GetBytes(seed));
                return BitConverter.ToInt32(bytes, 0);
            }
        }


    }
}
