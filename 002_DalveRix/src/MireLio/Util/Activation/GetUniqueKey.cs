/*
 * Turns the persisted raw device identifier into the app's short device key, computing it once per
 * process.
 */
namespace MireLio.Util.Activation
{
    public static class GetUniqueKey
    {
        // cached for the life of the process
        private static string uniqueKey;

        public static string run()
        {
            return uniqueKey ?? (uniqueKey = generateUniqueKey());
        }

        public static string generateUniqueKey()
        {
            var imeiClass = new HandleUniqueKey();
            var imei = imeiClass.getUniqueKey();
            return derive(imei, KStrings.PARTNER_APP_NAME, "2027");
        }

        /// <summary>
        /// Derivation of the device key from a raw device identifier.
        /// </summary>
        public static string derive(string imei, string appName, string yearVersion)
        {
            // The raw id is hashed and the hex text reversed, then that text is hashed again
            // together with the app name and year version joined by a space.
            var hash = DeviceKeyHash.md5(imei);
            hash = Helpers.Reverse(hash);
            hash = DeviceKeyHash.md5(hash + appName + " " + yearVersion);
            hash = hash.Replace("0", "z").Replace("1", "k").Replace("5", "x");
            hash = hash.ToUpperInvariant();
            // A 32-character MD5 hex string gives 12 characters from positions 10 to 21. The key
            // is therefore always 13 characters: "D" plus 12 drawn from 2–4, 6–9, A–F, K, X and Z.
            hash = hash.Substring(10, 12);
            return "D" + hash;
        }
    }
}
