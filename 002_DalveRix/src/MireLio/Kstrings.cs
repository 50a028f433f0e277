using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MireLio
{
    public class KStrings
    {
        public const string JAMB_READING_TEXT_TITLE = "Lekki Headmaster"; //Reading text title used in Jamb exams (UTME)
        public const int JAMB_READING_TEXT_ID = 168; //This is the id of the reading text title used in Jamb exams (UTME)

        public const string COMPANY = "MireLio LTD";

        public const string DEVICE_TYPE = "D";
        public const string PRODUCT_VERSION_ID = "6"; 

        /*   DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV    DEV  */

        public const bool DEV = false;

        /*Exam bodies*/
        public const string EXAM_BODY_UTME = "UTME";
        public const string EXAM_BODY_WAEC = "WAEC";
        public const string EXAM_BODY_BECE = "BECE";
        public const string EXAM_BODY_NCEE = "NCEE";
        public const string EXAM_BODY_UTME_AND_WAEC = "UTME-WAEC";

        public static string PRODUCT_TYPE_ID = DalveRix.ExamBody.ExamBody.getInstance().examBodyId;
        public static int APP_PRICE = int.Parse((string) Application.Current.Resources["licencePrice"]);        

        // This is the year of content included in this app release.
        public static string APP_CONTENT_YEAR = "2026"; 

        public const string EXAM_BODY = "WAEC"; // Send either UTME or WAEC. 

        public const string NAIRA_SIGN = "₦";

        public static string PARTNER_USERNAME = (string)Application.Current.Resources["PARTNER_USERNAME"];

        /// <summary>
        /// WHITE LABEL - Computed variable to find if this release is a white label release. In a white label product, app name and logo are modified.
        /// </summary>
        public static bool IS_WHITE_LABEL = !"mirelio".Equals(PARTNER_USERNAME);

        public static string APP_NAMESPACE = (string)Application.Current.Resources["APP_NAMESPACE"];
        
        // Version category for current app included in this package (EXAM_BODY). Must be a combination of EXAM_BODY and cycle year. e.g. BECE 2020/WAEC 2020 etc 
        public static string VERSION_CATEGORY = "WAEC " + APP_CONTENT_YEAR; 
                       
        public static string APP_NAME = Application.Current.Resources["APP_NAMESPACE"] + " WAEC " + APP_CONTENT_YEAR;

        /*WHITE LABE VARS*/        
        public static string SPACED_SINGLE_NAME = (string)Application.Current.Resources["SPACED_SINGLE_NAME"];
        public static string SITE_EMAIL = (string)Application.Current.Resources["SITE_EMAIL"];
        public static string WEBSITE = (string)Application.Current.Resources["WEBSITE"];
        public static string INFO_WEB_PAGE = WEBSITE;
        public static string SALESPOINT_WEB_PAGE = WEBSITE;
        public static string FACEBOOK_PAGE = (string)Application.Current.Resources["FACEBOOK_PAGE"];
        public static string YOUTUBE_PAGE = (string)Application.Current.Resources["YOUTUBE_PAGE"];
        public static string CUSTOMER_CARE_NUMBER = (string)Application.Current.Resources["CUSTOMER_CARE_NUMBER"];
        public static string SMS_PHONE_NO = CUSTOMER_CARE_NUMBER;
        public static string BUY_LICENSE_PAGE = (string)Application.Current.Resources["BUY_LICENSE_PAGE"];
        public static string PLAYSTORE_LINK = (string)Application.Current.Resources["PLAYSTORE_LINK"];

        public static string ACCOUNT_NAME = (string)Application.Current.Resources["ACCOUNT_NAME"];
        public static string ACCOUNT_NUMBER = (string)Application.Current.Resources["ACCOUNT_NUMBER"];
        public static string BANK_NAME = (string)Application.Current.Resources["BANK_NAME"];

        // Optional second bank account. Empty string when not provisioned.
        public static string ACCOUNT_NAME_2   = (string)Application.Current.Resources["ACCOUNT_NAME_2"]   ?? "";
        public static string ACCOUNT_NUMBER_2 = (string)Application.Current.Resources["ACCOUNT_NUMBER_2"] ?? "";
        public static string BANK_NAME_2      = (string)Application.Current.Resources["BANK_NAME_2"]      ?? "";

        // Where to send the learner to buy a licence: the partner's website for white-label releases,
        // otherwise the main site's buy-license page.
        public static string URL_BUY_LICENSE = IS_WHITE_LABEL
            ? WEBSITE
            : "https://mirelio.com/offline-app/buy-license";

        private static System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
        public static SolidColorBrush SELECTED_OPTION = (SolidColorBrush)converter.ConvertFromString("#ddf7e2");
        public static SolidColorBrush CORRECT_ANSWER_COLOR = (SolidColorBrush)converter.ConvertFromString("#ddf7e2");
        public static SolidColorBrush WRONG_ANSWER_COLOR = (SolidColorBrush)converter.ConvertFromString("#ffeaea");

        public const string OPTION_A = "A";
        public const string OPTION_B = "B";
        public const string OPTION_C = "C";
        public const string OPTION_D = "D";
        public const string OPTION_E = "E";

        public const string PAYSTACK_CHECKOUT = "https://checkout.paystack.com/";

        public const string URL_BASE = "https://mirelio.com/";
        public static readonly string URL_BASE_API = Util.KStrings.onServer("https://mirelio.com/api/");

        public static readonly string URL_ACTIVATE_API = URL_BASE_API + "offline-app/activate";
        public static readonly string URL_FEEDBACK_API = URL_BASE_API + "feedback/store";
        public static readonly string URL_GET_ANNOUNCEMENT_API = URL_BASE_API + "announcements";

        public static readonly string URL_INIT_LICENSE_API = URL_BASE_API + "offline-app/init-license-payment";

        public static readonly string URL_SHOW_EVENT = URL_BASE_API + "events/show";
        public static readonly string URL_UPLOAD_EXAM_RESULT = URL_BASE_API + "offline-app/upload-exam-result";

        // WEB PAGE
        public static readonly string URL_PIN_ACTIVATE_PAGE = URL_BASE + "offline-app/activate";
        public static readonly string URL_OFFLINE_BASE = URL_BASE + "offline-app/index";
        public static readonly string URL_GOTO_MOCK = URL_BASE + "offline-app/goto-mock";

    }
}
