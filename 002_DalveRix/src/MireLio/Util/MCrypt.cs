/*
 * Encrypts and decrypts text with Rijndael in CBC mode with PKCS7 padding, using the key and IV
 * held in the instance. Ciphertext goes in and out as Base64 text. Settings files and encrypted
 * content files are written and read through the shared instance, so changing the key or IV makes
 * existing files undecryptable.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MireLio.Util
{
    class MCrypt
    {
        /// <summary>
        /// The key and IV must stay identical between Encrypt and Decrypt for a round trip to
        /// succeed.
        /// </summary>
        private byte[] key = ASCIIEncoding.ASCII.GetBytes("KEY_PLACEHOLDER!");
        private byte[] iv = ASCIIEncoding.ASCII.GetBytes("IV_PLACEHOLDER!!");

        private static MCrypt instance;
        public MCrypt() { }

        public static MCrypt getInstance()
        {
            if (instance == null)
            {
                instance = new MCrypt();
            }
            return instance;
        }

        /// <summary>
        /// Encrypts a fixed message, decrypts it again and prints all three strings, so a round
        /// trip can be checked by eye.
        /// </summary>
        public static void test()
        {
            MCrypt ed = getInstance();

            string msg = "Hello World!";
            System.Console.WriteLine("Original:   {0}", msg);

            string cipherText = ed.Encrypt(msg);
            System.Console.WriteLine("Encrypted:  {0}", cipherText);

            string roundTrip = ed.Decrypt(cipherText);
            System.Console.WriteLine("Round Trip: {0}", roundTrip);
        }

        public string Encrypt(string plainText)
        {
            var encryptor = GetCryptoAlgorithm().CreateEncryptor(key, iv);

            byte[] encrypted;

            // The CryptoStream must be disposed before ToArray, because disposing it writes the
            // final padded block. Reading earlier would give truncated ciphertext.
            using (var msEncrypt = new MemoryStream())
            {
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                using (var swEncrypt = new StreamWriter(csEncrypt))
                {
                    swEncrypt.Write(plainText);
                }

                encrypted = msEncrypt.ToArray();
            }

            return System.Convert.ToBase64String(encrypted);
        }

        public string Decrypt(string cipherTextStr)
        {
            // Throws FormatException on text that is not Base64. A wrong key or corrupt data fails
            // while the padding is removed.
            var cipherText = System.Convert.FromBase64String(cipherTextStr);
            string plaintext = null;

            var decryptor = GetCryptoAlgorithm().CreateDecryptor(key, iv);

            using (var ms = new MemoryStream(cipherText))
            {
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (var sr = new StreamReader(cs))
                {
                    plaintext = sr.ReadToEnd();
                }
            }

            return plaintext;
        }



        /// <summary>
        /// Builds a fresh algorithm object on each call. CreateEncryptor and CreateDecryptor
        /// receive the key and IV as arguments.
        /// </summary>
        private RijndaelManaged GetCryptoAlgorithm()
        {
            return new RijndaelManaged
            {
                Padding = PaddingMode.PKCS7,
                Mode = CipherMode.CBC,
                KeySize = 256,
                BlockSize = 128
            };
        }
    }
}
