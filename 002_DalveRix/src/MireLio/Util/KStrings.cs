/*
 * Holds app-wide values: answer highlight brushes, exam content ids, option letters, fixed web
 * endpoints and URL builders. It also exposes properties that read partner branding, contact and
 * bank details from Application.Current.Resources on every access. Those properties therefore need
 * a running Application with the resource keys loaded. Partner-specific behaviour (white-label
 * flag, app name, deep-link scheme, licence purchase page, feature flags) is all derived from
 * PARTNER_USERNAME. The URL helpers append ids or escaped references to the fixed base strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MireLio.Util
{
    public class KStrings
    {
        /// <summary>
        /// Used only during type initialization to parse the two hex strings below into brushes.
        /// </summary>
        private static BrushConverter converter = new BrushConverter();

        /// <summary>
        /// Static fields, so every control that reads them receives the same brush instance.
        /// </summary>
        public static SolidColorBrush CORRECT_ANSWER_COLOR = (SolidColorBrush)converter.ConvertFromString("#ddf7e2");
        public static SolidColorBrush WRONG_ANSWER_COLOR = (SolidColorBrush)converter.ConvertFromString("#ffeaea");

        public const string JAMB_READING_TEXT_TITLE = "Wounds to Wings";
        public const int JAMB_READING_TEXT_ID = 335;

        public const string COMPANY = "MireLio LTD";
        public const string DEVICE_TYPE = "D";

        //change this for release
        public const bool DEV = false;
        public const string EXAM_BODY = "UTME";
        public const string APP_CONTENT_YEAR = "2027";

        //Content Variables
        public const int EXAM_CONTENT_ID_UTME = 1;
        /// <summary>
        /// The content ids are distinct consecutive integers, starting at 1 with the UTME id above.
        /// </summary>
        public const int EXAM_CONTENT_ID_NCEE = 2;
        public const int EXAM_CONTENT_ID_WAEC = 3;
        public const int EXAM_CONTENT_ID_BECE = 4;
        public const int EXAM_CONTENT_ID_LITERATURE = 5;

        // For white-label partners, the partner's app name. Falls back to
        // APP_NAMESPACE for unknown partners or when PARTNER_USERNAME is blank.
        private static readonly Dictionary<string, string> FLUTTER_APP_NAMES =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "mirelio",      "Mirelio" },
                { "pridetia",      "PrideTia" },
                { "jaltavel","JaltaVel" },
                { "dalritia",       "DalriTia" },
                { "FENRIVIK",        "Fenrivik CBT Practice" },
                { "lannovia",           "Lannovia" },
                { "garvimex",         "Valrolix Jamb Remix" },
                { "dravitia",         "Dravitia" },
                { "raltatra",          "AldaFen" }
            };

        /// <summary>
        /// Parses the licencePrice resource on every access. A missing key gives null and makes
        /// int.Parse throw ArgumentNullException, and non-numeric text throws FormatException.
        /// </summary>
        public static int APP_PRICE => int.Parse((string)Application.Current.Resources["licencePrice"]);
        /// <summary>
        /// Currency symbol placed before prices built from APP_PRICE.
        /// </summary>
        public const string NAIRA_SIGN = "₦";
        /// <summary>
        /// Answer option letters A to E; options are compared against these strings.
        /// </summary>
        public const string OPTION_A = "A";
        public const string OPTION_B = "B";
        public const string OPTION_C = "C";
        public const string OPTION_D = "D";
        public const string OPTION_E = "E";

        public const string PAYSTACK_CHECKOUT = "https://checkout.paystack.com/";

        // Values read from the application resources.
        public static string PARTNER_USERNAME => (string)Application.Current.Resources["PARTNER_USERNAME"];
        /// <summary>
        /// The comparison is ordinal and case-sensitive against the default partner username, so a
        /// null or differently cased username counts as white-label.
        /// </summary>
        public static bool IS_WHITE_LABEL => !("mirelio".Equals(PARTNER_USERNAME));

        /// <summary>
        /// Case-insensitive match. It is the only input to the two feature flags below, which are
        /// false just for this partner.
        /// </summary>
        public static bool IS_RALTATRA => "raltatra".Equals(PARTNER_USERNAME, StringComparison.OrdinalIgnoreCase);
        // GuidED prep: no Community Forum tab and no Career Guide entry.
        public static bool PARTNER_SHOW_FORUM => !IS_RALTATRA;
        public static bool PARTNER_SHOW_CAREER_GUIDE => !IS_RALTATRA;

        /// <summary>
        /// The `?? ""` is needed because Dictionary.TryGetValue throws on a null key. An empty or
        /// unknown username falls back to APP_NAMESPACE.
        /// </summary>
        public static string PARTNER_APP_NAME
            => FLUTTER_APP_NAMES.TryGetValue(PARTNER_USERNAME ?? "", out var n) ? n : APP_NAMESPACE;

        // Deep link scheme derived from the partner username (letters and digits only).
        public static string DEEP_LINK_SCHEME
        {
            get
            {
                // Lowercases the username and keeps only letters and digits. For example, "My
                // Partner-1" becomes "mypartner1".
                var raw = new string((PARTNER_USERNAME ?? "").ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
                // An empty result or the default username yields the default scheme; any other
                // partner gets the suffix, e.g. "mypartner1exam".
                return (string.IsNullOrEmpty(raw) || "mirelio".Equals(raw, StringComparison.Ordinal)) ? "mirelio" : raw + "exam";
            }
        }
        /// <summary>
        /// Read from resources on every access, so no value is cached in this class.
        /// </summary>
        public static string APP_NAMESPACE => (string)Application.Current.Resources["APP_NAMESPACE"];
        /// <summary>
        /// The label is built from a fixed "UTME" prefix and APP_CONTENT_YEAR.
        /// </summary>
        public static string VERSION_CATEGORY => $"UTME {APP_CONTENT_YEAR}";
        /// <summary>
        /// Joins the APP_NAMESPACE resource and APP_CONTENT_YEAR with a space. If the key is
        /// missing, ToString is skipped and the result is just a space followed by the year.
        /// </summary>
        public static string APP_NAME => $"{Application.Current.Resources["APP_NAMESPACE"]?.ToString()} {APP_CONTENT_YEAR}";
        public static string SPACED_SINGLE_NAME => (string)Application.Current.Resources["SPACED_SINGLE_NAME"];
        public static string SITE_EMAIL => (string)Application.Current.Resources["SITE_EMAIL"];
        public static string WEBSITE => (string)Application.Current.Resources["WEBSITE"];
        /// <summary>
        /// INFO_WEB_PAGE and SALESPOINT_WEB_PAGE are aliases of WEBSITE, so all three always return
        /// the same string.
        /// </summary>
        public static string INFO_WEB_PAGE => WEBSITE;
        public static string SALESPOINT_WEB_PAGE => WEBSITE;
        public static string FACEBOOK_PAGE => (string)Application.Current.Resources["FACEBOOK_PAGE"];
        public static string YOUTUBE_PAGE => (string)Application.Current.Resources["YOUTUBE_PAGE"];
        public static string CUSTOMER_CARE_NUMBER => (string)Application.Current.Resources["CUSTOMER_CARE_NUMBER"];
        /// <summary>
        /// Alias of CUSTOMER_CARE_NUMBER.
        /// </summary>
        public static string SMS_PHONE_NO => CUSTOMER_CARE_NUMBER;
        public static string BUY_LICENSE_PAGE => (string)Application.Current.Resources["BUY_LICENSE_PAGE"];
        /// <summary>
        /// White-label partners send buyers to their own WEBSITE resource; the default partner uses
        /// the fixed licence purchase page.
        /// </summary>
        public static string URL_BUY_LICENSE => IS_WHITE_LABEL
            ? WEBSITE
            : "https://mirelio.com/offline-app/buy-license";
        /// <summary>
        /// Each of these properties is a plain cast of a resource, so a missing key returns null
        /// rather than an empty string.
        /// </summary>
        public static string PLAYSTORE_LINK => (string)Application.Current.Resources["PLAYSTORE_LINK"];
        public static string ACCOUNT_NAME => (string)Application.Current.Resources["ACCOUNT_NAME"];
        public static string ACCOUNT_NUMBER => (string)Application.Current.Resources["ACCOUNT_NUMBER"];
        public static string BANK_NAME => (string)Application.Current.Resources["BANK_NAME"];
        // Optional second bank account. Empty strings when the partner has no 2nd account.
        public static string ACCOUNT_NAME_2 => (string)Application.Current.Resources["ACCOUNT_NAME_2"] ?? "";
        public static string ACCOUNT_NUMBER_2 => (string)Application.Current.Resources["ACCOUNT_NUMBER_2"] ?? "";
        public static string BANK_NAME_2 => (string)Application.Current.Resources["BANK_NAME_2"] ?? "";

        // Web URLs


        // MIRELIO_SERVER_URL (e.g. http://localhost:5080/) points the web and content endpoints at another server.
        private static readonly string SERVER_URL = Environment.GetEnvironmentVariable("MIRELIO_SERVER_URL")?.TrimEnd('/');
        internal static string onServer(string url) => string.IsNullOrEmpty(SERVER_URL) ? url : SERVER_URL + new Uri(url).PathAndQuery;

        public static readonly string URL_BASE = onServer("https://mirelio.com/");

        /// <summary>
        /// These endpoints are written out in full rather than built from URL_BASE or URL_BASE_API,
        /// so changing the base constants does not update them.
        /// </summary>
        public static readonly string URL_BASE_API = onServer("https://mirelio.com/api/");
        public static readonly string URL_ACTIVATE_API = onServer("https://mirelio.com/api/offline-app/activate");
        public static readonly string URL_FEEDBACK_API = onServer("https://mirelio.com/api/feedback/store");
        public static readonly string URL_REPORT_ERROR = onServer("https://mirelio.com/api/report-error");
        public static readonly string URL_GET_ANNOUNCEMENT_API = onServer("https://mirelio.com/api/announcements");
        public static readonly string URL_INIT_LICENSE_API = onServer("https://mirelio.com/api/offline-app/init-license-payment");
        public static readonly string URL_VERIFY_PAYMENT_REFERENCE = onServer("https://mirelio.com/api/offline-app/verify-payment-reference");
        public static readonly string URL_SHOW_EVENT = onServer("https://mirelio.com/api/events/show");
        public static readonly string URL_UPLOAD_EXAM_RESULT = onServer("https://mirelio.com/api/offline-app/upload-exam-result");
        /// <summary>
        /// Uri.EscapeDataString keeps the reference inside one path segment. For example, "a/b" is
        /// sent as "a%2Fb".
        /// </summary>
        public static string urlExamLaunch(string reference) => onServer("https://mirelio.com/api/exams/") + Uri.EscapeDataString(reference) + "/launch";
        public const string URL_PIN_ACTIVATE_PAGE = "https://mirelio.com/offline-app/activate";
        public const string URL_OFFLINE_BASE = "https://mirelio.com/offline-app/index";
        public const string URL_GOTO_MOCK = "https://mirelio.com/offline-app/goto-mock";

        //CONTENT API URLS
        public static readonly string CONTENT_BASE_URL = onServer("https://content.mirelio.com/");
        /// <summary>
        /// Content-server endpoints; the helpers below build on CONTENT_BASE_URL instead.
        /// </summary>
        public static readonly string URL_LIST_PACKAGES = onServer("https://content.mirelio.com/api/contents/packages");

        /// <summary>
        /// The id is formatted straight into the path. For example, course 12 gives
        /// "api/contents/courses/12/download" under CONTENT_BASE_URL.
        /// </summary>
        public static string urlDownloadCourse(int courseId) => CONTENT_BASE_URL + $"api/contents/courses/{courseId}/download";
        public static string urlShowCourse(int courseId) => CONTENT_BASE_URL + $"api/courses/{courseId}";
        public static readonly string URL_EVALUATE_THEORY_QUESTIONS = onServer("https://content.mirelio.com/api/theory-questions/evaluate");

        public static string urlStoreQuestionComment(int questionId) => CONTENT_BASE_URL + $"api/questions/{questionId}/comments/store";

        //USER
        public static readonly string URL_REGISTER_APP_USER = onServer("https://mirelio.com/api/offline-app/register");

        public static readonly string URL_LIST_CENTERS = onServer("https://mirelio.com/api/centers/index");

        //EVENT
        public static readonly string URL_CHALLENGE_EVENT_INDEX = onServer("https://mirelio.com/api/offline-app/challenge/events");
        /// <summary>
        /// Built from URL_BASE_API. For example, event 7 gives
        /// "offline-app/challenge/leader-board/7".
        /// </summary>
        public static string urlChallengeLeaderBoard(int eventId) => URL_BASE_API + $"offline-app/challenge/leader-board/{eventId}";
        public static string urlEventComments(int eventId) => URL_BASE_API + $"offline-app/events/{eventId}/comments";

        //FORUM
        private static readonly string FORUM_API_URL = onServer("https://mirelio.com/forum/api/");

        /// <summary>
        /// The forum constants are written in full, while the helpers below concatenate onto the
        /// private FORUM_API_URL.
        /// </summary>
        public static readonly string URL_FORUM_LIST_THREADS = onServer("https://mirelio.com/forum/api/threads");

        public static string urlForumFavouriteThread(int threadId) => FORUM_API_URL + $"threads/{threadId}/favourite";
        public static readonly string URL_FORUM_CREATE_THREAD = onServer("https://mirelio.com/forum/api/threads/store");
        /// <summary>
        /// urlForumListPosts and urlForumCreatePost return identical strings for the same thread
        /// id.
        /// </summary>
        public static string urlForumListPosts(int threadId) => FORUM_API_URL + $"threads/{threadId}/posts";
        public static string urlForumCreatePost(int threadId) => FORUM_API_URL + $"threads/{threadId}/posts";
        /// <summary>
        /// Likes and dislikes use separate paths under the same post id.
        /// </summary>
        public static string urlForumLikePost(int postId) => FORUM_API_URL + $"posts/{postId}/likes";
        public static string urlForumDislikePost(int postId) => FORUM_API_URL + $"posts/{postId}/dislikes";


        //GCCD
        public static string urlGcDepartmentDetails(int departmentId) => CONTENT_BASE_URL + $"brochure/api/departments/{departmentId}/show";
        public static string urlGcInstitutesOffering(int departmentId, string category) => CONTENT_BASE_URL + $"brochure/api/departments/{departmentId}/tertiary-institution-departments/{category}";
    }
}
