/*
 * Returns the lowercase 32-character hex MD5 of a string's UTF-8 bytes, treating null as empty.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace MireLio.Util.Activation
{
    internal static class DeviceKeyHash
    {
        public static string md5(string text)
        {
            using (var hasher = MD5.Create())
            {
                return BitConverter.ToString(hasher.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
