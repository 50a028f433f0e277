/*
 * Small shared helpers: hashing, text and number formatting, list shuffling, logging and the
 * checks and dialogs the screens share.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace MireLio.Util
{
    public static class Helpers
    {
        private static readonly Random random = new Random();

        /// <summary>Lowercase hex MD5 of the text's UTF-8 bytes.</summary>
        public static string md5(string text)
        {
            using (var hasher = MD5.Create())
                return BitConverter.ToString(hasher.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""))).Replace("-", "").ToLowerInvariant();
        }

        public static string Reverse(string text)
        {
            char[] chars = (text ?? "").ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        /// <summary>Keeps the digits only.</summary>
        public static string filterNumber(string text) => new string((text ?? "").Where(char.IsDigit).ToArray());

        /// <summary>Puts a space after every group of groupSize characters.</summary>
        public static string addSpaces(string text, int groupSize)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < (text ?? "").Length; i++)
            {
                if (i > 0 && i % groupSize == 0) sb.Append(' ');
                sb.Append(text[i]);
            }
            return sb.ToString();
        }

        public static string wrapInDivTag(string html) => "<div>" + html + "</div>";

        public static string getFilenameFromPath(string path) => Path.GetFileName((path ?? "").Replace('\\', '/'));

        public static string DecodeUrlString(string url)
        {
            string decoded = url;
            while ((url = Uri.UnescapeDataString(decoded)) != decoded)
                decoded = url;
            return decoded;
        }

        /// <summary>Shuffles the list in place (Fisher-Yates).</summary>
        public static void ShuffleList<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>Writes the message to the debug output; show also writes it to the console.</summary>
        public static void log(string message, bool show = false)
        {
            Debug.WriteLine(DateTime.Now.ToString("s") + " " + message);
            if (show) Console.WriteLine(message);
        }

        public static bool isInternetAvailable() => NetworkInterface.GetIsNetworkAvailable();

        public static bool IsWindowOpen<T>() => Application.Current.Windows.OfType<T>().Any();

        /// <summary>True when the page the app navigation frame shows is a T.</summary>
        public static bool IsPageOpen<T>() => AppNavigationService.getInstance()?.currentPageType == typeof(T);

        /// <summary>Shows the window as a dialog owned by the active window.</summary>
        public static bool? ShowOwnedDialog(Window dialog)
        {
            Window owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current.MainWindow;
            if (owner != null && owner != dialog && owner.IsVisible) dialog.Owner = owner;
            return dialog.ShowDialog();
        }
    }
}
