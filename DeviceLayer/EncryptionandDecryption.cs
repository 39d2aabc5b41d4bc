/*
 * Turns a byte payload and version into a text frame, encrypts it with AES-CBC under a key from
 * app settings, and returns the base64 IV and ciphertext with the memory bank id. Decryption takes
 * the IV from the first 16 bytes of a SHA-256 hash of the device property. It decrypts only if the
 * base64 of that IV equals the IV stored on the property. Both directions use the same static key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DeviceLayer
{
    public class EncryptionandDecryption
    {
        /// <summary>
        /// Read once, on first use of the class; its ASCII bytes are the AES key, so the setting
        /// must encode to 16, 24 or 32 bytes or assigning Key throws.
        /// </summary>
        static string key = ConfigurationManager.AppSettings["AesKey"];

        public static AesRecord AESEncryption(string nfcId, string mbId, string mbVersion, byte[] payload)
        {
            AesRecord aes = new AesRecord();
            try
            {
                // Writes each byte as a decimal number, with single spaces between and none
                // trailing; {1, 255} gives "1 255", and an empty payload gives "".
                int v = 0;
                StringBuilder sb = new StringBuilder(payload.Length); 
                foreach (byte b in payload)
                {
                    v++;
                    if (v == payload.Length)
                        sb.AppendFormat("{0}", b);
                    else
                        sb.AppendFormat("{0} ", b);
                }

                string strinputBytes = sb.ToString();
                // With version "2" and payload {1, 255} this is "CDX2_1 255MULTIPASS".
                string final = "CDX" + mbVersion + "_" + strinputBytes + "MULTIPASS";
                byte[] b_final = Encoding.UTF8.GetBytes(final);
                byte[] encrText;
                byte[] iv;

                byte[] key1 = Encoding.ASCII.GetBytes(key);
                // The UTF-8 bytes of nfcId are the IV as they stand, so nfcId must encode to
                // exactly 16 bytes or assigning IV throws.
                iv = Encoding.UTF8.GetBytes(nfcId);
                using Aes encryptor = Aes.Create("AesManaged");
                encryptor.Mode = CipherMode.CBC;
                encryptor.Padding = PaddingMode.PKCS7;
                encryptor.Key = key1;
                encryptor.IV = iv;
                using ICryptoTransform encryptTransform = encryptor.CreateEncryptor();

                // PKCS7 pads to whole 16-byte blocks; a 19-byte frame gives 32 bytes of
                // ciphertext.
                encrText = encryptTransform.TransformFinalBlock(b_final, 0, b_final.Length);
                string iv64 = Convert.ToBase64String(iv);
                string encrText64 = Convert.ToBase64String(encrText);

                aes = new AesRecord
                {
                    memoryBankId = mbId,
                    iv = iv64,
                    ciphertext = encrText64
                };
            }
            catch (Exception)
            {
                throw;
            };
            return aes;
           
        }

        /// <summary>
        /// Hashes the ASCII text "configurationID-device12nc" into 32 bytes, of which AESDecrypt
        /// uses the first 16 as its IV.
        /// </summary>
        public static byte[] Sha256(NfcDeviceAesPropertyForWrite deviceProperty)
        {
            SHA256Managed crypt = new SHA256Managed();
            byte[] hash;

            string concatValue = deviceProperty.metadata.configurationID + "-" + deviceProperty.device12nc;
            hash = crypt.ComputeHash(Encoding.ASCII.GetBytes(concatValue), 0, Encoding.ASCII.GetByteCount(concatValue));
            return hash;
        }

        /// <summary>
        /// Strips trailing zero bytes, then decodes as UTF-8; {0x41, 0x42, 0, 0} gives "AB", while
        /// all-zero or empty input gives "".
        /// </summary>
        public static string RemovePadding(byte[] data)
        {
            int i = 0;
            for (int c = data.Length - 1; c >= 0; c = c - 1)
            {
                if (0x00 != data[c])
                    break;
                i++;
            }
            byte[] b = new byte[data.Length - i];
            Array.Copy(data, 0, b, 0, b.Length);
            return Encoding.UTF8.GetString(b);
        }
        
        /// <summary>
        /// Reports failure through decryptedtext rather than by throwing: an IV mismatch returns
        /// one marker text, and any exception, such as bad base64 or ciphertext that is not
        /// block-aligned, returns "CANNOT DECRYPT".
        /// </summary>
        public static AesforDecrypte AESDecrypt(string toDecrypt, NfcDeviceAesPropertyForWrite deviceProperty,string mbId)
        {

            AesforDecrypte aesforDecrypte = new AesforDecrypte();

            try
            {
                byte[] key1 = Encoding.ASCII.GetBytes(key);
                byte[] sha256text = Sha256(deviceProperty);
                var ivBytes = new List<byte>();
                ivBytes.AddRange(sha256text.Take(16));

                var toDecrypText = Convert.FromBase64String(toDecrypt);
                byte[] decryptedBytes;

                string iv64 = Convert.ToBase64String(ivBytes.ToArray());

                // On a mismatch the returned object has no memoryBankId or iv set.
                if (deviceProperty.iv != iv64)
                    return aesforDecrypte = new AesforDecrypte { decryptedtext = "IV OF PAYLOAD DONT MATCH" };

                using (Aes aes = Aes.Create("AesManaged"))
                {
                    aes.Mode = CipherMode.CBC;
                    // With no padding mode, the ciphertext length must be a multiple of 16, and
                    // only trailing zero characters are trimmed after decoding.
                    aes.Padding = PaddingMode.None;
                    aes.Key = key1;
                    aes.IV = ivBytes.ToArray();
                    using ICryptoTransform decryptTransform = aes.CreateDecryptor();
                    decryptedBytes = decryptTransform.TransformFinalBlock(toDecrypText, 0, toDecrypText.Length);
                }

                string decryptedtext = Encoding.UTF8.GetString(decryptedBytes).TrimEnd('\0');

                aesforDecrypte = new AesforDecrypte
                {
                    memoryBankId = mbId,
                    decryptedtext = decryptedtext,
                    iv = iv64
                };
            }
            catch (Exception)
            {
                return aesforDecrypte = new AesforDecrypte { decryptedtext = "CANNOT DECRYPT" };
            }
            return aesforDecrypte;
        }
    }
}
