/*
 * Turns strings into Base64 TripleDES ciphertext and back, using a fixed built-in key and UTF-8
 * text. Both directions get their provider from CreateProvider. A value therefore only decrypts
 * with the same useHashing flag it was encrypted with.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace ALST.Utilities
{
    public static class Cryptor
    {
        // 24 bytes, so that it is a TripleDES key by itself when no hashing is asked for.
        private const string key = "VALBELIA.Updater.Setting";

        // *********************************************************
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            byte[] data = Encoding.UTF8.GetBytes(toEncrypt);

            using (TripleDESCryptoServiceProvider tdes = CreateProvider(useHashing))
            {
                byte[] result = tdes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                return Convert.ToBase64String(result);
            }
        }

        // *********************************************************
        public static string Decrypt(string cipherString, bool useHashing)
        {
            // Input that is not valid Base64 throws FormatException here, before any decryption.
            byte[] data = Convert.FromBase64String(cipherString);

            using (TripleDESCryptoServiceProvider tdes = CreateProvider(useHashing))
            {
                // A wrong key or flag normally fails the PKCS7 padding check and throws
                // CryptographicException.
                byte[] result = tdes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
                return Encoding.UTF8.GetString(result);
            }
        }

        // *********************************************************
        private static TripleDESCryptoServiceProvider CreateProvider(bool useHashing)
        {
            byte[] keyArray = Encoding.UTF8.GetBytes(key);

            if (useHashing)
            {
                using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
                {
                    // MD5 yields 16 bytes, which TripleDES accepts as a two-part key.
                    keyArray = md5.ComputeHash(keyArray);
                }
            }

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            // ECB uses no IV, so equal text and flag always give equal ciphertext.
            tdes.Mode = CipherMode.ECB;
            // Data is padded to the 8-byte block: 7 UTF-8 bytes become 8 of ciphertext, and 8
            // bytes become 16.
            tdes.Padding = PaddingMode.PKCS7;
            return tdes;
        }
    }
}
