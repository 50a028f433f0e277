/*
 * Checks and stores an activation code derived from the machine's product key, which MySysManager
 * supplies. The constructor reads the saved code from Settings and marks the instance activated
 * when it matches; activateApp validates a new code, persists it and sets the same flag. A code
 * matches when, after dropping one leading "A", it equals hashString of the product key. That hash
 * is built from a per-byte mix of the key, an MD5 of the resulting hex string and a
 * letter-to-digit substitution, cut to 12 characters.
 */
using System;
using System.Linq;
using System.Text;

namespace MireLio.Util
{
    public class ActivationLogic
    {
        public bool isActivated { get; set; }
        const int ACTIVATION_KEY_LENGHT = 12;
        private const string ACTIVATION_CODE_PREFIX = "A";
        /// <summary>
        /// Shared instance for getInstance, created lazily on the first call with no locking.
        /// </summary>
        static ActivationLogic activationLogic;

        public ActivationLogic()
        {
            String activationCode = Settings.getInstance().getActivationKey();
            if (isActivationCodeCorrect(activationCode))
            {
                isActivated = true;
            }
        }
        public static ActivationLogic getInstance()
        {
            if (activationLogic == null)
            {
                activationLogic = new ActivationLogic();
            }
            return activationLogic;
        }

      

        /// <summary>
        /// Returns false when either the product key or the code is null; otherwise the comparison
        /// against the hash is exact and case-sensitive.
        /// </summary>
        public bool isActivationCodeCorrect(String activationCode)
        {
            String productKey = getProductKey();
            if (productKey == null || activationCode == null)
            {
                return false;
            }
            String hashedCode = hashString(productKey);



            // Only one leading "A" is removed; everything after it must equal the hash exactly,
            // including its length.
            activationCode = activationCode.StartsWith(ACTIVATION_CODE_PREFIX) ? activationCode.Substring(1) : activationCode;

            if (activationCode.Equals(hashedCode))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing on a wrong code. On success the code is saved as supplied, prefix included,
        /// before the flag is set, so the constructor revalidates it on the next launch.
        /// </summary>
        public void activateApp(String activationCode)
        {
            if (!isActivationCodeCorrect(activationCode))
            {
                return;
            }
            Settings settings = Settings.getInstance();
            settings.setActivationKey(activationCode);
            settings.saveSettings();

            isActivated = true;
        }

        public String getProductKey()
        {
            return getProductKey(false);
        }

        /// <summary>
        /// With isFormated true the key goes through Helpers.addSpaces with 4, for display only.
        /// </summary>
        public String getProductKey(bool isFormated)
        {
            String productKey = MySysManager.getInstance().getProductKey();
            if (!isFormated)
            {
                return productKey;
            }
            return Helpers.addSpaces(productKey, 4);
        }

        /// <summary>
        /// Returns null for null input. The key is trimmed, stripped of spaces and upper-cased
        /// first, so formatted and unformatted product keys hash the same.
        /// </summary>
        public String hashString(String s)
        {
            if (s == null)
            {
                return s;
            }
            s = s.Trim();
            s = s.Replace(" ", "");
            s = s.ToUpper();

            byte[] byteArr = Encoding.ASCII.GetBytes(s);

            StringBuilder hexValueBuilder = new StringBuilder();

            int sum = getSum(byteArr);

            for (int i = 0; i < byteArr.Length; i++)
            {
                // Each byte is multiplied by 31 and offset by the byte sum times its position;
                // only the last two hex digits are kept, e.g. byte 65 at index 0 gives 2015 =
                // 0x7DF, appended as "DF".
                int value = byteArr[i] * 31;
                value += sum * i;
                String hexValue = value.ToString("X");
                // Single-digit values are zero-padded so every byte contributes exactly two
                // characters.
                if (hexValue.Length == 1)
                {
                    hexValueBuilder.Append(0);
                    hexValueBuilder.Append(hexValue[hexValue.Length - 1]);
                }
                else
                {
                    hexValueBuilder.Append(hexValue.Substring(hexValue.Length - 2, 2));
                }




            }


            String s_2 = Helpers.md5(hexValueBuilder.ToString());

            s_2 = replaceLetters(s_2);
            // Takes 12 characters starting at offset 10, so the substituted digest must be at
            // least 22 characters long.
            return s_2.Substring(10, ACTIVATION_KEY_LENGHT);
        }

        int getSum(byte[] arr)
        {
            int sum = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                sum += arr[i];
            }
            return sum;
        }

        /// <summary>
        /// Lower-cases first, so the upper-case replacements below never match; a to f become 3 to
        /// 8 and 0 becomes 9.
        /// </summary>
        String replaceLetters(String str)
        {
            str = str.ToLower();
            str = str.Replace("a", "3");
            str = str.Replace("A", "3");

            str = str.Replace("b", "4");
            str = str.Replace("B", "4");

            str = str.Replace("c", "5");
            str = str.Replace("C", "5");

            str = str.Replace("d", "6");
            str = str.Replace("D", "6");

            str = str.Replace("e", "7");
            str = str.Replace("E", "7");

            str = str.Replace("f", "8");
            str = str.Replace("F", "8");

            str = str.Replace("0", "9");
            return str;
        }

    }
}
