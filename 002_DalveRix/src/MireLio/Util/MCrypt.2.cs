/*
 * Encrypts strings with Rijndael in CBC mode with PKCS7 padding and returns Base64 text. Decrypt
 * reverses this back to the original string. Both methods use the same fixed key and IV fields, so
 * only text produced by Encrypt with these fields decrypts correctly. getInstance lazily creates
 * one shared instance. The public constructor still allows more instances, each holding the same
 * key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
 
namespace MireLio.Util
{
    internal class MCrypt
    {       
        private static MCrypt instance = null;
        // must be 16 bytes long
        private byte[] key = System.Text.Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_");
        
        // must be 16 bytes long
        private byte[] iv = System.Text.Encoding.ASCII.GetBytes("IV_PLACEHOLDER__"); 

        public MCrypt()
        {

        }
 
        public static MCrypt getInstance()
        {
            // The null check is not locked, so two threads calling getInstance at once could each
            // create an instance.
            if (instance == null)
                instance = new MCrypt();

            return instance;
        }


        /// <summary>
        /// Round-trips a sample string through Encrypt and Decrypt and prints each stage to the
        /// console.
        /// </summary>
        public static void test() 
        { 
            MCrypt coder = getInstance();

            string plainText = "Hello World!";
            System.Console.WriteLine("Original:   {0}", plainText);
            string cipherText = coder.Encrypt(plainText);
            System.Console.WriteLine("Encrypted:  {0}", cipherText);
            string roundTripPlainText = coder.Decrypt(cipherText);
            System.Console.WriteLine("Round Trip: {0}", roundTripPlainText);
        }
 
        public string Encrypt(string plainText)
        { 
            byte[] encrypted;

            ICryptoTransform encryptorTransform = GetCryptoAlgorithm().CreateEncryptor(key, iv);
            using (MemoryStream memStream = new MemoryStream())
            {
                using (CryptoStream cryptStream = new CryptoStream(memStream, encryptorTransform, CryptoStreamMode.Write))
                {
                    // StreamWriter writes UTF-8 by default; Decrypt's StreamReader reads it back
                    // the same way.
                    using (StreamWriter swEncrypt = new StreamWriter(cryptStream))
                    {
                        swEncrypt.Write(plainText);
                    }
                    // ToArray is called after the StreamWriter is disposed. Disposing it closes
                    // the CryptoStream, which writes the final padded block; reading the buffer
                    // earlier would miss that block.
                    encrypted = memStream.ToArray();
                }
            }

            string encryptedText = Convert.ToBase64String(encrypted);
            return encryptedText;
        }
 
        public string Decrypt(string cipherTextStr)
        {
            // Text that is not valid Base64 throws a FormatException. A wrong key or damaged data
            // fails during reading with a CryptographicException.
            byte[] cipherText = Convert.FromBase64String(cipherTextStr);

            string result = null;                     

            ICryptoTransform decryptorTransform = GetCryptoAlgorithm().CreateDecryptor(key, iv);
            using (MemoryStream memStream = new MemoryStream(cipherText))
            {
                using (CryptoStream cryptStream = new CryptoStream(memStream, decryptorTransform, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(cryptStream))
                    {
                        result = srDecrypt.ReadToEnd();
                    }
                }
            }
            return result;
        }

        private RijndaelManaged GetCryptoAlgorithm()
        {
            RijndaelManaged algorithm = new RijndaelManaged();
            algorithm.Padding = PaddingMode.PKCS7;
            algorithm.Mode = CipherMode.CBC;
            // Sets the algorithm's key size; CreateEncryptor and CreateDecryptor still receive the
            // key field directly.
            algorithm.KeySize = 256;
            algorithm.BlockSize = 128;

            return algorithm;
        }
    }

   
}
